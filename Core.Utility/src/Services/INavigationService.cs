/*
 * Key-based navigation in which Configure maps a string key to a page type, and the navigation
 * methods take that key plus parameters to show modal, pushed or new-root pages.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.Utility.Services
{
    public interface INavigationService
    {
        string CurrentPageKey { get; }

        void Configure(string pageKey, Type pageType);

        Task GoBack();

        Task NavigateModalAsync(string pageKey, params object[] parameters);

        Task NavigateAsync(string pageKey, params object[] parameters);

        Page SetRootPage(string rootPageKey);

        Page GetRootPage();

        Page GetCurrentPage();

        /// <summary>
        /// Unlike SetRootPage, this is asynchronous, accepts parameters and returns no page.
        /// </summary>
        Task PushAsyncAsRoot(string pageKey, params object[] parameters);
    }
}
