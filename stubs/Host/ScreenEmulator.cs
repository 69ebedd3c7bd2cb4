// Stands in for the Android renderers' part in a page's life: works out which pages are on screen (top modal or
// MainPage, then NavigationPage/TabbedPage CurrentPage, FlyoutPage Detail and, when presented, Flyout), enables every
// page the app shows (so its dialogs run), and sends Appearing/Disappearing as pages come and go.
namespace StandIns.Host
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    class ScreenEmulator
    {
        static readonly string[] watched = { "MainPage", "CurrentPage", "Detail", "Flyout", "Master", "IsPresented" };

        readonly Application app;
        readonly HashSet<Page> hooked = new HashSet<Page>();
        List<Page> shown = new List<Page>();
        bool stopped;

        public ScreenEmulator(Application app)
        {
            this.app = app;
            app.PropertyChanged += OnPropertyChanged;
            app.ModalPushed += (s, e) => Update();
            app.ModalPopped += (s, e) => Update();
        }

        public Page VisiblePage => shown.LastOrDefault();

        public void Stop() => stopped = true;

        public void Update()
        {
            if (stopped || app.MainPage == null)
                return;
            var all = new List<Page>();
            var onScreen = new List<Page>();
            var modals = app.MainPage.Navigation.ModalStack;
            Walk(app.MainPage, modals.Count == 0, all, onScreen);
            for (var i = 0; i < modals.Count; i++)
                Walk(modals[i], i == modals.Count - 1, all, onScreen);
            foreach (var page in all)
            {
                page.IsPlatformEnabled = true;
                Hook(page);
            }
            var gone = shown.Where(p => !onScreen.Contains(p)).Reverse().ToList();
            var come = onScreen.Where(p => !shown.Contains(p)).ToList();
            shown = onScreen;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in come)
                Console.WriteLine($"[screen] {page.GetType().Name} \"{page.Title}\"");
            foreach (var page in come)
            {
                if (!shown.Contains(page))
                    continue;
                page.SendAppearing();
                HeadlessForms.OnPageAppeared(page);
            }
        }

        static void Walk(Page page, bool visible, List<Page> all, List<Page> onScreen)
        {
            if (page == null || all.Contains(page))
                return;
            all.Add(page);
            if (visible)
                onScreen.Add(page);
            switch (page)
            {
                case NavigationPage nav:
                    foreach (var child in ((INavigationPageController)nav).Pages)
                        if (child != nav.CurrentPage)
                            Walk(child, false, all, onScreen);
                    Walk(nav.CurrentPage, visible, all, onScreen);
                    break;
                case FlyoutPage flyout:
                    Walk(flyout.Detail, visible, all, onScreen);
                    Walk(flyout.Flyout, visible && flyout.IsPresented, all, onScreen);
                    break;
                case TabbedPage tabs:
                    foreach (var child in tabs.Children)
                        if (child != tabs.CurrentPage)
                            Walk(child, false, all, onScreen);
                    Walk(tabs.CurrentPage, visible, all, onScreen);
                    break;
            }
        }

        void Hook(Page page)
        {
            if (!(page is NavigationPage || page is FlyoutPage || page is TabbedPage) || !hooked.Add(page))
                return;
            page.PropertyChanged += OnPropertyChanged;
            if (page is NavigationPage nav)
            {
                nav.Pushed += (s, e) => Update();
                nav.Popped += (s, e) => Update();
                nav.PoppedToRoot += (s, e) => Update();
            }
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Android shows each new MainPage on a new navigation model: the modal pages shown over the old one are gone.
            if (sender == app && e.PropertyName == "MainPage")
                ((Lazy<List<Page>>)typeof(NavigationProxy).GetField("_modalStack", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app.NavigationProxy)).Value.Clear();
            if (watched.Contains(e.PropertyName))
                Update();
        }
    }
}
