/*
 * Drives the app's shell through a hosted session against the shared test server: start-up with
 * and without a stored token, log-in success and refusal, the side menu and its pages, the
 * dashboard's web page, the About mail, log-out and an expired session. Each test opens its own
 * session with `await using`, so it is disposed at the end. The session-expiry test changes the
 * server's token lifetime and restores it in a finally block.
 */
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BraneTro.Service;
using BraneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace BraneTro.Tests
{
    public class ShellTests
    {
        /// <summary>
        /// Reads the menu on the main thread, because the MainPage must be a MasterPage there; the
        /// cast throws on any other page.
        /// </summary>
        static string[] MenuNames(BraneTro.Host.HostSession app) =>
            app.OnMainThread(() => ((MasterPage)app.App.MainPage).MenuItems.Select(m => m.Name).ToArray());

        [Fact]
        public async Task Start_WithNoToken_ShowsTheLogInPageInTheBrand()
        {
            // No data folder is passed, so no stored token exists and start-up must stop at the
            // log-in page.
            await using var app = await TestApp.Start();

            Assert.IsType<LoginPage>(app.CurrentPage);
            Assert.Contains("login_bg_DTP.png", app.Screen);
            Assert.Contains("logo_DTP.png", app.Screen);
        }

        [Fact]
        public async Task LogIn_OpensTheDashboardWithTheDtpMenu()
        {
            await using var app = await TestApp.LoggedIn();

            Assert.IsType<Dashboard>(app.CurrentPage);
            Assert.Equal(new[] { "Dashboard", "Electronic Order", "Receive Order", "Invoice", "Outlet", "About us", "Log out" }, MenuNames(app));
        }

        [Fact]
        public async Task LogIn_RefusedByTheServer_ShowsItsMessageOnThePage()
        {
            await using var app = await TestApp.Start();

            // The password is wrong for this user, so the server refuses it, the page stays and no
            // token may be stored.
            var screen = TestApp.LogIn(app, "manager", "wrong");

            Assert.IsType<LoginPage>(app.CurrentPage);
            Assert.Contains("The user name or password is incorrect.", screen);
            Assert.Null(await LocalData.GetToken());
        }

        [Fact]
        public async Task StartAgain_WithAStoredToken_GoesStraightToTheDashboardWithItsDataLoaded()
        {
            var data = TestApp.NewDataFolder();
            // Logs in with this folder and disposes the session so the token stays stored; a
            // second Start on the same folder then acts as a restart.
            await (await TestApp.LoggedIn(dataFolder: data)).DisposeAsync();
            // App.Features is static and outlives the first session; clearing it means the
            // Contains check below only passes if the restart reloads it.
            App.Features.Clear();

            await using var app = await TestApp.Start(data);

            Assert.IsType<Dashboard>(app.CurrentPage);
            Assert.Contains("pnl_Stocktake", App.Features);
            Assert.NotEmpty(await MeasurementManager.Instance.GetAsList());
            Assert.False(App.SingleOutlet);
            Assert.Contains("Outlet", MenuNames(app));
        }

        [Fact]
        public async Task LogIn_WithOneOutlet_LeavesOutletOutOfTheMenu()
        {
            // This user has one outlet, so App.SingleOutlet holds and the Outlet entry is left out
            // of the menu.
            await using var app = await TestApp.LoggedIn("chef", "chef123");

            Assert.DoesNotContain("Outlet", app.Run("menu"));
        }

        [Fact]
        public async Task SideMenu_EachItemOpensItsPage()
        {
            await using var app = await TestApp.LoggedIn();

            // The tour ends with Dashboard, which also proves the menu can return to the first
            // page after visiting all the others.
            foreach (var (item, page) in new[] { ("Electronic Order", typeof(StockOrderList)), ("Receive Order", typeof(StockReceiveList)),
                ("Invoice", typeof(PurchaseInvoiceList)), ("Outlet", typeof(NewOutletTree)), ("About us", typeof(AboutPage)), ("Dashboard", typeof(Dashboard)) })
            {
                app.Run($"menu \"{item}\"");
                Assert.IsType(page, app.CurrentPage);
            }
            Assert.Empty(app.Errors);
        }

        [Fact]
        public async Task Dashboard_ShowsTheServersPageForTheUser()
        {
            await using var app = await TestApp.LoggedIn();

            // Unwraps the dashboard page as ContentPage → WebView → UrlWebViewSource; any other
            // layout makes a cast throw.
            var source = app.OnMainThread(() => ((UrlWebViewSource)((WebView)((ContentPage)app.CurrentPage).Content).Source).Url);

            Assert.Equal(WebEndpoint.DashboardURL + LocalData.Token, source);
            // Fetching the URL shows the token is accepted by the server and selects the logged-in
            // user's name.
            Assert.Contains("Maria Rossi", await new HttpClient().GetStringAsync(source));
        }

        [Fact]
        public async Task About_ShowsTheVersionAndSendsTheAnalyticsMail()
        {
            await using var app = await TestApp.LoggedIn();
            // Only mails sent after this count are searched, since earlier tests on the same
            // server also send mails.
            var mails = TestApp.Server.Data.Mails.Count;

            var screen = app.Run("menu \"About us\"");

            Assert.Contains("Version: 1.0.0", screen);
            Assert.Contains(TestApp.Server.Data.Mails.Skip(mails), m => m.Subject == "BraneTro Analytics Data");
        }

        [Fact]
        public async Task LogOut_EndsOnTheLogInPageWithoutTheToken()
        {
            await using var app = await TestApp.LoggedIn();

            app.Run("menu \"Log out\"");

            Assert.IsType<LoginPage>(app.CurrentPage);
            Assert.Null(await LocalData.GetToken());
        }

        [Fact]
        public async Task SessionExpired_AsksToLogInAgain_AndCancelGoesToTheLogInPage()
        {
            await using var app = await TestApp.LoggedIn();
            var lifetime = TestApp.Server.Data.TokenLifetime;
            try
            {
                // A zero lifetime expires the token at once, so the next server call asks for a
                // new log-in.
                TestApp.Server.Data.TokenLifetime = System.TimeSpan.Zero;
                app.Run("menu \"Electronic Order\"");
                Assert.Equal("login", app.Dialog?.Kind);

                // The lifetime is restored before answering so that the token issued by this new
                // log-in stays valid.
                TestApp.Server.Data.TokenLifetime = lifetime;
                app.Run("answer ok manager manager123");
                Assert.Null(app.Dialog);
                Assert.IsType<MasterPage>(app.App.MainPage);
                Assert.NotNull(TestApp.Server.Data.FindSession(LocalData.Token));

                // Expires the token again to check the cancel path, which must drop the token and
                // leave the log-in page showing.
                TestApp.Server.Data.TokenLifetime = System.TimeSpan.Zero;
                app.Run("menu \"Receive Order\"");
                app.Run("answer cancel");
                Assert.IsType<LoginPage>(app.CurrentPage);
                Assert.Null(await LocalData.GetToken());
            }
            finally
            {
                // The server data is shared by all tests, so the lifetime is restored even when an
                // assertion fails.
                TestApp.Server.Data.TokenLifetime = lifetime;
            }
        }
    }
}
