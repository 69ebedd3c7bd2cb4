/*
 * Reports the installed package's version name, looked up from the package manager each time
 * AppVersion is read.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Core.Utility;
using Xamarin.Forms;

namespace SharedCode.Utility.Services.Droid
{
    public class AppInfo : IAppInfo
    {
        public AppInfo()
        {
        }

        public string AppVersion
        {
            get
            {
                Context context = Android.App.Application.Context;
                PackageInfo packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                // A trailing space is appended, so version name 1.2 comes back as "1.2 ".
                return $"{packageInfo.VersionName} ";
            }
        }
    }
}
