/*
 * Loads an image URL through FFImageLoading and returns it as a JPEG stream, or null after logging
 * any failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading;

namespace Core.Utility
{
    public static class CacheImageManager
    {
        public static async Task<Stream> GetAndCacheImage(string imageURL)
        {
			
			try {
				return await ImageService.Instance.LoadUrl (imageURL).AsJPGStreamAsync (80);
			} catch (Exception e) {
				Logger.Debug (e);
				return null;
			} 

		}

    }
}
