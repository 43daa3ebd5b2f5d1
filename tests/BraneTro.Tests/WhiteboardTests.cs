/*
 * Tests the whiteboard, a page the server builds for an outlet and a date, which the app shows in
 * its web view and whose script calls back into the app. Tests put orders straight into the
 * server's store and open the whiteboard. They then play the script's calls with the host's web
 * command, answering the app's request for the page's date with dateCallback and a time from Iso.
 * Helpers fetch the page from the web view's Source, cut it into supplier sections, and read list
 * rows from the host's screen text. Unique order numbers, names and subjects keep each test's data
 * apart on the one shared server.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using BraneTro.Views;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace BraneTro.Tests
{
    using StockOrder = BraneTro.Server.StockOrder;

    /// <summary>
    /// The whiteboard jobs (issue 8): the whiteboard page, orders and stock put on it, supplier contacts, ad orders and messages.
    /// The page's script is played with the host's web command; what the page shows is the server's answer to the web view's Source.
    /// </summary>
    public class WhiteboardTests
    {
        /// <summary>
        /// One client for every page fetch; Page only issues GETs to the test server.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        static ServerData Data => TestApp.Server.Data;

        /// <summary>A whiteboard order of the head office put straight into the server's store.</summary>
        internal static StockOrder Arrange(DateTime date, params (int StockSupplierId, double Qty)[] lines) =>
            OrderTests.Arrange(1, ServerData.MultiSuppliersOrder, date, lines);

        /// <summary>
        /// A unique order number, W- and eight hex digits of a GUID, so Saved can find it with
        /// Single.
        /// </summary>
        static string NewNumber() => "W-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static StockOrder Saved(string number)
        {
            // Single fails both when the order was not saved and when the number was stored twice;
            // the lock is the same one the empty-cart test takes around its read.
            lock (Data.StockOrders) return Data.StockOrders.Single(o => o.StockOrderNo == number);
        }

        /// <summary>The order list, then the whiteboard of the day of an order on it.</summary>
        static async Task<HostSession> WhiteboardOf(DateTime date)
        {
            // Opens the list's row for the date, written dd/MM/yy and followed by the column
            // separator, so an order must already be on the list for that date.
            var app = await OrderTests.OrderList();
            app.Run($"row \"{date:dd/MM/yy} |\"");
            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            return app;
        }

        /// <summary>
        /// Read on the main thread, where the web view lives; the source names the agent, the date
        /// (empty for today) and the session token.
        /// </summary>
        internal static string Source(HostSession app) =>
            app.OnMainThread(() => app.CurrentPage.FindByName<FormsWebView>("internetContent").Source);

        /// <summary>The page the web view shows: the server's answer to its Source.</summary>
        internal static Task<string> Page(HostSession app) => Http.GetStringAsync(Source(app));

        /// <summary>What the page's script answers to dateCallback(window.currentDate.toJSON()).</summary>
        static string Iso(DateTime day) => day.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");

        /// <summary>
        /// The advertisement as System.Text.Json writes it, used as the argument to the ad handlers
        /// that the page's script calls.
        /// </summary>
        static string AdJson(int index) => System.Text.Json.JsonSerializer.Serialize(Data.Advertisements[index]);

        /// <summary>StockOrderAdd filled in and Next tapped.</summary>
        static string NewOrder(HostSession app, string style, string choice, DateTime date, string number)
        {
            // Sets the style, date, number and the supplier or category row in that order, then
            // Next; the returned screen is the cart's.
            app.Run("tap New");
            app.Run($"pick OrderStylePicker \"{style}\"");
            app.Run($"date OrderDatePicker {date:yyyy-MM-dd}");
            app.Run($"type \"Order number\" {number}");
            app.Run($"row \"{choice}\"");
            return app.Run("tap Next");
        }

        /// <summary>
        /// Takes the lines indented by four spaces under the named list's header, stopping at the
        /// first line without that indent. From each row it drops the "n. " prefix and any trailing
        /// " {Delete}" or " (selected)". A list with no rows gives an empty array.
        /// </summary>
        static string[] Rows(HostSession app, string list) =>
            Regex.Match(app.Screen, $@"^#\d+ \[List Name=""{list}""\][^\n]*\n((?:    [^\n]*\n)*)", RegexOptions.Multiline)
                .Groups[1].Value.Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(r => Regex.Replace(r.Trim(), @"^\d+\. |( \{Delete\})?( \(selected\))?$", "")).ToArray();

        /// <summary>
        /// Keeps the first count cells of each row: with 2, "A | 0 | x" becomes "A | 0".
        /// </summary>
        static string[] Columns(HostSession app, string list, int count) =>
            Rows(app, list).Select(r => string.Join(" | ", r.Split(" | ").Take(count))).ToArray();

        /// <summary>The rows of a supplier's section of the whiteboard page: item, quantity, unit, cost, subtotal, order.</summary>
        static string[] Section(string html, string supplier) =>
            Regex.Matches(Regex.Match(html, $@"<h2>{Regex.Escape(supplier)}</h2>(.*?)</section>", RegexOptions.Singleline).Groups[1].Value,
                    @"<tr><td>(.*?)</td></tr>").Select(m => m.Groups[1].Value.Replace("</td><td>", " | ")).ToArray();

        [Fact]
        public async Task Whiteboard_FromTheOrderListToolbar_ShowsTodaysOrdersAndTheAds_AndAnswersItsConfirmations()
        {
            // Two lines for today: 2 of stock-supplier 8 and 3 of 7, which the page prices at 2 ×
            // 54.00 = 108.00 and 3 × 2.90 = 8.70.
            var order = Arrange(DateTime.Today, (8, 2), (7, 3));
            await using var app = await OrderTests.OrderList();

            app.Run("tap Whiteboard");

            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            // From the toolbar the app asks for the Tablet agent, an empty date for today, and the
            // manager's own session token.
            var source = Regex.Match(Source(app), @"^(.*)/stockorder/Getwhiteboard/\?ctbagent=Tablet&date=&token=(.+)$");
            Assert.Equal(TestApp.Server.BaseUrl, source.Groups[1].Value);
            Assert.Equal("manager", Data.FindSession(source.Groups[2].Value)?.User.UserName);
            var html = await Page(app);
            Assert.Contains($"<h1>Whiteboard {DateTime.Today:dd/MM/yyyy}</h1>", html);
            Assert.Contains($"Eggs, Free Range | 2 | doz | 54.00 | 108.00 | {order.StockOrderNo}", Section(html, "Dairy Direct"));
            Assert.Contains($"Butter, Unsalted | 3 | g | 2.90 | 8.70 | {order.StockOrderNo}", Section(html, "Dairy Direct"));
            Assert.DoesNotContain("WB-0080", html);
            Assert.Contains("<h3>Cold Chain Monitor</h3>", html);
            Assert.Contains("<h3>Kitchen Hood Cleaning</h3>", html);

            // The page asks for confirmation through the app, which passes the answer back to the
            // page's confirmLastAction: false for No and true for Yes.
            app.Run("web showConfirmMsgBox Remove the butter from the whiteboard?");
            Assert.Equal(("Confirmation", "Remove the butter from the whiteboard?"), (app.Dialog?.Title, app.Dialog?.Message));
            Assert.Equal(new[] { "Yes", "No" }, app.Dialog.Buttons);
            Assert.Contains("js: window.confirmLastAction(false);", app.Run("answer No"));
            app.Run("web showConfirmMsgBox Remove the eggs from the whiteboard?");
            Assert.Contains("js: window.confirmLastAction(true);", app.Run("answer Yes"));
        }

        [Fact]
        public async Task CategoryOrder_ListsTheCategorysStock_AddToWhiteboardSavesMarksAndShowsIt()
        {
            await using var app = await OrderTests.OrderList();
            var date = new DateTime(2033, 1, 10);
            var number = NewNumber();

            // A category order goes to a cart showing only Add To Whiteboard, with the category
            // named in its entry.
            var screen = NewOrder(app, "By Category", "Dairy", date, number);

            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("toolbar: [Add To Whiteboard]\n", screen);
            Assert.Contains("[Entry Name=\"CategoryLabel\"] Dairy\n", screen);
            // Expected rows: one for each stock-supplier pairing in category 3, in the store's
            // order, so an item sold by two suppliers appears twice.
            var dairy = Data.StockSuppliers.Select(s => Data.Stocks.Single(x => x.StockId == s.StockId)).Where(x => x.StockCategoryId == 3).Select(x => x.StockDesc);
            Assert.Equal(dairy, Rows(app, "TheList").Select(r => r.Split(" | ")[0]));
            // Each tap adds one; the second supplier's eggs are tapped twice for a quantity of 2.
            app.Run("row TheList Milk");
            app.Run("row TheList \"Eggs, Free Range | Dairy Direct\"");
            app.Run("row TheList \"Eggs, Free Range | Fresh Fields Produce\"");
            app.Run("row TheList \"Eggs, Free Range | Fresh Fields Produce\"");

            // Saving to the whiteboard stores the order and opens the whiteboard for its date. The
            // script gets a Date with a zero-based month, so the first month is passed as 0.
            screen = app.Run("tap \"Add To Whiteboard\"");

            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            Assert.Contains("&date=2033-01-10&token=", Source(app));
            Assert.Contains("js: try { window.currentDate = new Date(2033, 0, 10) }", screen);
            var order = Saved(number);
            // A category order has no single supplier, so SupplierId is -1, yet the page still
            // splits its lines by supplier: 2 × 4.20 = 8.40.
            Assert.Equal((ServerData.MultiSuppliersOrder, -1, date), (order.Status, order.SupplierId, order.StockOrderDate));
            Assert.Equal(new[] { (6, 1.0), (8, 1.0), (9, 2.0) }, order.Lines.Select(l => (l.StockSupplierId, l.StockQty)));
            var html = await Page(app);
            Assert.Equal(new[] { $"Milk, Full Cream | 1 | L | 3.10 | 3.10 | {number}", $"Eggs, Free Range | 1 | doz | 54.00 | 54.00 | {number}" }, Section(html, "Dairy Direct"));
            Assert.Equal(new[] { $"Eggs, Free Range | 2 | doz | 4.20 | 8.40 | {number}" }, Section(html, "Fresh Fields Produce"));
        }

        [Fact]
        public async Task SupplierOrder_AddToWhiteboard_SavesItAsAWhiteboardOrder_WhichTheListOpensOnItsWhiteboard()
        {
            await using var app = await OrderTests.OrderList();
            var date = new DateTime(2033, 1, 17);
            var number = NewNumber();
            // From the order list a supplier's cart also offers Save and Send.
            var screen = NewOrder(app, "By Supplier", "Fresh Fields Produce", date, number);
            Assert.Contains("toolbar: [Add To Whiteboard] [Save] [Send]\n", screen);
            // Two taps on one item give 2 × 4.50 = 9.00, and one tap on another gives 5.50.
            app.Run("row TheList Tomatoes");
            app.Run("row TheList Tomatoes");
            app.Run("row TheList Lemons");

            app.Run("tap \"Add To Whiteboard\"");

            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            Assert.Contains("&date=2033-01-17&token=", Source(app));
            // Stored as a whiteboard order of supplier 1 for the chosen date.
            var order = Saved(number);
            Assert.Equal((ServerData.MultiSuppliersOrder, 1), (order.Status, order.SupplierId));
            Assert.Equal(new[] { $"Tomatoes, Roma | 2 | kg | 4.50 | 9.00 | {number}", $"Lemons | 1 | kg | 5.50 | 5.50 | {number}" },
                Section(await Page(app), "Fresh Fields Produce"));

            // In the order list the whiteboard order's total is 9.00 + 5.50 = 14.50, and tapping
            // its row opens the whiteboard for its date.
            screen = app.Run("menu \"Electronic Order\"");
            Assert.Contains("17/01/33 | Fresh Fields Produce | MULTI_SUPPLIERS_ORDER | ¤14.50", screen);
            app.Run("row \"17/01/33 |\"");
            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            Assert.Contains("&date=2033-01-17&token=", Source(app));
        }

        [Fact]
        public async Task AddStock_FromASuppliersSection_OpensItsCart_AndAddsTheLinesToItsWhiteboardOrder()
        {
            var date = new DateTime(2033, 2, 7);
            // The day's whiteboard order already holds 2 of stock-supplier 1.
            var order = Arrange(date, (1, 2));
            await using var app = await WhiteboardOf(date);
            Assert.Contains("js: try { window.currentDate = new Date(2033, 1, 7) }", app.Screen);
            // The supplier's section offers adding stock through onRequestAddStock with the
            // supplier id; the JSON is HTML-escaped inside the page.
            Assert.Contains("onRequestAddStock(JSON.stringify({&quot;SupplierId&quot;:1,&quot;IsRequisitionSupplier&quot;:false}))", await Page(app));

            // Two date replies are played: the first one's screen still shows the app asking the
            // page for its date, and the cart opens only after the second.
            app.Run("web onRequestAddStock {\"SupplierId\":1,\"IsRequisitionSupplier\":false}");
            Assert.Contains("js: dateCallback(window.currentDate.toJSON());", app.Run($"web dateCallback {Iso(date)}"));
            var screen = app.Run($"web dateCallback {Iso(date)}");

            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("toolbar: [Add To Whiteboard]\n", screen);
            // The cart starts on the section's supplier.
            Assert.Contains("[Picker Name=\"SupplierPicker\"] Fresh Fields Produce ", screen);
            // Tapping the item already on the order raises it from 2 to 3, and two taps add 2 of
            // another item.
            app.Run("row TheList Tomatoes");
            app.Run("row TheList Garlic");
            app.Run("row TheList Garlic");
            app.Run("tap \"Add To Whiteboard\"");

            // After the toast the whiteboard reopens on the same date, and the lines went into the
            // existing order rather than a new one: 3 × 4.50 = 13.50 and 2 × 16.00 = 32.00.
            Assert.True(TestApp.Toasted(app, "Order added to whiteboard"));
            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            Assert.Contains("&date=2033-02-07&token=", Source(app));
            var garlic = Data.StockSuppliers.Single(s => s.SupplierId == 1 && Data.Stocks.Single(x => x.StockId == s.StockId).StockDesc == "Garlic");
            Assert.Equal(new[] { (1, 3.0), (garlic.StockSupplierId, 2.0) }, order.Lines.Select(l => (l.StockSupplierId, l.StockQty)));
            Assert.Equal(new[] { $"Tomatoes, Roma | 3 | kg | 4.50 | 13.50 | {order.StockOrderNo}", $"Garlic | 2 | kg | 16.00 | 32.00 | {order.StockOrderNo}" },
                Section(await Page(app), "Fresh Fields Produce"));
        }

        [Fact]
        public async Task NewOrder_FromTheWhiteboard_StartsOnItsDate_AndPutsTheChosenSuppliersItemsOnIt()
        {
            var date = new DateTime(2033, 2, 14);
            Arrange(date, (1, 1));
            await using var app = await WhiteboardOf(date);

            // SupplierId 0 names no supplier: after the date replies the app opens a new order
            // form with the whiteboard's date already set.
            app.Run("web onRequestAddStock {\"SupplierId\":0,\"IsRequisitionSupplier\":false}");
            app.Run($"web dateCallback {Iso(date)}");
            var screen = app.Run($"web dateCallback {Iso(date)}");

            Assert.IsType<StockOrderAdd>(app.CurrentPage);
            Assert.Contains("[DatePicker Name=\"OrderDatePicker\"] 2033-02-14", screen);
            app.Run("pick OrderStylePicker \"By Supplier\"");
            app.Run("type \"Order number\" " + NewNumber());
            app.Run("row \"Pantry Wholesale\"");
            // Started from the whiteboard, the supplier's cart shows only Add To Whiteboard.
            screen = app.Run("tap Next");
            Assert.Contains("toolbar: [Add To Whiteboard]\n", screen);
            app.Run("row TheList Flour");
            app.Run("tap \"Add To Whiteboard\"");

            Assert.True(TestApp.Toasted(app, "Order added to whiteboard"));
            Assert.Contains("&date=2033-02-14&token=", Source(app));
            // The added order is found by date and supplier 4; it holds one line of stock-supplier
            // 10 at 16.50.
            var added = Data.WhiteboardOrders(1, date).Single(o => o.SupplierId == 4);
            Assert.Equal(new[] { (10, 1.0) }, added.Lines.Select(l => (l.StockSupplierId, l.StockQty)));
            Assert.Equal(new[] { $"Flour, Plain | 1 | kg | 16.50 | 16.50 | {added.StockOrderNo}" }, Section(await Page(app), "Pantry Wholesale"));
        }

        [Fact]
        public async Task AddContact_FromASuppliersSection_IsSaved_AndOfferedWhenAnOrderIsSent()
        {
            var date = new DateTime(2033, 3, 1);
            Arrange(date, (4, 1));
            await using var app = await WhiteboardOf(date);
            // A unique name; the email is the name lowercased, with its space turned into a dot.
            var name = "Ola " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var email = name.Replace(" ", ".").ToLowerInvariant() + "@harbourseafood.example";

            // The argument is the supplier id; a single date reply opens the contact form.
            app.Run("web onRequestAddContact 2");
            app.Run($"web dateCallback {Iso(date)}");
            Assert.IsType<AddSupplier>(app.CurrentPage);
            app.Run($"type NameEntry {name}");
            app.Run($"type EmailEntry {email}");
            app.Run("type PhoneEntry 02 5550 3003");
            app.Run("tap Save");

            Assert.True(TestApp.Toasted(app, "Contact saved"));
            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            var contact = Data.Contacts.Single(c => c.Email == email);
            // Stored for supplier 2 at outlet 1, active, with the name and phone as typed; the
            // page then lists it with the email between escaped angle brackets.
            Assert.Equal((2, 1, name, "02 5550 3003", true), (contact.SupplierId, contact.OutletId, contact.ContactFirstName, contact.PhoneNo, contact.IsActive));
            Assert.Contains($"<li>{name} &lt;{email}&gt; 02 5550 3003</li>", await Page(app));

            // Sending a new order to the same supplier offers the new contact's name and email.
            app.Run("menu \"Electronic Order\"");
            NewOrder(app, "By Supplier", "Harbour Seafood Co", new DateTime(2033, 3, 8), NewNumber());
            app.Run("row TheList Salmon");
            var screen = app.Run("tap Send");
            Assert.IsType<StockOrderSend>(app.CurrentPage);
            Assert.Contains($"{name} | {email}", screen);
        }

        [Fact]
        public async Task AddContact_WithoutAnEmail_OrForNoSupplier_IsNotSaved_AndTheEntriesStay()
        {
            await using var app = await OrderTests.OrderList();
            app.Run("tap Whiteboard");
            // Counted before saving, to show that nothing is added.
            var contacts = Data.Contacts.Count;

            // "none" is no supplier id, so the form opens without a supplier.
            app.Run("web onRequestAddContact none");
            app.Run($"web dateCallback {Iso(DateTime.Today)}");
            app.Run("type NameEntry Nobody");
            // Without an email the form refuses first; with one it still fails for lack of a
            // supplier, stays open and keeps what was typed.
            app.Run("tap Save");
            Assert.True(TestApp.Toasted(app, "Email address cannot be empty."));

            app.Run("type EmailEntry nobody@nowhere.example");
            app.Run("tap Save");

            Assert.True(TestApp.Toasted(app, "Contact not saved"));
            Assert.IsType<AddSupplier>(app.CurrentPage);
            Assert.Contains("[Entry Name=\"EmailEntry\" placeholder=\"Email\"] nobody@nowhere.example", app.Run("screen"));
            Assert.Equal(contacts, Data.Contacts.Count);
        }

        [Fact]
        public async Task AdOrder_ListsTheAdsProductsBesideTheCart_SendPostsTheOrder_AndTheWhiteboardShowsIt()
        {
            var date = new DateTime(2033, 4, 5);
            Arrange(date, (1, 1));
            await using var app = await WhiteboardOf(date);
            // Counted first, so the new order is the only one after them.
            var placed = Data.AdOrders.Count;

            // Ad 0 has products. After one date reply the app opens a cart listing them in
            // TheList, plus a second list, theList, holding each product's quantity, starting at
            // 0. Send is the only toolbar item.
            app.Run($"web onClickOrder {AdJson(0)}");
            var screen = app.Run($"web dateCallback {Iso(date)}");

            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("toolbar: [Send]\n", screen);
            Assert.Equal(new[] { "Cold Chain Monitor", "Temperature Sensor" }, Rows(app, "TheList").Select(r => r.Split(" | ")[0]));
            Assert.Equal(new[] { "Cold Chain Monitor | 0", "Temperature Sensor | 0" }, Columns(app, "theList", 2));
            // Each tap on a product adds one, giving 2 of the second and 1 of the first, then the
            // + on theList's row 2 raises it to 3.
            app.Run("row TheList Temperature");
            app.Run("row TheList Temperature");
            app.Run("row TheList \"Cold Chain\"");
            app.Run("in theList 2 tap +");
            Assert.Equal(new[] { "Cold Chain Monitor | 1", "Temperature Sensor | 3" }, Columns(app, "theList", 2));

            // Send posts the order and returns to the whiteboard for its date; the stored order
            // keeps the advertisement's id, outlet 1, the user's name and the lines, and the page
            // sums it up.
            screen = app.Run("tap Send");

            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            Assert.Contains("&date=2033-04-05&token=", Source(app));
            var order = Data.AdOrders.Skip(placed).Single();
            Assert.Equal((Data.Advertisements[0].AdvId, 1, "Maria Rossi", 1755.0), (order.AdvertisementId, order.OutletId, order.CustomerName, order.Total));
            Assert.Equal(new[] { ("Cold Chain Monitor", 1.0), ("Temperature Sensor", 3.0) }, order.Lines.Select(l => (l.ProductName, l.Quantity)));
            Assert.Contains($"Ordered {order.Created:dd/MM/yyyy} ({order.OrderNo}): 1 x Cold Chain Monitor, 3 x Temperature Sensor, total 1755.00", await Page(app));
        }

        [Fact]
        public async Task AdOrder_WithNothingChosen_IsRefusedWithTheServersMessage_AndTheCartStays()
        {
            await using var app = await OrderTests.OrderList();
            app.Run("tap Whiteboard");
            var placed = Data.AdOrders.Count;
            app.Run($"web onClickOrder {AdJson(0)}");
            app.Run($"web dateCallback {Iso(DateTime.Today)}");

            // With every quantity at 0 the server's refusal is toasted, the cart stays and no
            // order is stored.
            app.Run("tap Send");

            Assert.True(TestApp.Toasted(app, "You can not send an empty order."));
            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Equal(placed, Data.AdOrders.Count);
        }

        [Fact]
        public async Task AdMoreInfo_OffersOrderOnlyForProducts_AndItsChoicesOpenTheWebsiteOrTheOrder()
        {
            await using var app = await OrderTests.OrderList();
            app.Run("tap Whiteboard");

            // Ad 1 is offered without Order, in a dialog titled with the ad's description.
            app.Run($"web onClickMoreInfo {AdJson(1)}");
            Assert.Equal(Data.Advertisements[1].AdvDescription, app.Dialog?.Title);
            Assert.Equal(new[] { "Go To Website", "Contact", "Cancel" }, app.Dialog.Buttons);
            // Going to the website takes one date reply, after which the host logs the opened
            // address.
            app.Run("answer \"Go To Website\"");
            var screen = app.Run($"web dateCallback {Iso(DateTime.Today)}");
            Assert.Contains("-- opened https://www.cleanhoods.example/", screen);

            // Ad 0 adds Order, which opens the same cart as onClickOrder, with every quantity at
            // 0.
            app.Run($"web onClickMoreInfo {AdJson(0)}");
            Assert.Equal(new[] { "Go To Website", "Contact", "Order", "Cancel" }, app.Dialog?.Buttons);
            app.Run("answer Order");
            screen = app.Run($"web dateCallback {Iso(DateTime.Today)}");
            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("toolbar: [Send]\n", screen);
            Assert.Equal(new[] { "Cold Chain Monitor | 0", "Temperature Sensor | 0" }, Columns(app, "theList", 2));
        }

        [Fact]
        public async Task ContactAdvertiser_SendsTheSubjectAndMessage_AndTheWhiteboardShowsItSent()
        {
            await using var app = await OrderTests.OrderList();
            app.Run("tap Whiteboard");
            // A unique subject, so the stored message can be picked out.
            var subject = "Quote " + Guid.NewGuid().ToString("N").Substring(0, 6);

            // One date reply opens the advertiser contact page, which names the advertiser.
            app.Run($"web onClickContact {AdJson(1)}");
            var screen = app.Run($"web dateCallback {Iso(DateTime.Today)}");
            Assert.IsType<AdvertiserContact>(app.CurrentPage);
            Assert.Contains("[Label Name=\"Advertiser\"] Clean Hoods Pty Ltd", screen);
            app.Run($"type SubjectEntry {subject}");
            app.Run("type MessageEditor Please quote a quarterly clean of two hoods.");
            app.Run("tap Send");

            // Polled with WaitFor, since the message may be stored only after the tap's screen is
            // returned.
            Assert.True(TestApp.WaitFor(app, () => Data.AdContacts.Any(c => c.ContactSubject == subject)));
            var message = Data.AdContacts.Single(c => c.ContactSubject == subject);
            // The sender fields come from the logged-in session: ContactEmail holds the user name,
            // along with the company and outlet 1.
            Assert.Equal((Data.Advertisements[1].AdvId, "Please quote a quarterly clean of two hoods.", "Maria Rossi", "manager", "BraneTro Dining Group", 1),
                (message.AdvertisementId, message.ContactContents, message.ContactName, message.ContactEmail, message.ContactCompany, message.OutletId));
            // Back on the whiteboard, the page lists the message as sent.
            app.Run("back");
            Assert.Contains($"Message sent {message.Sent:dd/MM/yyyy}: {subject}", await Page(app));
        }

        [Fact]
        public async Task BackToTheWhiteboard_AfterAPushedPage_ReloadsItForTheDateThePageLastReported()
        {
            // Orders on two different dates, so the reloaded page shows only the second date's
            // order.
            var date = new DateTime(2033, 5, 2);
            var changed = new DateTime(2033, 5, 9);
            Arrange(date, (2, 1));
            var other = Arrange(changed, (5, 2));
            await using var app = await WhiteboardOf(date);

            // The page reports a new date before the contact form opens; cancelling that form
            // reloads the whiteboard for the reported date, not the one it was opened on.
            app.Run($"web dateCallback {Iso(changed)}");
            app.Run("web onRequestAddContact 1");
            app.Run($"web dateCallback {Iso(changed)}");
            Assert.IsType<AddSupplier>(app.CurrentPage);
            var screen = app.Run("tap Cancel");

            Assert.IsType<WhiteboardPage>(app.CurrentPage);
            Assert.Contains("&date=2033-05-09&token=", Source(app));
            Assert.Contains("js: try { window.currentDate = new Date(2033, 4, 9) }", screen);
            // No busy indicator is left after the reload, and the section shows 2 × 140.00 =
            // 280.00.
            Assert.DoesNotContain("[Busy", screen);
            Assert.Equal(new[] { $"King Prawns, Green | 2 | box | 140.00 | 280.00 | {other.StockOrderNo}" }, Section(await Page(app), "Harbour Seafood Co"));
        }

        [Fact]
        public async Task CategoryOrder_WithAnEmptyCart_IsNotSavedNorPutOnTheWhiteboard()
        {
            await using var app = await OrderTests.OrderList();
            var number = NewNumber();
            // Nothing is tapped, so the cart stays empty.
            NewOrder(app, "By Category", "Seafood", new DateTime(2033, 6, 6), number);

            app.Run("tap \"Add To Whiteboard\"");

            // Refused with a toast: the cart stays, and no order with the number was stored.
            Assert.True(TestApp.Toasted(app, "You can not save an empty order."));
            Assert.IsType<StockList>(app.CurrentPage);
            lock (Data.StockOrders) Assert.DoesNotContain(Data.StockOrders, o => o.StockOrderNo == number);
        }
    }
}
