/*
 * Checks the whiteboard opened from the side menu by a chef logged in on a phone. The web view's
 * source must carry the Phone agent, no date and the chef's own session token. The page for today
 * shows the ads but no orders.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>The whiteboard from the side menu: only the LORRIRIA brand has it there (every brand has it in the order list's toolbar).</summary>
    public class WhiteboardLorririaTests
    {
        [LorririaFact]
        public async Task Whiteboard_FromTheMenu_OnAPhone_ShowsTodaysWhiteboardOfTheUsersOwnOutlet()
        {
            // An order for today at outlet 1, used only to show that it stays off the chef's page.
            var headOffice = WhiteboardTests.Arrange(DateTime.Today, (10, 4));
            await using var app = await TestApp.Start(phone: true);
            TestApp.LogIn(app, "chef", "chef123");

            app.Run("menu Whiteboard");

            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            var source = Regex.Match(WhiteboardTests.Source(app), @"^(.*)/stockorder/Getwhiteboard/\?ctbagent=Phone&date=&token=(.+)$");
            Assert.Equal(TestApp.Server.BaseUrl, source.Groups[1].Value);
            Assert.Equal("chef", TestApp.Server.Data.FindSession(source.Groups[2].Value)?.User.UserName);
            var html = await WhiteboardTests.Page(app);
            Assert.Contains($"<h1>Whiteboard {DateTime.Today:dd/MM/yyyy}</h1>", html);
            Assert.Contains("window.agent = \"Phone\";", html);
            Assert.Contains("No orders on the whiteboard for this date.", html);
            Assert.DoesNotContain(headOffice.StockOrderNo, html);
            Assert.Contains("<h3>Cold Chain Monitor</h3>", html);
        }
    }
}
