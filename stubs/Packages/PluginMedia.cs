// Stands in for Xam.Plugin.Media (CrossMedia): camera and gallery both return a blank 64x64 white JPEG written under
// StandIn.DataFolder/media, and each call is recorded.
namespace Plugin.Media.Abstractions
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    public enum PhotoSize { MaxWidthHeight }

    public class MediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : MediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public bool AllowCropping { get; set; }
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        // Read into memory: the callers leave the stream open, and the next photo overwrites the same file.
        public Stream GetStream()
        {
            return new MemoryStream(File.ReadAllBytes(Path));
        }

        /// <summary>
        /// This gives the same bytes as GetStream; the plugin rotates the image by its EXIF
        /// orientation here.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage()
        {
            return GetStream();
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Plugin.Media.Abstractions;
    using SixLabors.ImageSharp;
    using SixLabors.ImageSharp.PixelFormats;
    using StandIns;

    public static class CrossMedia
    {
        public static IMedia Current { get; } = new BlankMedia();
    }

    internal class BlankMedia : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        /// <summary>
        /// Size and cropping options are ignored and the result is never null, whereas the plugin
        /// resizes to the options and gives null when the user cancels.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            Say.Record("Media.TakePhoto", options?.Directory, options?.Name);
            return Task.FromResult(Write(Path.Combine(options?.Directory ?? "", options?.Name ?? "photo.jpg")));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
        {
            Say.Record("Media.PickPhoto");
            return Task.FromResult(Write("picked.jpg"));
        }

        static MediaFile Write(string name)
        {
            var path = Path.Combine(StandIn.DataFolder, "media", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var image = new Image<Rgba32>(64, 64, Color.White))
            {
                image.SaveAsJpeg(path);
            }
            return new MediaFile(path);
        }
    }
}
