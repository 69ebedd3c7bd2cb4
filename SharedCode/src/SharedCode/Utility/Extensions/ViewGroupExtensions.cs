/*
 * Walks up a view's parent chain recursively and returns the first ancestor of type T, cast to
 * ViewGroup, or null when none matches.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace SharedCode.Utility.Extensions
{
    public static class ViewGroupExtensions
    {
        public static ViewGroup FindClosestAncestor<T>(this ViewGroup child) where T : class
        {
            if (child == null) return null;

            var parent = child.Parent;

            if (parent is T) return parent as ViewGroup;

            // A parent that is not a ViewGroup becomes null here, which ends the search.
            return FindClosestAncestor<T>(parent as ViewGroup);
        }
    }
}
