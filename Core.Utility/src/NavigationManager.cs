/*
 * Thin wrappers over INavigation pushes; PushAsyncAsRoot also records the page as
 * GlobleValues.AppRootPage and clears the stack beneath it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.Utility
{
    public static class NavigationManager
    {
        public static async Task PushAsync(INavigation navigation, Page page)
        {
            await navigation.PushAsync(page);
        }

        public static async Task PushAsyncAsRoot(INavigation navigation, Page page)
        {
            GlobleValues.AppRootPage = page;
            await navigation.PushAsync(page);
            // Removes the bottom page until only the new one remains: [A, B] plus C becomes [A, B,
            // C], then [B, C], then [C].
            while (navigation.NavigationStack.Count > 1)
            {
                navigation.RemovePage(navigation.NavigationStack.First());
            }
        }

        public static async Task PushModalAsync(INavigation navigation, Page page)
        {
            await navigation.PushModalAsync(page);
        }
    }
}
