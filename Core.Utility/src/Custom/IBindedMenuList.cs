/*
 * Contract that exposes a settable List of menu items for binding.
 */
using System.Collections.Generic;
namespace Core.Utility.Custom
{
    public interface IBindedMenuList<T>
    {
        List<T> AllMenuItems { get; set; }
    }
}
