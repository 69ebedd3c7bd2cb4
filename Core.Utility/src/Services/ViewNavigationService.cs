/*
 * Navigation by page key: each key is configured with a page type, and a page is built with the
 * call's arguments as its constructor's arguments. The root is the application's MainPage: a
 * NavigationPage around the root page, or the drawer page itself. NavigateAsync pushes onto the
 * current navigation (the top modal's, else the drawer's detail, else the root's); a modal page is
 * pushed inside a NavigationPage of its own; GoBack pops the page on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Core.Utility.Services
{
    public class ViewNavigationService : INavigationService
    {
        private readonly Dictionary<string, Type> _pagesByKey = new Dictionary<string, Type>();

        public string CurrentPageKey
        {
            get
            {
                var pageType = GetCurrentPage()?.GetType();
                return _pagesByKey.FirstOrDefault(p => p.Value == pageType).Key;
            }
        }

        public void Configure(string pageKey, Type pageType)
        {
            _pagesByKey[pageKey] = pageType;
        }

        private Page CreatePage(string pageKey, object[] parameters)
        {
            if (!_pagesByKey.TryGetValue(pageKey, out var type))
            {
                throw new ArgumentException(string.Format("No such page: {0}. Did you forget to call NavigationService.Configure?", pageKey));
            }
            return (Page)Activator.CreateInstance(type, parameters ?? new object[0]);
        }

        private static Page AsRoot(Page page)
        {
            return page is FlyoutPage ? page : new NavigationPage(page);
        }

        private INavigation CurrentNavigation
        {
            get
            {
                var root = Application.Current.MainPage;
                var modal = root.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                {
                    return modal.Navigation;
                }
                return root is FlyoutPage drawer ? drawer.Detail.Navigation : root.Navigation;
            }
        }

        public Page SetRootPage(string rootPageKey)
        {
            return SetRoot(CreatePage(rootPageKey, null));
        }

        public Task PushAsyncAsRoot(string pageKey, params object[] parameters)
        {
            Application.Current.MainPage = SetRoot(CreatePage(pageKey, parameters));
            return Task.CompletedTask;
        }

        private static Page SetRoot(Page page)
        {
            GlobleValues.AppRootPage = AsRoot(page);
            return GlobleValues.AppRootPage;
        }

        public Task NavigateAsync(string pageKey, params object[] parameters)
        {
            return CurrentNavigation.PushAsync(CreatePage(pageKey, parameters));
        }

        public Task NavigateModalAsync(string pageKey, params object[] parameters)
        {
            return CurrentNavigation.PushModalAsync(new NavigationPage(CreatePage(pageKey, parameters)));
        }

        public Task GoBack()
        {
            var navigation = CurrentNavigation;
            if (navigation.NavigationStack.Count > 1)
            {
                return navigation.PopAsync();
            }
            return navigation.ModalStack.Count > 0 ? navigation.PopModalAsync() : Task.CompletedTask;
        }

        public Page GetRootPage()
        {
            return Application.Current?.MainPage;
        }

        public Page GetCurrentPage()
        {
            var page = CurrentNavigation.NavigationStack.LastOrDefault();
            return page ?? Application.Current?.MainPage;
        }
    }
}
