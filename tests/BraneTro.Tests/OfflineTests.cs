using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Models.Response;
using BraneTro.Server;
using BraneTro.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace BraneTro.Tests
{
    using StockOrder = BraneTro.Server.StockOrder;

    /// <summary>
    /// Offline ordering (issue 9): the server stand-in stops answering on its address (the network stays up), the app
    /// keeps orders on the device, and replays them when the server answers again.
    /// </summary>
    public class OfflineTests
    {
        static ServerData Data => TestApp.Server.Data;
        /// <summary>
        /// Within this class Device names the offline order repository, hiding
        /// Xamarin.Forms.Device.
        /// </summary>
        static OfflineStockOrderRepository Device => OfflineStockOrderRepository.Instance;

        /// <summary>Logged in with a day-old cache, then on the order list, which downloads the caches again.</summary>
        static async Task<HostSession> Synced(string user = "manager", string password = "manager123")
        {
            var app = await TestApp.LoggedIn(user, password);
            // Moving the last full sync back two days makes opening the order list download the
            // caches again; before marks the moment, and the wait passes once the stored sync time
            // reaches it.
            await OrderDatabase.SetLastFullSync(DateTime.Now.AddDays(-2));
            var before = DateTime.Now;
            app.Run("menu \"Electronic Order\"");
            Assert.True(TestApp.WaitFor(app, () => OrderDatabase.GetLastFullSync().Result >= before), "the caches were not downloaded");
            return app;
        }

        /// <summary>The server stops answering; the order list, opened again, finds it gone.</summary>
        static async Task GoOffline(HostSession app)
        {
            // Reopening the order list after the pause lets the app notice the server is gone.
            await TestApp.Server.PauseAsync();
            app.Run("menu Dashboard");
            app.Run("menu \"Electronic Order\"");
            // Offline alone is not enough: the list must also show rows from the cache.
            Assert.True(TestApp.WaitFor(app, () => InternetManager.RunOffline && Rows(app).Length > 0, 10), "not offline");
        }

        /// <summary>Leaves no offline order behind and a server that answers, whatever the test did.</summary>
        static async Task Restore(HostSession app)
        {
            // Offline orders and whiteboard requests are deleted before the server resumes, so
            // resuming finds nothing to replay; the last wait's result is not checked, so Restore
            // does not fail if the app stays offline.
            foreach (var order in await OfflineOrders())
                await Device.DeleteOfflineOrder(order.StockOrderId);
            foreach (var request in await Device.GetWhiteboardOrders())
                await Device.DeleteWhiteboardOrder(request.id);
            await TestApp.Server.ResumeAsync();
            app.Run("menu \"Electronic Order\"");
            TestApp.WaitFor(app, () => !InternetManager.RunOffline);
        }

        static Task<List<StockOrderResponse>> OfflineOrders() => Device.GetStockOrders<StockOrderResponse>(0, 10000, -1, "", true);

        /// <summary>
        /// Null when no offline order has the number; two with it would throw.
        /// </summary>
        static StockOrderResponse OfflineOrder(string number) => OfflineOrders().Result.SingleOrDefault(o => o.StockOrderNo == number);

        /// <summary>
        /// Sorted by stock supplier id so comparisons do not depend on the order the device returns
        /// lines in.
        /// </summary>
        static (int, double)[] OfflineLines(int orderId) =>
            Device.GetOrderItems<StockOrderItemResponse>(orderId, 0, 1000).Result.Select(l => (l.StockSupplierId, l.StockQty)).OrderBy(l => l.StockSupplierId).ToArray();

        static StockOrder Saved(string number)
        {
            // Null when the server has no order with the number, as while an order stays offline.
            lock (Data.StockOrders) return Data.StockOrders.SingleOrDefault(o => o.StockOrderNo == number);
        }

        /// <summary>
        /// "OFF-" and the first 8 hex digits of a new GUID, such as OFF-3f2a9c1b, so numbers from
        /// different tests are unlikely to meet.
        /// </summary>
        static string NewNumber() => "OFF-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Runs a command and waits for what it leads to: the host waits for the main thread, HTTP and reachability
        /// checks, not for the device's database, which works on other threads.
        /// </summary>
        static string Run(HostSession app, string command, Func<bool> until)
        {
            app.Run(command);
            // A timeout fails the test with the command and the screen text at that point.
            Assert.True(TestApp.WaitFor(app, until, 10), $"after \"{command}\":\n{app.Screen}");
            return app.Screen;
        }

        static bool On<T>(HostSession app) where T : Page => app.CurrentPage is T;

        /// <summary>StockOrderAdd filled in and Next tapped: the stock list of the supplier with its cart.</summary>
        static string NewOrder(HostSession app, string supplier, DateTime date, string number)
        {
            // The add page counts as ready once it shows the supplier.
            Run(app, "tap New", () => On<StockOrderAdd>(app) && app.Screen.Contains(supplier));
            app.Run($"date OrderDatePicker {date:yyyy-MM-dd}");
            app.Run($"type \"Order number\" {number}");
            app.Run($"row \"{supplier}\"");
            // The stock list counts as ready once TheList has rows.
            return Run(app, "tap Next", () => On<StockList>(app) && Rows(app, "TheList").Length > 0);
        }

        /// <summary>The cart's toolbar command that ends on the order list (Save, Add To Whiteboard, ...).</summary>
        static string ToList(HostSession app, string command) => Run(app, command, () => On<StockOrderList>(app) && Rows(app).Length > 0);

        /// <summary>A new order of the supplier with the stock tapped once each, saved.</summary>
        static string SaveOrder(HostSession app, string supplier, DateTime date, string number, params string[] stock)
        {
            NewOrder(app, supplier, date, number);
            foreach (var item in stock)
                app.Run($"row TheList \"{item}\"");
            return ToList(app, "tap Save");
        }

        /// <summary>The rows of a list as the last screen shows them (the list with no name when none is given).</summary>
        static string[] Rows(HostSession app, string list = null) =>
            Regex.Match(app.Screen, $@"^#\d+ \[List{(list == null ? "" : $@" Name=""{list}""")}\][^\n]*\n((?:    [^\n]*\n)*)", RegexOptions.Multiline)
                .Groups[1].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(r => Regex.Replace(r.Trim(), @"^\d+\. |( \{Delete\})?( \(selected\))?$", "")).ToArray();

        /// <summary>Each order row's status and background, as the order list draws them.</summary>
        static (string Status, Color Colour)[] RowColours(HostSession app) => app.OnMainThread(() =>
        {
            // Runs on the main thread because it reads the live page: the content must be a Grid
            // with exactly one ListView, whose templated cells each carry a StockOrderResponse as
            // binding context.
            var list = ((Grid)((ContentPage)app.CurrentPage).Content).Children.OfType<ListView>().Single();
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            return Enumerable.Range(0, cells.Count).Select(i => (((StockOrderResponse)cells[i].BindingContext).Status, ((ViewCell)cells[i]).View.BackgroundColor)).ToArray();
        });

        /// <summary>
        /// 9 Jan 2035, Harbour Seafood Co, SAVED and 64 give "09/01/35 | Harbour Seafood Co | SAVED
        /// | ¤64.00".
        /// </summary>
        static string Row(DateTime date, string supplier, string status, double total) => $"{date:dd/MM/yy} | {supplier} | {status} | ¤{total:0.00}";

        /// <summary>A new order sent from its cart to the address typed; offline, the send page's alert is answered.</summary>
        static void SendOrder(HostSession app, string supplier, DateTime date, string number, string stock, string message)
        {
            NewOrder(app, supplier, date, number);
            app.Run($"row TheList \"{stock}\"");
            Run(app, "tap Send", () => On<StockOrderSend>(app) && Rows(app, "SuggestedEmailList").Length > 0);
            app.Run("type ContactEntry chef@branetro.example");
            app.Run($"type MessageEditor {message}");
            // Offline, the second Send saves the order with the address and message instead of
            // mailing, and the alert says so.
            Run(app, "tap Send", () => app.Dialog?.Title == "Order Saved Offline");
            Assert.Equal("Order will be sent to the supplier when you reconnect.", app.Dialog.Message);
            Run(app, "answer ok", () => On<StockOrderList>(app) && Rows(app).Length > 0);
        }

        /// <summary>A new order put on the whiteboard from its cart.</summary>
        static void WhiteboardOrder(HostSession app, string supplier, DateTime date, string number, string stock)
        {
            NewOrder(app, supplier, date, number);
            app.Run($"row TheList \"{stock}\"");
            ToList(app, "tap \"Add To Whiteboard\"");
        }

        [Fact]
        public async Task GoOffline_TheListShowsTheCachedOrders()
        {
            var date = new DateTime(2035, 1, 9);
            // A saved server order dated 9 Jan 2035 is arranged before the sync, so it is among
            // the cached orders.
            OrderTests.Arrange(1, ServerData.OrderSaved, date, (4, 2));
            await using var app = await Synced();
            try
            {
                var online = Rows(app);
                Assert.Contains(Row(date, "Harbour Seafood Co", "SAVED", 64), online);

                await GoOffline(app);

                // Compared sorted, so only the set of rows has to match.
                Assert.Equal(online.OrderBy(r => r), Rows(app).OrderBy(r => r));
                // DarkMagenta marks offline orders; no cached server order takes it.
                Assert.All(RowColours(app), r => Assert.NotEqual(Color.DarkMagenta, r.Colour));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task NewOrderOffline_FromTheCachedSupplierAndStock_IsKeptWithANegativeId_AndShowsInItsColour()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var number = NewNumber();

                var screen = Run(app, "tap New", () => On<StockOrderAdd>(app) && Rows(app, "TheSupplierList").Length > 0);
                // Offline, suppliers and templates come from the downloaded cache: every supplier
                // and the one template.
                Assert.Contains($"[List Name=\"TheSupplierList\"] {Data.Suppliers.Count} rows", screen);
                Assert.Equal(new[] { "Weekly Produce" }, Rows(app, "TheTemplateList"));
                app.Run("date OrderDatePicker 2035-01-10");
                app.Run($"type \"Order number\" {number}");
                app.Run("row \"Fresh Fields Produce\"");
                Run(app, "tap Next", () => On<StockList>(app) && Rows(app, "TheList").Length > 0);
                Assert.Contains(Rows(app, "TheList"), r => r.StartsWith("Tomatoes, Roma | Produce"));

                // Garlic tapped and then lowered to 0 makes the cart count as empty, so Save is
                // refused with a toast.
                app.Run("row TheList Garlic");
                app.Run("in theList 1 tap -");
                app.Run("tap Save");
                Assert.True(TestApp.Toasted(app, "You can not save an empty order.", 15));
                app.Run("row TheList Tomatoes");
                app.Run("row TheList Tomatoes");
                app.Run("row TheList Onions");
                Run(app, "action theList 3 Delete", () => Rows(app, "theList").Length == 2);
                // Only name and quantity, the first two columns, are compared.
                Assert.Equal(new[] { "Garlic | 0", "Tomatoes, Roma | 2" }, Rows(app, "theList").Select(r => string.Join(" | ", r.Split(" | ").Take(2))));
                ToList(app, "tap Save");

                Assert.Contains(Row(new DateTime(2035, 1, 10), "Fresh Fields Produce", "OFFLINE_ORDER", 9), Rows(app));
                Assert.True(TestApp.Toasted(app, "Order Saved To This Device. You need to Go Online to save to BraneTro", 15));
                var kept = OfflineOrder(number);
                // Offline orders take ids below -1 on the device.
                Assert.True(kept.StockOrderId < -1);
                // The zero-quantity Garlic line (725) is kept with the order beside Tomatoes (1).
                Assert.Equal(new[] { (1, 2.0), (725, 0.0) }, OfflineLines(kept.StockOrderId));
                Assert.Null(Saved(number));
                var colours = RowColours(app);
                // Exactly one row, the new offline order, is DarkMagenta.
                Assert.Equal(new[] { Color.DarkMagenta }, colours.Where(r => r.Status == "OFFLINE_ORDER").Select(r => r.Colour));
                Assert.All(colours.Where(r => r.Status != "OFFLINE_ORDER"), r => Assert.NotEqual(Color.DarkMagenta, r.Colour));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task OfflineOrder_OpenedAndSavedAgainOffline_KeepsEachLineOnce_AndNotTheOneDeleted()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var number = NewNumber();
                SaveOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 22), number, "Coriander", "Mint", "Celery");
                var id = OfflineOrder(number).StockOrderId;

                // The command's row index is 1-based, hence + 1 on the array index; the detail
                // opens with the three lines saved.
                Run(app, $"row {Array.FindIndex(Rows(app), r => r.StartsWith("22/01/35")) + 1}", () => On<StockOrderDetail>(app) && Rows(app, "theList").Length == 3);
                Assert.StartsWith("Coriander (bunch) | 1", Rows(app, "theList")[1]);
                Run(app, "action theList 2 Delete", () => Rows(app, "theList").Length == 2);
                ToList(app, "tap Save");

                // Saving again offline updates the same device order instead of adding one.
                Assert.Equal(id, OfflineOrder(number).StockOrderId);
                // The two lines left appear once each, with Coriander's line gone.
                Assert.Equal(new[] { (735, 1.0), (736, 1.0) }, OfflineLines(id));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task SendAndAddToWhiteboardOffline_AreQueuedWithTheirOrders_TheMailKept()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var (sent, whiteboard) = (NewNumber(), NewNumber());

                SendOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 11), sent, "Lemons", "Deliver when you can");
                WhiteboardOrder(app, "Dairy Direct", new DateTime(2035, 1, 12), whiteboard, "Eggs");

                // Newest order date first: the whiteboard order of the 12th ahead of the sent one
                // of the 11th.
                Assert.Equal(new[] { Row(new DateTime(2035, 1, 12), "Dairy Direct", "OFFLINE_ORDER", 54), Row(new DateTime(2035, 1, 11), "Fresh Fields Produce", "OFFLINE_ORDER", 5.5) },
                    Rows(app).Where(r => r.Contains("OFFLINE_ORDER")));
                var queued = OfflineOrder(sent);
                // The send is queued as SaveAndSend with the mail typed, tied to the device
                // order's id and carrying report code "1".
                Assert.Equal(OrderReconnectAction.SaveAndSend, queued.ReconnectAction);
                var mail = queued.ReconnectEmail;
                Assert.Equal(("chef@branetro.example", "Deliver when you can", queued.StockOrderId, "1"), (mail.Recipients, mail.Body, mail.StockOrderId, mail.ReportCode));
                Assert.Equal(OrderReconnectAction.SaveAndAddToWhiteboard, OfflineOrder(whiteboard).ReconnectAction);
                // Neither order reached the server.
                Assert.Null(Saved(sent));
                Assert.Null(Saved(whiteboard));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task BackOnline_TheReconnectCheckReplaysEachOrderByItsAction_AndTheWhiteboardStock()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var (saved, sent, whiteboard) = (NewNumber(), NewNumber(), NewNumber());
                // Three offline orders, one per reconnect action: saved, sent and added to the
                // whiteboard.
                SaveOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 13), saved, "Tomatoes", "Tomatoes");
                SendOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 14), sent, "Limes", "Deliver when you can");
                WhiteboardOrder(app, "Dairy Direct", new DateTime(2035, 1, 15), whiteboard, "Eggs");
                Run(app, "tap Whiteboard", () => On<WhiteboardPage>(app));
                // web commands call the callbacks the whiteboard page registered on its web view,
                // as the page's script would: a request to add stock of supplier 1, then the
                // whiteboard date.
                app.Run("web onRequestAddStock {\"SupplierId\":1,\"IsRequisitionSupplier\":false}");
                app.Run("web dateCallback 2035-01-16T12:00:00");
                Run(app, "web dateCallback 2035-01-16T12:00:00", () => On<StockList>(app) && Rows(app, "TheList").Length > 0);
                app.Run("row TheList Basil");
                app.Run("row TheList Basil");
                // From the whiteboard page, Add To Whiteboard offline queues a whiteboard request
                // rather than an offline order.
                Run(app, "tap \"Add To Whiteboard\"", () => Device.GetWhiteboardOrders().Result.Count == 1);
                Assert.True(TestApp.Toasted(app, "Order saved locally, will be added to Whiteboard when next online.", 15));
                var stock = (await Device.GetWhiteboardOrders()).Single();
                // The request holds the date sent and one line: stock supplier 733 at quantity 2
                // from the two Basil taps.
                Assert.Equal((new DateTime(2035, 1, 16), 733, 2.0), (stock.whiteboardDate.Date, stock.whiteboardStockOrderDetails.Single().stockSupplierId, stock.whiteboardStockOrderDetails.Single().stockQty));
                Run(app, "menu \"Electronic Order\"", () => Rows(app).Count(r => r.Contains("OFFLINE_ORDER")) == 3);
                int lastId;
                // The highest server id before resuming, so the orders the replay makes are those
                // above it.
                lock (Data.StockOrders) lastId = Data.StockOrders.Max(o => o.StockOrderId);

                await TestApp.Server.ResumeAsync();

                // Resuming lets the app's reconnect check replay the queue; the wait allows it 45
                // to notice.
                Assert.True(TestApp.Toasted(app, "All Offline Orders Saved Successfully", 45), "no reconnect");
                Assert.True(TestApp.Toasted(app, "Order Added to whiteboard", 15));
                // The saved order is listed as SAVED once the list refreshes after the replay.
                Assert.True(TestApp.WaitFor(app, () => Rows(app).Contains(Row(new DateTime(2035, 1, 13), "Fresh Fields Produce", "SAVED", 9)), 10), "the list was not refreshed");
                // The whiteboard order becomes MULTI_SUPPLIERS_ORDER and the sent one EMAIL_SENT.
                Assert.Equal(new[] { Row(new DateTime(2035, 1, 15), "Dairy Direct", "MULTI_SUPPLIERS_ORDER", 54), Row(new DateTime(2035, 1, 14), "Fresh Fields Produce", "EMAIL_SENT", 7.9) },
                    Rows(app).Where(r => r.StartsWith("15/01/35") || r.StartsWith("14/01/35")));
                // The two Tomatoes taps arrive as one line of quantity 2.
                Assert.Equal(new[] { (1, 2.0) }, Saved(saved).Lines.Select(l => (l.StockSupplierId, l.StockQty)));
                // The replay sends the queued mail unchanged for the sent order.
                var mail = Data.Mails.Single(m => m.StockOrderId == Saved(sent).StockOrderId);
                Assert.Equal(("chef@branetro.example", "Deliver when you can", "1"), (mail.Recipients, mail.Body, mail.ReportCode));
                Assert.Equal("MULTI_SUPPLIERS_ORDER", Saved(whiteboard).Status);
                List<StockOrder> made;
                lock (Data.StockOrders) made = Data.StockOrders.Where(o => o.StockOrderId > lastId).ToList();
                // The whiteboard request becomes its own server order, dated the 16th, for
                // supplier 1 with the Basil line.
                var board = made.Single(o => o.StockOrderDate == new DateTime(2035, 1, 16));
                Assert.Equal((1, "MULTI_SUPPLIERS_ORDER", 733, 2.0), (board.SupplierId, board.Status, board.Lines.Single().StockSupplierId, board.Lines.Single().StockQty));
                // Exactly four new server orders: the three replayed and the one made from the
                // whiteboard request.
                Assert.Equal(new[] { saved, sent, whiteboard, board.StockOrderNo }.OrderBy(n => n), made.Select(o => o.StockOrderNo).OrderBy(n => n));
                // The device keeps no replayed order or request, and no whiteboard stock line
                // either.
                Assert.True(TestApp.WaitFor(app, () => OfflineOrders().Result.Count == 0 && Device.GetWhiteboardOrders().Result.Count == 0, 5), "the device kept a replayed order");
                Assert.Equal(0, await (await OrderDatabase.GetConnection()).Table<WhiteboardStockItemDetailsRequest>().CountAsync());
                Assert.False(InternetManager.RunOffline);
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task BackOnline_WithNoOfflineOrders_TheListShowsTheServersOrdersAgain()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var date = new DateTime(2035, 1, 23);
                // Arranged on the server while the app is offline, so only a refresh after
                // resuming can show it.
                OrderTests.Arrange(1, ServerData.OrderSaved, date, (4, 2));

                await TestApp.Server.ResumeAsync();

                // With nothing queued, resuming still reloads the list from the server.
                Assert.True(TestApp.WaitFor(app, () => Rows(app).Contains(Row(date, "Harbour Seafood Co", "SAVED", 64)), 45), "the list was not refreshed");
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task Sync_AfterAStockItemMovedToAnotherSupplier_EndsWithTheItemUnderItsNewSupplier()
        {
            await using var app = await Synced();
            // Flour is moved from supplier 4 to Dairy Direct (3) on the server; the finally moves
            // it back, as the data is shared with other tests.
            var flour = Data.StockSuppliers.Single(s => s.StockSupplierId == 10);
            try
            {
                flour.SupplierId = 3;
                // A fresh full sync brings the move into the cache before going offline.
                await OrderDatabase.SetLastFullSync(DateTime.Now.AddDays(-2));
                var before = DateTime.Now;
                app.Run("menu Dashboard");
                app.Run("menu \"Electronic Order\"");
                Assert.True(TestApp.WaitFor(app, () => OrderDatabase.GetLastFullSync().Result >= before), "the caches were not downloaded");
                await GoOffline(app);

                NewOrder(app, "Dairy Direct", new DateTime(2035, 1, 24), NewNumber());

                // The cached stock list of Dairy Direct now holds Flour.
                Assert.Contains(Rows(app, "TheList"), r => r.StartsWith("Flour, Plain"));
            }
            finally
            {
                flour.SupplierId = 4;
                await Restore(app);
            }
        }

        [Fact]
        public async Task RequisitionOffline_IsQueued_AndSentWithTheRequisitionIdsOnTheNextRequest()
        {
            // Logged in as chef, ordering from Central Kitchen.
            await using var app = await Synced("chef", "chef123");
            try
            {
                await GoOffline(app);
                var number = NewNumber();
                NewOrder(app, "Central Kitchen", new DateTime(2035, 1, 16), number);
                app.Run("row TheList Pizza");
                app.Run("row TheList \"Tomato Sauce\"");

                // Offline, sending the requisition queues it as an offline order.
                ToList(app, "tap \"Send requisition order\"");

                Assert.True(TestApp.Toasted(app, "Requisition order will send when next online", 15), "not queued");
                // The device order is polled for, as the device database works on other threads.
                Assert.True(TestApp.WaitFor(app, () => OfflineOrder(number)?.ReconnectAction == OrderReconnectAction.SendRequisition, 5));
                // On the device the lines keep 701 and 702; the server order below gets 711 and
                // 712.
                Assert.Equal(new[] { (701, 1.0), (702, 1.0) }, OfflineLines(OfflineOrder(number).StockOrderId));
                // No error toast may appear during the wait while offline.
                Assert.False(TestApp.Toasted(app, "Error occurred while sending requisition order", 6));

                await TestApp.Server.ResumeAsync();
                // Reopening the list makes a request, with which the queued requisition is sent.
                app.Run("menu \"Electronic Order\"");

                Assert.True(TestApp.WaitFor(app, () => Saved(number)?.Status == ServerData.RequisitionSent, 15), "requisition not sent");
                var order = Saved(number);
                Assert.Equal((2, 70), (order.OutletId, order.SupplierId));
                Assert.Equal(new[] { 711, 712 }, order.Lines.Select(l => l.StockSupplierId).OrderBy(i => i));
                // Once sent, the device keeps no offline order.
                Assert.True(TestApp.WaitFor(app, () => OfflineOrders().Result.Count == 0, 10), "offline order left");
                Assert.True(TestApp.Toasted(app, "All Offline Orders Saved Successfully", 15));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task DeleteOfflineOrder_LeavesTheListAndTheDevice_WithItsLines()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var number = NewNumber();
                SaveOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 17), number, "Carrots", "Celery");
                var id = OfflineOrder(number).StockOrderId;
                Assert.Equal(2, OfflineLines(id).Length);
                var row = Array.FindIndex(Rows(app), r => r.StartsWith("17/01/35")) + 1;

                // Deleting the offline row removes it from the list and, as checked below, the
                // order and its lines from the device.
                var screen = Run(app, $"action {row} Delete", () => !Rows(app).Any(r => r.StartsWith("17/01/35")));

                Assert.True(TestApp.Toasted(app, "Item deleted successfully", 15));
                Assert.Null(OfflineOrder(number));
                Assert.Empty(OfflineLines(id));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task Reconnecting_WhileTheServerIsStillDown_KeepsEachOfflineOrderAsItWas_AndShowsTheFailureAlert()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                SaveOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 18), NewNumber(), "Ginger");
                WhiteboardOrder(app, "Dairy Direct", new DateTime(2035, 1, 19), NewNumber(), "Milk");
                // The whiteboard order is polled for, as the device database works on other
                // threads.
                Assert.True(TestApp.WaitFor(app, () => OfflineOrders().Result.Count(o => o.ReconnectAction == OrderReconnectAction.SaveAndAddToWhiteboard) == 1, 5));
                // Each order's id, number, action and single line, to compare after the failed
                // replay.
                var before = (await OfflineOrders()).OrderBy(o => o.StockOrderId).Select(o => (o.StockOrderId, o.StockOrderNo, o.ReconnectAction, OfflineLines(o.StockOrderId).Single())).ToList();
                Assert.Equal(2, before.Count);

                // The about page's analytics mail tries to go back online first, and replays the orders.
                app.Run("menu \"About us\"");

                // The server is still paused, so the replay fails and the alert shows.
                Assert.True(TestApp.WaitFor(app, () => app.Dialog?.Title == "Some Offline Orders Could Not Be Saved", 15), "no failure alert");
                // Nothing on the device changed: same ids, numbers, actions and lines.
                Assert.Equal(before, (await OfflineOrders()).OrderBy(o => o.StockOrderId).Select(o => (o.StockOrderId, o.StockOrderNo, o.ReconnectAction, OfflineLines(o.StockOrderId).Single())));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task Replay_AnOrderWithAZeroQuantityLine_IsDroppedNotUploaded_AndTheFailureAlertShows()
        {
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var number = NewNumber();
                NewOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 20), number);
                app.Run("row TheList Zucchini");
                app.Run("row TheList Eggplant");
                // Eggplant is lowered to 0, so the order is kept offline with a zero line (731,
                // 0).
                app.Run("in theList 2 tap -");
                ToList(app, "tap Save");
                Assert.Equal(new[] { (730, 1.0), (731, 0.0) }, OfflineLines(OfflineOrder(number).StockOrderId));

                await TestApp.Server.ResumeAsync();
                app.Run("menu \"Electronic Order\"");

                // On replay the order is dropped from the device and never sent, and the failure
                // alert still shows.
                Assert.True(TestApp.WaitFor(app, () => app.Dialog?.Title == "Some Offline Orders Could Not Be Saved", 15), "no failure alert");
                Assert.Null(OfflineOrder(number));
                Assert.Null(Saved(number));
            }
            finally
            {
                await Restore(app);
            }
        }

        [Fact]
        public async Task Replay_RefusedByTheServer_KeepsTheOrder_WhichLeadsTheListWithoutHidingServerOrders_AndDeletesWithoutTheServer()
        {
            // A stock item of supplier 1 made only for this test, so it enters the cache at sync.
            var stock = new Stock { StockId = 9901, StockCode = "OFF-TRU", StockDesc = "Truffles, Black", StockCategoryId = 1, UnitOfMeasurementId = 1, StockUnit = 1, IsActive = true };
            var item = new StockSupplier { StockSupplierId = 9901, StockId = 9901, SupplierId = 1, SupplierCost = 900, SupplierSellingUnit = 1, SupplierUOMId = 1 };
            Data.Stocks.Add(stock);
            Data.StockSuppliers.Add(item);
            await using var app = await Synced();
            try
            {
                await GoOffline(app);
                var number = NewNumber();
                NewOrder(app, "Fresh Fields Produce", new DateTime(2035, 1, 21), number);
                // Searching narrows the cached list to the one truffle item.
                app.Run("type SearchDescription Truffles");
                Run(app, "tap Search", () => Rows(app, "TheList").Length == 1);
                app.Run("row TheList Truffles");
                ToList(app, "tap Save");
                var id = OfflineOrder(number).StockOrderId;
                // Removed from the server after the offline save, so the server refuses the
                // replayed order.
                Data.StockSuppliers.Remove(item);

                await TestApp.Server.ResumeAsync();
                app.Run("menu \"Electronic Order\"");

                Assert.True(TestApp.WaitFor(app, () => app.Dialog?.Title == "Some Offline Orders Could Not Be Saved", 15), "no failure alert");
                // The refused order stays on the device with its id.
                Assert.Equal(id, OfflineOrder(number)?.StockOrderId);
                Assert.Null(Saved(number));
                List<string> server;
                // The server's rows as the list should show them: outlet 1's non-template orders
                // by date then id, newest first, the first 44 (two pages of 22), each as date,
                // supplier and status with empty parts left out.
                lock (Data.StockOrders)
                    server = Data.StockOrders.Where(o => o.OutletId == 1 && !o.IsTemplate).OrderByDescending(o => o.StockOrderDate).ThenByDescending(o => o.StockOrderId)
                        .Take(44).Select(o => string.Join(" | ", new[] { $"{o.StockOrderDate:dd/MM/yy}", Data.FindSupplier(o.SupplierId)?.SupName, Data.OrderStatus(o) }.Where(t => !string.IsNullOrEmpty(t)))).ToList();
                // More than one page, so the check covers rows loaded by scrolling.
                Assert.True(server.Count > 22);
                // The offline order leads the list and every server row still follows it.
                Run(app, "scroll end", () => Rows(app).Length == 1 + server.Count);
                var rows = Rows(app);
                // One truffle at its cost of 900 makes the total.
                Assert.Equal(Row(new DateTime(2035, 1, 21), "Fresh Fields Produce", "OFFLINE_ORDER", 900), rows[0]);
                // The server rows are compared without their last column, the total.
                Assert.Equal(server, rows.Skip(1).Select(r => string.Join(" | ", r.Split(" | ").SkipLast(1))));

                // The offline order is deleted even though the server refused it.
                Run(app, "action 1 Delete", () => !Rows(app).Any(r => r.StartsWith("21/01/35")));

                Assert.True(TestApp.Toasted(app, "Item deleted successfully", 15));
                Assert.Null(OfflineOrder(number));
            }
            finally
            {
                // Removed again in case the test ended before the earlier removal; removing a
                // missing item does nothing.
                Data.StockSuppliers.Remove(item);
                Data.Stocks.Remove(stock);
                await Restore(app);
            }
        }
    }
}
