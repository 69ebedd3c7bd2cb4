/*
 * Process-wide state of the app: which app runs, where its files live, and the flags and values
 * that pages and background tasks share. The platform start sets App and RootPath.
 */
namespace Core.Utility
{
    using System;
    using Xamarin.Forms;

    public static class GlobleValues
    {
        public static AppType App { get; set; }

        public static bool IsMockup { get; set; }

        public static AppStatus AppStatus { get; set; }

        public static string RootPath { get; set; }

        public static Page AppRootPage { get; set; }

        public static byte[] SplashScreenLogoBytes { get; set; }

        public static Uri ImportUri { get; set; }

        public static string SelectedProducerUUID { get; set; }

        public static bool LocationForbiddenInThisSession { get; set; }

        public static bool LocationDisableInThisSession { get; set; }

        public static bool BLEDisableInThisSession { get; set; }
    }
}
