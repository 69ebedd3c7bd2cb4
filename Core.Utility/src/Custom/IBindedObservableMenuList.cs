/*
 * Contract that exposes menu items as a settable ObservableCollection; IPopupMenuHost builds on
 * it.
 */
using System.Collections.ObjectModel;
namespace Core.Utility.Custom
{
    public interface IBindedObservableMenuList<T>
    {
        ObservableCollection<T> AllMenuItems { get; set; }
    }
}
