/*
 * Android launcher activity for the LanviNo app, which also accepts links with the "lanvino"
 * scheme. OnCreate sets global app values, initializes Xamarin.Forms and its plugins, registers
 * the platform services and delegates the shared code uses, and only then loads the shared App.
 * OnNewIntent stores each later intent so that OnResume can read it. OnResume copies "share" and
 * "share_mix" links into GlobleValues.ImportUri before it calls ShareHelper.ImportAsync.
 * Permission results are forwarded to Plugin.Permissions.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Core.Authentication.CloudAuthenticationServices;
using Core.Authentication.Services;
using Core.BLE.Services;
using Core.BLE.Services.Droid;
using Core.Utility;
using Core.Utility.Properties;
using Core.Utility.Services;
using ImageCircle.Forms.Plugin.Droid;
using Plugin.CurrentActivity;
using Plugin.SecureStorage;
using Plugin.Permissions;
using SharedCode.Utility.Droid.Services;
using SharedCode.Utility.Services;
using SharedCode.Utility.Services.Droid;
using SharedCode.Utility.UserDialogs;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Core.DAL.APICloudServices;
using Core.UI.ViewModels.SetupPartnerCodeViewModels;
using FFImageLoading;
using Core.UI.Utility;

namespace LanviNo.Droid
{
    [Activity(Label = "LanviNo",
            Icon = "@drawable/icon",
            Theme = "@style/MyTheme.Splash",
            MainLauncher = true,
            ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
            ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(new[] { Intent.ActionView },
            Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
            DataScheme = "lanvino")]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            GlobleValues.App = AppType.LanviNo;

            // The recents-screen entry uses this launcher bitmap, and its colour string matches
            // the one the status bar gets below.
            var bitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.LanviNoLauncher);
            SetTaskDescription(new ActivityManager.TaskDescription("LanviNo", bitmap,
                Color.ParseColor("#1F5631")));

            // FormsAppCompatActivity reads these layout resources in base.OnCreate, so they have
            // to be set before that call.
            TabLayoutResource = Resource.Layout.TabLayout;
            ToolbarResource = Resource.Layout.Toolbar;

            // This replaces the splash theme named in the Activity attribute before base.OnCreate
            // builds the window.
            SetTheme(Resource.Style.MyTheme);
            base.OnCreate(bundle);
            CrossCurrentActivity.Current.Activity = this;

            // Forms has to be initialized before any renderer Init call or LoadApplication.
            Xamarin.Forms.Forms.Init(this, bundle);
            ImageCircleRenderer.Init();

            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            Window.SetStatusBarColor(Color.ParseColor("#1F5631"));

            var displayMetrics = Resources.DisplayMetrics;

            // Converts pixels to density-independent units. For example, 1080 px at density 3
            // gives (1080 - 0.5) / 3 ≈ 359.83.
            DeviceManager.ScreenSize.Width = (displayMetrics.WidthPixels - 0.5f) / displayMetrics.Density;
            DeviceManager.ScreenSize.Height = (displayMetrics.HeightPixels - 0.5f) / displayMetrics.Density;

            // The lambda hands the dialog implementation this activity whenever it needs one.
            UserDialogs.Instance = new GTUserDialogsImpl(() => this);
            GlobleValues.RootPath = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            ServiceLocator.RegisterService<IBLEServiceManager>(new BLEServiceManager());
            ServiceLocator.RegisterService<IKeyboardHelper>( new KeyboardHelper());
            ServiceLocator.RegisterService<IHttpMessageHandlerFactory>(new HttpMessageHandlerFactory());
            ServiceLocator.RegisterService<IFileManagerHelper>(new FileManagerHelper());
            ServiceLocator.RegisterService<INavigationService>(new ViewNavigationService());
            ServiceLocator.RegisterService<ISettingsService>(new SettingsServiceAndroid());
             // This is the only registration made through SingletonLocator; the others use
             // ServiceLocator.
             SingletonLocator.RegisterObjectAsSingleton<IReceiverManager>(new ReceiverManager());
            ServiceLocator.RegisterService<IAppInfo>(new AppInfo());
            ServiceLocator.RegisterService<ILocalStorage>(new LocalStorage());
            ServiceLocator.RegisterService<ICloudAuthenticationServiceManager>(CloudServiceManager.Current);
            ServiceLocator.RegisterService<IDeviceInformation>(new DeviceInformation());
            Localize.Init();

            // The secure storage password is set to the app name returned by PropertyGenerator.
            SecureStorageImplementation.StoragePassword = PropertyGenerator.GetAppName();


            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
            // One delegator instance supplies every image function assigned to the static
            // ImageCreator and ImageManipulator hooks.
            FuncImageManipulateDelegator funcImageManipulateDelegator = new FuncImageManipulateDelegator();
            ImageCreator.FuncCreateImage = funcImageManipulateDelegator.CreateImage;
            ImageCreator.FuncCreateImageStream = funcImageManipulateDelegator.CreateImageStream;

            ImageManipulator.FuncSquareImage = funcImageManipulateDelegator.SquareImage;
            ImageManipulator.FuncResizeImage = funcImageManipulateDelegator.ResizeImage;
            ImageManipulator.FuncConvertPngToJpeg = funcImageManipulateDelegator.ConvertPngToJpeg;
            EncryptionDelegator encryptionDelegator=new EncryptionDelegator();
            Core.Utility.Encryptor.FuncMD5Encrypt = encryptionDelegator.MD5Encrypt;

            ImageService.Instance.Initialize();
            // This comes last, so every registration and delegate above is in place before the
            // shared App is constructed.
            LoadApplication(new Core.UI.App());
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            // Without this assignment, Intent would still hold the launch intent, and OnResume
            // would miss links that arrive while the activity is running.
            Intent = intent;
        }

        protected override void OnResume()
        {
            base.OnResume();
           
            // If there is no intent or no data, type is null and nothing is imported.
            var type = Intent?.Data?.EncodedAuthority;
            if (type == "share" || type == "share_mix")
            {
                GlobleValues.ImportUri = new Uri(Intent.DataString);
                // Clearing the intent keeps later resumes from importing the same link again.
                Intent = null;
            }

            ShareHelper.ImportAsync();
            GlobleValues.AppStatus = AppStatus.Start;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Plugin.Permissions gets the results here so that its pending permission requests can
            // complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
