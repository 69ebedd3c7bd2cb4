/*
 * Reads a stream from its current position to the end into a byte array. The source stream is left
 * open for its owner to dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core.Utility.Extentions
{
    public static class StreamValue
    {
        public static byte[] ToImageBytes(this Stream imageStream)
        {
            byte[] image;
            using (MemoryStream memorystream = new MemoryStream())
            {
                imageStream.CopyTo(memorystream);
                image = memorystream.ToArray();
            }

            return image;
        }
    }
}
