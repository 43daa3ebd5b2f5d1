/*
 * Drives the Wastage screens of a logged-in manager through the host's text commands, and checks
 * both what the screen shows and what the shared test server stores. Each test seeds its own
 * record straight into the server's store with AddRecord. A unique description lets its row be
 * found by text among records left by earlier tests. The helpers parse the host's screen text:
 * Number and Enter find and tap numbered elements such as calculator keys, Row, RowOf and Total
 * read list rows and the total label, and Toasted polls for toasts. Server-side values such as a
 * record's IsActive or the session's outlet are changed mid-test to make the server refuse a
 * request, then set back.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using BraneTro.Service;
using BraneTro.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>Wastage (LORRIRIA menu): the list, deleting, new records, editing lines, adding stock and recipe lines, saving.</summary>
    public class WastageLorririaTests
    {
        /// <summary>
        /// The store of the one server shared by every test in the run, so records added here stay
        /// visible to later tests.
        /// </summary>
        static ServerData Data => TestApp.Server.Data;

        /// <summary>
        /// Formats with the current culture's currency format, the same way the amounts on the
        /// screen are compared, so expected amounts match whatever the culture.
        /// </summary>
        static string C(double value) => string.Format("{0:C}", value);

        /// <summary>
        /// Logs in with TestApp's default manager account and opens Wastage from the side menu; the
        /// caller disposes the returned session.
        /// </summary>
        static async Task<HostSession> OpenWastage()
        {
            var app = await TestApp.LoggedIn();
            app.Run("menu Wastage");
            return app;
        }

        // A record of the manager's outlet, stored as the server would; the newest, so the list's first row.
        static WastageRecord AddRecord(string description, params (int StockSupplierId, int RecipeId, double Quantity, double Cost)[] lines)
        {
            // Held while the largest ids are read and the record is added, so no other holder of
            // the same lock can take the same ids in between.
            lock (Data.WastageRecords)
            {
                // Max throws on an empty sequence, so the store must already hold at least one
                // record with a detail; new detail ids continue from the largest, e.g. 57 gives 58
                // and 59 for two lines.
                var detailId = Data.WastageRecords.SelectMany(r => r.Details).Max(d => d.WastageRecordDetailId);
                // Lines take the tuple order StockSupplierId, RecipeId, Quantity, Cost, and the
                // tests pass -1 for whichever id a line doesn't use. Cost is per unit: a line of 2
                // at 4.5 shows and totals as 9.
                var record = new WastageRecord
                {
                    WastageRecordId = Data.WastageRecords.Max(r => r.WastageRecordId) + 1,
                    WastageRecordDescription = description,
                    OutletId = 1,
                    Details = lines.Select(l => new WastageRecordDetail
                    {
                        WastageRecordDetailId = ++detailId, StockSupplierId = l.StockSupplierId, RecipeId = l.RecipeId,
                        Quantity = l.Quantity, Cost = l.Cost, RecordDate = new DateTime(2025, 3, 31), Reason = "", PeopleInvolved = "",
                    }).ToList(),
                };
                Data.WastageRecords.Add(record);
                return record;
            }
        }

        static int Number(HostSession app, string line)
        {
            // Element numbers are what tap and date commands address: a screen line "#12 [Button]
            // 3" gives 12 for "[Button] 3". The pattern is anchored at both ends of a line, so the
            // text must be the whole rest of it, and the first such line is used.
            var match = Regex.Match(app.Screen, @"^#(\d+) " + Regex.Escape(line) + "$", RegexOptions.Multiline);
            // Fails with the whole screen in the message, so a missing element shows what was
            // there instead.
            Assert.True(match.Success, $"no \"{line}\" on the screen:\n{app.Screen}");
            return int.Parse(match.Groups[1].Value);
        }

        // The calculator's keypad: clears, then keys the digits in.
        static void Enter(HostSession app, string digits)
        {
            // For "3.." this taps C, 3, the point and the point again, looking each key's number
            // up afresh on the current screen.
            foreach (var key in "C" + digits)
                app.Run($"tap #{Number(app, "[Button] " + key)}");
        }

        // The field's row is a label, its value and a blank button over both.
        static void Select(HostSession app, string field) => app.Run($"tap #{Number(app, "[Label] " + field) + 2}");

        /// <summary>
        /// Returns the text of list row n, counted from 1 as the screen prints it, without the
        /// trailing {Delete} action marker. It gives an empty string when the row isn't on screen,
        /// which the callers' equality asserts then report.
        /// </summary>
        static string Row(HostSession app, int row) =>
            Regex.Match(app.Screen, $@"^    {row}\. (.*?)( \{{Delete\}})?$", RegexOptions.Multiline).Groups[1].Value;

        /// <summary>
        /// Finds the row whose text starts with the given text followed by a column separator and
        /// returns its 1-based number; int.Parse throws FormatException when no row matches.
        /// </summary>
        static int RowOf(HostSession app, string text) =>
            int.Parse(Regex.Match(app.Screen, $@"^    (\d+)\. {Regex.Escape(text)} \|", RegexOptions.Multiline).Groups[1].Value);

        // Toasts show one at a time, two seconds apart, so one may come a little after the screen settles.
        static async Task Toasted(HostSession app, string type, string text)
        {
            // Polls up to 50 times 100 ms, about five seconds, for a toast with both the type and
            // the exact text, then asserts so a miss fails the test.
            for (var i = 0; i < 50 && !app.Toasts.Any(t => t.Type == type && t.Description == text); i++)
                await Task.Delay(100);
            Assert.Contains(app.Toasts, t => t.Type == type && t.Description == text);
        }

        /// <summary>
        /// The amount is the label on the line after the TOTAL: label; \r? accepts either line
        /// ending.
        /// </summary>
        static string Total(HostSession app) => Regex.Match(app.Screen, @"\[Label\] TOTAL:\r?\n#\d+ \[Label\] (.*)").Groups[1].Value.Trim();

        [LorririaFact]
        public async Task List_ShowsPagesOf20WithDescriptionOutletAndTotal()
        {
            await using var app = await OpenWastage();
            // Compared by index: records[0] to row 1 and records[20] to row 21, the newest first.
            var records = Data.WastageRecordsFor(1);

            Assert.IsType<WastageList>(app.CurrentPage);
            Assert.Contains("[List Name=\"TheList\"] 20 rows", app.Screen);
            Assert.Equal($"{records[0].WastageRecordDescription} | {Data.FindOutlet(records[0].OutletId).OutletName} | {C(ServerData.WastageTotal(records[0]))}", Row(app, 1));

            // Scrolling to the end loads the next page of 20, so the list holds up to 40 rows;
            // Math.Min covers an outlet with fewer records, though row 21 needs at least 21.
            app.Run("scroll end");
            Assert.Contains($"[List Name=\"TheList\"] {Math.Min(records.Count, 40)} rows", app.Screen);
            Assert.Equal($"{records[20].WastageRecordDescription} | {Data.FindOutlet(records[20].OutletId).OutletName} | {C(ServerData.WastageTotal(records[20]))}", Row(app, 21));
        }

        [LorririaFact]
        public async Task Delete_SavesTheRecordInactiveAndDropsItsRow()
        {
            var record = AddRecord("Delete me " + Guid.NewGuid().ToString("N")[..6], (1, -1, 2, 4.5));
            await using var app = await OpenWastage();

            // With the record already inactive on the server, the delete is refused with an error
            // toast naming its id, and the row stays.
            record.IsActive = false;
            app.Run($"action {RowOf(app, record.WastageRecordDescription)} Delete");
            await Toasted(app, "Error", $"Wastage record {record.WastageRecordId} has been deleted.");
            Assert.Contains(record.WastageRecordDescription, app.Screen);

            // Active again, the same delete goes through: the row disappears, and the server keeps
            // the record inactive, so WastageRecordsFor no longer returns it.
            record.IsActive = true;
            app.Run($"action {RowOf(app, record.WastageRecordDescription)} Delete");

            Assert.DoesNotContain(record.WastageRecordDescription, app.Screen);
            await Toasted(app, "Success", "Wastage record deleted successfully");
            Assert.False(record.IsActive);
            Assert.DoesNotContain(record, Data.WastageRecordsFor(1));
        }

        [LorririaFact]
        public async Task New_RefusesABlankDescription_ThenOpensTheNewRecord()
        {
            await using var app = await OpenWastage();

            app.Run("tap New");
            // A description of only spaces counts as blank, so the app stays on the list and
            // warns.
            app.Run("answer Okay \"   \"");
            Assert.IsType<WastageList>(app.CurrentPage);
            await Toasted(app, "Warning", "Wastage must have a description.");

            app.Run("tap New");
            // A real description opens an empty detail page titled with it and a total of zero.
            app.Run("answer Okay Walk-in freezer");
            Assert.IsType<WastageDetail>(app.CurrentPage);
            Assert.Contains("== WastageDetail \"Walk-in freezer\" ==", app.Screen);
            Assert.Contains("[List Name=\"TheList\"] 0 rows", app.Screen);
            Assert.Equal(C(0), Total(app));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task EditLines_WithTheCalculator_TheTotalFollows_AndDeleteLowersIt()
        {
            var record = AddRecord("Edit lines " + Guid.NewGuid().ToString("N")[..6], (2, -1, 1, 18), (-1, 101, 2, 4.25));
            record.Details[0].Reason = "Dropped";
            await using var app = await OpenWastage();
            app.Run($"row \"{record.WastageRecordDescription}\"");
            Assert.Equal(C(26.5), Total(app));
            Assert.Equal($"31/03/25 | Onions, Brown | Dropped | 1.00 | {C(18)}", Row(app, 1));

            // Opens the line editor on the first line, which names the stock item with its unit.
            app.Run("row 1");
            Assert.Contains("[Label] Onions, Brown (1 Kilogram)", app.Screen);
            // A second point is refused, and the quantity keeps its last good value.
            Enter(app, "3..");
            await Toasted(app, "Warning", "Value is invalid");
            // The cost label confirms the kept quantity: 3 × 18 = 54.
            Assert.Contains("[Label] " + C(54), app.Screen);

            app.Run("tap Next");
            Assert.Equal($"31/03/25 | Onions, Brown | Dropped | 3.00 | {C(54)}", Row(app, 1));
            Assert.Equal(C(62.5), Total(app));
            Assert.Contains("[Label] Tomato Sauce (250 Gram)", app.Screen);
            Select(app, "Qty by Measurement");
            // Entering 1000 by measurement on a 250-gram portion gives 1000 / 250 = 4 by unit.
            Enter(app, "1000");
            Assert.Matches(@"\[Label\] Qty by Unit\r?\n#\d+ \[Label\] 4\r?\n", app.Screen);
            // Changes the line's date through its date picker, found by its current value.
            app.Run($"date #{Number(app, "[DatePicker] 2025-03-31")} 2025-04-02");

            app.Run("tap Previous");
            Assert.Equal($"02/04/25 | Tomato Sauce | + Add a reason | 4.00 | {C(17)}", Row(app, 2));
            Assert.Contains("[Label] Onions, Brown (1 Kilogram)", app.Screen);
            app.Run("tap Finish");
            Assert.Equal(C(71), Total(app));
            Assert.DoesNotContain("[Button] Finish", app.Screen);

            // The reason of row 2 is edited in the list itself: tapping its placeholder gives a
            // Reason entry in that row.
            app.Run("in 2 tap \"+ Add a reason\"");
            app.Run("in 2 type Reason Burnt pot");
            Assert.Equal($"02/04/25 | Tomato Sauce | Burnt pot | 4.00 | {C(17)}", Row(app, 2));

            app.Run("action 1 Delete");
            Assert.Contains("[List Name=\"TheList\"] 1 row", app.Screen);
            Assert.Equal(C(17), Total(app));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task AddStock_FromTheStockList_BecomesALineAndLeavesTheList()
        {
            // The record starts at 2 × 4.5 = 9.
            var record = AddRecord("Add stock " + Guid.NewGuid().ToString("N")[..6], (1, -1, 2, 4.5));
            await using var app = await OpenWastage();
            app.Run($"row \"{record.WastageRecordDescription}\"");

            // Add asks for stock or recipe; Stock opens the stock list.
            app.Run("tap Add");
            app.Run("answer Stock");
            Assert.IsType<StockList>(app.CurrentPage);
            app.Run("pick SupplierPicker \"Fresh Fields Produce\"");
            app.Run("row \"Onions, Brown\"");
            // After Finish the item just added is no longer offered in the list, while other items
            // of the same supplier still are.
            Enter(app, "3");
            app.Run("tap Finish");
            Assert.DoesNotContain("Onions, Brown", app.Screen);
            Assert.Contains("Tomatoes, Roma", app.Screen);

            // Back on the detail, the new line is row 2, dated today, at 3 × 18 = 54, so the total
            // is 9 + 54 = 63.
            app.Run("back");
            Assert.IsType<WastageDetail>(app.CurrentPage);
            Assert.Equal($"{DateTime.Today:dd/MM/yy} | Onions, Brown | + Add a reason | 3.00 | {C(54)}", Row(app, 2));
            Assert.Equal(C(63), Total(app));
            Assert.Empty(app.Errors);
        }

        // What the server says a portion of the recipe costs with its labour.
        static async Task<double> PortionIncludingLabour(int recipeId)
        {
            // Uses the logged-in app's own bearer token, so the expected cost comes from the
            // server's recipe data and not from fixed numbers.
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", LocalData.Token);
            var body = await http.GetStringAsync($"{TestApp.Server.BaseUrl}/api/RecipeBook/GetRecipeByRecipeId?recipeId={recipeId}");
            return JObject.Parse(body)["data"]["PortionIncludingLabour"].Value<double>();
        }

        [LorririaFact]
        public async Task AddRecipes_FromTheRecipePicker_AreLinesCostedPerPortionWithLabour()
        {
            // A record with no lines, so the two recipe lines become its only rows.
            var record = AddRecord("Add recipes " + Guid.NewGuid().ToString("N")[..6]);
            await using var app = await OpenWastage();
            app.Run($"row \"{record.WastageRecordDescription}\"");

            app.Run("tap Add");
            app.Run("answer Recipe");
            Assert.IsType<NativeRecipeTree>(app.CurrentPage);
            // Opens the category and ticks two recipes; Select returns both as new lines.
            app.Run("tap \"Sauces & Stocks\"");
            app.Run("tap \"Tomato Sauce\"");
            app.Run("tap \"Fish Stock\"");
            app.Run("tap Select");

            Assert.IsType<WastageDetail>(app.CurrentPage);
            Assert.Contains("[List Name=\"TheList\"] 2 rows", app.Screen);
            var (sauce, stock) = (await PortionIncludingLabour(101), await PortionIncludingLabour(102));
            // Each recipe line costs its quantity times the portion cost with labour, so 2 and 3
            // portions make a total of 2 × sauce + 3 × stock.
            app.Run($"row {RowOf(app, $"{DateTime.Today:dd/MM/yy} | Tomato Sauce")}");
            Enter(app, "2");
            Assert.Contains("[Label] " + C(2 * sauce), app.Screen);
            app.Run("tap Finish");
            app.Run($"row {RowOf(app, $"{DateTime.Today:dd/MM/yy} | Fish Stock")}");
            Enter(app, "3");
            app.Run("tap Finish");
            Assert.Equal(C(2 * sauce + 3 * stock), Total(app));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Save_SendsTheLinesAndDeletedLines_AndTheListShowsTheNewTotal()
        {
            // Two stock lines: 2 × 4.5 = 9 and 5 × 2.2 = 11.
            var record = AddRecord("Save " + Guid.NewGuid().ToString("N")[..6], (1, -1, 2, 4.5), (3, -1, 5, 2.2));
            var (kept, deleted) = (record.Details[0], record.Details[1]);
            await using var app = await OpenWastage();
            app.Run($"row \"{record.WastageRecordDescription}\"");
            app.Run("action 2 Delete");
            app.Run("row 1");
            Enter(app, "4");
            app.Run("tap Finish");

            app.Run("tap Save");

            Assert.IsType<WastageList>(app.CurrentPage);
            await Toasted(app, "Success", "Wastage saved successfully");
            Assert.Equal($"{record.WastageRecordDescription} | BraneTro Head Office | {C(18)}", Row(app, RowOf(app, record.WastageRecordDescription)));
            // The server keeps the deleted line as an inactive detail instead of removing it, so
            // the record still has two details.
            Assert.Equal((4d, true), (kept.Quantity, kept.IsActive));
            Assert.False(deleted.IsActive);
            Assert.Equal(2, record.Details.Count);
        }

        [LorririaFact]
        public async Task Save_RefusedByTheServer_CanBeTriedAgain()
        {
            var record = AddRecord("Refused " + Guid.NewGuid().ToString("N")[..6], (1, -1, 2, 4.5));
            await using var app = await OpenWastage();
            app.Run($"row \"{record.WastageRecordDescription}\"");
            app.Run("row 1");
            Enter(app, "6");
            app.Run("tap Finish");

            // Made inactive on the server after the edit, so the save is refused: the app stays on
            // the detail, and the server's line keeps its quantity of 2.
            record.IsActive = false;
            app.Run("tap Save");
            Assert.IsType<WastageDetail>(app.CurrentPage);
            await Toasted(app, "Error", $"Wastage record {record.WastageRecordId} has been deleted.");
            Assert.Equal(2, record.Details[0].Quantity);

            // Reactivated, the same unsaved edit can be saved again, and the server gets 6.
            record.IsActive = true;
            app.Run("tap Save");
            Assert.IsType<WastageList>(app.CurrentPage);
            await Toasted(app, "Success", "Wastage saved successfully");
            Assert.Equal(6, record.Details[0].Quantity);
        }

        [LorririaFact]
        public async Task NewRecord_SavedWithAStockLine_IsStoredForTheCallersOutlet()
        {
            var description = "New " + Guid.NewGuid().ToString("N")[..6];
            await using var app = await OpenWastage();
            // A new record with one stock line of 2 at 4.5, so the list's first row shows 9.
            app.Run("tap New");
            app.Run($"answer Okay {description}");
            app.Run("tap Add");
            app.Run("answer Stock");
            app.Run("pick SupplierPicker \"Fresh Fields Produce\"");
            app.Run("row \"Tomatoes, Roma\"");
            Enter(app, "2");
            app.Run("tap Finish");
            // Returns from the stock list to the unsaved new record before saving.
            app.Run("back");

            app.Run("tap Save");

            Assert.Equal($"{description} | BraneTro Head Office | {C(9)}", Row(app, 1));
            // Single also fails if the description was stored twice.
            var record = Data.WastageRecords.Single(r => r.WastageRecordDescription == description);
            Assert.Equal(1, record.OutletId);
            var line = Assert.Single(record.Details);
            // The line was stored with today's date, RecipeId -1 for a stock line, and the stock's
            // cost of 4.5.
            Assert.Equal((1, -1, 2d, 4.5, DateTime.Today), (line.StockSupplierId, line.RecipeId, line.Quantity, line.Cost, line.RecordDate.Date));
        }

        [LorririaFact]
        public async Task DeletedStockLine_AddedAgain_IsRestoredWithTheNewQuantityAndTotal()
        {
            var record = AddRecord("Restore " + Guid.NewGuid().ToString("N")[..6], (2, -1, 1, 18), (1, -1, 2, 4.5));
            var onions = record.Details[0];
            await using var app = await OpenWastage();
            app.Run($"row \"{record.WastageRecordDescription}\"");
            // Deleting the 18 line leaves 9.
            app.Run("action 1 Delete");
            Assert.Equal(C(9), Total(app));

            app.Run("tap Add");
            app.Run("answer Stock");
            app.Run("pick SupplierPicker \"Fresh Fields Produce\"");
            app.Run("row \"Onions, Brown\"");
            // Adding the same stock again with 2 gives 2 × 18 = 36, and a total of 9 + 36 = 45.
            Enter(app, "2");
            app.Run("tap Finish");
            app.Run("back");
            Assert.Equal(C(45), Total(app));
            Assert.Contains($"Onions, Brown | + Add a reason | 2.00 | {C(36)}", app.Screen);

            // After the save the record still has two details, and the first is active again with
            // quantity 2, so the re-added stock reused the deleted detail instead of adding a
            // third.
            app.Run("tap Save");
            Assert.Equal(2, record.Details.Count);
            Assert.Equal((2d, true), (onions.Quantity, onions.IsActive));
        }

        [LorririaFact]
        public async Task Delete_WhenTheServerAnswersAnErrorPage_ToastsAndHidesTheBusyIndicator()
        {
            var record = AddRecord("Error page " + Guid.NewGuid().ToString("N")[..6], (1, -1, 2, 4.5));
            await using var app = await OpenWastage();
            // The app's session in the server's store, found by the token the app holds.
            var session = Data.FindSession(LocalData.Token);
            try
            {
                // Outlet 999 makes the server answer with an error page; the app must toast, hide
                // its busy indicator and leave the record active.
                session.OutletId = 999;
                var screen = app.Run($"action {RowOf(app, record.WastageRecordDescription)} Delete");

                Assert.DoesNotContain("[Busy", screen);
                await Toasted(app, "Error", "Internet Connection Interrupted. Please try again");
                Assert.True(record.IsActive);
            }
            finally
            {
                // Set back in finally, so the session isn't left on outlet 999 when an assertion
                // fails.
                session.OutletId = 1;
            }
        }

        [LorririaFact]
        public async Task List_WhenTheServerAnswersAnErrorPage_ToastsInsteadOfFailing()
        {
            // Logs in without opening Wastage, so the session's outlet can be changed before the
            // list first loads.
            await using var app = await TestApp.LoggedIn();
            var session = Data.FindSession(LocalData.Token);
            try
            {
                session.OutletId = 999;
                app.Run("menu Wastage");

                // The list is left empty, with an error toast and no recorded app error.
                Assert.Contains("[List Name=\"TheList\"] 0 rows", app.Screen);
                await Toasted(app, "Error", "Could not load Wastage records");
                Assert.Empty(app.Errors);
            }
            finally
            {
                session.OutletId = 1;
            }
        }
    }
}
