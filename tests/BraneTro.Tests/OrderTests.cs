/*
 * Drives the electronic order pages through a scripted host session and checks both the screen
 * text and the server's in-memory store. Each test logs in, opens the order list and sends
 * commands such as tap, row, type, pick and answer through HostSession.Run. The helpers do three
 * jobs. They put orders straight into the store under a lock on its order list. They fill in the
 * new-order page. They parse the last screen's text with regular expressions into rows, columns
 * and label values. Random order numbers and far-off dates let each test find its own orders.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using BraneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace BraneTro.Tests
{
    using StockOrder = BraneTro.Server.StockOrder;

    /// <summary>The ordering jobs (issue 7), driven through the order list, StockOrderAdd, StockList, the cart and StockOrderSend.</summary>
    public class OrderTests
    {
        /// <summary>
        /// Every helper and assertion reads the server's store through this property, so counts and
        /// ids are taken at the moment of the call.
        /// </summary>
        static ServerData Data => TestApp.Server.Data;

        /// <summary>
        /// Logs in, opens the "Electronic Order" menu and checks that the order list is showing.
        /// The caller owns the returned session and disposes it with await using.
        /// </summary>
        internal static async Task<HostSession> OrderList(string user = "manager", string password = "manager123")
        {
            var app = await TestApp.LoggedIn(user, password);
            app.Run("menu \"Electronic Order\"");
            Assert.IsType<StockOrderList>(app.CurrentPage);
            return app;
        }

        /// <summary>
        /// Starts from tomorrow, so today is never returned. If today is a Monday, Next(Monday) is
        /// seven days ahead. The loop ends within seven steps.
        /// </summary>
        static DateTime Next(DayOfWeek day)
        {
            var date = DateTime.Today.AddDays(1);
            while (date.DayOfWeek != day) date = date.AddDays(1);
            return date;
        }

        /// <summary>
        /// "T-" plus the first 8 hex digits of a GUID in "N" form (no hyphens). This makes a number
        /// that Saved can find with Single.
        /// </summary>
        static string NewNumber() => "T-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>An order of the outlet put straight into the server's store, as if made elsewhere.</summary>
        static StockOrder Arrange(int outletId, DateTime date, params (int StockSupplierId, double Qty)[] lines) =>
            Arrange(outletId, ServerData.OrderSaved, date, lines);

        /// <summary>An order of the outlet with that status put straight into the server's store.</summary>
        internal static StockOrder Arrange(int outletId, string status, DateTime date, params (int StockSupplierId, double Qty)[] lines)
        {
            // The maximum ids are read and the Add is made under one lock, so no other holder of
            // that lock can add an order between them.
            lock (Data.StockOrders)
            {
                var detailId = Data.StockOrders.SelectMany(o => o.Lines).Max(l => l.StockOrderDetailId);
                // The supplier comes from the first line, so lines must not be empty and are all
                // taken to belong to that supplier. Each line copies its stock-supplier's
                // SupplierCost as its order cost.
                var order = new StockOrder
                {
                    StockOrderId = Data.StockOrders.Max(o => o.StockOrderId) + 1, OutletId = outletId, StockOrderDate = date, StockOrderNo = NewNumber(),
                    Status = status, CreatedDate = DateTime.Now, CreatedBy = "test",
                    SupplierId = Data.FindStockSupplier(lines[0].StockSupplierId).SupplierId,
                    Lines = lines.Select(l => new StockOrderLine
                    {
                        StockOrderDetailId = ++detailId, StockSupplierId = l.StockSupplierId, StockQty = l.Qty, Notes = "",
                        StockOrderCost = Data.FindStockSupplier(l.StockSupplierId).SupplierCost,
                    }).ToList(),
                };
                Data.StockOrders.Add(order);
                // Returns the stored instance itself, so later asserts on its Lines see the
                // changes the server makes to it.
                return order;
            }
        }

        /// <summary>
        /// Counts the outlet's real orders and skips templates, such as the one
        /// NewOrderFromTemplate copies.
        /// </summary>
        static int OrderCount(int outletId)
        {
            lock (Data.StockOrders) return Data.StockOrders.Count(o => o.OutletId == outletId && !o.IsTemplate);
        }

        /// <summary>
        /// Single throws when no order, or more than one, has the number, which is why each test
        /// makes its numbers with NewNumber.
        /// </summary>
        static StockOrder Saved(string number)
        {
            lock (Data.StockOrders) return Data.StockOrders.Single(o => o.StockOrderNo == number);
        }

        /// <summary>StockOrderAdd filled in and Next tapped: the stock list of the supplier with its cart.</summary>
        static string NewOrder(HostSession app, string supplier, DateTime date, string number, string style = null)
        {
            // With no style the picker is left as it is, and the named row is tapped in whatever
            // list the page shows: a template such as "Weekly Produce" or the central kitchen. The
            // returned screen is the one after Next, on whichever page the app stops.
            app.Run("tap New");
            if (style != null)
                app.Run($"pick OrderStylePicker \"{style}\"");
            app.Run($"date OrderDatePicker {date:yyyy-MM-dd}");
            app.Run($"type \"Order number\" {number}");
            app.Run($"row \"{supplier}\"");
            return app.Run("tap Next");
        }

        /// <summary>The rows of a list as the last screen shows them (the list with no name when none is given).</summary>
        static string[] Rows(HostSession app, string list = null) =>
            Regex.Match(app.Screen, $@"^#\d+ \[List{(list == null ? "" : $@" Name=""{list}""")}\][^\n]*\n((?:    [^\n]*\n)*)", RegexOptions.Multiline)
                .Groups[1].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(r => Regex.Replace(r.Trim(), @"^\d+\. |( \{Delete\})?( \(selected\))?$", "")).ToArray();

        /// <summary>
        /// Rows has already stripped the "n. " index and any trailing "{Delete}" or "(selected)".
        /// This keeps only the first count fields. For example, "Tomatoes, Roma | 2 | - | + |
        /// ¤4.50" with count 2 becomes "Tomatoes, Roma | 2".
        /// </summary>
        static string[] Columns(HostSession app, string list, int count) =>
            Rows(app, list).Select(r => string.Join(" | ", r.Split(" | ").Take(count))).ToArray();

        /// <summary>
        /// Gives a 1-based row number for the host's row and action commands. FindIndex gives -1
        /// when no row matches, so the result is then 0.
        /// </summary>
        static int RowOf(HostSession app, string text) => Array.FindIndex(Rows(app), r => r.StartsWith(text)) + 1;

        /// <summary>
        /// The page's elements are read on the main thread through OnMainThread.
        /// </summary>
        static T Find<T>(HostSession app, string name) where T : Element => app.OnMainThread(() => app.CurrentPage.FindByName<T>(name));

        /// <summary>Taps a button by its text, as the calculator's keys (the host takes a bare number for a view's number).</summary>
        static string Key(HostSession app, string key)
        {
            // Anchored and escaped, so "+" or "*" match only a button whose whole text is that
            // key. When several buttons match, the first one on the screen is tapped.
            var match = Regex.Match(app.Screen, $@"^#(\d+) \[Button\] {Regex.Escape(key)}$", RegexOptions.Multiline);
            Assert.True(match.Success, $"no key {key} on the screen");
            return app.Run($"tap {match.Groups[1].Value}");
        }

        /// <summary>
        /// A failed match yields an empty group, so a missing label reads as "".
        /// </summary>
        static string Label(HostSession app, string name) =>
            Regex.Match(app.Screen, $@"^#\d+ \[Label Name=""{name}""\] ?(.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();

        /// <summary>
        /// The first page holds 22 orders, and one scroll to the end loads at most one more page.
        /// The arranged order is 3 units at ¤4.50, which shows as ¤13.50.
        /// </summary>
        [Fact]
        public async Task OrderList_LoadsPagesOf22_MoreOnScroll_AndRefreshReloads()
        {
            await using var app = await OrderList();
            Assert.True(OrderCount(1) > 22);
            Assert.Equal(22, Rows(app).Length);

            app.Run("scroll end");
            Assert.Equal(Math.Min(44, OrderCount(1)), Rows(app).Length);

            Arrange(1, new DateTime(2032, 2, 2), (1, 3));
            // The offline sync's "Refresh" message: the list reloads from the first page.
            app.OnMainThread(() => MessagingCenter.Send(new BraneTro.InternetMessageManager(), "Refresh"));
            // Takes a fresh screen so Rows sees the list after the reload.
            app.Run("screen");
            Assert.Equal(22, Rows(app).Length);
            Assert.Contains("02/02/32 | Fresh Fields Produce | SAVED | ¤13.50", Rows(app));
        }

        [Fact]
        public async Task DeleteOrder_FromItsRowAction_LeavesTheListAndTheServer()
        {
            var order = Arrange(1, new DateTime(2032, 3, 3), (2, 1));
            await using var app = await OrderList();

            // The row is found by the date and supplier prefix, and its Delete row action is run.
            var screen = app.Run($"action {RowOf(app, "03/03/32 | Fresh Fields Produce")} Delete");

            Assert.DoesNotContain("03/03/32", screen);
            Assert.True(TestApp.Toasted(app, "Item deleted successfully", 5));
            // The deletion must also reach the server: the outlet no longer has the order.
            Assert.Null(Data.FindOrder(1, order.StockOrderId));
        }

        [Fact]
        public async Task OpenOrder_ChangeQuantitiesNoteAndLines_SaveKeepsThem()
        {
            // The fifth column is the unit cost: Tomatoes ¤4.50, Onions ¤18.00, Parsley ¤2.20.
            var order = Arrange(1, new DateTime(2032, 4, 4), (1, 2), (2, 1), (3, 3));
            await using var app = await OrderList();

            app.Run("row \"04/04/32\"");
            Assert.IsType<StockOrderDetail>(app.CurrentPage);
            Assert.Equal(new[] { "Tomatoes, Roma | 2 | - | + | ¤4.50", "Onions, Brown | 1 | - | + | ¤18.00", "Parsley, Flat-leaf (bunch) | 3 | - | + | ¤2.20" },
                Columns(app, "theList", 5));

            // Row 1 goes from 2 to 3 (+, +, -), then a note is typed on the same row.
            app.Run("in 1 tap +");
            app.Run("in 1 tap +");
            app.Run("in 1 tap -");
            app.Run("in 1 type \"+ Notes\" Ripe ones please");
            app.Run("row theList 3");
            // C clears the calculator, and 2 * 6 gives 12 in QuantityInput. Finish writes the
            // result into row 3.
            Key(app, "C"); Key(app, "2"); Key(app, "*");
            Key(app, "6");
            Assert.Equal("12", Label(app, "QuantityInput"));
            Key(app, "Finish");
            app.Run("action theList 2 Delete");
            // Deleting a line changes the server's order at once, before Save is tapped.
            Assert.DoesNotContain(order.Lines, l => l.StockSupplierId == 2);
            Assert.Equal(new[] { "Tomatoes, Roma | 3", "Parsley, Flat-leaf (bunch) | 12" }, Columns(app, "theList", 2));

            // Total: 3 × ¤4.50 + 12 × ¤2.20 = ¤13.50 + ¤26.40 = ¤39.90.
            var screen = app.Run("tap Save");

            Assert.IsType<StockOrderList>(app.CurrentPage);
            Assert.Contains("04/04/32 | Fresh Fields Produce | SAVED | ¤39.90", screen);
            Assert.Equal(new[] { (1, 3.0, "Ripe ones please"), (3, 12.0, "") }, order.Lines.Select(l => (l.StockSupplierId, l.StockQty, l.Notes)));
        }

        [Fact]
        public async Task NewOrderFromSupplier_TappedStockFillsTheCart_SaveListsItWithLinesAndTotal()
        {
            await using var app = await OrderList();
            // A Monday, so the date passes the supplier's delivery-day check.
            var date = Next(DayOfWeek.Monday);
            var number = NewNumber();

            var screen = NewOrder(app, "Fresh Fields Produce", date, number, "By Supplier");

            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("[Picker Name=\"SupplierPicker\"] Fresh Fields Produce ", screen);
            // Salmon belongs to another supplier, so the list is limited to the chosen supplier's
            // stock.
            Assert.All(Rows(app, "TheList"), r => Assert.DoesNotContain("Salmon", r));
            // Each tap on a stock row adds one unit, so two taps put Tomatoes at 2.
            app.Run("row TheList Tomatoes");
            app.Run("row TheList Tomatoes");
            screen = app.Run("row TheList Garlic");
            Assert.Equal(new[] { "Tomatoes, Roma | 2", "Garlic | 1" }, Columns(app, "theList", 2));
            // The cart total: 2 × ¤4.50 + ¤16.00 for Garlic = ¤25.00.
            Assert.Contains("] ¤25.00", screen);

            screen = app.Run("tap Save");

            Assert.IsType<StockOrderList>(app.CurrentPage);
            Assert.Contains($"{date:dd/MM/yy} | Fresh Fields Produce | SAVED | ¤25.00", screen);
            var order = Saved(number);
            // The saved order keeps the outlet, supplier and date, and its lines come in tap
            // order.
            Assert.Equal((1, 1, date, 25.0), (order.OutletId, order.SupplierId, order.StockOrderDate.Date, ServerData.OrderTotal(order)));
            var garlic = Data.StockSuppliers.Single(s => s.StockId == Data.Stocks.Single(x => x.StockDesc == "Garlic").StockId);
            Assert.Equal(new[] { (1, 2.0), (garlic.StockSupplierId, 1.0) },
                order.Lines.Select(l => (l.StockSupplierId, l.StockQty)));
        }

        /// <summary>
        /// The page checks, in order: a style chosen, then a supplier row, then a non-empty order
        /// number. It stays on StockOrderAdd while any check fails.
        /// </summary>
        [Fact]
        public async Task NewOrder_WithoutSupplierOrNumber_ShowsTheCodesWarningOnThePage()
        {
            await using var app = await OrderList();
            app.Run("tap New");

            var screen = app.Run("tap Next");
            Assert.Contains("[Label] You must select a template or a supplier to place an order", screen);

            app.Run("pick OrderStylePicker \"By Supplier\"");
            screen = app.Run("tap Next");
            Assert.Contains("[Label] You must select a supplier to place an order", screen);

            app.Run("row \"Fresh Fields Produce\"");
            // Types nothing after the label, which clears the default number.
            app.Run("type \"Order number\" ");
            screen = app.Run("tap Next");
            Assert.Contains("[Label] Order number cannot be empty", screen);
            Assert.IsType<StockOrderAdd>(app.CurrentPage);
        }

        [Fact]
        public async Task NewOrderFromTemplate_FillsTheCartWithItsLines()
        {
            await using var app = await OrderList();
            var number = NewNumber();

            var screen = NewOrder(app, "Weekly Produce", Next(DayOfWeek.Tuesday), number);

            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Equal(new[] { "Tomatoes, Roma | 8", "Onions, Brown | 2", "Parsley, Flat-leaf (bunch) | 4" },
                Columns(app, "theList", 2));
            // 8 × ¤4.50 + 2 × ¤18.00 + 4 × ¤2.20 = ¤36.00 + ¤36.00 + ¤8.80 = ¤80.80.
            Assert.Contains("] ¤80.80", screen);
            app.Run("tap Save");
            Assert.Equal(new[] { (1, 8.0), (2, 2.0), (3, 4.0) }, Saved(number).Lines.Select(l => (l.StockSupplierId, l.StockQty)));
            // The copy saved from a template is a plain order, not a template.
            Assert.False(Saved(number).IsTemplate);
        }

        [Fact]
        public async Task ParLevelOrder_FillsTheCartWithTheParLevelLessTheLastCount()
        {
            await using var app = await OrderList();
            app.Run("tap New");
            app.Run($"date OrderDatePicker {Next(DayOfWeek.Monday):yyyy-MM-dd}");
            app.Run("row \"Fresh Fields Produce\"");

            // No style is picked here: a date and a supplier are enough for a par-level order.
            app.Run("tap \"Par level order\"");
            Assert.Equal(new[] { "Low", "Medium", "High", "Cancel" }, app.Dialog.Buttons);
            var screen = app.Run("answer High");

            // High par levels 16, 24, 10 and 15, less the head office's last counts 4, 18, 1 and 3.
            Assert.IsType<StockList>(app.CurrentPage);
            // 16-4=12, 24-18=6, 10-1=9, 15-3=12. The total ¤232.20 leaves Eggs at ¤4.20 each after
            // ¤54.00, ¤108.00 and ¤19.80.
            Assert.Equal(new[] { "Tomatoes, Roma | 12", "Onions, Brown | 6", "Parsley, Flat-leaf (bunch) | 9", "Eggs, Free Range | 12" },
                Columns(app, "theList", 2));
            Assert.Contains("] ¤232.20", screen);
        }

        [Fact]
        public async Task StockList_SearchClearSortAndPaging()
        {
            await using var app = await OrderList();
            NewOrder(app, "Fresh Fields Produce", Next(DayOfWeek.Monday), NewNumber());
            // The stock list pages by 20, so this supplier's rows must need more than one page.
            var supplierRows = Data.StockSuppliers.Count(s => s.SupplierId == 1);
            Assert.True(supplierRows > 20);
            Assert.Equal(20, Rows(app, "TheList").Length);

            app.Run("scroll TheList end");
            Assert.Equal(supplierRows, Rows(app, "TheList").Length);

            // The first tap sorts the descriptions ascending and the second tap descending.
            // CategoryButton then sorts by category, which puts Dairy first.
            app.Run("tap DescriptionButton");
            Assert.StartsWith("Basil (bunch) |", Rows(app, "TheList")[0]);
            app.Run("tap DescriptionButton");
            Assert.StartsWith("Zucchini |", Rows(app, "TheList")[0]);
            app.Run("tap CategoryButton");
            Assert.StartsWith("Eggs, Free Range | Dairy |", Rows(app, "TheList")[0]);

            app.Run("type SearchDescription bunch");
            app.Run("tap Search");
            // Sorted here so the assert does not depend on the order the search returns.
            Assert.Equal(new[] { "Basil (bunch)", "Coriander (bunch)", "Mint (bunch)", "Parsley, Flat-leaf (bunch)" },
                Rows(app, "TheList").Select(r => r.Split(" | ")[0]).OrderBy(r => r));

            // Clear empties the search box and brings back the first page of 20.
            app.Run("tap Clear");
            Assert.Equal(20, Rows(app, "TheList").Length);
            Assert.Equal("", Find<Entry>(app, "SearchDescription").Text);
        }

        [Fact]
        public async Task StockList_ByCategory_SortsBySupplier()
        {
            await using var app = await OrderList();
            app.Run("tap New");
            app.Run("pick OrderStylePicker \"By Category\"");
            app.Run("row Dairy");
            app.Run("tap Next");

            var dairy = Data.StockCategories.Single(c => c.StockCategoryName == "Dairy").StockCategoryId;
            // One name per stock-supplier row of a Dairy stock, so a supplier of several Dairy
            // items appears once for each of them.
            var suppliers = Data.StockSuppliers.Where(s => Data.Stocks.Any(x => x.StockId == s.StockId && x.StockCategoryId == dairy))
                .Select(s => Data.FindSupplier(s.SupplierId).SupName).OrderBy(n => n).ToArray();
            // The first tap sorts by supplier name ascending, and the second reverses the sort,
            // putting the last name on top.
            app.Run("tap SupplierButton");
            Assert.Equal(suppliers, Rows(app, "TheList").Select(r => r.Split(" | ")[1]));
            app.Run("tap SupplierButton");
            Assert.Equal(suppliers.Last(), Rows(app, "TheList")[0].Split(" | ")[1]);
        }

        [Fact]
        public async Task StockList_Reappearing_KeepsOneEntryPerSupplier()
        {
            await using var app = await OrderList();
            NewOrder(app, "Fresh Fields Produce", Next(DayOfWeek.Monday), NewNumber());
            var choices = app.OnMainThread(() => Find<Picker>(app, "SupplierPicker").Items.ToList());
            // The picker holds one entry per supplier plus one more.
            Assert.Equal(Data.Suppliers.Count + 1, choices.Count);

            app.Run("row TheList Tomatoes");
            app.Run("tap Send");
            Assert.IsType<StockOrderSend>(app.CurrentPage);
            // Coming back makes the stock list appear again, and its picker must neither grow nor
            // lose the chosen supplier.
            app.Run("back");

            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Equal(choices, app.OnMainThread(() => Find<Picker>(app, "SupplierPicker").Items.ToList()));
            Assert.Equal("Fresh Fields Produce", app.OnMainThread(() => Find<Picker>(app, "SupplierPicker").SelectedItem));
        }

        [Fact]
        public async Task DeliveryDate_NotADeliveryDay_IsRefusedWithTheServersMessage_OnNextAndOnSend()
        {
            var monday = Next(DayOfWeek.Monday);
            // Stock-supplier 4 on the arranged orders belongs to supplier 2. 03/05/32 is a Monday,
            // which is refused, and 04/05/32 is a Tuesday.
            var refusal = Data.DeliveryRefusal(2, monday);
            Assert.StartsWith("Harbour Seafood Co does not deliver on Mondays", refusal);
            var order = Arrange(1, new DateTime(2032, 5, 3), (4, 2));
            Arrange(1, new DateTime(2032, 5, 4), (4, 2));
            await using var app = await OrderList();

            var screen = NewOrder(app, "Harbour Seafood Co", monday, NewNumber());
            Assert.IsType<StockOrderAdd>(app.CurrentPage);
            Assert.Contains("[Label] " + refusal, screen);

            app.Run("back");
            app.Run("row \"03/05/32\"");
            // Mails counted before sending, so a refused send must leave the count unchanged.
            var mails = Data.Mails.Count;
            screen = app.Run("tap Send");

            Assert.IsType<StockOrderDetail>(app.CurrentPage);
            Assert.True(TestApp.Toasted(app, Data.DeliveryRefusal(2, order.StockOrderDate), 5));
            Assert.Equal(mails, Data.Mails.Count);

            // On a delivery day a saved order goes to the send page, and its own page is not left busy.
            app.Run("back");
            app.Run("row \"04/05/32\"");
            app.Run("tap Send");
            Assert.IsType<StockOrderSend>(app.CurrentPage);
            screen = app.Run("back");
            Assert.IsType<StockOrderDetail>(app.CurrentPage);
            // The busy overlay shows on the screen as "[Busy".
            Assert.DoesNotContain("[Busy", screen);
        }

        [Fact]
        public async Task SendOrder_MailsTheChosenAndTypedAddresses_AndTheListShowsItSent()
        {
            await using var app = await OrderList();
            var date = Next(DayOfWeek.Wednesday);
            var number = NewNumber();
            NewOrder(app, "Fresh Fields Produce", date, number);
            app.Run("row TheList Limes");

            var screen = app.Run("tap Send");
            Assert.IsType<StockOrderSend>(app.CurrentPage);
            // The send page suggests the supplier's contacts as "name | address".
            Assert.Contains("Grace Green | orders@freshfields.example", screen);
            app.Run("type ContactEntry chef@branetro.example");
            app.Run("row SuggestedEmailList \"Grace Green\"");
            app.Run("type MessageEditor Please deliver before 9am");
            screen = app.Run("tap Send");

            var order = Saved(number);
            var mail = Data.Mails.Last(m => m.StockOrderId == order.StockOrderId);
            // The typed address comes first and the chosen contact second, joined by ";". The body
            // is the message typed.
            Assert.Equal(("chef@branetro.example;orders@freshfields.example", "Please deliver before 9am", "1"), (mail.Recipients, mail.Body, mail.ReportCode));
            Assert.IsType<StockOrderList>(app.CurrentPage);
            // One unit of Limes at ¤7.90. The list returns to its first page of 22 rows with the
            // order marked EMAIL_SENT.
            Assert.Contains($"{date:dd/MM/yy} | Fresh Fields Produce | EMAIL_SENT | ¤7.90", screen);
            Assert.Equal(22, Rows(app).Length);
        }

        [Fact]
        public async Task SendOrder_AnInvalidAddress_IsRefusedAndNothingIsMailed()
        {
            await using var app = await OrderList();
            NewOrder(app, "Fresh Fields Produce", Next(DayOfWeek.Thursday), NewNumber());
            app.Run("row TheList Lemons");
            app.Run("tap Send");
            var mails = Data.Mails.Count;

            // One good address and one bad one in a ";"-separated list: the whole send is refused.
            app.Run("type ContactEntry orders@freshfields.example; not-an-address");
            var screen = app.Run("tap Send");

            Assert.True(TestApp.Toasted(app, "Email address is invalid", 5));
            Assert.IsType<StockOrderSend>(app.CurrentPage);
            Assert.Equal(mails, Data.Mails.Count);
        }

        [Fact]
        public async Task RequisitionOrder_MapsTheLinesSavesAndSends_AndTheServerMarksItSent()
        {
            // The chef's outlet (2) can send requisitions, but the manager's head office cannot.
            await using var app = await OrderList("chef", "chef123");
            var number = NewNumber();
            var screen = NewOrder(app, "Central Kitchen", Next(DayOfWeek.Tuesday), number);
            // For the central kitchen the page offers "Send requisition order" on the stock list.
            Assert.Contains("[Send requisition order]", screen);
            app.Run("row TheList Pizza");
            app.Run("row TheList \"Tomato Sauce\"");

            screen = app.Run("tap \"Send requisition order\"");

            // The toast text must match exactly as the app spells it.
            Assert.True(TestApp.Toasted(app, "Requsition order sent successfully", 5));
            var order = Saved(number);
            Assert.Equal((2, 70, ServerData.RequisitionSent), (order.OutletId, order.SupplierId, order.Status));
            // The stock list's items (702, 701) are the central kitchen's own; the order holds the outlet's ids for them.
            Assert.Equal(new[] { 712, 711 }, order.Lines.Select(l => l.StockSupplierId));
        }

        [Fact]
        public async Task RequisitionOrder_FromTheHeadOffice_IsRefused()
        {
            await using var app = await OrderList();
            var count = OrderCount(1);

            // Next refuses the requisition on StockOrderAdd without leaving the page busy, and no
            // order is added.
            var screen = NewOrder(app, "Central Kitchen", Next(DayOfWeek.Tuesday), NewNumber());

            Assert.IsType<StockOrderAdd>(app.CurrentPage);
            Assert.Contains("[Label] Cannot place requisition order from corporate", screen);
            Assert.DoesNotContain("[Busy]", screen);
            Assert.Equal(count, OrderCount(1));
        }

        [Fact]
        public async Task Calculator_ShowsTheOrderTotal_AndNextAndPreviousWriteTheQuantityAndMove()
        {
            Arrange(1, new DateTime(2032, 6, 6), (1, 2), (3, 1));
            await using var app = await OrderList();
            app.Run("row \"06/06/32\"");

            // Opening row 1 shows the calculator with Next and Previous. The order total is 2 ×
            // ¤4.50 + ¤2.20 = ¤11.20.
            var screen = app.Run("row theList 1");
            Assert.Contains("[Button] Next", screen);
            Assert.Contains("[Button] Previous", screen);
            Assert.Matches(@"\[Label\] Total Order Value\n#\d+ \[Label\] ¤11\.20", screen);
            Key(app, "+");
            // Keying + then 1 makes the quantity 3, so the total becomes 3 × ¤4.50 + ¤2.20 =
            // ¤15.70.
            screen = Key(app, "1");
            Assert.Matches(@"\[Label\] Total Order Value\n#\d+ \[Label\] ¤15\.70", screen);

            // Next writes the quantity into row 1 and moves the calculator to the next line,
            // Parsley.
            screen = Key(app, "Next");
            Assert.Contains("[Label] Parsley, Flat-leaf (bunch)", screen);
            Assert.Equal("Tomatoes, Roma | 3", Columns(app, "theList", 2)[0]);
            Key(app, "Previous");
            // Previous brings back row 1 with the quantity that Next wrote.
            Assert.Equal("3", Label(app, "QuantityInput"));
        }
    }

    /// <summary>The stock list's supplier picker with "All stocks" and recipes: only the LORRIRIA wastage page opens it with no supplier.</summary>
    public class OrderStockListLorririaTests
    {
        /// <summary>
        /// Runs under LorririaFact, not Fact.
        /// </summary>
        [LorririaFact]
        public async Task StockList_AllStocks_IncludesRecipes_AndSearchesEveryStock()
        {
            // Wastage: New, give "Spoiled stock" as the reason, then Add and choose Stock to reach
            // the stock list with no supplier set.
            await using var app = await TestApp.LoggedIn();
            app.Run("menu Wastage");
            app.Run("tap New");
            app.Run("answer ok Spoiled stock");
            app.Run("tap Add");
            var screen = app.Run("answer Stock");
            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("[Picker Name=\"SupplierPicker\"]", screen);
            Assert.Contains("(All stocks | ", screen);

            app.Run("pick SupplierPicker \"All stocks\"");
            screen = app.Run("tap \"Include recipes\"");
            Assert.Contains("[Exclude recipes]", screen);
            // Scrolls until a scroll adds no numbered rows. For example, 20 then 40 then 40 stops,
            // with the whole list loaded.
            for (var rows = 0; rows != Regex.Matches(screen, @"^    \d+\. ", RegexOptions.Multiline).Count;)
            {
                rows = Regex.Matches(screen, @"^    \d+\. ", RegexOptions.Multiline).Count;
                screen = app.Run("scroll TheList end");
            }
            Assert.Contains("Napoli Sauce | Kitchen Prepared", screen);
            Assert.Contains("Salmon Fillet, Atlantic | Seafood", screen);

            // The search matches recipes and stock alike but leaves out rows without "sauce", such
            // as Tomatoes.
            app.Run("type SearchDescription sauce");
            screen = app.Run("tap Search");
            Assert.Contains("\n    1. Tomato Sauce, House | Kitchen Prepared", screen);
            Assert.Contains(". Napoli Sauce | Kitchen Prepared", screen);
            Assert.DoesNotContain("Tomatoes, Roma", screen);

            // Excluding recipes drops Napoli Sauce, a recipe, but keeps Tomato Sauce, House.
            screen = app.Run("tap \"Exclude recipes\"");
            Assert.DoesNotContain("Napoli Sauce", screen);
            Assert.Contains("Tomato Sauce, House", screen);

            app.Run("pick SupplierPicker \"Harbour Seafood Co\"");
            // With a supplier chosen, Clear lists only that supplier's stock, and the recipe
            // toggle is gone.
            screen = app.Run("tap Clear");
            Assert.Contains(". Salmon Fillet, Atlantic | Seafood", screen);
            Assert.Contains(". King Prawns, Green | Seafood", screen);
            Assert.DoesNotContain("Tomato", screen);
            Assert.DoesNotContain("[Include recipes]", screen);
        }
    }
}
