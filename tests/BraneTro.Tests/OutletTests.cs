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
        static FormsWebView OutletTree(HostSession app) =>
            app.OnMainThread(() => ((AbsoluteLayout)((ContentPage)app.CurrentPage).Content).Children.OfType<FormsWebView>().Single());

        [Fact]
        public async Task OutletTree_LoadsTheAssetWithEveryOutletAndTheCurrentOne()
        {
            await using var app = await TestApp.LoggedIn();

            app.Run("menu Outlet");

            var tree = OutletTree(app);
            Assert.IsType<NewOutletTree>(app.CurrentPage);
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, tree.Source)));
            var scripts = app.OnMainThread(() => tree.InjectedScripts.ToList());
            foreach (var outlet in TestApp.Server.Data.Outlets)
                Assert.Contains(scripts, s => s.Contains($"addData({outlet.OutletId},'{outlet.UniqueId}'"));
            Assert.Contains(scripts, s => s.Contains("reload();"));
            Assert.Contains(scripts, s => s.Contains("switchOutlet(1);"));
        }

        [Fact]
        public async Task SwitchOutlet_MovesTheSessionAndTheStoredOutlet()
        {
            await using var app = await TestApp.LoggedIn();
            app.Run("menu Outlet");

            app.Run("web updateOutlet 3");

            Assert.Equal(3, TestApp.Server.Data.FindSession(LocalData.Token).OutletId);
            Assert.Equal("3", await LocalData.GetCurrentOutletId());
            Assert.Equal("Market Lane Cafe", await LocalData.GetOutletName());
            Assert.True(TestApp.WaitFor(app, () => app.Toasts.Any(t => t.Type == "Success" && t.Description == "Switched successfully")));
        }

        [Fact]
        public async Task SwitchOutlet_RefusedByTheServer_WarnsWithItsMessage()
        {
            await using var app = await TestApp.LoggedIn("chef", "chef123");
            app.Run("menu Outlet");

            app.Run("web updateOutlet 3");

            Assert.Equal(2, TestApp.Server.Data.FindSession(LocalData.Token).OutletId);
            Assert.True(TestApp.WaitFor(app, () => app.Toasts.Any(t => t.Type == "Warning" && t.Description == "Outlet '3' is not available to chef.")));
        }
    }
}
