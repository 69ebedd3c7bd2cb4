// Stand-ins for 007's Android image natives (ImageManipulatorNative over Android.Graphics and ImageCreatorNative, which
// renders a view through its Android renderer): square, resize and PNG-to-JPEG are done for real with ImageSharp;
// as no renderer draws here, an image of a view is a blank PNG of the asked size.
namespace StandIns.Host
{
    using System.IO;
    using System.Threading.Tasks;
    using SixLabors.ImageSharp;
    using SixLabors.ImageSharp.Formats.Jpeg;
    using SixLabors.ImageSharp.PixelFormats;
    using SixLabors.ImageSharp.Processing;
    using Xamarin.Forms;

    public class ImageStandIns
    {
        static readonly JpegEncoder Jpeg = new JpegEncoder { Quality = 80 };

        public Task<byte[]> SquareImage(Stream stream, int sideLength)
        {
            using (var image = SixLabors.ImageSharp.Image.Load<Rgba32>(stream))
            {
                var side = System.Math.Max(image.Width, image.Height);
                image.Mutate(x => x.Pad(side, side, SixLabors.ImageSharp.Color.White).Resize(sideLength, sideLength));
                return Task.FromResult(ToBytes(image));
            }
        }

        public Task<byte[]> ResizeImage(Stream stream, int width, int height)
        {
            using (var image = SixLabors.ImageSharp.Image.Load<Rgba32>(stream))
            {
                image.Mutate(x => x.Resize(width, height));
                return Task.FromResult(ToBytes(image));
            }
        }

        public Task<Stream> ConvertPngToJpeg(Stream stream)
        {
            using (var image = SixLabors.ImageSharp.Image.Load<Rgba32>(stream))
            {
                return Task.FromResult<Stream>(new MemoryStream(ToBytes(image)));
            }
        }

        public async Task<ImageSource> CreateImage(View inputView, int width, int height)
        {
            var bytes = ((MemoryStream)await CreateImageStream(inputView, width, height)).ToArray();
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public Task<Stream> CreateImageStream(View inputView, int width, int height)
        {
            StandIn.Record("ImageCreator: " + inputView?.GetType().Name + " " + width + "x" + height);
            using (var image = new Image<Rgba32>(width, height, new Rgba32(255, 255, 255)))
            {
                var stream = new MemoryStream();
                image.SaveAsPng(stream);
                stream.Position = 0;
                return Task.FromResult<Stream>(stream);
            }
        }

        static byte[] ToBytes(Image<Rgba32> image)
        {
            var output = new MemoryStream();
            image.Save(output, Jpeg);
            return output.ToArray();
        }
    }
}
