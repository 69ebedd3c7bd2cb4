/*
 * A text menu entry (side menu, tutorial list) with an optional image and the command it runs.
 */
namespace Core.Utility.Custom
{
    using System.Windows.Input;

    public class TextMenuItem
    {
        public string Title { get; set; }

        public string Value { get; set; }

        public ICommand Command { get; set; }

        public bool IsBorderVisible { get; set; }

        public bool IsImageVisible { get; set; }

        public string MenuImageSource { get; set; }
    }
}
