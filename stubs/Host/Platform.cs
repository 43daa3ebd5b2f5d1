// Stands in for the phone platform: the main thread, Xamarin.Forms' platform services (timers, ticker,
// sizes, hashes, streams), the device info, the system styles and the services the app asks the platform for.
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using BraneTro.Service.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Platform.Device;

namespace BraneTro.Host
{
    /// <summary>The one main (UI) thread: a work queue that also serves as the app's SynchronizationContext.</summary>
    sealed class MainThread
    {
        public static readonly MainThread Instance = new MainThread();

        readonly BlockingCollection<(Action Work, bool Counts)> _queue = new BlockingCollection<(Action, bool)>();
        readonly Thread _thread;
        int _busy;
        long _lastActivity;

        public HostContext Context = new HostContext();
        public Action<Exception> Error;

        MainThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "Main thread" };
            _thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == _thread;

        /// <summary>Work that does not count keeps no one waiting for idle (timer ticks, animation frames).</summary>
        public void Post(Action work, bool counts = true)
        {
            if (counts)
            {
                Interlocked.Increment(ref _busy);
                Touch();
            }
            _queue.Add((work, counts));
        }

        public void Touch() => Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);

        void Loop()
        {
            foreach (var (work, counts) in _queue.GetConsumingEnumerable())
            {
                SynchronizationContext.SetSynchronizationContext(Context);
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Error?.Invoke(e);
                }
                if (counts)
                {
                    Touch();
                    Interlocked.Decrement(ref _busy);
                }
            }
        }

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        bool IsIdle(int quietMs) =>
            Volatile.Read(ref _busy) == 0 && HttpActivity.Active == 0 && Plugin.Connectivity.Connectivity.Checking == 0 &&
            ThreadPool.PendingWorkItemCount == 0 && Environment.TickCount64 - Interlocked.Read(ref _lastActivity) >= quietMs;

        /// <summary>Waits until no work is queued or running (on the main thread or the thread pool), no HTTP request or reachability check is open and nothing was posted for quietMs.</summary>
        public bool WaitIdle(DateTime deadline, int quietMs = 150)
        {
            while (!IsIdle(quietMs))
            {
                if (DateTime.UtcNow >= deadline)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }

    /// <summary>Brings the app's awaits back to the main thread; a closed session's context drops its work.</summary>
    sealed class HostContext : SynchronizationContext
    {
        public volatile bool Active = true;

        public override void Post(SendOrPostCallback d, object state)
        {
            if (Active)
                MainThread.Instance.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state) => MainThread.Instance.Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>Counts the HTTP requests in flight in this process (System.Net.Http's own meter); a start or end counts as activity.</summary>
    static class HttpActivity
    {
        static long _active;
        static readonly MeterListener Listener = Start();

        public static long Active => Interlocked.Read(ref _active);

        public static void Init() => GC.KeepAlive(Listener);

        static MeterListener Start()
        {
            var listener = new MeterListener
            {
                InstrumentPublished = (instrument, l) =>
                {
                    if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                        l.EnableMeasurementEvents(instrument);
                }
            };
            listener.SetMeasurementEventCallback<long>((i, value, tags, state) =>
            {
                Interlocked.Add(ref _active, value);
                MainThread.Instance.Touch();
            });
            listener.Start();
            return listener;
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        public static readonly PlatformServices Instance = new PlatformServices();
        static readonly HttpClient Http = new HttpClient();
        readonly HashSet<Timer> _timers = new HashSet<Timer>();

        public bool IsInvokeRequired => !MainThread.Instance.IsCurrent;
        /// <summary>
        /// Always Light, whatever theme the host's system uses; on a device this follows the
        /// phone's theme setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        /// <summary>
        /// Matches none of Xamarin.Forms' Device.Android, Device.iOS or Device.UWP constants, so
        /// the app's per-platform branches all fall through to their default.
        /// </summary>
        public string RuntimePlatform => "Host";

        public void BeginInvokeOnMainThread(Action action) => MainThread.Instance.Post(action);
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws, whereas Xamarin.Forms' device platforms return the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on the host");
        /// <summary>
        /// Only records the link in the session's notices; on a device Xamarin.Forms hands it to
        /// the system to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => HostSession.Current?.Notices.Add("opened " + uri);
        /// <summary>
        /// Only sets QuitRequested and leaves the app running, where a device platform would close
        /// it.
        /// </summary>
        public void QuitApplication() { if (HostSession.Current != null) HostSession.Current.QuitRequested = true; }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => Measure.Native(view, widthConstraint, heightConstraint);

        /// <summary>
        /// The sizes are fixed for every element type, and targetElementType and useOldSizes are
        /// ignored, while device platforms pick sizes by element type.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 14,
            NamedSize.Header => 20,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14,
        };

        /// <summary>Runs the callback on the main thread every interval while it returns true and its session is open.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var context = MainThread.Instance.Context;
            Timer timer = null;
            timer = new Timer(_ => MainThread.Instance.Post(() =>
            {
                bool again = false;
                try { again = context.Active && callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else Stop(timer);
                }
            }, counts: false));
            lock (_timers) _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        void Stop(Timer timer)
        {
            lock (_timers) _timers.Remove(timer);
            timer.Dispose();
        }

        public void StopTimers()
        {
            lock (_timers)
            {
                foreach (var timer in _timers) timer.Dispose();
                _timers.Clear();
            }
        }
    }

    /// <summary>Animations finish at once, as on a device with animations switched off.</summary>
    sealed class HostTicker : Ticker
    {
        Timer _timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer() =>
            _timer = new Timer(_ => MainThread.Instance.Post(() => SendSignals(), counts: false), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class HostDeviceInfo : DeviceInfo
    {
        public HostDeviceInfo(Size size)
        {
            // Pixel and scaled sizes are the same because the scaling factor is fixed at 1, unlike
            // a real screen, whose density makes the pixel size larger.
            PixelScreenSize = ScaledScreenSize = size;
            CurrentOrientation = size.Width > size.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize { get; }
        public override Size ScaledScreenSize { get; }
        public override double ScalingFactor => 1;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                resources[key] = style;
            }
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 14);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 17);
            Add(Device.Styles.ListItemDetailTextStyleKey, 12);
            return resources;
        }
    }

    /// <summary>Rough sizes for views that a renderer would measure.</summary>
    static class Measure
    {
        public static SizeRequest Native(VisualElement view, double width, double height)
        {
            double Fit(double want, double limit) => double.IsInfinity(limit) || limit <= 0 ? want : Math.Min(want, limit);
            double Fill(double limit, double fallback) => double.IsInfinity(limit) || limit <= 0 ? fallback : limit;
            Size TextSize(string text, double fontSize, double padW, double padH)
            {
                fontSize = fontSize > 0 ? fontSize : 14;
                var oneLine = (text ?? "").Length * fontSize * 0.55 + padW;
                var w = Fit(Math.Max(oneLine, padW), width);
                var lines = w > 0 ? Math.Max(1, Math.Ceiling(oneLine / w)) : 1;
                return new Size(w, lines * fontSize * 1.3 + padH);
            }
            var size = view switch
            {
                Label l => TextSize(l.Text ?? l.FormattedText?.ToString(), l.FontSize, 0, 0),
                Button b => TextSize(b.Text, b.FontSize, 20, 16),
                Editor => new Size(Fit(200, width), 100),
                InputView or Picker or DatePicker or TimePicker => new Size(Fit(200, width), 40),
                Switch => new Size(50, 30),
                ListView or WebView or Xam.Plugin.WebView.Abstractions.FormsWebView => new Size(Fill(width, 300), Fill(height, 300)),
                _ => new Size(Fit(40, width), Fit(40, height)),
            };
            return new SizeRequest(size, size);
        }
    }

    sealed class HostDevice : IDevice
    {
    }

    sealed class HostNetwork : INetworkConnection
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }

    sealed class HostVersion : IVersionNumber
    {
        public string GetVersionNumber() => typeof(HostVersion).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
    }
}
