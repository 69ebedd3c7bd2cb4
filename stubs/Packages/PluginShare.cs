// Stands in for Xam.Plugin.Share (CrossShare): the share sheet records the title, text and url it was given.
namespace Plugin.Share.Abstractions
{
    using System.Threading.Tasks;

    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    /// <summary>
    /// ShareOptions here has none of the plugin's settings, such as ChooserTitle.
    /// </summary>
    public class ShareOptions
    {
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message, ShareOptions options = null);
    }
}

namespace Plugin.Share
{
    using System.Threading.Tasks;
    using Plugin.Share.Abstractions;
    using StandIns;

    public static class CrossShare
    {
        public static IShare Current { get; } = new RecordedShare();
    }

    internal class RecordedShare : IShare
    {
        public Task<bool> Share(ShareMessage message, ShareOptions options = null)
        {
            Say.Record("Share", message.Title, message.Text, message.Url);
            return Task.FromResult(true);
        }
    }
}
