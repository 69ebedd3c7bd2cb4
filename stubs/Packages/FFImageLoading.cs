// Stands in for Xamarin.FFImageLoading (ImageService.Instance): downloads the URL with HttpClient and hands the image
// back re-encoded as JPEG; each URL is recorded.
namespace FFImageLoading
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using SixLabors.ImageSharp;
    using SixLabors.ImageSharp.Formats.Jpeg;
    using StandIns;

    public interface IImageService
    {
        TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null);
    }

    public static class ImageService
    {
        public static IImageService Instance { get; } = new HttpImageService();
    }

    public class TaskParameter
    {
        static readonly HttpClient http = new HttpClient();
        readonly string url;

        internal TaskParameter(string url)
        {
            this.url = url;
        }

        public async Task<Stream> AsJPGStreamAsync(int quality = 90)
        {
            Say.Record("ImageService.LoadUrl", url);
            var bytes = await http.GetByteArrayAsync(url);
            var jpeg = new MemoryStream();
            using (var image = Image.Load(bytes))
            {
                await image.SaveAsJpegAsync(jpeg, new JpegEncoder { Quality = quality });
            }
            jpeg.Position = 0;
            return jpeg;
        }
    }

    internal class HttpImageService : IImageService
    {
        /// <summary>
        /// cacheDuration is ignored and nothing is cached, so each AsJPGStreamAsync downloads the
        /// URL again, unlike FFImageLoading, which caches images.
        /// </summary>
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null)
        {
            return new TaskParameter(url);
        }
    }
}
