// Stands in for Xamarin.Forms.Platform.Android's platform services (what Forms.Init installs): the main-thread queue,
// Device.StartTimer on a virtual clock, named font sizes, hashes, Device.Info, system resources, the animation ticker and an
// isolated storage folder.
namespace StandIns.Host
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public class HeadlessPlatformServices : IPlatformServices
    {
        class Timer
        {
            public TimeSpan Due, Interval;
            public long Order;
            public Func<bool> Callback;
        }

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<Timer> timers = new List<Timer>();
        readonly AutoResetEvent posted = new AutoResetEvent(false);
        long order;

        public HeadlessPlatformServices(string runtimePlatform)
        {
            RuntimePlatform = runtimePlatform;
            MainThreadId = Environment.CurrentManagedThreadId;
        }

        public string RuntimePlatform { get; }
        public int MainThreadId { get; set; }
        public TimeSpan Now { get; private set; }
        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != MainThreadId;
        /// <summary>
        /// This is always Light, whatever theme the host uses, where Android reports the device's
        /// night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Android posts the action to the main looper, but here it only joins a queue and runs
        /// when RunPending drains it.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            lock (gate) queue.Enqueue(action);
            posted.Set();
        }

        public void RunPending()
        {
            while (true)
            {
                Action next;
                lock (gate)
                {
                    if (queue.Count == 0) return;
                    next = queue.Dequeue();
                }
                next();
            }
        }

        public void WaitForPost(int milliseconds) => posted.WaitOne(milliseconds);

        /// <summary>
        /// The timer fires only when AdvanceTime moves the virtual clock past its due time, not
        /// after real time passes as on Android.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate) timers.Add(new Timer { Due = Now + interval, Interval = interval, Order = ++order, Callback = callback });
        }

        public void AdvanceTime(TimeSpan span)
        {
            var end = Now + span;
            RunPending();
            while (true)
            {
                Timer next = null;
                lock (gate)
                {
                    foreach (var t in timers)
                        if (t.Due <= end && (next == null || t.Due < next.Due || (t.Due == next.Due && t.Order < next.Order)))
                            next = t;
                    if (next == null)
                        break;
                    timers.Remove(next);
                    Now = next.Due;
                }
                if (next.Callback())
                    lock (gate)
                    {
                        next.Due += next.Interval;
                        next.Order = ++order;
                        timers.Add(next);
                    }
                RunPending();
            }
            lock (gate) if (end > Now) Now = end;
        }

        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string value) => GetMD5Hash(value);

        public string GetMD5Hash(string input)
        {
            var sb = new StringBuilder();
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(input)))
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Android downloads the URI, but here every call throws.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no network here");
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(StandIn.DataFolder, "isolated"));
        public void OpenUriAction(Uri uri) => StandIn.Record("open uri: " + uri);
        public void QuitApplication() => StandIn.Record("quit application");
        /// <summary>
        /// Every view measures 100 by 20 whatever the constraints, where Android measures the
        /// native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    // The app's isolated storage (UriImageSource keeps its image cache there): a folder.
    class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root) => this.root = root;

        string Full(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    // Animations finish at once (SystemEnabled false) unless HeadlessForms.InstantAnimations is false: then they step
    // 16 ms at a time on the timer clock.
    class HeadlessTicker : Ticker
    {
        int generation;

        public override bool SystemEnabled => !HeadlessForms.InstantAnimations;

        protected override void EnableTimer()
        {
            var g = ++generation;
            Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (g == generation)
                    SendSignals(16);
                return g == generation;
            });
        }

        protected override void DisableTimer() => generation++;
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These fixed sizes describe a 1080 by 1920 pixel screen at scale 3, not the host's
        /// display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class HeadlessSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty, so the Device.Styles keys that Android's provider fills resolve
        /// to no style.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
