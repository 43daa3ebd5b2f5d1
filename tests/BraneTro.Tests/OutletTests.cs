/*
 * Drives the Outlet menu of a logged-in test app through the shared server and local store. Each
 * test opens the outlet tree page, then checks either what was injected into its web view or what
 * a simulated page callback did. The callback is a `web updateOutlet <id>` command, and the test
 * checks the server session's outlet, the stored outlet and the toasts. Outlet 1 is the starting
 * outlet throughout: the tree marks it current, and a refused switch leaves the session on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Service;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace BraneTro.Tests
{
    public class OutletTests
    {
        /// <summary>
        /// Finds the outlet tree's web view among the page's AbsoluteLayout children on the main
        /// thread; Single throws unless the page holds exactly one FormsWebView.
        /// </summary>
        static FormsWebView OutletTree(HostSession app) =>
            app.OnMainThread(() => ((AbsoluteLayout)((ContentPage)app.CurrentPage).Content).Children.OfType<FormsWebView>().Single());

        [Fact]
        public async Task OutletTree_LoadsTheAssetWithEveryOutletAndTheCurrentOne()
        {
            await using var app = await TestApp.LoggedIn();

            app.Run("menu Outlet");

            var tree = OutletTree(app);
            Assert.IsType<NewOutletTree>(app.CurrentPage);
            // The web view's Source is a path relative to the test output directory, so the asset
            // must have been copied there.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, tree.Source)));
            var scripts = app.OnMainThread(() => tree.InjectedScripts.ToList());
            foreach (var outlet in TestApp.Server.Data.Outlets)
                Assert.Contains(scripts, s => s.Contains($"addData({outlet.OutletId},'{outlet.UniqueId}'"));
            Assert.Contains(scripts, s => s.Contains("reload();"));
            // One addData script per server outlet, then reload, then switchOutlet with outlet 1,
            // the session's outlet before any switch.
            Assert.Contains(scripts, s => s.Contains("switchOutlet(1);"));
        }

        [Fact]
        public async Task SwitchOutlet_MovesTheSessionAndTheStoredOutlet_AndTheOrderListFollows()
        {
            await using var app = await TestApp.LoggedIn();
            app.Run("menu Outlet");

            app.Run("web updateOutlet 2");

            // The server session and the local store must both move to outlet 2; checking only one
            // would miss a half-done switch.
            Assert.Equal(2, TestApp.Server.Data.FindSession(LocalData.Token).OutletId);
            Assert.Equal("2", await LocalData.GetCurrentOutletId());
            Assert.Equal("Harbour Street Kitchen", await LocalData.GetOutletName());
            Assert.True(TestApp.WaitFor(app, () => app.Toasts.Any(t => t.Type == "Success" && t.Description == "Switched successfully")));
            app.Run("menu \"Electronic Order\"");
            var orders = TestApp.Server.Data.StockOrders.Where(o => o.OutletId == 2 && !o.IsTemplate).Select(o => o.StockOrderNo).ToList();
            var list = app.OnMainThread(() => ((BraneTro.Views.StockOrderList)app.CurrentPage).Orders.Select(o => o.StockOrderNo).ToList());
            // Both sides are sorted, so only the set of outlet 2's non-template order numbers is
            // compared, not the order the page lists them in.
            Assert.Equal(orders.OrderBy(n => n), list.OrderBy(n => n));
        }

        [Fact]
        public async Task SwitchOutlet_RefusedByTheServer_WarnsWithItsMessage()
        {
            // A user with one outlet has no Outlet item, so the refusal is of an outlet the head office does not hold.
            await using var app = await TestApp.LoggedIn();
            app.Run("menu Outlet");

            app.Run("web updateOutlet 99");

            // The refusal leaves the server session on its starting outlet 1.
            Assert.Equal(1, TestApp.Server.Data.FindSession(LocalData.Token).OutletId);
            Assert.True(TestApp.WaitFor(app, () => app.Toasts.Any(t => t.Type == "Warning" && t.Description == "Outlet '99' is not available to manager.")));
        }
    }
}
