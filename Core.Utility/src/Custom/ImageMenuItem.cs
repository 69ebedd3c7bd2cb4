/*
 * A menu entry with a title, an image file name, a code and the command it runs.
 */
namespace Core.Utility.Custom
{
    using System.Windows.Input;
    using Acr.UserDialogs;

    public class ImageMenuItem
    {
        public string Title { get; set; }

        public string Image { get; set; }

        public ICommand Command { get; set; }

        public bool IsBorderVisible { get; set; }

        public int Code { get; set; }

        public ActionSheetOption ToActionSheetOption()
        {
            return new ActionSheetOption(Title, () => Command?.Execute(null));
        }
    }
}
