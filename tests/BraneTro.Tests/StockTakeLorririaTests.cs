/*
 * Exercises the stock take pages through the hosted app: the list and its paging, creating and
 * deleting takes, counting with the calculator, autosave across page changes and restarts, search,
 * filters, barcode linking and template counts. Tests run against one shared ServerData, so each
 * adds its own stock take with a unique description and a date from FreeDate, and locks the list
 * while it changes. Results are checked in two ways. Screen text is parsed by Rows, Row and
 * RowNumber. Server records are read through Line and the ServerData collections. Helper methods
 * turn calculator input into taps on numbered views, because the host addresses views by number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using BraneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>
    /// Stock takes (LORRIRIA menu "Stocktake"): the list, new, count, autosave, search, filter, barcodes and
    /// template counts, driven through the app's pages against the shared server stand-in.
    /// </summary>
    public class StockTakeLorririaTests
    {
        /// <summary>
        /// Every test reads and writes this same instance, so added records must not collide with
        /// those of other tests.
        /// </summary>
        static ServerData Data => TestApp.Server.Data;
        /// <summary>
        /// Shared across tests; only changed through Interlocked so parallel tests never get the
        /// same date.
        /// </summary>
        static int _day;

        // A date no other stock take has: each test takes its own, far from the seed's.
        static DateTime FreeDate() => new DateTime(2031, 1, 1).AddDays(Interlocked.Increment(ref _day) * 3);

        /// <summary>
        /// Formats with the current culture's currency format, matching how the app prints values
        /// on screen.
        /// </summary>
        static string Money(double value) => value.ToString("C");

        /// <summary>
        /// First throws if no supplier's stock has this exact description, so test data names must
        /// match the seed.
        /// </summary>
        static StockSupplier Supplier(string stockDesc) => Data.StockSuppliers.First(s => Data.StockOf(s).StockDesc == stockDesc);

        // A stock take of the manager's outlet on the server, with counts in its plain count.
        static StockTake AddStockTake(string desc, params (string Stock, double Qty)[] counts)
        {
            lock (Data.StockTakes)
            {
                // New ids are the current maximum plus one, so the seed must already hold at least
                // one stock take (and below, one count line), or Max throws on the empty list.
                var take = new StockTake { StockTakeId = Data.StockTakes.Max(t => t.StockTakeId) + 1, OutletId = 1, StocktakeDate = FreeDate(), StocktakeDesc = desc };
                Data.StockTakes.Add(take);
                // Each count line copies the supplier's cost, which is what the value checks later
                // multiply by the quantity.
                foreach (var (stock, qty) in counts)
                    Data.StockTakeCountLines.Add(new StockTakeCountLine
                    {
                        StocktakeDetailId = Data.StockTakeCountLines.Max(l => l.StocktakeDetailId) + 1, StockTakeId = take.StockTakeId,
                        StockSupplierId = Supplier(stock).StockSupplierId, QtyCount = qty, StocktakeDetailCost = Supplier(stock).SupplierCost,
                    });
                return take;
            }
        }

        /// <summary>
        /// Returns null when there is no matching line, which the Delete test relies on. The
        /// default templateId of -1 is matched against StocktakeTemplateId; template counts pass
        /// the template's id instead.
        /// </summary>
        static StockTakeCountLine Line(int stockTakeId, string stock, int templateId = -1) =>
            Data.StockTakeCountLines.FirstOrDefault(l => l.StockTakeId == stockTakeId && l.StocktakeTemplateId == templateId && l.StockSupplierId == Supplier(stock).StockSupplierId);

        static async Task<HostSession> OpenList(string dataFolder = null, bool logIn = true)
        {
            // With logIn false the session starts from the folder as it is, so the caller must
            // have logged in with that folder before.
            var app = logIn ? await TestApp.LoggedIn(dataFolder: dataFolder) : await TestApp.Start(dataFolder);
            app.Run("menu Stocktake");
            Assert.IsType<StockTakeList>(app.CurrentPage);
            return app;
        }

        // The rows of the first list on the screen (the lines under it that start with four spaces).
        static string[] Rows(string screen) =>
            screen.Split('\n').SkipWhile(l => !l.Contains(" [List")).Skip(1).TakeWhile(l => l.StartsWith("    "))
                .Select(l => Regex.Match(l, @"^    \d+\. (.*)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Null text never matches, and the comparison ignores case, so "salmon" finds "Salmon
        /// Fillet, Atlantic".
        /// </summary>
        static bool Has(string text, string part) => text != null && text.Contains(part, StringComparison.OrdinalIgnoreCase);

        // The descriptions of the countable stock that a search should find, in the order a stock take lists them.
        static string[] Matching(Func<Stock, bool> found) => Data.CountableStock().Select(Data.StockOf).Where(found).Select(s => s.StockDesc).ToArray();

        static IEnumerable<string> DryGoods() =>
            Data.CountableStock().Select(Data.StockOf).Where(s => Data.CategoryName(s.StockCategoryId) == "Dry Goods").Select(s => s.StockDesc);

        /// <summary>
        /// Throws if no row contains the text, failing the test at that point.
        /// </summary>
        static string Row(HostSession app, string text) => Rows(app.Screen).First(r => r.Contains(text));

        /// <summary>
        /// Gives the 1-based row number the host's commands expect, or 0 when no row contains the
        /// text.
        /// </summary>
        static int RowNumber(HostSession app, string text) => Array.FindIndex(Rows(app.Screen), r => r.Contains(text)) + 1;

        // Taps calculator keys by their text ("2*12+3"): the host numbers views, so a key is tapped by its number.
        static string Keys(HostSession app, string keys)
        {
            foreach (var key in keys)
            {
                // The screen is re-read for each key because tapping can redraw it and renumber
                // the views; a missing key fails the test with its name.
                var m = Regex.Match(app.Screen, @"^#(\d+) \[Button\] " + Regex.Escape(key.ToString()) + "$", RegexOptions.Multiline);
                Assert.True(m.Success, $"no key {key} on the screen");
                app.Run("tap #" + m.Groups[1].Value);
            }
            return app.Screen;
        }

        // The calculator's two count areas are buttons with no text: unit, then measurement.
        static string CountBy(HostSession app, bool measurement)
        {
            // Takes the buttons from the end of the matches: the last is the measurement area, the
            // one before it the unit area.
            var buttons = Regex.Matches(app.Screen, @"^#(\d+) \[Button\]$", RegexOptions.Multiline);
            return app.Run("tap #" + buttons[buttons.Count - (measurement ? 1 : 2)].Groups[1].Value);
        }

        static string NewStockTake(HostSession app, DateTime date, string desc, string template = null)
        {
            app.Run("tap New");
            Assert.IsType<StockTakeAdd>(app.CurrentPage);
            // The date picker is the view numbered 2 on the add page.
            app.Run($"date 2 {date:yyyy-MM-dd}");
            app.Run($"type Description \"{desc}\"");
            if (template != null)
                app.Run($"row \"{template}\"");
            // Returns the screen after Next, which is the count page when the new stock take
            // opens.
            return app.Run("tap Next");
        }

        // Autosave writes every 10 seconds.
        static void WaitForAutosave() => Thread.Sleep(11500);

        [LorririaFact]
        public async Task List_ShowsPagesOf22_ADraftFirstInGreen_AndTheNextPageSkipsNoServerRow()
        {
            await using var app = await OpenList();
            var desc = "Draft " + Guid.NewGuid().ToString("N")[..6];
            // The draft is only in the app, so it is listed ahead of the server's rows until it is
            // saved.
            NewStockTake(app, FreeDate(), desc);
            app.Run("row Butter");
            Keys(app, "4");
            app.Run("tap Finish");
            WaitForAutosave();
            var screen = app.Run("back");

            // Orders the outlet's server takes by newest date, then highest id, which is the order
            // the list must use.
            var server = Data.StockTakes.Where(t => t.OutletId == 1).OrderByDescending(t => t.StocktakeDate).ThenByDescending(t => t.StockTakeId).ToList();
            var rows = Rows(screen);
            // One draft row plus the first page of at most 22 server rows.
            Assert.Equal(1 + Math.Min(22, server.Count), rows.Length);
            Assert.Contains(desc, rows[0]);
            Assert.Equal(Color.FromHex("1abc9c"), app.OnMainThread(() => FirstCell(app).View.BackgroundColor));
            var first = server[0];
            Assert.StartsWith($"{first.StocktakeDate:dd/MM/yy} | {first.StocktakeDesc} | BraneTro Head Office | {Money(Data.StockTakeValue(first.StockTakeId))}", rows[1]);

            rows = Rows(app.Run("scroll end"));
            // After scrolling to the end, a second page is loaded: up to 44 server rows, compared
            // in order so a gap or repeat between pages fails.
            Assert.Equal(1 + Math.Min(44, server.Count), rows.Length);
            Assert.Equal(server.Take(44).Select(t => t.StocktakeDesc), rows.Skip(1).Select(r => r.Split(" | ")[1]));
            Assert.Empty(app.Errors);
        }

        static ViewCell FirstCell(HostSession app)
        {
            // Assumes the page content is a Grid holding the ListView; the first templated item is
            // the draft's cell.
            var list = ((Grid)((ContentPage)app.CurrentPage).Content).Children.OfType<ListView>().First();
            return (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[0];
        }

        [LorririaFact]
        public async Task Delete_RemovesTheStockTakeFromTheServer_AndADraftOnlyDropsItsCache()
        {
            var take = AddStockTake("To delete " + Guid.NewGuid().ToString("N")[..6], ("Flour, Plain", 2));
            await using var app = await TestApp.LoggedIn();
            // Writes a draft straight into the cache under the key that drafts use, with
            // StockTakeId -1, so it appears as row 1 without a count page.
            await BraneTro.Service.Storage.Caching.Instance.Set("stocktake_detail_0",
                Newtonsoft.Json.JsonConvert.SerializeObject(new { StockTakeId = -1, StocktakeDate = FreeDate(), StocktakeDesc = "Draft to drop" }));
            app.Run("menu Stocktake");
            Assert.Contains("Draft to drop", Rows(app.Screen)[0]);
            var count = Data.StockTakes.Count;

            // Deleting the draft must only clear its cache entry; the server's stock take count
            // stays the same.
            app.Run("action 1 Delete");
            Assert.DoesNotContain(Rows(app.Screen), r => r.Contains("Draft to drop"));
            Assert.Null(await BraneTro.Service.Storage.Caching.Instance.Get("stocktake_detail_0"));
            Assert.Equal(count, Data.StockTakes.Count);

            // The row is found by description, since the draft's removal and other tests change
            // row positions.
            var screen = app.Run($"action {RowNumber(app, take.StocktakeDesc)} Delete");
            Assert.DoesNotContain(take.StocktakeDesc, screen);
            Assert.DoesNotContain(Data.StockTakes, t => t.StockTakeId == take.StockTakeId);
            // Deleting the take on the server also removes its count lines.
            Assert.Null(Line(take.StockTakeId, "Flour, Plain"));
        }

        [LorririaFact]
        public async Task New_AFreeDateStartsANewStockTake_ATakenDateReusesTheServersOne()
        {
            var taken = AddStockTake("Taken " + Guid.NewGuid().ToString("N")[..6], ("Olive Oil, Extra Virgin", 3));
            await using var app = await OpenList();
            var count = Data.StockTakes.Count;

            var date = FreeDate();
            // A date no take has starts an empty count: every row shows 0 and the total is zero,
            // and nothing is created on the server until a save.
            var screen = NewStockTake(app, date, "Fresh start");
            Assert.IsType<StockTakeDetail>(app.CurrentPage);
            Assert.Contains($"== StockTakeDetail \"{date:dd/MM/yyyy}\"", screen);
            Assert.All(Rows(screen), r => Assert.Contains($" | 0 | ", r));
            Assert.Contains("[Label] " + Money(0), screen);
            Assert.Equal(count, Data.StockTakes.Count);

            app.Run("back");
            // The date of an existing take loads that take's counts. Olive Oil shows 3 × 38.0 =
            // 114.0 in both its row and the total.
            screen = NewStockTake(app, taken.StocktakeDate, "Recount");
            Assert.Contains($"== StockTakeDetail \"{taken.StocktakeDate:dd/MM/yyyy}\"", screen);
            Assert.StartsWith($"Olive Oil, Extra Virgin | 3 | Litre (4 L) | {Money(3 * 38.0)}", Row(app, "Olive Oil"));
            Assert.Contains("[Label] " + Money(3 * 38.0), screen);
            Assert.Equal(count, Data.StockTakes.Count);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Count_ByUnitAndByMeasurement_WithExpressions_ThenSaveStoresTheCountsAndGoesBackToTheList()
        {
            var take = AddStockTake("Count " + Guid.NewGuid().ToString("N")[..6], ("Tomatoes, Roma", 6));
            await using var app = await OpenList();
            app.Run($"row \"{take.StocktakeDesc}\"");
            Assert.Contains("[Label] " + Money(6 * 4.5), app.Screen);

            var screen = app.Run("tap \"Dry Goods\"");
            // The category button narrows the list to Dry Goods items, in the same order as
            // CountableStock.
            Assert.Equal(DryGoods(), Rows(screen).Select(r => r.Split(" | ")[0]));
            app.Run("row Flour");
            // 2*12+3 evaluates to 27 units. The measurement label then shows 27 × 12.5 kg = 337.5,
            // and the value is 27 × 16.5 = 445.5.
            screen = Keys(app, "2*12+3");
            Assert.Contains("[Label] 27\n", screen);
            Assert.Contains("[Label] 337.5\n", screen);
            Assert.Contains("[Label] " + Money(27 * 16.5), screen);
            // The total adds the stored Tomatoes count: 6 × 4.5 = 27 plus 445.5 gives 472.5.
            Assert.Contains("[Label] " + Money(6 * 4.5 + 27 * 16.5), screen);

            app.Run("tap Next");
            Assert.Contains("[Label] Olive Oil, Extra Virgin", app.Screen);
            // Counting by measurement converts to units: 8 L entered at 4 L per unit shows 2
            // units, valued at 2 × 38.0 = 76.
            CountBy(app, measurement: true);
            screen = Keys(app, "8");
            Assert.Contains("[Label] 2\n", screen);
            Assert.Contains("[Label] " + Money(2 * 38.0), screen);
            // Going back must keep Flour's 27 and not reset it.
            app.Run("tap Previous");
            Assert.Contains("[Label] Flour, Plain", app.Screen);
            Assert.Contains("[Label] 27\n", app.Screen);
            screen = app.Run("tap Finish");
            Assert.StartsWith($"Flour, Plain | 27 | Kilogram (12.5 kg) | {Money(27 * 16.5)}", Row(app, "Flour"));
            Assert.StartsWith($"Olive Oil, Extra Virgin | 2 | Litre (4 L) | {Money(2 * 38.0)}", Row(app, "Olive Oil"));
            // 27 + 445.5 + 76 = 548.5, the value the list row must show after saving.
            var total = 6 * 4.5 + 27 * 16.5 + 2 * 38.0;
            Assert.Contains("[Label] " + Money(total), screen);

            screen = app.Run("tap Save");
            Assert.IsType<StockTakeList>(app.CurrentPage);
            Assert.Equal(27, Line(take.StockTakeId, "Flour, Plain").QtyCount);
            Assert.Equal(2, Line(take.StockTakeId, "Olive Oil, Extra Virgin").QtyCount);
            // The stored Tomatoes line stays at 6 because it was not edited.
            Assert.Equal(6, Line(take.StockTakeId, "Tomatoes, Roma").QtyCount);
            Assert.Contains($"{take.StocktakeDesc} | BraneTro Head Office | {Money(total)}", Row(app, take.StocktakeDesc));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Save_RefusedByTheServer_ShowsWhy_AndStaysOnTheCount()
        {
            var take = AddStockTake("Refused " + Guid.NewGuid().ToString("N")[..6], ("Tomatoes, Roma", 6));
            await using var app = await OpenList();
            app.Run($"row \"{take.StocktakeDesc}\"");
            app.Run("row Flour");
            Keys(app, "3");
            app.Run("tap Finish");
            // Another device deletes the stock take meanwhile.
            lock (Data.StockTakes) Data.StockTakes.Remove(take);

            app.Run("tap Save");
            // When the server refuses the save, the count page stays open and the server's message
            // is shown as a toast.
            Assert.IsType<StockTakeDetail>(app.CurrentPage);
            Assert.True(TestApp.Toasted(app, "No such stocktake."), app.Screen);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Count_NextAtTheEndOfAPageLoadsTheNextPage_AndPreviousGoesBack()
        {
            // No counts, so the list starts on the first page of 22 countable items.
            var take = AddStockTake("Paging " + Guid.NewGuid().ToString("N")[..6]);
            await using var app = await OpenList();
            app.Run($"row \"{take.StocktakeDesc}\"");
            var rows = Rows(app.Screen);
            Assert.Equal(22, rows.Length);

            // Selects the last row of the page, so Next has to load the next page.
            app.Run($"row {rows.Length}");
            var screen = app.Run("tap Next");
            var all = Data.CountableStock();
            Assert.Equal(Math.Min(44, all.Count), Rows(screen).Length);
            // all[22] is the 23rd item, the first of the second page; Previous then returns to
            // all[21], the last of the first page.
            Assert.Contains("[Label] " + Data.StockOf(all[22]).StockDesc + "\n", screen);
            screen = app.Run("tap Previous");
            Assert.Contains("[Label] " + Data.StockOf(all[21]).StockDesc + "\n", screen);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Autosave_KeepsEditsAfterThePageHasDisappeared_AndOffersThemAgainOnReturnAndAfterARestart()
        {
            var take = AddStockTake("Autosave " + Guid.NewGuid().ToString("N")[..6], ("Milk, Full Cream", 1));
            var data = TestApp.NewDataFolder();
            var app = await OpenList(data);
            app.Run($"row \"{take.StocktakeDesc}\"");
            // Opening Scan and Filter and coming back makes the count page disappear and reappear
            // before the edit, which autosave must survive.
            app.Run("tap Scan");
            app.Run("tap Filter");
            app.Run("back");
            app.Run("row Milk");
            // C clears the entry before 7 is typed, so the count becomes 7 rather than 17.
            Keys(app, "C7");
            app.Run("tap Finish");
            WaitForAutosave();
            app.Run("back");

            app.Run($"row \"{take.StocktakeDesc}\"");
            Assert.Equal("Auto save data exists", app.Dialog?.Title);
            // Yes restores the autosaved 7 in place of the server's 1.
            app.Run("answer Yes");
            Assert.StartsWith("Milk, Full Cream | 7 |", Row(app, "Milk"));
            app.Run("back");
            await app.DisposeAsync();

            // A new session on the same data folder restarts the app. The autosave is still cached
            // there, and logIn false uses the stored token.
            await using var again = await OpenList(data, logIn: false);
            again.Run($"row \"{take.StocktakeDesc}\"");
            Assert.Equal("Auto save data exists", again.Dialog?.Title);
            // No discards the autosave: the server's 1 is shown, and reopening the take asks
            // nothing.
            again.Run("answer No");
            Assert.StartsWith("Milk, Full Cream | 1 |", Row(again, "Milk"));
            again.Run("back");
            again.Run($"row \"{take.StocktakeDesc}\"");
            Assert.Null(again.Dialog);
            // None of this saved to the server, so its count is still 1.
            Assert.Equal(1, Line(take.StockTakeId, "Milk, Full Cream").QtyCount);
            Assert.Empty(again.Errors);
        }

        [LorririaFact]
        public async Task Autosave_ADraftReloadsWithoutAsking_AndSavingItCreatesTheStockTake()
        {
            await using var app = await OpenList();
            var date = FreeDate();
            var desc = "Draft to save " + Guid.NewGuid().ToString("N")[..6];
            NewStockTake(app, date, desc);
            app.Run("row \"Cling Film\"");
            Keys(app, "5");
            app.Run("tap Finish");
            WaitForAutosave();
            app.Run("back");
            Assert.Contains(desc, Rows(app.Screen)[0]);

            app.Run("row 1");
            // A draft has no server data to compare against, so its autosave loads without the
            // dialog.
            Assert.Null(app.Dialog);
            Assert.StartsWith("Cling Film 45cm | 5 |", Row(app, "Cling Film"));
            var screen = app.Run("tap Save");

            // Saving creates exactly one take on the server with the draft's date, description and
            // count.
            var created = Data.StockTakes.Single(t => t.StocktakeDate == date);
            Assert.Equal(desc, created.StocktakeDesc);
            Assert.Equal(5, Line(created.StockTakeId, "Cling Film 45cm").QtyCount);
            Assert.Contains($"{desc} | BraneTro Head Office | {Money(Data.StockTakeValue(created.StockTakeId))}", Assert.Single(Rows(screen), r => r.Contains(desc)));
            // Once the take exists on the server, the draft's cache entry is removed.
            Assert.Null(await BraneTro.Service.Storage.Caching.Instance.Get("stocktake_detail_0"));
        }

        [LorririaFact]
        public async Task Search_ByDescriptionCodeCategoryAndBarcode_AndClear()
        {
            var take = AddStockTake("Search " + Guid.NewGuid().ToString("N")[..6], ("Salmon Fillet, Atlantic", 2));
            await using var app = await OpenList();
            app.Run($"row \"{take.StocktakeDesc}\"");
            app.Run("tap Search");

            // Picks the search type, types the keyword and returns the first column of each row.
            string[] Found(string type, string keyword)
            {
                app.Run($"pick SearchTypePicker \"{type}\"");
                return Rows(app.Run($"type SearchEntry {keyword}")).Select(r => r.Split(" | ")[0]).ToArray();
            }
            Assert.Equal(Matching(s => Has(s.StockDesc, "salmon")), Found("Search by description", "salmon"));
            Assert.StartsWith("Salmon Fillet, Atlantic | 2 |", Row(app, "Salmon Fillet"));
            Assert.Equal(Matching(s => Has(s.StockCode, "DA-")), Found("Search by stock code", "DA-"));
            Assert.Equal(Matching(s => Has(Data.CategoryName(s.StockCategoryId), "seaf")), Found("Search by stock category", "seaf"));
            // A barcode search returns exactly the one linked item.
            Assert.Equal(new[] { "Flour, Plain" }, Found("Barcode", "9300601000028"));

            var screen = app.Run("tap Clear");
            // Clear brings back the first full page of 22 items, and the title still shows the
            // take's date.
            Assert.Equal(22, Rows(screen).Length);
            Assert.Contains($"== StockTakeDetail \"{take.StocktakeDate:dd/MM/yyyy}\"", screen);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Filter_ByAnEarlierStockTake_IsKeptWhenTheFilterIsOpenedAndAppliedAgain()
        {
            // Cling Film is counted as 0 here and is not among the expected rows, while the two
            // items with counts are.
            var earlier = AddStockTake("Earlier " + Guid.NewGuid().ToString("N")[..6], ("Butter, Unsalted", 3), ("Cola 375ml can", 1), ("Cling Film 45cm", 0));
            var take = AddStockTake("Filtered " + Guid.NewGuid().ToString("N")[..6]);
            await using var app = await OpenList();
            app.Run($"row \"{take.StocktakeDesc}\"");

            app.Run("tap Filter");
            // View #2 is the switch for filtering by an earlier stock take.
            app.Run("tap 2");
            app.Run($"row StockTakeList \"{earlier.StocktakeDesc}\"");
            var screen = app.Run("tap Apply");
            Assert.IsType<StockTakeDetail>(app.CurrentPage);
            Assert.Equal(new[] { "Cola 375ml can", "Butter, Unsalted" }, Rows(screen).Select(r => r.Split(" | ")[0]));

            // Whether the list of earlier stock takes loads before or after the page is shown varies, so twice.
            for (var again = 0; again < 2; again++)
            {
                screen = app.Run("tap Filter");
                Assert.Contains("#2 [Switch] on", screen);
                // The earlier take is listed with a month-first date, unlike the day-first date in
                // the page title.
                Assert.Contains($"{earlier.StocktakeDesc} | {earlier.StocktakeDate:MM/dd/yyyy} (selected)", screen);
                screen = app.Run("tap Apply");
                Assert.Equal(new[] { "Cola 375ml can", "Butter, Unsalted" }, Rows(screen).Select(r => r.Split(" | ")[0]));
            }
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Filter_BySupplierAndByItemsOrderedBetweenTwoDates()
        {
            var take = AddStockTake("Supplier " + Guid.NewGuid().ToString("N")[..6]);
            await using var app = await OpenList();
            app.Run($"row \"{take.StocktakeDesc}\"");

            app.Run("tap Filter");
            // View #5 is the supplier filter switch, and #9 the ordered-between switch with its
            // dates in #11 and #13.
            app.Run("tap 5");
            app.Run("row TheSupplierList \"Dairy Direct\"");
            var screen = app.Run("tap Apply");
            Assert.Equal(new[] { "Butter, Unsalted", "Eggs, Free Range", "Milk, Full Cream" }, Rows(screen).Select(r => r.Split(" | ")[0]));

            app.Run("tap Filter");
            Assert.Contains("Dairy Direct (selected)", app.Screen);
            app.Run("tap 9");
            app.Run("date 11 2025-05-01");
            app.Run("date 13 2025-05-31");
            screen = app.Run("tap Apply");
            // The two filters combine: of Dairy Direct's three items, only Milk was ordered in May
            // 2025.
            Assert.Equal(new[] { "Milk, Full Cream" }, Rows(screen).Select(r => r.Split(" | ")[0]));

            app.Run("tap Filter");
            // Tapping #5 again turns the supplier filter off, leaving only the date filter.
            app.Run("tap 5");
            screen = app.Run("tap Apply");
            // The range starts on 1 May and stops before 1 June, which includes all of 31 May.
            var ordered = Data.OrderedStockLines.Where(o => o.OutletId == 1 && o.OrderDate >= new DateTime(2025, 5, 1) && o.OrderDate < new DateTime(2025, 6, 1)).Select(o => o.StockSupplierId).ToHashSet();
            Assert.Equal(Data.CountableStock().Where(s => ordered.Contains(s.StockSupplierId)).Select(s => Data.StockOf(s).StockDesc), Rows(screen).Select(r => r.Split(" | ")[0]));
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task Barcode_AKnownCodeOpensItsItem_AnUnknownOneIsLinkedAndFoundAgain_ACancelDoesNothing()
        {
            var take = AddStockTake("Scan " + Guid.NewGuid().ToString("N")[..6]);
            await using var app = await OpenList();
            app.Run($"row \"{take.StocktakeDesc}\"");

            // "scan" only supplies the code; tapping Scan then reads it and opens the matching
            // item.
            app.Run("scan 9300601000011");
            var screen = app.Run("tap Scan");
            Assert.Contains("[Label] Milk, Full Cream\n", screen);
            Assert.Contains("[Button] Scan Another", screen);
            app.Run("tap Finish");

            // "77" plus the tick count modulo 10^10 gives a code that no earlier run or seed
            // barcode is expected to use.
            var code = "77" + DateTime.Now.Ticks % 10000000000;
            app.Run("scan " + code);
            app.Run("tap Scan");
            Assert.Equal("No Stock Item found for barcode", app.Dialog?.Title);
            screen = app.Run("answer ok");
            Assert.Contains("Please select an item to link to this barcode.", screen);
            app.Run("row \"Ginger Beer\"");
            Assert.Equal("Linking barcode", app.Dialog?.Title);
            screen = app.Run("answer yes");
            Assert.Contains("[Label] Ginger Beer 330ml\n", screen);
            // Linking stores the barcode on the server against the chosen item's supplier record.
            Assert.Contains(Data.StockBarcodes, b => b.Barcode == code && b.StockSupplierId == Supplier("Ginger Beer 330ml").StockSupplierId);
            Keys(app, "3");
            app.Run("tap Finish");
            Assert.StartsWith("Ginger Beer 330ml | 3 |", Row(app, "Ginger Beer"));

            app.Run("scan " + code);
            screen = app.Run("tap Scan");
            Assert.Contains("[Label] Ginger Beer 330ml\n", screen);
            app.Run("tap Finish");

            var mails = Data.Mails.Count;
            // With no code pending, Scan does nothing: no dialog, no count page and no mail sent.
            screen = app.Run("tap Scan");
            Assert.Null(app.Dialog);
            Assert.DoesNotContain("Count by Unit", screen);
            Assert.Equal(mails, Data.Mails.Count);
            app.Run("tap Save");
            Assert.Equal(3, Line(take.StockTakeId, "Ginger Beer 330ml").QtyCount);
            Assert.Empty(app.Errors);
        }

        [LorririaFact]
        public async Task TemplateCount_PlusPicksATemplate_SavesItsCount_AndViewTemplateGrowsTheRowWithItsButton()
        {
            var take = AddStockTake("Template " + Guid.NewGuid().ToString("N")[..6], ("Flour, Plain", 1));
            await using var app = await OpenList();
            // Taps "+" inside the take's row, which opens the template choice for that take.
            app.Run($"in {RowNumber(app, take.StocktakeDesc)} tap +");
            app.Run("row TheList \"Dry Store\"");
            Assert.IsType<StockTakeDetail>(app.CurrentPage);
            // The Dry Store template limits the count to Dry Goods; Produce is not offered.
            Assert.Contains("[Button] Dry Goods", app.Screen);
            Assert.DoesNotContain("[Button] Produce", app.Screen);
            Assert.Equal(DryGoods(), Rows(app.Screen).Select(r => r.Split(" | ")[0]));
            // Flour shows 0 because the template count starts empty, even though the plain count
            // holds 1.
            Assert.StartsWith("Flour, Plain | 0 |", Row(app, "Flour"));

            app.Run("row Cling");
            Keys(app, "3");
            app.Run("tap Finish");
            var screen = app.Run("tap Save");
            Assert.IsType<StockTakeList>(app.CurrentPage);
            var dryStore = Data.StocktakeTemplates.Single(t => t.StocktakeTemplateName == "Dry Store");
            // The Cling Film line is stored with the template's id, apart from the plain count.
            Assert.Equal(3, Line(take.StockTakeId, "Cling Film 45cm", dryStore.StocktakeTemplateId).QtyCount);
            Assert.Contains(Data.StocktakeTemplateCounts, c => c.StocktakeId == take.StockTakeId && c.StocktakeTemplateId == dryStore.StocktakeTemplateId && c.CountBy == "Maria Rossi");
            // The row value adds both counts: plain Flour 1 × 16.5 plus template Cling Film 3 ×
            // 21.0 = 79.5.
            Assert.Contains($"{take.StocktakeDesc} | BraneTro Head Office | {Money(16.5 + 3 * 21.0)} | View Template", Row(app, take.StocktakeDesc));

            var number = RowNumber(app, take.StocktakeDesc);
            var cell = app.OnMainThread(() => ((ITemplatedItemsView<Cell>)((Grid)((ContentPage)app.CurrentPage).Content).Children.OfType<ListView>().First()).TemplatedItems[number - 1]);
            var resized = false;
            // The handler is attached before the tap so the row's size request is not missed.
            cell.ForceUpdateSizeRequested += (s, e) => resized = true;
            app.Run($"in {number} tap \"View Template\"");
            // Polls up to 50 × 20 ms, about one second, for the resize to be requested.
            for (var i = 0; i < 50 && !resized; i++) Thread.Sleep(20);
            Assert.True(resized);
            Assert.Equal(110, cell.Height);
            Assert.Contains($"{take.StocktakeDesc} | BraneTro Head Office | {Money(16.5 + 3 * 21.0)} | View Template | Dry Store | +", Row(app, take.StocktakeDesc));

            // Tapping the template's name in the row reopens its count with the saved 3 and the
            // template's 0 for Flour.
            screen = app.Run($"in {number} tap \"Dry Store\"");
            Assert.IsType<StockTakeDetail>(app.CurrentPage);
            Assert.StartsWith("Cling Film 45cm | 3 |", Row(app, "Cling"));
            Assert.StartsWith("Flour, Plain | 0 |", Row(app, "Flour"));
            Assert.Empty(app.Errors);
        }
    }
}
