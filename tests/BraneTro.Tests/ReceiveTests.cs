/*
 * Drives the app's receiving screens through a scripted host session, then checks both the
 * rendered screen text and the shared in-memory server data. Tests that change a receipt first
 * call NewReceipt, which clones a seed order and its proforma invoice under fresh ids. Because the
 * clone is dated now, it sorts to the head of the list, so OpenNewReceiptAt can open it as row 1.
 * Helpers read view numbers and entry values out of the screen text with regular expressions, tap
 * the calculator keypad one key at a time, and walk the page's element tree to collect list view
 * models. Each app.Run acts on the screen the previous one left, so the order of calls matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using BraneTro.ViewModels;
using BraneTro.Views;
using Xamarin.Forms;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>
    /// Receiving (menu "Receive Order"): the receipt list, checking a proforma invoice, the checklist, data entry and
    /// issue reports, compare and finish, the credit-note order. Tests that change a receipt work on a copy of a seed
    /// receipt (seed.receive.json) made for them, dated now so it heads the list.
    /// </summary>
    public class ReceiveTests
    {
        /// <summary>
        /// Every test shares these lists. Tests therefore count from a baseline taken before
        /// acting, or match on their own ids, rather than trusting totals.
        /// </summary>
        static ServerData Data => TestApp.Server.Data;

        /// <summary>
        /// Deep copy by a JSON round-trip, so the clone and its lines share no objects with the
        /// seed. Only properties the serializer reads and writes are carried over.
        /// </summary>
        static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));

        /// <summary>A copy of a seed receipt and its proforma invoice under new ids.</summary>
        static (ReceivingOrder Order, ProformaInvoice Invoice) NewReceipt(int seedOrderId, DateTime? date = null)
        {
            // One lock covers choosing the Max+1 ids and adding both records. Any caller holding
            // the same lock cannot compute the same new ids in between.
            lock (Data.ProformaInvoices)
            {
                // Single throws unless exactly one order has the seed id.
                var order = Copy(Data.ReceivingOrders.Single(o => o.StockOrderId == seedOrderId));
                // The new id is one past the largest existing one: with a largest id of 5010 the
                // copy becomes 5011.
                order.StockOrderId = Data.ReceivingOrders.Max(o => o.StockOrderId) + 1;
                // The default of now puts the copy first in the list. The paging test passes an
                // earlier date so its fillers sort after the seed receipts.
                order.StockOrderDate = date ?? DateTime.Now;
                Data.ReceivingOrders.Add(order);
                var seed = Data.ProformaInvoices.FirstOrDefault(p => p.StockOrderId == seedOrderId);
                // A seed with no invoice still leaves its copied order in the data; the caller
                // gets a null invoice.
                if (seed == null)
                    return (order, null);
                var invoice = Copy(seed);
                invoice.ProformaInvoiceId = Data.ProformaInvoices.Max(p => p.ProformaInvoiceId) + 1;
                invoice.StockOrderId = order.StockOrderId;
                // Line ids continue after the largest line id across all invoices, or after 8000
                // if there are none. With a largest id of 8012, three copied lines get 8013, 8014
                // and 8015. This keeps detail ids unique, which the add-stock test relies on.
                var lineId = Data.ProformaInvoices.SelectMany(p => p.Lines).Select(l => l.ProformaInvoiceDetailId).DefaultIfEmpty(8000).Max();
                foreach (var line in invoice.Lines)
                    line.ProformaInvoiceDetailId = ++lineId;
                Data.ProformaInvoices.Add(invoice);
                return (order, invoice);
            }
        }

        static Task<HostSession> LoggedIn() => TestApp.LoggedIn();

        /// <summary>The app on the receipt at the head of the list, the one just made.</summary>
        static async Task<HostSession> OpenNewReceiptAt(ProformaInvoice invoice)
        {
            // The newest receipt heads the list, so row 1 is the copy just made. The
            // invoice-number check fails if row 1 turns out to be another receipt.
            var app = await LoggedIn();
            app.Run("menu \"Receive Order\"");
            app.Run("row 1");
            Assert.Contains($"Invoice #{invoice.InvoiceNumber}", app.Screen);
            return app;
        }

        /// <summary>The number of the view shown after the label, on the last screen.</summary>
        static int After(HostSession app, string label, int step = 1) =>
            int.Parse(Regex.Match(app.Screen, $@"#(\d+) \[Label\] {Regex.Escape(label)}\n").Groups[1].Value) + step;

        /// <summary>The value of the entry shown after the label.</summary>
        static string ValueAfter(HostSession app, string label) =>
            Regex.Match(app.Screen, $@"\[Label\] {Regex.Escape(label)}\n#\d+ \[Entry[^\]]*\] ([^ \n]*)").Groups[1].Value;

        /// <summary>Keys typed on the receiving calculator's keypad.</summary>
        static string Keys(HostSession app, string keys)
        {
            // The button number is looked up again from the current screen before each tap.
            // "C19.5" taps C, 1, 9, the point key and 5 in that order.
            foreach (var key in keys)
                app.Run("tap " + Regex.Match(app.Screen, $@"#(\d+) \[Button\] {Regex.Escape(key.ToString())}\n").Groups[1].Value);
            return app.Screen;
        }

        /// <summary>
        /// Runs on the main thread because it reads UI elements. The walk is depth-first over
        /// logical children, gathering items of type T from every ListView in tree order.
        /// </summary>
        static List<T> ListItems<T>(HostSession app) => app.OnMainThread(() =>
        {
            var found = new List<T>();
            void Walk(Element element)
            {
                // The property pattern skips list views whose ItemsSource is null.
                if (element is ListView { ItemsSource: IEnumerable items })
                    found.AddRange(items.OfType<T>());
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child);
            }
            Walk(app.CurrentPage);
            return found;
        });

        /// <summary>
        /// Uses the server's own rule for a line's status, so assertions read state as the server
        /// stores it.
        /// </summary>
        static string Status(ProformaInvoiceLine line) => ServerData.LineStatus(line);

        [Fact]
        public async Task ReceiptList_ComesInPagesOf22_WithTypeDateSupplierTotalAndStatus()
        {
            // Tops up the open receipts of outlet 1 to at least 23, one more than a page of 22, so
            // a second page exists.
            while (Data.ReceivingOrders.Count(o => o.OutletId == 1 && o.Status != "ORDER_RECEIVED") < 23)
                NewReceipt(5006, new DateTime(2025, 5, 1));
            // Counted after the top-up; after scrolling to the end the list should hold exactly
            // this many. Received receipts are left out of both counts.
            var open = Data.ReceivingOrders.Count(o => o.OutletId == 1 && o.Status != "ORDER_RECEIVED");
            await using var app = await LoggedIn();

            var screen = app.Run("menu \"Receive Order\"");

            Assert.IsType<StockReceiveList>(app.CurrentPage);
            Assert.Contains("[List] 22 rows", screen);
            Assert.Contains("E-Invoice | 03/06/25 | Harbour Seafood Co | ¤236.00 | ACK_ELECTRONIC_INVOICE", screen);
            Assert.Contains("PDF Invoice | 05/06/25 | Anonymous Supplier | ¤48.40 | WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED", screen);
            // This receipt lies beyond the first page, so it must not show before scrolling.
            Assert.DoesNotContain("Dairy Direct | ¤11.60", screen);

            // Scrolling to the end loads the remaining pages, bringing in the earlier-dated
            // fillers.
            screen = app.Run("scroll end");

            Assert.Contains($"[List] {open} rows", screen);
            Assert.Contains("Normal Order | 01/05/25 | Fresh Fields Produce | ¤16.80 | EMAIL_SENT", screen);
        }

        [Fact]
        public async Task OpenReceipt_GoesToItsInvoice_OrToTheLinkPages_OrSaysThereIsNoInvoice()
        {
            await using var app = await LoggedIn();
            app.Run("menu \"Receive Order\"");

            // The four rows show the four outcomes of opening a receipt. A receipt with an invoice
            // opens its detail. One waiting for a link opens the link page. One from an unknown
            // supplier opens the supplier link page with its file address. One without an invoice
            // stays on the list and shows a toast.
            app.Run("row \"E-Requisition | 01/06/25\"");
            Assert.IsType<StockReceiveDetail>(app.CurrentPage);
            Assert.Contains("Pantry Wholesale - Invoice #RQ-5007", app.Screen);
            Assert.Contains("1. Flour, Plain | (1 | kg) | off | Park | off | Check | Cost: ¤16.50 | Qty: 2", app.Screen);
            app.Run("back");

            app.Run("row \"Pantry Wholesale | ¤216.50 | WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED\"");
            Assert.IsType<LinkPDFInvoice>(app.CurrentPage);
            app.Run("back");

            app.Run("row \"Anonymous Supplier\"");
            Assert.IsType<LinkPDFInvoiceToSupplier>(app.CurrentPage);
            Assert.Contains("/files/ProformaInvoice?fileName=UNK-311.pdf", app.Screen);
            app.Run("back");

            app.Run("row \"06/06/25 | Fresh Fields Produce\"");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            await TestApp.WaitForToast(app, "Couldn't find the Proforma Invoice");
        }

        [Fact]
        public async Task CheckParkAndEditLines_SaveWithAParkedLine_StoresThemAndGoesBackToTheList()
        {
            var (_, invoice) = NewReceipt(5001);
            // A line whose metadata names a status only inside another key loads as unchecked.
            invoice.Lines[0].MetaData = "{\"statusNote\":\"late\"}";
            await using var app = await OpenNewReceiptAt(invoice);

            // The first line is checked through its switch, the second through its Check control,
            // and the third is parked. The saved statuses come out CHECKED, CHECKED, PARKED.
            app.Run("in 1 tap SwitchCheck");
            app.Run("in 2 tap Check");
            app.Run("in 3 tap Park");
            // Opens the calculator for the second line. C clears the field before each new value
            // is typed.
            app.Run("row InvoiceItemList 2");
            Assert.Contains("[Label] Onions, Brown\n#8 [Label] (1 kg)", app.Screen);
            Keys(app, "C3");
            // The view right after the label shows the value, so step 2 reaches the next view, the
            // one tapped to make that field active.
            app.Run($"tap {After(app, "Unit Price ($)", 2)}");
            // A second decimal point is ignored.
            Assert.Matches(@"\[Label\] Unit Price \(\$\)\n#\d+ \[Label\] 1\.5\n", Keys(app, "C1..5"));
            // The price is retyped after the double-point check so the line is left at 19.50.
            Keys(app, "C19.5");
            app.Run($"tap {After(app, "Tax ($)", 2)}");
            Keys(app, "C1");
            app.Run($"tap {After(app, "Discount (%)", 2)}");
            Keys(app, "C10");
            app.Run("tap Finish");
            // Sub total: 3 × 19.50 = 58.50, less 10% gives 52.65, plus tax 1.00 gives 53.65.
            Assert.Contains("2. Onions, Brown | (1 | kg) | off | Park | on | Check | Cost: ¤19.50 | Qty: 3 | Discount: 10% |  Tax: ¤1.00 |  Sub Total: ¤53.65", app.Screen);
            // The other two lines add 10 × 4.50 = 45.00 and 5 × 2.20 = 11.00, so 53.65 + 56.00 =
            // 109.65.
            Assert.Equal("109.65", ValueAfter(app, "Total [ACTUAL] ($)"));

            app.Run("tap ToggleTotalBarButton");
            // Freight adds straight onto the actual total: 109.65 + 11 = 120.65.
            app.Run($"type {After(app, "Freight (Inc. GST) ($)")} 11");
            Assert.Equal("120.65", ValueAfter(app, "Total [ACTUAL] ($)"));
            Assert.Equal("2.00", ValueAfter(app, "Total tax ($)"));
            // A discount of 0.65 brings the actual total to 120.00. It is stored as a Rounding of
            // -0.65.
            app.Run("type DiscountField 0.65");
            Assert.Equal("120.00", ValueAfter(app, "Total [ACTUAL] ($)"));
            app.Run("type InvoicNumberEntry FF-88121/A");
            // The paper total has to equal the actual total of 120.00 for Save to pass.
            app.Run($"type {After(app, "Total from invoice ($)")} 120");
            app.Run("tap Save");

            await TestApp.WaitForToast(app, "Proforma invoice saved successfully");
            // With a parked line, Save returns to the list rather than going on to the compare
            // page.
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            Assert.Equal(new[] { "CHECKED", "CHECKED", "PARKED" }, invoice.Lines.Select(Status));
            var onions = invoice.Lines[1];
            Assert.Equal((3, 19.5, 1, 10), (onions.StockQty, onions.SupplierCost, onions.InvoiceDetailTax, onions.DiscountPercentage));
            // The discount entered as 0.65 is kept with its sign flipped in Rounding.
            Assert.Equal(("FF-88121/A", 11, -0.65, 120.0, 2.0), (invoice.InvoiceNumber, invoice.TaxInclusiveFreight, invoice.Rounding, invoice.TotalAmountOnPaper, invoice.TotalTax));

            // Reopened, each line shows the state it was saved with.
            app.Run("row 1");
            Assert.Contains("1. Tomatoes, Roma | (1 | kg) | off | Park | on | Check", app.Screen);
            Assert.Contains("3. Parsley, Flat-leaf (bunch) | (1 | ea) | on | Park | off | Check", app.Screen);
            Assert.Equal("120.00", ValueAfter(app, "Total [ACTUAL] ($)"));
        }

        [Fact]
        public async Task Save_NeedsAnInvoiceNumber_MatchingTotals_AndACheckedOrParkedLine()
        {
            var (_, invoice) = NewReceipt(5001);
            await using var app = await OpenNewReceiptAt(invoice);

            // With no line checked or parked, Save stops before any other check is made.
            app.Run("tap Save");
            await TestApp.WaitForToast(app, "Please check off/park at least one item to proceed further.");

            app.Run("in 1 tap Check");
            app.Run("tap ToggleTotalBarButton");
            // Once cleared, the invoice number shows the entry's placeholder, and Save refuses it.
            app.Run("type InvoicNumberEntry \"\"");
            app.Run("tap Save");
            Assert.Contains("[Entry Name=\"InvoicNumberEntry\" placeholder=\"....\"]", app.Screen);
            await TestApp.WaitForToast(app, "Invoice number can't be empty");

            app.Run("type InvoicNumberEntry FF-88121");
            // The seed's actual total is 45.00 + 2 × 19.00 + 11.00 = 94.00, so a paper total of 90
            // does not match.
            app.Run($"type {After(app, "Total from invoice ($)")} 90");
            app.Run("tap Save");
            await TestApp.WaitForToast(app, "Total from paper invoice does not match actual invoice");

            Assert.IsType<StockReceiveDetail>(app.CurrentPage);
            // A refused save writes no status metadata to any line.
            Assert.All(invoice.Lines, l => Assert.Null(l.MetaData));
        }

        [Fact]
        public async Task Totals_OfAnInvoiceWithFreightAndRounding_MatchItsPaperTotal_AndItSaves()
        {
            var (_, invoice) = NewReceipt(5002);
            await using var app = await OpenNewReceiptAt(invoice);

            // The seed's paper total already equals its actual total, so the receipt saves without
            // typing one.
            Assert.Equal("252.95", ValueAfter(app, "Total from invoice ($)"));
            Assert.Equal("252.95", ValueAfter(app, "Total [ACTUAL] ($)"));
            app.Run("tap ToggleTotalBarButton");
            Assert.Equal("0.05", ValueAfter(app, "Discount/Adjustment ($)"));

            app.Run("in 1 tap Check");
            app.Run("in 2 tap Check");
            app.Run("tap Save");

            // Here Save goes straight to the compare page; in the test with a parked line it
            // returned to the list.
            Assert.IsType<StockReceiveComparing>(app.CurrentPage);
            Assert.Equal(new[] { "CHECKED", "CHECKED" }, invoice.Lines.Select(Status));
            Assert.Equal(252.95, invoice.TotalAmountOnPaper);
        }

        [Fact]
        public async Task AddStock_TappedStockBecomesALine_AndATappedStockAgainAddsOne()
        {
            var (_, invoice) = NewReceipt(5007);
            await using var app = await OpenNewReceiptAt(invoice);

            // Add opens the stock list limited to the receipt's supplier.
            var screen = app.Run("tap Add");
            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("[Picker Name=\"SupplierPicker\"] Pantry Wholesale", screen);
            Assert.Contains("[List Name=\"TheList\"] 1 row\n    1. Cling Film 45cm", screen);
            app.Run("row TheList \"Cling Film\"");
            // Tapping the same stock twice raises its quantity to 2 instead of adding a second
            // line.
            screen = app.Run("row TheList \"Cling Film\"");
            Assert.Contains("3. Cling Film 45cm | - | 2 | + | ¤21.00", screen);

            screen = app.Run("back");
            Assert.Contains("3. Cling Film 45cm | (1 | ea) | off | Park | off | Check | Cost: ¤21.00 | Qty: 2", screen);
            // The new line's 2 × 21.00 = 42.00 is included in the actual total.
            Assert.Equal("116.80", ValueAfter(app, "Total [ACTUAL] ($)"));
            app.Run("in 3 tap Check");
            app.Run($"type {After(app, "Total from invoice ($)")} 116.80");
            screen = app.Run("tap Save");

            Assert.IsType<StockReceiveComparing>(app.CurrentPage);
            // The compare page shows the added stock with an ordered quantity and cost of 0,
            // marked as not in the order.
            Assert.Contains("3. Cling Film 45cm | 0 | ¤0.00 | 2 | ¤21.00 | Not in order | Approve changes", screen);
            var added = invoice.Lines.Last();
            Assert.Equal((12, 2.0, 21.0, "CHECKED"), (added.StockSupplierId, added.StockQty, added.SupplierCost, Status(added)));
            // The added line got a detail id distinct from the two copied lines.
            Assert.Equal(3, invoice.Lines.Select(l => l.ProformaInvoiceDetailId).Distinct().Count());
        }

        [Fact]
        public async Task Checklist_IsSavedWithTheReceipt_AndShowsAgainWhenReopened()
        {
            var (_, invoice) = NewReceipt(5007);
            // Flour stands twice, with Olive Oil between (the second at no cost, so the totals stay).
            invoice.Lines.Add(new ProformaInvoiceLine { ProformaInvoiceDetailId = invoice.Lines[1].ProformaInvoiceDetailId + 1, StockSupplierId = 10, SupplierCost = 16.5 });
            await using var app = await OpenNewReceiptAt(invoice);

            // One line checked of three: not all goods are received, and opening the checklist checks no other line.
            app.Run("in 1 tap Check");
            // Opening the checklist with only the first line checked shows all goods received
            // switched off.
            Assert.Contains("[Label] All goods received\n#13 [Switch] off", app.Run("tap Details"));
            var screen = app.Run("back");
            Assert.Contains("2. Olive Oil, Extra Virgin | (1 | L) | off | Park | off | Check", screen);
            Assert.Contains("3. Flour, Plain | (1 | kg) | off | Park | off | Check", screen);

            app.Run("tap Details");
            Assert.IsType<StockReceiveDetailMeta>(app.CurrentPage);
            app.Run($"type {After(app, "Person receiving")} Sam Receiver");
            // Switching on all goods received is what checks the first two lines seen after going
            // back.
            app.Run($"tap {After(app, "All goods received")}");
            app.Run($"tap {After(app, "Temperature checked")}");
            app.Run($"type {After(app, "Temperature")} 3.5");
            // The picked stock is stored with its stock supplier id, 10, beside the temperature.
            app.Run("pick TemperaturePicker Flour");
            // TypeSwitch marks the receipt as a return; it is saved as IsReturned.
            screen = app.Run("tap TypeSwitch");
            Assert.Contains("[Switch Name=\"TypeSwitch\"] on\n#9 [Label] Return", screen);
            // A cleared discount counts as none.
            app.Run("type DiscountEntry \"\"");
            Assert.Empty(app.Errors);
            // The checklist discount of 1.5 is saved as a Rounding of -1.5 and is already in the
            // 73.30 actual total.
            app.Run("type DiscountEntry 1.5");

            screen = app.Run("back");
            Assert.Contains("1. Flour, Plain | (1 | kg) | off | Park | on | Check", screen);
            Assert.Contains("2. Olive Oil, Extra Virgin | (1 | L) | off | Park | on | Check", screen);
            Assert.Equal("73.30", ValueAfter(app, "Total [ACTUAL] ($)"));
            app.Run($"type {After(app, "Total from invoice ($)")} 73.3");
            app.Run("tap Save");
            Assert.IsType<StockReceiveComparing>(app.CurrentPage);

            // The checklist is stored as JSON in the invoice's MetaData under camelCase keys.
            var checklist = JsonNode.Parse(invoice.MetaData);
            Assert.Equal("Sam Receiver", (string)checklist["inputPersonName"]);
            Assert.True((bool)checklist["checkedAllGoodsHaveBeenReceived"]);
            Assert.True((bool)checklist["isCheckedTemperatures"]);
            Assert.Equal((3.5, 10), ((double)checklist["productTemperatures"][0]["productTemperature"], (int)checklist["productTemperatures"][0]["stockSupplierId"]));
            Assert.Equal((true, -1.5), (invoice.IsReturned, invoice.Rounding));

            // Back twice returns to the list, and row 1 reopens the same receipt to show the
            // stored checklist.
            app.Run("back");
            app.Run("back");
            app.Run("row 1");
            screen = app.Run("tap Details");
            Assert.Contains("[Switch Name=\"TypeSwitch\"] on\n#9 [Label] Return", screen);
            Assert.Contains("[Label] Person receiving\n#11 [Entry] Sam Receiver", screen);
            Assert.Contains("[Label] All goods received\n#13 [Switch] on", screen);
            Assert.Contains("[Label] Temperature checked\n#15 [Switch] on", screen);
            Assert.Contains("[Label] Temperature\n#17 [Entry] 3.5", screen);
            Assert.Contains("[Picker Name=\"TemperaturePicker\"] Flour, Plain (1 kg)", screen);
            Assert.Contains("[Entry Name=\"DiscountEntry\"] 1.5", screen);
        }

        [Fact]
        public async Task RequestDataEntry_ForAReceiptWithNoLines_ReachesTheServer()
        {
            // A baseline count, so only requests made by this test are examined.
            var requests = Data.DataEntryRequests.Count;
            await using var app = await LoggedIn();
            app.Run("menu \"Receive Order\"");

            // A receipt with no lines offers Request Data Entry in its toolbar, where one with
            // lines offers Report this issue.
            var screen = app.Run("row WAIT_FOR_PDF_INV");
            Assert.Contains("toolbar: [Request Data Entry] [Details] [Add] [Save]", screen);
            Assert.Contains("[List Name=\"InvoiceItemList\"] 0 rows", screen);
            app.Run("tap \"Request Data Entry\"");

            await TestApp.WaitForToast(app, "Data entry requested successfully");
            // Single fails unless exactly one new request reached the server.
            var request = Assert.Single(Data.DataEntryRequests.Skip(requests));
            Assert.Equal(("DD-2231.pdf", 5003, 7003, (int?)1, "manager"), (request.fileName, request.stockOrderId, request.proformaInvoiceId, request.outletId, request.UserName));
        }

        [Fact]
        public async Task ReportIssue_ForAReceiptWithLines_SendsTheMessage_AndAnEmptyOneAsWell()
        {
            var (order, invoice) = NewReceipt(5001);
            // A baseline count, so earlier mails are skipped.
            var mails = Data.Mails.Count;
            await using var app = await OpenNewReceiptAt(invoice);

            Assert.Contains("toolbar: [Report this issue] [Details] [Add] [Save]", app.Screen);
            var screen = app.Run("tap \"Report this issue\"");
            Assert.IsType<ReportError>(app.CurrentPage);
            Assert.Contains("Fresh Fields Produce - Invoice #FF-88121 cannot be linked", screen);
            app.Run("type MessageEditor Parsley short by one bunch");
            app.Run("tap \"Send Email\"");

            await TestApp.WaitForToast(app, "Email sent successfully");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            // The support mailbox recipient picks out the report among the new mails.
            var mail = Assert.Single(Data.Mails.Skip(mails), m => m.Recipients == "support@kitchen-ledger.example");
            Assert.Equal(("Fresh Fields Produce - Invoice #FF-88121 cannot be linked", "2"), (mail.Subject, mail.ReportCode));
            Assert.Contains("User Notification: Parsley short by one bunch", mail.Body);
            // The body names both ids and the file path, so support can find the receipt.
            Assert.Contains($"ProformaInvoiceId: {invoice.ProformaInvoiceId}\nStockOrderId: {order.StockOrderId}\nFile Path: http", mail.Body);

            // A second report with no message still sends, with an empty user notification in the
            // body.
            app.Run("row 1");
            app.Run("tap \"Report this issue\"");
            app.Run("tap \"Send Email\"");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            // Skipping one more mail than the baseline leaves out the first report.
            Assert.Contains(Data.Mails.Skip(mails + 1), m => m.Recipients == "support@kitchen-ledger.example" && m.Body.Contains("User Notification: \n"));
        }

        [Fact]
        public async Task CompareAndFinish_ShowsBothSidesColouredByPrice_SetsAnAction_AndMovesTheInvoiceToTheBox()
        {
            var (order, invoice) = NewReceipt(5001);
            await using var app = await OpenNewReceiptAt(invoice);
            app.Run("in 1 tap Check");
            app.Run("in 2 tap Check");
            app.Run("in 3 tap Check");

            var screen = app.Run("tap Save");
            Assert.IsType<StockReceiveComparing>(app.CurrentPage);
            Assert.Contains("Invoice No: FF-88121", screen);
            Assert.Contains("Order No: PO-5001", screen);
            // Each row sets ordered quantity and cost beside invoiced ones. Onions rose from 18.00
            // to 19.00, which is +1.00, and 1 / 18 gives +5.56%. Parsley differs in quantity, 6
            // against 5, and is flagged as such instead.
            Assert.Contains("1. Tomatoes, Roma | 10 | ¤4.50 | 10 | ¤4.50 | $0.00 | 0.00% | Approve changes", screen);
            Assert.Contains("2. Onions, Brown | 2 | ¤18.00 | 2 | ¤19.00 | +$1.00 | +5.56% | Approve changes", screen);
            Assert.Contains("3. Parsley, Flat-leaf (bunch) | 6 | ¤2.20 | 5 | ¤2.20 | Incorrect quantity | Approve changes", screen);
            var rows = ListItems<StockReceiveComparingItemViewModel>(app);
            // Only a row whose price differs turns red; parsley, differing only in quantity, keeps
            // the grey background.
            Assert.Equal(new[] { Color.FromHex("f1f1f1"), Color.Red, Color.FromHex("f1f1f1") }, rows.Select(r => r.DifferenceColor));

            app.Run("in 3 tap \"Approve changes\"");
            // The chosen action replaces the default on the row, and the action dialog has closed.
            screen = app.Run("tap \"Substituted product\"");
            Assert.Contains("3. Parsley, Flat-leaf (bunch) | 6 | ¤2.20 | 5 | ¤2.20 | Incorrect quantity | Substituted product", screen);
            Assert.DoesNotContain("Select action", screen);

            // With no line needing credit, Finish moves the invoice without asking about a credit
            // note.
            app.Run("tap Finish");
            await TestApp.WaitForToast(app, "Moved proforma invoice successfully");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            Assert.Null(app.Dialog);
            var moved = Assert.Single(Data.PurchaseInvoices, i => i.ProformaInvoiceId == invoice.ProformaInvoiceId);
            // The moved total of 94.0 is 45.00 + 38.00 + 11.00 from the invoice side.
            Assert.Equal(("FF-88121", 94.0, "PO-5001"), (moved.InvoiceNo, moved.TotalAmount, moved.OrderReferenceNo));
            Assert.Equal(("PROCESSED", "ORDER_RECEIVED"), (invoice.Status, order.Status));
            // No stock order names this invoice, so no credit note order was made.
            Assert.DoesNotContain(Data.StockOrders, o => o.MetaData != null && o.MetaData.Contains($"{invoice.ProformaInvoiceId}"));

            screen = app.Run("menu Invoice");
            Assert.Contains("FF-88121", screen);
        }

        [Fact]
        public async Task CreditNote_ForDamagedAndOverchargedLines_SavesAReturnOrderNamingTheInvoice_ThenMovesIt()
        {
            var (order, invoice) = NewReceipt(5002);
            await using var app = await OpenNewReceiptAt(invoice);
            app.Run("in 1 tap Check");
            app.Run("in 2 tap Check");
            var screen = app.Run("tap Save");
            // Salmon went from 32.00 to 34.00, which is +2.00, and 2 / 32 gives +6.25%. An
            // overcharged line defaults to the locked-in-price action.
            Assert.Contains("1. Salmon Fillet, Atlantic | 3 | ¤32.00 | 3 | ¤34.00 | +$2.00 | +6.25% | Locked in price - Overcharged", screen);
            app.Run("in 2 tap \"Approve changes\"");
            app.Run("tap \"Damaged product\"");
            // Declined while the move fails, then finished again: each line goes to the return order once.
            invoice.Status = "PROCESSED";
            app.Run("tap Finish");
            // While the invoice is PROCESSED the move fails; declining the credit note leaves the
            // compare page open.
            app.Run("answer No");
            Assert.IsType<StockReceiveComparing>(app.CurrentPage);
            invoice.Status = "UNPROCESSED";

            // Back to UNPROCESSED, the second Finish can move the invoice.
            app.Run("tap Finish");
            Assert.Equal("Credit Note", app.Dialog?.Title);
            screen = app.Run("answer Yes");

            Assert.IsType<StockOrderDetail>(app.CurrentPage);
            // The overcharged line is credited at the price difference, 3 × 2.00 = 6.00, and the
            // damaged line at full cost, 140.00, giving 146.00.
            Assert.Contains("1. Salmon Fillet, Atlantic | 3 | - | + | ¤2.00 | kg | 1 | ¤6.00 | Locked-In Price - Overcharged", screen);
            Assert.Contains("2. King Prawns, Green | 1 | - | + | ¤140.00 | box | 1 | ¤140.00 | Not received product", screen);
            Assert.Contains("[Label] TOTAL:\n#11 [Label] ¤146.00", screen);
            Assert.Equal(new[] { "kg", "kg" }, ListItems<StockOrderDetailItemViewModel>(app).Select(i => i.StockUnitOfMeasurementName));

            // Saving the return order also moves the invoice and returns to the list.
            app.Run("tap Save");
            await TestApp.WaitForToast(app, "Moved proforma invoice successfully");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            // Exactly one order names this invoice, although Finish was tapped twice.
            var saved = Assert.Single(Data.StockOrders, o => o.MetaData != null && (int?)JsonNode.Parse(o.MetaData)["proformaInvoiceId"] == invoice.ProformaInvoiceId);
            Assert.True((bool)JsonNode.Parse(saved.MetaData)["isCreditNoteOrder"]);
            // Each credit line keeps its stock supplier id; its cost is the difference or the full
            // price as shown on screen.
            Assert.Equal(new[] { (4, 3.0, 2.0, "Locked-In Price - Overcharged"), (5, 1.0, 140.0, "Not received product") },
                saved.Lines.Select(l => (l.StockSupplierId, l.StockQty, l.StockOrderCost, l.Notes)));
            // The invoice metadata points back to the credit note order it produced.
            Assert.Equal(saved.StockOrderId, (int)JsonNode.Parse(invoice.MetaData)["creditNoteStockOrderId"]);
            Assert.Contains(Data.PurchaseInvoices, i => i.ProformaInvoiceId == invoice.ProformaInvoiceId);
            Assert.Equal("ORDER_RECEIVED", order.Status);
        }

        [Fact]
        public async Task Calculator_OnADeviceWithADecimalComma_TakesTheKeypadsPoint()
        {
            var (_, invoice) = NewReceipt(5001);
            await using var app = await OpenNewReceiptAt(invoice);
            // Set after the receipt opens, so only the calculator's parsing runs under a comma
            // decimal culture. The keypad's point still gives 19.5 rather than 195.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                app.Run("row InvoiceItemList 2");
                app.Run($"tap {After(app, "Unit Price ($)", 2)}");
                Keys(app, "C19.5");
                app.Run("tap Finish");
                Assert.Equal(19.5, ListItems<InvoiceItemViewModel>(app)[1].SupplierCost);
            }
            finally
            {
                // Reset in finally so later tests do not inherit the German culture, even when an
                // assertion fails.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public async Task CreditNote_Declined_MovesTheInvoiceWithoutAnOrder()
        {
            var (_, invoice) = NewReceipt(5002);
            await using var app = await OpenNewReceiptAt(invoice);
            app.Run("in 1 tap Check");
            app.Run("in 2 tap Check");
            app.Run("tap Save");

            app.Run("tap Finish");
            // Declining the credit note still moves the invoice, but no return order is created.
            app.Run("answer No");

            await TestApp.WaitForToast(app, "Moved proforma invoice successfully");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            Assert.Contains(Data.PurchaseInvoices, i => i.ProformaInvoiceId == invoice.ProformaInvoiceId);
            Assert.DoesNotContain(Data.StockOrders, o => o.MetaData != null && (int?)JsonNode.Parse(o.MetaData)["proformaInvoiceId"] == invoice.ProformaInvoiceId);
        }
    }
}
