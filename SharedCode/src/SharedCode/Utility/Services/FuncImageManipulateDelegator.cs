/*
 * Exposes the native image helpers through Task-returning methods. Each method has no await, so it
 * does all its work synchronously on the calling thread and returns an already-completed task.
 * Stream inputs are turned into byte arrays with ToImageBytes before they are resized or squared.
 */
using Core.Utility.Extentions;
using Core.Utility.Services;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SharedCode.Utility.Services
{
    public class FuncImageManipulateDelegator
    {
        public async Task<Stream> ConvertPngToJpeg(Stream stream)
        {
            return ImageManipulatorNative.ConvertPngToJpeg(stream);
        }

        public async Task<byte[]> ResizeImage(Stream stream, int width, int height)
        {
            return ImageManipulatorNative.ResizeImage(stream.ToImageBytes(), width, height);
        }

        public async Task<byte[]> SquareImage(Stream stream, int sideLength)
        {
            return ImageManipulatorNative.SquareImage(stream.ToImageBytes(), sideLength);
        }

        /// <summary>
        /// The integer sizes are widened to float for the native creator, which renders the view at
        /// that size.
        /// </summary>
        public async Task<ImageSource> CreateImage(Xamarin.Forms.View inputView, int width, int height)
        {
            return ImageCreatorNative.CreateImageSourceFromView(inputView, width, height);
        }

        public async Task<Stream> CreateImageStream(Xamarin.Forms.View inputView, int width, int height)
        {
            return ImageCreatorNative.CreateImageStreamFromView(inputView, width, height);
        }
    }
}
