// Stands in for Forms.Init and the Android activity that shows the app (LoadApplication, OnStart) and runs its main
// loop: installs the headless platform, starts the app, and pumps the main-thread queue and the timer clock.
namespace StandIns.Host
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public static class HeadlessForms
    {
        class MainThreadContext : SynchronizationContext
        {
            readonly HeadlessPlatformServices services;
            public MainThreadContext(HeadlessPlatformServices services) => this.services = services;
            public override void Post(SendOrPostCallback d, object state) => services.BeginInvokeOnMainThread(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static HeadlessPlatformServices services;
        static MainThreadContext context;
        static ScreenEmulator screen;

        public static event Action<Page> PageAppeared;

        public static bool InstantAnimations { get; set; } = true;

        public static Page VisiblePage => screen?.VisiblePage;

        public static void Init(string runtimePlatform = "Android", string propertiesFile = null)
        {
            screen?.Stop();
            screen = null;
            PageAppeared = null;
            services = new HeadlessPlatformServices(runtimePlatform);
            context = new MainThreadContext(services);
            // The headless services replace Android's, so nothing runs on a looper: posted work
            // and Device.StartTimer callbacks wait until RunPending, AdvanceTime, RunUntil or Run
            // pumps them on the calling thread.
            Device.PlatformServices = services;
            Device.Info = new HeadlessDeviceInfo();
            Ticker.SetDefault(new HeadlessTicker());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HeadlessSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new HeadlessProperties(propertiesFile));
            HeadlessDialogs.Install();
        }

        public static void Start(Application app)
        {
            OnMainThread(() =>
            {
                if (Application.Current != app)
                    Application.Current = app;
                screen?.Stop();
                screen = new ScreenEmulator(app);
                // Only SendStart is sent here, while the Android activity also sends resume and
                // sleep as its lifecycle moves.
                app.SendStart();
                screen.Update();
                return true;
            });
        }

        public static void RunPending() => OnMainThread(() => { services.RunPending(); return true; });

        public static void AdvanceTime(TimeSpan span) => OnMainThread(() => { services.AdvanceTime(span); return true; });

        public static bool RunUntil(Func<bool> condition, TimeSpan timeout, bool realTime = false)
        {
            return OnMainThread(() =>
            {
                var watch = Stopwatch.StartNew();
                var last = TimeSpan.Zero;
                while (true)
                {
                    services.RunPending();
                    if (realTime)
                    {
                        var now = watch.Elapsed;
                        services.AdvanceTime(now - last);
                        last = now;
                    }
                    if (condition())
                        return true;
                    if (watch.Elapsed >= timeout)
                        return false;
                    services.WaitForPost(10);
                }
            });
        }

        public static void RunForever(CancellationToken token) => RunUntil(() => token.IsCancellationRequested, TimeSpan.MaxValue, true);

        public static void Run(Func<Task> body) => Run(async () => { await body(); return true; });

        public static T Run<T>(Func<Task<T>> body)
        {
            return OnMainThread(() =>
            {
                var task = body();
                while (!task.IsCompleted)
                {
                    services.RunPending();
                    if (!task.IsCompleted)
                        services.WaitForPost(10);
                }
                return task.GetAwaiter().GetResult();
            });
        }

        internal static void OnPageAppeared(Page page) => PageAppeared?.Invoke(page);

        static T OnMainThread<T>(Func<T> body)
        {
            var previous = SynchronizationContext.Current;
            services.MainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                return body();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}
