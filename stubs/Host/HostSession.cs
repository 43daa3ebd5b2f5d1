// Stands in for the phone platform: one hosted run of the app, from start to close, driven by commands.
// Xamarin.Forms keeps static state, so a process hosts one session at a time: a new one waits for the open one to close.
using BraneTro.Server;
using BraneTro.Service.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Platform.Device;

namespace BraneTro.Host
{
    public sealed class HostOptions
    {
        /// <summary>The app's server; null starts the in-process stand-in (stubs/Server).</summary>
        public string ServerUrl { get; set; }

        /// <summary>Phone idiom (400x700) instead of tablet (1024x768).</summary>
        public bool Phone { get; set; }

        /// <summary>Where PCLStorage keeps the app's files; null is a persistent folder under the user's local app data.</summary>
        public string DataFolder { get; set; }

        /// <summary>The Application class to create with (IDevice, INetworkConnection).</summary>
        public string AppType { get; set; } = "BraneTro.App, BraneTro";

        /// <summary>Creates the app instead of AppType when set.</summary>
        public Func<IDevice, INetworkConnection, Application> CreateApp { get; set; }
    }

    public sealed class HostSession : IAsyncDisposable
    {
        public const string ServerVariable = "BRANETRO_SERVER";
        static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);
        static readonly SemaphoreSlim OneAtATime = new SemaphoreSlim(1, 1);

        readonly object _gate = new object();
        readonly HostContext _context = new HostContext();
        readonly string _previousServer = Environment.GetEnvironmentVariable(ServerVariable);
        Screen _screen;

        internal readonly Dialogs Dialogs = new Dialogs();
        internal readonly List<HostToast> ToastList = new List<HostToast>();
        internal readonly List<Exception> ErrorList = new List<Exception>();
        internal readonly List<string> Notices = new List<string>();

        HostSession(HostOptions options) => Options = options;

        public static HostSession Current { get; private set; }

        public HostOptions Options { get; }
        public StubServer Server { get; private set; }
        public string ServerUrl { get; private set; }
        public string DataFolder { get; private set; }
        public Application App { get; private set; }

        /// <summary>The screen printed after the last command.</summary>
        public string Screen { get; private set; }

        /// <summary>Set by the quit command or by the app calling Application.Quit.</summary>
        public bool QuitRequested { get; internal set; }

        /// <summary>The page on top: the top modal page, else the main page's current detail or page.</summary>
        public Page CurrentPage => OnMainThread(() => _screen.Top());

        public HostDialog Dialog => Dialogs.Open.LastOrDefault();
        public IReadOnlyList<HostDialog> OpenDialogs => Dialogs.Open;
        public IReadOnlyList<HostToast> Toasts { get { lock (ToastList) return ToastList.ToList(); } }

        /// <summary>Exceptions that escaped the app's code on the main thread (a device would have crashed).</summary>
        public IReadOnlyList<Exception> Errors { get { lock (ErrorList) return ErrorList.ToList(); } }

        public T OnMainThread<T>(Func<T> func) => MainThread.Instance.Invoke(func);
        public void OnMainThread(Action action) => MainThread.Instance.Invoke(action);

        public static async Task<HostSession> StartAsync(HostOptions options = null)
        {
            if (!await OneAtATime.WaitAsync(TimeSpan.FromMinutes(2)))
                throw new InvalidOperationException("Another HostSession is still open; dispose it first (Xamarin.Forms allows one app per process).");
            var session = new HostSession(options ?? new HostOptions());
            Current = session;
            try
            {
                await session.Start();
            }
            catch
            {
                await session.DisposeAsync();
                throw;
            }
            return session;
        }

