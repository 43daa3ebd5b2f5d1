/*
 * Exercises the PDF invoice flow of the "Receive Order" menu for the chef user against in-memory
 * server data. Helpers first copy seed receipts, invoices, orders and pending stock items into
 * fresh records with the next free ids, so tests do not share or alter the seed rows. Each test
 * then drives the app by text commands and checks both the rendered screen and the server records.
 * The screen text is read with regular expressions, and linking, hiding, adding, deleting and
 * allocating are also checked on the records. Tests that create stock offers remove them again in
 * a finally block so later tests see the seeded catalogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using BraneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>
    /// PDF invoices waiting in the receipt list (menu "Receive Order"): linking one to an order or to a supplier, hiding
    /// it, its new stock items and their allocation to outlets. Each test makes its own placeholder receipt and invoice
    /// (copies of seed receipts 5004 and 5005 with the seed's new stock items) and its orders to link to, in the chef's
    /// outlet (Harbour Street Kitchen), dated now so the receipt heads the chef's list.
    /// </summary>
    public class PdfTests
    {
        /// <summary>
        /// Supplier ids used as Pantry and Dairy, and the id of the chef's outlet, in the seed
        /// data.
        /// </summary>
        const int Pantry = 4, Dairy = 3, ChefOutlet = 2;

        static ServerData Data => TestApp.Server.Data;

        /// <summary>
        /// A JSON round trip gives a new object graph, so changing the copy leaves the seed record
        /// untouched; only what System.Text.Json serializes is carried over.
        /// </summary>
        static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));

        /// <summary>A placeholder receipt of a PDF invoice (a copy of seed receipt 5004) and its invoice, from the supplier (0: anonymous).</summary>
        static (ReceivingOrder Order, ProformaInvoice Invoice, List<StockPending> Items) NewPdfReceipt(int supplierId, bool newItems = false)
        {
            // Holding the ProformaInvoices lock keeps concurrent NewPdfReceipt calls from taking
            // the same Max + 1 id before either has added its record.
            lock (Data.ProformaInvoices)
            {
                var order = Copy(Data.ReceivingOrders.Single(o => o.StockOrderId == 5004));
                // Hidden orders are included in the maximum, so an id still held by a hidden order
                // is never reused; if the largest id among both lists is 5020, the copy gets 5021.
                order.StockOrderId = Data.ReceivingOrders.Concat(Data.HiddenStockOrders).Max(o => o.StockOrderId) + 1;
                (order.SupplierId, order.OutletId, order.StockOrderDate) = (supplierId, ChefOutlet, DateTime.Now);
                Data.ReceivingOrders.Add(order);
                var invoice = Copy(Data.ProformaInvoices.Single(p => p.ProformaInvoiceId == 7004));
                (invoice.ProformaInvoiceId, invoice.StockOrderId, invoice.SupplierId) = (Data.ProformaInvoices.Max(p => p.ProformaInvoiceId) + 1, order.StockOrderId, supplierId);
                Data.ProformaInvoices.Add(invoice);
                var items = new List<StockPending>();
                // With newItems false the loop runs over an empty list and the invoice gets no
                // pending stock items.
                foreach (var seed in newItems ? Data.StockPendings.Where(p => p.ProformaInvoiceId == 7005).ToList() : new List<StockPending>())
                {
                    var item = Copy(seed);
                    // Ids are taken one at a time after each Add, so several copied items get
                    // consecutive ids instead of one shared id.
                    item.StockPendingId = Data.StockPendings.Max(p => p.StockPendingId) + 1;
                    item.StockSupplierId = Data.StockPendings.Max(p => p.StockSupplierId) + 1;
                    (item.ProformaInvoiceId, item.StockCode) = (invoice.ProformaInvoiceId, $"{seed.StockCode}-{item.StockPendingId}");
                    // The item list gets its own lock, separate from the outer invoice lock.
                    lock (Data.StockPendings) Data.StockPendings.Add(item);
                    items.Add(item);
                }
                return (order, invoice, items);
            }
        }

        /// <summary>An order of the supplier to link a PDF to (a copy of seed order 5009, numbered PO-id), the given days from today.</summary>
        static ReceivingOrder NewOrder(int supplierId, int days)
        {
            var order = Copy(Data.ReceivingOrders.Single(o => o.StockOrderId == 5009));
            // The same id rule as NewPdfReceipt: one above the largest id among visible and hidden
            // orders.
            order.StockOrderId = Data.ReceivingOrders.Concat(Data.HiddenStockOrders).Max(o => o.StockOrderId) + 1;
            (order.StockOrderNo, order.SupplierId, order.OutletId, order.StockOrderDate) = ($"PO-{order.StockOrderId}", supplierId, ChefOutlet, DateTime.Today.AddDays(days));
            lock (Data.ReceivingOrders) Data.ReceivingOrders.Add(order);
            return order;
        }

        /// <summary>Takes out of the suppliers' stock what the new items became, so other tests' stock lists stay as seeded.</summary>
        static void ForgetCatalogue(List<StockPending> items)
        {
            // The offers to remove are the supplier stock entries whose ids equal the ones given
            // to the test's pending items.
            var offers = Data.StockSuppliers.Where(s => items.Any(i => i.StockSupplierId == s.StockSupplierId)).ToList();
            Data.StockSuppliers.RemoveAll(offers.Contains);
            // A stock is dropped only if it belonged to a removed offer and no remaining offer
            // refers to it, so a stock that an item was linked to and is still offered elsewhere
            // stays.
            Data.Stocks.RemoveAll(s => offers.Any(o => o.StockId == s.StockId) && Data.StockSuppliers.All(o => o.StockId != s.StockId));
        }

        static async Task<HostSession> ChefOnReceipts()
        {
            var app = await TestApp.LoggedIn("chef", "chef123");
            app.Run("menu \"Receive Order\"");
            return app;
        }

        /// <summary>The number of the order's row on LinkPDFInvoice.</summary>
        static int RowOf(HostSession app, ReceivingOrder order)
        {
            // Captures the leading row number of the first screen line that contains the order
            // number between pipes; the order must already be listed, or the assert below fails
            // with the screen dump.
            var row = Regex.Match(app.Screen, $@"(\d+)\. [^\n]*\| {order.StockOrderNo} \|");
            Assert.True(row.Success, $"no row of {order.StockOrderNo} on\n{app.Screen}");
            return int.Parse(row.Groups[1].Value);
        }

        /// <summary>Taps an order's tick button: the last of its row's 11 views (three labels per order line, 2 lines).</summary>
        static string SelectOrder(HostSession app, ReceivingOrder order) => app.Run($"in {RowOf(app, order)} tap 11");

        /// <summary>From the receipt list, the new stock items page of the receipt just made, through "No match order".</summary>
        static void OpenNewItems(HostSession app)
        {
            // Row 1 is the receipt made last by NewPdfReceipt, since it is dated now.
            app.Run("row 1");
            app.Run("tap \"No match order\"");
            Assert.IsType<UnallocatedItemsPage>(app.CurrentPage);
        }

        [Fact]
        public async Task LinkOrder_ShowsThePdfAndTheSuppliersOrdersAroundToday_ExpandsOne_AndLinksTheInvoiceToIt()
        {
            // The order dated one day ago falls inside the default date range; the one five days
            // ago falls outside it.
            var (placeholder, invoice, _) = NewPdfReceipt(Pantry);
            var near = NewOrder(Pantry, -1);
            var earlier = NewOrder(Pantry, -5);
            await using var app = await ChefOnReceipts();

            var screen = app.Run("row 1");
            Assert.IsType<LinkPDFInvoice>(app.CurrentPage);
            var pdf = Regex.Match(screen, @"\[WebView\] (\S+)").Groups[1].Value;
            Assert.EndsWith("/files/ProformaInvoice?fileName=PW-10456.pdf", pdf);
            var file = await new HttpClient().GetAsync(pdf);
            Assert.Equal("application/pdf", file.Content.Headers.ContentType?.MediaType);
            Assert.Contains("Invoice No: PW-10456", await file.Content.ReadAsStringAsync());
            // The default search range runs from two days before today to two days after, as the
            // two date pickers show.
            Assert.Contains($"#3 [DatePicker] {DateTime.Today.AddDays(-2):yyyy-MM-dd}", screen);
            Assert.Contains($"#5 [DatePicker] {DateTime.Today.AddDays(2):yyyy-MM-dd}", screen);
            Assert.Contains($"| + | {near.StockOrderNo} | {near.StockOrderDate:dd/MM/yy} | ¤108.00", screen);
            Assert.DoesNotContain(earlier.StockOrderNo, screen);

            // Moving the start date to six days back and searching brings the older order into the
            // list.
            app.Run($"date 3 {DateTime.Today.AddDays(-6):yyyy-MM-dd}");
            Assert.Contains(earlier.StockOrderNo, app.Run("tap Search"));

            // Expanding shows the order's lines and asks the list to size the row again.
            var row = RowOf(app, near);
            // Reaches the ListView's templated cell for the order's row; the row number from the
            // screen is 1-based, the cell index 0-based.
            var cell = app.OnMainThread(() => ((ITemplatedItemsView<Cell>)((Grid)((ContentPage)app.CurrentPage).Content).Children.OfType<ListView>().Single()).TemplatedItems[row - 1]);
            var resized = 0;
            cell.ForceUpdateSizeRequested += (_, _) => resized++;
            screen = app.Run($"in {row} tap +");
            Assert.Matches($@"{row}\. Flour, Plain \| 4 \| ¤16.50 \| Cling Film 45cm \| 2 \| ¤21.00 \| - \| {near.StockOrderNo}", screen);
            // Expanding must request exactly one size update, and the row grows to 180 from the
            // collapsed 50 checked below.
            Assert.Equal(1, resized);
            Assert.Equal(180, app.OnMainThread(() => ((Grid)((ViewCell)cell).View).HeightRequest));

            // A list reusing the expanded cell for another order shows that order's lines alone, collapsed.
            var nearOrder = app.OnMainThread(() => cell.BindingContext);
            var earlierRow = RowOf(app, earlier);
            var earlierOrder = app.OnMainThread(() => ((ITemplatedItemsView<Cell>)cell.Parent).TemplatedItems[earlierRow - 1].BindingContext);
            app.OnMainThread(() => cell.BindingContext = earlierOrder);
            // Both orders are copies of seed order 5009, so the lines are the same; only the order
            // number and the collapsed + marker differ.
            Assert.Matches($@"{row}\. Flour, Plain \| 4 \| ¤16.50 \| Cling Film 45cm \| 2 \| ¤21.00 \| \+ \| {earlier.StockOrderNo} \|", app.Run("screen"));
            Assert.Equal(50, app.OnMainThread(() => ((Grid)((ViewCell)cell).View).HeightRequest));
            // Restoring the original context and redrawing lets the steps below work on the near
            // order's real row again.
            app.OnMainThread(() => cell.BindingContext = nearOrder);
            app.Run("screen");

            Assert.Contains($"| {near.StockOrderNo} | {near.StockOrderDate:dd/MM/yy} | ¤108.00 | ✓", SelectOrder(app, near));
            screen = app.Run("tap \"Link order\"");

            Assert.IsType<StockReceiveDetail>(app.CurrentPage);
            Assert.Contains("Pantry Wholesale - Invoice #PW-10456", screen);
            await TestApp.WaitForToast(app, $"Invoice PW-10456 linked to order {near.StockOrderNo}");
            Assert.Equal(near.StockOrderId, invoice.StockOrderId);
            // Linking moves the invoice onto the chosen order and removes the placeholder receipt.
            Assert.DoesNotContain(placeholder, Data.ReceivingOrders);

            // A data-entry request names the order the invoice now belongs to.
            var requests = Data.DataEntryRequests.Count;
            app.Run("tap \"Request Data Entry\"");
            await TestApp.WaitForToast(app, "Data entry requested successfully");
            Assert.Equal((near.StockOrderId, invoice.ProformaInvoiceId), Data.DataEntryRequests.Skip(requests).Select(r => (r.stockOrderId, r.proformaInvoiceId)).Single());
            Assert.Empty(app.Errors);
        }

        [Fact]
        public async Task LinkOrder_NeedsAnOrderWithoutAnInvoice_AndAChosenOne()
        {
            var (placeholder, invoice, _) = NewPdfReceipt(Pantry);
            var taken = NewOrder(Pantry, -1);
            var other = Copy(invoice);
            (other.ProformaInvoiceId, other.StockOrderId, other.InvoiceNumber) = (invoice.ProformaInvoiceId + 1000, taken.StockOrderId, $"PW-{taken.StockOrderId}");
            lock (Data.ProformaInvoices) Data.ProformaInvoices.Add(other);
            await using var app = await ChefOnReceipts();
            app.Run("row 1");

            app.Run("tap \"Link order\"");
            // Linking with no order ticked is refused before anything is sent.
            await TestApp.WaitForToast(app, "You must select an order first");

            SelectOrder(app, taken);
            app.Run("tap \"Link order\"");
            await TestApp.WaitForToast(app, $"Order {taken.StockOrderNo} already has invoice {other.InvoiceNumber}.");
            Assert.IsType<LinkPDFInvoice>(app.CurrentPage);
            // The refused link leaves the invoice on its placeholder receipt and keeps that
            // receipt listed.
            Assert.Equal(placeholder.StockOrderId, invoice.StockOrderId);
            Assert.Contains(placeholder, Data.ReceivingOrders);
        }

        [Fact]
        public async Task NoMatchOrder_OpensTheInvoiceOnItsOwnOrder_OrSaysSoWhenTheServerHasNone()
        {
            var (placeholder, invoice, _) = NewPdfReceipt(Pantry);
            await using var app = await ChefOnReceipts();
            app.Run("row 1");

            var screen = app.Run("tap \"No match order\"");
            Assert.IsType<StockReceiveDetail>(app.CurrentPage);
            Assert.Contains("Pantry Wholesale - Invoice #PW-10456", screen);
            // With no order chosen, the invoice stays on its own placeholder receipt.
            Assert.Equal(placeholder.StockOrderId, invoice.StockOrderId);

            // The same receipt again, after someone else has hidden it: no order to receive it with.
            app.Run("back");
            app.Run("row 1");
            // The receipt is hidden on the server after its page is open, so the next request
            // finds no order to open.
            Data.Hide(placeholder);
            app.Run("tap \"No match order\"");
            await TestApp.WaitForToast(app, "Unexpected error happened");
            Assert.IsType<LinkPDFInvoice>(app.CurrentPage);
            // The generic toast comes from a handled failure; no unhandled error is recorded.
            Assert.Empty(app.Errors);
        }

        [Fact]
        public async Task AnonymousSupplier_LinkSupplierShowsItOnTheList_AndDeleteInvoiceTakesAnotherOff()
        {
            // Both receipts have supplier 0; the second is newer, so it is row 1 and is the one
            // linked.
            var (hidden, hiddenInvoice, _) = NewPdfReceipt(0);
            var (linked, invoice, _) = NewPdfReceipt(0);
            await using var app = await ChefOnReceipts();

            var screen = app.Run("row 1");
            Assert.IsType<LinkPDFInvoiceToSupplier>(app.CurrentPage);
            Assert.Contains("/files/ProformaInvoice?fileName=PW-10456.pdf", screen);
            app.Run("tap \"Link supplier\"");
            // Linking with no supplier chosen is refused with a toast.
            await TestApp.WaitForToast(app, "Please select a supplier");
            app.Run("row TheSupplierList \"Dairy Direct\"");
            screen = app.Run("tap \"Link supplier\"");

            Assert.IsType<StockReceiveList>(app.CurrentPage);
            Assert.Contains($"1. PDF Invoice | {linked.StockOrderDate:dd/MM/yy} | Dairy Direct | ¤216.50 | WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED", screen);
            // Linking a supplier updates both the invoice and its receipt.
            Assert.Equal((Dairy, Dairy), (invoice.SupplierId, linked.SupplierId));

            // The remaining anonymous receipt is the first one made.
            app.Run("row \"Anonymous Supplier\"");
            app.Run("tap \"Delete invoice\"");
            await TestApp.WaitForToast(app, "Delete succeeded");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            // Deleting the invoice moves its receipt to the hidden list, out of the receiving
            // list, and marks the invoice HIDDEN.
            Assert.Contains(hidden, Data.HiddenStockOrders);
            Assert.DoesNotContain(hidden, Data.ReceivingOrders);
            Assert.Equal("HIDDEN", hiddenInvoice.Status);
            Assert.DoesNotContain("Anonymous Supplier", app.Screen);
        }

        [Fact]
        public async Task NewStockItems_EditAddLinkAndDelete_ChangeTheSuppliersStock_AndFinishedOpensTheReceipt()
        {
            var (_, invoice, items) = NewPdfReceipt(Dairy, newItems: true);
            // The three copies of the seed's new stock items, in seed order, which is the order
            // the page lists them.
            var (paper, loaf, cream) = (items[0], items[1], items[2]);
            try
            {
                await using var app = await ChefOnReceipts();
                OpenNewItems(app);
                Assert.Contains($"1. Harbour Street Kitchen | {paper.StockCode} | Baking Paper 30m | 1 | Each | Box", app.Screen);
                Assert.Contains($"3. [This item exists in the coporate database.", app.Screen);
                app.Run("tap Finished");
                // Finished is refused while any new stock item is still pending.
                await TestApp.WaitForToast(app, "You need to process all new stock items before receiving the invoice.");

                // A row's picker opened and closed without a choice runs no action, not the last one taken.
                app.Run("in 1 pick ActionPicker Delete");
                app.Run("answer No");
                var cells = app.OnMainThread(() => ((ITemplatedItemsView<Cell>)((Page)app.CurrentPage).FindByName<ListView>("UnallocatedItemsList")).TemplatedItems.Cast<ViewCell>().ToList());
                var pickers = cells.Select(c => ((Grid)c.View).Children.OfType<Picker>().Single()).ToList();
                // Focusing and then unfocusing the picker as its renderer would imitates opening
                // and dismissing it without choosing.
                app.OnMainThread(() =>
                {
                    ((IVisualElementController)pickers[0]).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    ((IVisualElementController)pickers[0]).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                });
                // No dialog means the dismissed picker ran no action.
                Assert.Null(app.Dialog);

                // Tapping a row opens the picker of the cell showing it, also after the list swapped two cells' items.
                var opened = new List<Picker>();
                pickers.ForEach(p => p.FocusChangeRequested += (sender, _) => opened.Add((Picker)sender));
                var (first, second) = app.OnMainThread(() => (cells[0].BindingContext, cells[1].BindingContext));
                // Swaps the items shown by the first two cells, as a list reusing cells would.
                app.OnMainThread(() => (cells[0].BindingContext, cells[1].BindingContext) = (second, first));
                app.Run("row 1");
                // Only the first cell's picker, the cell at row 1, is asked to take focus, even
                // though that cell now shows the other item.
                Assert.Equal(new[] { 0 }, opened.Select(p => pickers.IndexOf(p)));
                app.OnMainThread(() => (cells[0].BindingContext, cells[1].BindingContext) = (first, second));

                app.Run("in 1 pick ActionPicker Edit");
                app.Run($"type {paper.StockCode} DD-BP30-{paper.StockPendingId}");
                app.Run("type \"Baking Paper 30m\" Baking Paper 30m roll");
                app.Run("pick packagingPicker Each");
                app.Run("pick CategoryPicker Produce");
                var screen = app.Run("tap Save");
                Assert.Contains($"1. [Edited] | [Edited] | Harbour Street Kitchen | DD-BP30-{paper.StockPendingId} | Baking Paper 30m roll | 1 | Each | Each", screen);
                // The edit is stored on the pending item itself: the new description, the unit,
                // the category id and the non-food flag.
                Assert.Equal(("Baking Paper 30m roll", "Each", 1, true), (paper.EditedStockDesc, paper.SupplierUnitMeasurement, paper.StockCategoryId, paper.IsNonFoodItem));

                app.Run("in 1 pick ActionPicker Add");
                Assert.Equal("Add Stock Item", app.Dialog?.Title);
                // Adding turns the edited item into stock of the supplier, so it leaves the list.
                screen = app.Run("answer Yes");
                Assert.DoesNotContain("Baking Paper", screen);

                app.Run("in 1 pick ActionPicker Link");
                screen = app.Run("tap \"Show All\"");
                // Show All lists the whole stock catalogue, including the item just added.
                Assert.Contains("Baking Paper 30m roll | Produce | 1 | ea | ea | ¤12.50", screen);
                app.Run("tap Link");
                // Linking with no stock item chosen is refused, and the link dialog stays open.
                await TestApp.WaitForToast(app, "Please select a stock item");
                Assert.Contains("Link Stock Item", app.Screen);
                app.Run("row TheList \"Butter, Unsalted\"");
                screen = app.Run("tap Link");
                // Linking the loaf to an existing stock item removes it from the list.
                Assert.DoesNotContain("Sourdough", screen);

                app.Run("in 1 pick ActionPicker Delete");
                screen = app.Run("answer Yes");
                // After deleting the last item the list is empty, so Finished is allowed.
                Assert.Contains("[List Name=\"UnallocatedItemsList\"] 0 rows", screen);

                screen = app.Run("tap Finished");
                Assert.IsType<StockReceiveDetail>(app.CurrentPage);
                Assert.Contains("Dairy Direct - Invoice #PW-10456", screen);
                // Each pending item ends with the status of the action taken on it: added, linked,
                // deleted.
                Assert.Equal(new[] { "ADDED", "LINKED", "DELETED" }, items.Select(i => i.Status));
                var offers = Data.StockSuppliers.Where(s => s.SupplierId == Dairy).ToDictionary(s => s.SupplierStockCode);
                // The added item became a stock of the supplier under the edited code and
                // description.
                Assert.Equal("Baking Paper 30m roll", Data.Stocks.Single(s => s.StockId == offers[$"DD-BP30-{paper.StockPendingId}"].StockId).StockDesc);
                // The linked item's offer points at the existing stock chosen in the link dialog.
                Assert.Equal(1007, offers[loaf.StockCode].StockId);
                // The deleted item created no offer.
                Assert.DoesNotContain(cream.StockCode, offers.Keys);
                Assert.Empty(app.Errors);
            }
            finally
            {
                // Runs even if an assert fails, so the offers and stock this test created do not
                // leak into other tests.
                ForgetCatalogue(items);
            }
        }

        [Fact]
        public async Task NewStockItems_LinkedToAnOrder_ComeFirst_AndFinishedOpensTheLinkedReceipt()
        {
            var (_, invoice, items) = NewPdfReceipt(Dairy, newItems: true);
            var order = NewOrder(Dairy, -1);
            await using var app = await ChefOnReceipts();
            app.Run("row 1");
            SelectOrder(app, order);

            // With new stock items pending, linking the order opens the new items page first, not
            // the receipt.
            app.Run("tap \"Link order\"");
            Assert.IsType<UnallocatedItemsPage>(app.CurrentPage);
            foreach (var item in items)
            {
                // Each deletion takes row 1 away, so row 1 is always the next remaining item.
                app.Run("in 1 pick ActionPicker Delete");
                app.Run("answer Yes");
            }
            var screen = app.Run("tap Finished");

            Assert.IsType<StockReceiveDetail>(app.CurrentPage);
            Assert.Contains("Dairy Direct - Invoice #PW-10456", screen);
            // The invoice ends up on the chosen order and every new item is deleted.
            Assert.Equal(order.StockOrderId, invoice.StockOrderId);
            Assert.All(items, i => Assert.Equal("DELETED", i.Status));
        }

        [Fact]
        public async Task NewStockItems_RefusedByTheServer_ShowItsMessage_AndStayListed()
        {
            var (_, _, items) = NewPdfReceipt(Dairy, newItems: true);
            var (paper, loaf) = (items[0], items[1]);
            // Read from the invoice with no unit, so Edit opens with no unit chosen.
            paper.UnitOfMeasurementId = 0;
            try
            {
                await using var app = await ChefOnReceipts();
                OpenNewItems(app);

                // A code the supplier already has.
                app.Run("in 1 pick ActionPicker Edit");
                app.Run($"type {paper.StockCode} DD-BUT-250");
                app.Run("tap Save");
                // Save only stores the edit locally: the duplicate code is kept and the unit is
                // still 0.
                Assert.Equal(("DD-BUT-250", 0), (paper.EditedStockCode, paper.UnitOfMeasurementId));
                app.Run("in 1 pick ActionPicker Add");
                app.Run("answer Yes");
                // The duplicate code is refused only when the item is added.
                await TestApp.WaitForToast(app, "Dairy Direct already has stock code DD-BUT-250.");

                // No description.
                app.Run("in 2 pick ActionPicker Edit");
                app.Run("type \"Sourdough Loaf 800g\" \"\"");
                app.Run("tap Save");
                await TestApp.WaitForToast(app, "The stock code and description are required.");

                // Deleted meanwhile by someone else.
                Data.Resolve(loaf, "DELETED", "manager");
                app.Run("in 2 pick ActionPicker Delete");
                app.Run("answer Yes");
                await TestApp.WaitForToast(app, "Sourdough Loaf 800g has already been deleted.");

                // After all three refusals both items stay listed, the first with its edited code.
                Assert.Contains("DD-BUT-250 | Baking Paper 30m", app.Screen);
                Assert.Contains("Sourdough Loaf 800g", app.Screen);
                Assert.Equal(("PENDING", "Sourdough Loaf 800g"), (paper.Status, loaf.Desc));
                // The refused add created no offer.
                Assert.DoesNotContain(Data.StockSuppliers, s => s.StockSupplierId == paper.StockSupplierId);
                Assert.Empty(app.Errors);
            }
            finally
            {
                ForgetCatalogue(items);
            }
        }

        [Fact]
        public async Task AllocateToOutlets_ShowsTheOutletTree_AndPostsTheOutletsItsPageSends()
        {
            var (_, _, items) = NewPdfReceipt(Dairy, newItems: true);
            // Counting allocations first lets Skip pick out the ones this test adds.
            var allocations = Data.StockAllocations.Count;
            await using var app = await ChefOnReceipts();
            OpenNewItems(app);

            var screen = app.Run("in 3 pick ActionPicker Allocate");
            // Allocate opens a local HTML page that reports back through the csDebug and sendIds
            // callbacks.
            Assert.Contains("[FormsWebView Name=\"internetContent\"] LocalFile HTML/OutletAllocation/outlet.html  callbacks: csDebug, sendIds", screen);
            Assert.Contains("js: try { addData(2,'6f1c2a10-0002-4b7e-9a10-000000000002','Harbour Street Kitchen','Harbour Street Kitchen','BraneTro Head Office', 1 ); }", screen);
            Assert.Contains("js: try { reload(); }", screen);
            var page = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "HTML/OutletAllocation/outlet.html"));
            // The asset must define the functions the app calls and the callbacks it listens for,
            // or the page could not answer.
            Assert.All(new[] { "function addData(id, uniqueId, display, name, parent, level)", "function reload()", "function requestIds()", "sendIds(JSON.stringify(", "csDebug(" },
                f => Assert.Contains(f, page));

            // Tapping Allocate asks the page for its selected outlet ids through requestIds.
            Assert.Contains("js: try { requestIds(); }", app.Run("tap Allocate"));
            // Simulates the page answering with a JSON array holding outlet 2.
            screen = app.Run("web sendIds [2]");

            await TestApp.WaitForToast(app, "Item Allocated Successfully");
            Assert.DoesNotContain("FormsWebView", screen);
            var allocation = Assert.Single(Data.StockAllocations.Skip(allocations));
            // One allocation record for the third item's offer, the chef's outlet and user.
            Assert.Equal((Dairy, items[2].StockSupplierId, ChefOutlet, "chef"), (allocation.SupplierId, allocation.StockSupplierId, allocation.OutletId, allocation.UserName));
            // The allocated item stays listed after the web view closes.
            Assert.Contains("3. [This item exists in the coporate database.", screen);

            // An outlet the chef does not have, and none: refused, and nothing more is stored.
            app.Run("in 1 pick ActionPicker Allocate");
            app.Run("tap Allocate");
            app.Run("web sendIds [3]");
            app.Run("in 2 pick ActionPicker Allocate");
            app.Run("tap Allocate");
            Assert.DoesNotContain("FormsWebView", app.Run("web sendIds []"));
            // Both are refused, so the only new allocation is still the one from outlet 2.
            Assert.Single(Data.StockAllocations.Skip(allocations));
        }
    }
}
