/*
 * Re-encodes images through Android bitmaps. ConvertPngToJpeg copies a stream into memory, decodes
 * it and returns a quality-80 JPEG stream. ResizeImage scales decoded bytes to an exact size, and
 * SquareImage pads a decoded image to a square with GetSquaredImageByNoCropping and caps its side
 * length. The byte-returning methods compress to JPEG at quality 80 and then recycle the
 * intermediate bitmaps. They check object identity first so that a bitmap handed back unchanged by
 * the scaling step is not recycled twice.
 */
using Android.Graphics;
using System;
using System.IO;

namespace Core.Utility.Services
{
    public static class ImageManipulatorNative
    {
        public static Stream ConvertPngToJpeg(Stream stream)
        {
            MemoryStream inputStream = new MemoryStream();
            // Seekable input is rewound, so a stream that has already been read to its end is
            // still copied in full; a non-seekable stream is copied from its current position.
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            stream.CopyTo(inputStream);
            byte[] imageBytes = inputStream.ToArray();
            Bitmap bitmapImage = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);

            MemoryStream memoryStream = new MemoryStream();
            bitmapImage.Compress(Bitmap.CompressFormat.Jpeg, 80, memoryStream);
            bitmapImage.Recycle();
            // Rewound so the caller reads the JPEG from the start; the caller owns the returned
            // stream.
            memoryStream.Position = 0;

            return memoryStream;
        }

        public static byte[] SquareImage(byte[] imageData, int sideLength)
        {
            Bitmap bitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            Bitmap squareBitmap = GetSquaredImageByNoCropping(bitmap, sideLength, Color.White);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                squareBitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, memoryStream);

                // GetSquaredImageByNoCropping returns the input bitmap itself for a square image
                // no larger than sideLength, so that bitmap is recycled only once, through bitmap.
                if (squareBitmap != bitmap)
                {
                    squareBitmap.Recycle();
                }
                bitmap.Recycle();

                return memoryStream.ToArray();
            }
        }

        public static byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            // Sizes are truncated to ints, and with the filter flag false no bilinear smoothing is
            // applied; the aspect ratio is not preserved.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)width, (int)height, false);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 80, memoryStream);

                // CreateScaledBitmap can hand back the original when the size already matches, so
                // the identity check prevents recycling that bitmap twice.
                if (resizedImage != originalImage)
                {
                    resizedImage.Recycle();
                }
                originalImage.Recycle();

                return memoryStream.ToArray();
            }
        }

        public static Bitmap GetSquaredImageByNoCropping(Bitmap bmp, int sideLength, Color color)
        {
            // The square's side is the longer edge, so the whole image fits without cropping: a
            // 300x200 image gets a 300x300 canvas.
            int squareSize = Math.Max(bmp.Width, bmp.Height);

            // These hold the width and the height respectively, whichever of the two is actually
            // longer.
            int shortSide = bmp.Width;
            int longSide = bmp.Height;

            // An already-square image is scaled down only when it is larger than sideLength; it is
            // never scaled up.
            if (shortSide == longSide)
            {
                if (squareSize > sideLength)
                {
                    return Bitmap.CreateScaledBitmap(bmp, sideLength, sideLength, true);
                }

                return bmp;
            }

            Bitmap result = Bitmap.CreateBitmap(squareSize, squareSize, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(result);

            int offset = 0;

            Paint paint = new Paint();

            Rect rect = new Rect(0, 0, result.Width, result.Height);

            // True when the height is the longer side, so the image is centred horizontally; for a
            // 200x300 image leftOffset is (300-200)/2 = 50.
            bool horizontalImage = squareSize == bmp.Height;

            int leftOffset = 0;
            int topOffset = 0;

            if (horizontalImage)
            {
                leftOffset = (squareSize - bmp.Width) / 2;
            }
            else
            {
                topOffset = (squareSize - bmp.Height) / 2;
            }

            // The destination keeps the source size, so the image is drawn unscaled in the middle
            // of the square.
            Rect rect2 = new Rect(leftOffset, topOffset, leftOffset + bmp.Width, topOffset + bmp.Height);

            RectF rectF = new RectF(rect);

            paint.AntiAlias = true;
            paint.Color = color;
            paint.SetStyle(Paint.Style.Fill);
            // Clears the canvas to transparent, then fills the whole square with the padding
            // colour; with offset 0 the rounded rectangle has square corners.
            canvas.DrawARGB(0, 0, 0, 0);
            canvas.DrawRoundRect(rectF, offset, offset, paint);
            // SrcIn draws the bitmap over the filled area inside rect2 only, so the strips outside
            // rect2 keep the padding colour.
            paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
            canvas.DrawBitmap(bmp, new Rect(0, 0, bmp.Width, bmp.Height), rect2, paint);

            // An oversized result is scaled down; for example a 300x300 canvas with sideLength 100
            // becomes 100x100.
            if (squareSize > sideLength)
            {
                return Bitmap.CreateScaledBitmap(result, sideLength, sideLength, true);
            }

            // Smaller results keep their padded size and are not scaled up.
            return Bitmap.CreateBitmap(result);
        }
    }
}
