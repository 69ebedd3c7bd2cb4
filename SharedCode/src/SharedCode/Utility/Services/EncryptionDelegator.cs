/*
 * Hashes the UTF-8 bytes of the text with MD5 and returns the digest as lowercase hexadecimal.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SharedCode.Utility.Services
{
    public class EncryptionDelegator
    {
        public string MD5Encrypt(string textToHash)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(textToHash));

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < hash.Length; i++)
                {
                    // The x2 format pads each byte to two digits, so 0x0A becomes 0a and the
                    // 16-byte digest gives 32 characters.
                    sb.Append(hash[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
