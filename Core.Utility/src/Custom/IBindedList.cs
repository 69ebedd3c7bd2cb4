/*
 * Contract for a bindable host that exposes its full item list as a settable List.
 */
using System.Collections.Generic;

namespace Core.Utility.Custom
{
    public interface IBindedList<T>
    {
        List<T> AllItems { get; set; }
    }
}