        async Task Start()
        {
            var size = Options.Phone ? new Size(400, 700) : new Size(1024, 768);
            _screen = new Screen(this, size);
            HttpActivity.Init();
            MainThread.Instance.Context = _context;
            MainThread.Instance.Error = ReportError;
            Device.PlatformServices = PlatformServices.Instance;
            Device.SetIdiom(Options.Phone ? TargetIdiom.Phone : TargetIdiom.Tablet);
            Device.Info = new HostDeviceInfo(size);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<Toasts.Forms.Plugin.Abstractions.IToastNotificator>(new ToastNotificator(ToastList));
            DependencyService.RegisterSingleton<IVersionNumber>(new HostVersion());
            Dialogs.SubscribeForms();
            Acr.UserDialogs.UserDialogs.Instance = Dialogs;
            DataFolder = Path.GetFullPath(Options.DataFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BraneTro"));
            Directory.CreateDirectory(DataFolder);
            PCLStorage.FileSystem.Current.LocalStorage = new PCLStorage.Folder(DataFolder);
            ZXing.Mobile.MobileBarcodeScanner.NextCode = null;
            Plugin.Media.CrossMedia.Current.NextPhotoPath = null;
            Com.OneSignal.OneSignal.Current.StartInit("").EndInit();

            if (Options.ServerUrl == null)
            {
                Server = await StubServer.StartAsync("http://127.0.0.1:0");
                ServerUrl = Server.BaseUrl;
            }
            else
                ServerUrl = Options.ServerUrl.TrimEnd('/');
            Environment.SetEnvironmentVariable(ServerVariable, ServerUrl);

            App = MainThread.Instance.Invoke(() =>
            {
                var app = CreateApp();
                app.SendStart();
                return app;
            });
            lock (_gate)
                Screen = Settle(null);
        }

        Application CreateApp()
        {
            IDevice device = new HostDevice();
            INetworkConnection network = new HostNetwork();
            if (Options.CreateApp != null)
                return Options.CreateApp(device, network);
            var type = Type.GetType(Options.AppType)
                ?? throw new InvalidOperationException($"The app class \"{Options.AppType}\" is not in the build (src/App.xaml.cs is still left out of src/BraneTro.csproj?).");
            try
            {
                return (Application)Activator.CreateInstance(type, device, network);
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal void ReportError(Exception error)
        {
            if (error is System.Reflection.TargetInvocationException { InnerException: not null } wrapped)
                error = wrapped.InnerException;
            lock (ErrorList) ErrorList.Add(error);
        }

        /// <summary>Runs one command, waits for the app to settle and returns the screen printed after it.</summary>
        public string Run(string command)
        {
            lock (_gate)
            {
                string error = null;
                MainThread.Instance.Invoke(() =>
                {
                    try { Commands.Execute(this, _screen, command); }
                    catch (CommandError e) { error = e.Message; }
                    catch (Exception e) { ReportError(e); }
                });
                return Screen = Settle(error);
            }
        }

        /// <summary>Waits for the main thread to be idle, plays the page lifecycle until nothing changes, then prints.</summary>
        string Settle(string error)
        {
            var deadline = DateTime.UtcNow + Bound;
            for (var round = 0; round < 20; round++)
            {
                MainThread.Instance.WaitIdle(deadline);
                if (!MainThread.Instance.Invoke(() => _screen.Update()) || DateTime.UtcNow >= deadline)
                    break;
            }
            return MainThread.Instance.Invoke(() => _screen.Render(error));
        }

        DateTime ToastsShownUntil() { lock (ToastList) return ToastList.Select(t => t.Until).DefaultIfEmpty().Max(); }

        public async ValueTask DisposeAsync()
        {
            if (Current != this)
                return;
            try
            {
                if (App != null)
                {
                    MainThread.Instance.Invoke(() =>
                    {
                        foreach (var page in _screen.Visible.Reverse())
                            ((IPageController)page).SendDisappearing();
                        App.SendSleep();
                    });
                    MainThread.Instance.WaitIdle(DateTime.UtcNow + TimeSpan.FromSeconds(2));
                    // The app lives on while a toast is still shown, so its toast queue's timers end as on a device.
                    for (TimeSpan left; (left = ToastsShownUntil() - DateTime.UtcNow) > TimeSpan.Zero;)
                        await Task.Delay(left);
                }
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            finally
            {
                _context.Active = false;
                PlatformServices.Instance.StopTimers();
                MainThread.Instance.Invoke(() => { if (Application.Current == App) Application.Current = null; });
                Acr.UserDialogs.UserDialogs.Instance = null;
                if (Server != null)
                    await Server.DisposeAsync();
                Environment.SetEnvironmentVariable(ServerVariable, _previousServer);
                Current = null;
                OneAtATime.Release();
            }
        }
    }
}
