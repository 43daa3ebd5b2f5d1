/*
 * Runs LORRIRIA-only tests: the attribute skips them in other brand builds, and the test logs in
 * as manager and checks the master page's menu names and their order.
 */
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Views;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>
    /// A test of a job that only the LORRIRIA brand offers; it runs in the build made with -p:Brand=LORRIRIA.
    /// </summary>
    public sealed class LorririaFactAttribute : FactAttribute
    {
        public LorririaFactAttribute()
        {
            // In any other brand build the test is reported as skipped, not failed.
            if (App.AppCode != AppCodes.LORRIRIA)
                Skip = "runs in the LORRIRIA build (dotnet test -p:Brand=LORRIRIA)";
        }
    }

    public class LorririaTests
    {
        [LorririaFact]
        public async Task LorririaBuild_StartsWithItsOwnMenu()
        {
            await using var app = await TestApp.Start();
            Assert.Contains("logo.png", app.Screen);

            TestApp.LogIn(app, "manager", "manager123");

            // MainPage is read on the app's main thread; the cast to MasterPage throws if logging
            // in has not replaced the start page.
            var menu = app.OnMainThread(() => ((MasterPage)app.App.MainPage).MenuItems.Select(m => m.Name).ToArray());
            Assert.Equal(new[] { "Dashboard", "Electronic Order", "Whiteboard", "Stocktake", "Receive Order", "Recipe Book", "Invoice",
                "Wastage", "Outlet", "About us", "Log out" }, menu);
        }
    }
}
