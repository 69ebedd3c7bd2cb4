using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using Core.Utility;
using System.Resources;

namespace Core.Utility.Services
{
    /// <summary>
    /// A Service to abstract the navigation of the application in a viewmodel-friendly way.
    /// </summary>
    public class ViewNavigationServiceMock : INavigationService
    {
        /// <summary>
        /// Holds the parameters of the last NavigateAsync or NavigateModalAsync call; they are
        /// never passed to the page itself.
        /// </summary>
        public object[] CurrentObject;
        /// <summary>
        /// Set by SetRootPage and both navigate methods; CurrentPageType looks it up.
        /// </summary>
        public string CurrentKey;
        /// <summary>
        /// Returned by GetRootPage; SetRootPage does not assign it.
        /// </summary>
        public Page RootPage;

        private readonly Dictionary<string, Type> _pagesByKey = new Dictionary<string, Type>();
        private readonly Stack<NavigationPage> _navigationPageStack = new Stack<NavigationPage>();

        /// <summary>
        /// Gets the current navigation page
        /// </summary>
        public NavigationPage CurrentNavigationPage
        {
            // Peek throws InvalidOperationException when the stack is empty, which is the case
            // before SetRootPage.
            get { return _navigationPageStack.Peek(); }
        }

        /// <summary>
        /// Gets the key for the current page
        /// </summary>
        public string CurrentPageKey
        {
            get
            {
                if (CurrentNavigationPage?.CurrentPage == null)
                    return null;

                var pageType = CurrentNavigationPage.CurrentPage.GetType();

                // Pages created here are plain ContentPages, so a key is found only if one was
                // configured with typeof(ContentPage). If several keys match, First returns the
                // first one in dictionary enumeration order.
                if (!_pagesByKey.ContainsValue(pageType))
                    return null;

                return _pagesByKey.First(p => p.Value == pageType).Key;
            }
        }
        public Type CurrentPageType()
        {
            // Throws ArgumentNullException before CurrentKey is set and KeyNotFoundException if
            // the key was never configured.
            return _pagesByKey[CurrentKey];
        }
        /// <summary>
        /// Configures the xamarin ViewModelLocator to return a specified page for a given key.
        /// </summary>
        /// <param name="pageKey">The key to use to identify the page.</param>
        /// <param name="pageType">The type of the page object the viewmodellocator should return.</param>
        public void Configure(string pageKey, Type pageType)
        {
            // Registering a key again replaces its type, so the last registration wins.
            if (_pagesByKey.ContainsKey(pageKey))
            {
                _pagesByKey[pageKey] = pageType;
            }
            else
            {
                _pagesByKey.Add(pageKey, pageType);
            }
        }

        /// <summary>
        /// Removes the current page on the Navigation Stack.
        /// </summary>
        /// <returns></returns>
        public async Task GoBack()
        {
            // Pop throws on an empty stack; no page is popped from the Forms navigation.
            _navigationPageStack.Pop();
        }

        private Page GetPage(string pageKey, object[] args = null)
        {
            // With no pages configured this returns null without checking the key; an unknown key
            // throws only once at least one page is configured.
            if (_pagesByKey != null && _pagesByKey.Count > 0)
            {
                if (!_pagesByKey.ContainsKey(pageKey))
                {
                    throw new ArgumentException(string.Format("No such page: {0}. Did you forget to call NavigationService.Configure?", pageKey));
                }

                var type = _pagesByKey[pageKey];
                Page returnVal = null;
                if (args != null)
                {
                    // Activator picks the constructor that matches args; the "as Page" cast yields
                    // null when the type is not a Page.
                    returnVal = Activator.CreateInstance(type, args) as Page;
                }
                else
                {
                    returnVal = Activator.CreateInstance(type) as Page;
                }

                return returnVal;
            }
            return null;
        }


        /// <summary>
        /// Clears all pages in the stack and sets the page resolved by the given key as the new root page.
        /// </summary>
        /// <param name="rootPageKey">The key for the page to be set as root.</param>
        /// <returns></returns>
        public async Task PushAsyncAsRoot(string rootPageKey, object[] parameters = null)
        {
            Page pageInst = null;
            if (parameters == null)
            {
                pageInst = GetPage(rootPageKey, null);
            }
            else
            {
                pageInst = GetPage(rootPageKey, parameters);
            }

            // A null page, from an empty map or a non-Page type, ends the call without navigating.
            if (pageInst == null)
                return;

            // The new page is pushed, then pages are removed from the bottom until only it
            // remains. For example [A,B] plus C gives [A,B,C], then [B,C], then [C]; the internal
            // stack is untouched.
            await CurrentNavigationPage.Navigation.PushAsync(pageInst);

            while (CurrentNavigationPage.Navigation.NavigationStack.Count > 1)
            {
                CurrentNavigationPage.Navigation.RemovePage(CurrentNavigationPage.Navigation.NavigationStack.First());
            }
        }

        /// <summary>
        /// Sets the current root page.
        /// </summary>
        /// <param name="rootPageKey">The key for the page to be set as root.</param>
        /// <returns>Root Page ready to be assigned as the Applications Root.</returns>
        public Page SetRootPage(string rootPageKey = "root")
        {
            // The root is always a blank ContentPage, also stored in GlobleValues.AppRootPage. The
            // stack is reset to a single new wrapper, and rootPageKey is only recorded in
            // CurrentKey.
            Page pageInst = new ContentPage();
            GlobleValues.AppRootPage = pageInst;
            _navigationPageStack.Clear();
            NavigationPage returnPage = new NavigationPage(pageInst);
            _navigationPageStack.Push(returnPage);
            CurrentKey = rootPageKey;
            return returnPage;
        }

        /// <summary>
        /// Pushes a placeholder page titled with the given key.
        /// </summary>
        /// <param name="pageKey">The key indicating the required page.</param>
        /// <param name="parameters">The parameters to pass to the page.</param>
        /// <returns></returns>
        public async Task NavigateModalAsync(string pageKey, params object[] parameters)
        {
            // The new wrapper is pushed onto the current wrapper and then onto the internal stack,
            // so later navigation pushes onto it.
            Page pageInst = new ContentPage();
            pageInst.Title = pageKey;
            var modalNavigationPage = new NavigationPage(pageInst);
            await CurrentNavigationPage.Navigation.PushAsync(modalNavigationPage);
            _navigationPageStack.Push(modalNavigationPage);
            CurrentObject = parameters;
            CurrentKey = pageKey;
        }

        /// <summary>
        /// Performs exactly the same steps as NavigateModalAsync.
        /// </summary>
        public async Task NavigateAsync(string pageKey, params object[] parameters)
        {
            Page pageInst = new ContentPage();
            pageInst.Title = pageKey;
            var modalNavigationPage = new NavigationPage(pageInst);
            await CurrentNavigationPage.Navigation.PushAsync(modalNavigationPage);
            _navigationPageStack.Push(modalNavigationPage);
            CurrentObject = parameters;
            CurrentKey = pageKey;
        }

        public Page GetRootPage()
        {
            return RootPage;
        }

        public Page GetCurrentPage()
        {
            // Always returns null.
            return null;
        }

        public Task PopNamedPage(string pageKey)
        {
            // Does nothing and returns an already completed task.
            return Task.FromResult(0);
        }
    }

}
