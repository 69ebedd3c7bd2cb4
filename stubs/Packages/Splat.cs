// Stands in for Splat 2.x's bitmaps (IBitmap, BitmapLoader): blank white images, saved as real PNG with ImageSharp.
namespace Splat
{
    using System.IO;
    using System.Threading.Tasks;
    using SixLabors.ImageSharp;
    using SixLabors.ImageSharp.PixelFormats;

    public enum CompressedBitmapFormat { Png }

    public interface IBitmap
    {
        Task Save(CompressedBitmapFormat format, float quality, Stream target);
    }

    public interface IBitmapLoader
    {
        IBitmap Create(float width, float height);
        Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight);
    }

    public static class BitmapLoader
    {
        public static IBitmapLoader Current { get; set; } = new BlankBitmapLoader();
    }

    public static class BitmapLoaderExtensions
    {
        public static Task<IBitmap> LoadFromResource(this IBitmapLoader loader, string source)
        {
            return loader.LoadFromResource(source, null, null);
        }
    }

    /// <summary>There are no platform resources here: every resource loads as a blank (white) image.</summary>
    internal class BlankBitmapLoader : IBitmapLoader
    {
        public IBitmap Create(float width, float height)
        {
            return new BlankBitmap((int)width, (int)height);
        }

        public Task<IBitmap> LoadFromResource(string source, float? desiredWidth, float? desiredHeight)
        {
            // The source is ignored, unlike Splat, which loads the named platform resource; with
            // no desired size the blank image is 64 by 64.
            return Task.FromResult(Create(desiredWidth ?? 64, desiredHeight ?? 64));
        }
    }

    internal class BlankBitmap : IBitmap
    {
        readonly int width;
        readonly int height;

        public BlankBitmap(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public async Task Save(CompressedBitmapFormat format, float quality, Stream target)
        {
            using (var image = new Image<Rgba32>(width, height, Color.White))
            {
                await image.SaveAsPngAsync(target);
            }
        }
    }
}
