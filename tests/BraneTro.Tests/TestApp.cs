using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraneTro.Tests
{
    /// <summary>
    /// Starts the app through the platform host, against one web API stand-in shared by the whole
    /// test run (the app reads its server address once per process).
    /// </summary>
    static class TestApp
    {
        static readonly Lazy<StubServer> SharedServer = new Lazy<StubServer>(() => StubServer.StartAsync().GetAwaiter().GetResult());

        public static StubServer Server => SharedServer.Value;

        public static string NewDataFolder() => Directory.CreateTempSubdirectory("branetro-test-").FullName;

        public static Task<HostSession> Start(string dataFolder = null, bool phone = false)
        {
            FreshToaster();
            return HostSession.StartAsync(new HostOptions { ServerUrl = Server.BaseUrl, DataFolder = dataFolder ?? NewDataFolder(), Phone = phone });
        }

        /// <summary>
        /// The app's toast queue is static and outlives a session in this process; a new session starts with it empty
        /// and idle, as a restarted app would, so that its toasts show at once.
        /// </summary>
        static void FreshToaster()
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(Toaster).GetField("IsBusy", flags).SetValue(null, false);
            var queue = typeof(Toaster).GetField("ToastQueue", flags).GetValue(null);
            queue.GetType().GetMethod("Clear").Invoke(queue, null);
        }

        public static async Task<HostSession> LoggedIn(string user = "manager", string password = "manager123", string dataFolder = null)
        {
            var app = await Start(dataFolder);
            LogIn(app, user, password);
            return app;
        }

        /// <summary>
        /// Waits for what the app shows after a delay of its own, such as a toast queued behind another.
        /// </summary>
        public static bool WaitFor(HostSession app, Func<bool> condition, int seconds = 10)
        {
            for (var tries = 0; tries < seconds * 5 && !condition(); tries++)
            {
                System.Threading.Thread.Sleep(200);
                app.Run("screen");
            }
            return condition();
        }

        /// <summary>Whether a toast containing the text shows within the time (the app shows queued toasts 2 s apart).</summary>
        public static bool Toasted(HostSession app, string text, int seconds = 10) =>
            WaitFor(app, () => app.Toasts.Any(t => (t.Description ?? "").Contains(text)), seconds);

        /// <summary>Waits up to 15 s for a toast with exactly the text.</summary>
        public static async Task WaitForToast(HostSession app, string text)
        {
            for (var i = 0; i < 150 && !app.Toasts.Any(t => t.Description == text); i++)
                await Task.Delay(100);
            Assert.Contains(text, app.Toasts.Select(t => t.Description));
        }

        public static string LogIn(HostSession app, string user, string password)
        {
            app.Run($"type UsernameEntry {user}");
            app.Run($"type PasswordEntry {password}");
            return app.Run("tap LoginButton");
        }
    }
}
