/*
 * Contract that exposes all items as a settable ObservableCollection, which raises change
 * notifications on add and remove.
 */
using System.Collections.ObjectModel;

namespace Core.Utility.Custom
{
    public interface IBindedObservableList<T>
    {
        ObservableCollection<T> AllItems { get; set; }
    }
}
