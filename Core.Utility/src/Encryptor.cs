/*
 * MD5Encrypt hashes through a delegate assigned elsewhere, returning null when none is set or when
 * it throws, after logging the exception.
 */
using System;
using Xamarin.Forms;

namespace Core.Utility
{
    public static class Encryptor
    {

		public static Func<string, string> FuncMD5Encrypt;

        public static string MD5Encrypt(string textToHash)
        {
            try
            {
			if (FuncMD5Encrypt == null) {
				return null;
			}
			return FuncMD5Encrypt (textToHash);
            }
            catch (Exception e)
            {
				Logger.Debug (e.ToString());
            }
            return null;
        }
    }
}
