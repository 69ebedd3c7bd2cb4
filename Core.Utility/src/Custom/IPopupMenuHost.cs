/*
 * Popup menu host that adds a dismiss command, a title, a background color and a list height to
 * the observable menu items it inherits.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Core.Utility.Custom
{
    public interface IPopupMenuHost<T> : IBindedObservableMenuList<T>
    {
        ICommand DismissMenu { get; set; }

        string MenuTitle { get; set; }

        Color PopUpMenuBackgroundColor { get; set; }

        double ListViewHeight { get; set; }
    }
}
