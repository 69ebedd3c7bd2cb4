/*
 * The head of the app on this machine: does what MainActivity.OnCreate and OnResume do, in the same order, with
 * this machine's classes (the headless Forms platform and the stand-ins of the Android-bound services), loads the
 * Application and runs its main loop in real time until stopped. Tests start the app through Start as well.
 *
 * Options: --data <folder> (default ./data), --env <Production|Testing|Development|Local>, --server <address of
 * the Local environment's server>, --app <Application class to load instead, e.g. Core.Utility.App>, --sensors <JSON
 * file of the simulated BLE sensors (default: sensors.json beside the program)>, and a lanvino://share/<uuid> or
 * lanvino://share_mix/<uuid> link to import.
 */
namespace LanviNo.Headless
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Core.Authentication.CloudAuthenticationServices;
    using Core.Authentication.Services;
    using Core.BLE.Services;
    using Core.DAL.APICloudServices;
    using Core.UI.Utility;
    using Core.Utility;
    using Core.Utility.Properties;
    using Core.Utility.Services;
    using Realms;
    using SharedCode.Utility.Services;
    using StandIns;
    using StandIns.Host;
    using Xamarin.Forms;

    public class HeadOptions
    {
        public string DataFolder { get; set; } = "data";

        public string Environment { get; set; }

        public string ServerAddress { get; set; }

        public string AppClass { get; set; }

        public string Sensors { get; set; } = Path.Combine(AppContext.BaseDirectory, "sensors.json");

        public string Link { get; set; }

        public static HeadOptions Parse(string[] args)
        {
            var options = new HeadOptions();
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": options.DataFolder = args[++i]; break;
                    case "--env": options.Environment = args[++i]; break;
                    case "--server": options.ServerAddress = args[++i]; break;
                    case "--app": options.AppClass = args[++i]; break;
                    case "--sensors": options.Sensors = args[++i]; break;
                    default: options.Link = args[i]; break;
                }
            }
            return options;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Cancel(); };
            Start(HeadOptions.Parse(args));
            HeadlessForms.RunForever(stop.Token);
            return 0;
        }

        /// <summary>
        /// Starts the app: OnCreate's sequence, LoadApplication, then OnResume's. Returns the loaded Application.
        /// </summary>
        public static Application Start(HeadOptions options)
        {
            var dataFolder = Path.GetFullPath(options.DataFolder);
            Directory.CreateDirectory(dataFolder);
            StandIn.DataFolder = dataFolder;

            GlobleValues.App = AppType.LanviNo;
            HeadlessForms.Init("Android", Path.Combine(dataFolder, "properties.xml"));

            DeviceManager.ScreenSize.Width = 360;
            DeviceManager.ScreenSize.Height = 640;

            GlobleValues.RootPath = dataFolder;
            ServiceLocator.RegisterService<IBLEServiceManager>(SimulatedBle.FromFile(options.Sensors));
            RealmConfigurationBase.DefaultDirectory = dataFolder;
            ServiceLocator.RegisterService<IKeyboardHelper>(new KeyBoardHelperMock());
            ServiceLocator.RegisterService<IHttpMessageHandlerFactory>(new HttpMessageHandlerFactory());
            ServiceLocator.RegisterService<IFileManagerHelper>(new FileManagerHelper());
            ServiceLocator.RegisterService<INavigationService>(new ViewNavigationService());
            ServiceLocator.RegisterService<ISettingsService>(new SettingsService());
            SingletonLocator.RegisterObjectAsSingleton<IReceiverManager>(new ReceiverManager());
            ServiceLocator.RegisterService<IAppInfo>(new AppInfo());
            ServiceLocator.RegisterService<ILocalStorage>(new FileLocalStorage(dataFolder));
            // The maintenance menu of the About page writes these; they are the stored settings the app starts with.
            if (options.ServerAddress != null)
                AppProperties.Instance().LocalApiBaseUrl = options.ServerAddress;
            if (options.Environment != null)
                AppProperties.Instance().Environment = options.Environment;
            ServiceLocator.RegisterService<ICloudAuthenticationServiceManager>(CloudServiceManager.Current);
            ServiceLocator.RegisterService<IDeviceInformation>(new DeviceInformation());
            Localize.Init();

            var images = new ImageStandIns();
            ImageCreator.FuncCreateImage = images.CreateImage;
            ImageCreator.FuncCreateImageStream = images.CreateImageStream;
            ImageManipulator.FuncSquareImage = images.SquareImage;
            ImageManipulator.FuncResizeImage = images.ResizeImage;
            ImageManipulator.FuncConvertPngToJpeg = images.ConvertPngToJpeg;
            Encryptor.FuncMD5Encrypt = new EncryptionDelegator().MD5Encrypt;

            var app = (Application)Activator.CreateInstance(FindType(options.AppClass ?? "Core.UI.App"));
            HeadlessForms.Start(app);

            if (options.Link != null)
            {
                var type = new Uri(options.Link).Authority;
                if (type == "share" || type == "share_mix")
                    GlobleValues.ImportUri = new Uri(options.Link);
            }
            ShareHelper.ImportAsync();
            GlobleValues.AppStatus = AppStatus.Start;
            return app;
        }

        static Type FindType(string name)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Concat(Directory.GetFiles(AppContext.BaseDirectory, "Core.*.dll").Select(System.Reflection.Assembly.LoadFrom));
            return assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                ?? throw new ArgumentException("No Application class " + name);
        }
    }
}
