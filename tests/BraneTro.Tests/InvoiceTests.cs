using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Host;
using BraneTro.Server;
using BraneTro.Views;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>
    /// Purchase invoices (menu "Invoice"): the list and its search, an invoice's detail, a photo attached to an invoice,
    /// a new invoice with or without its lines. The invoice box of outlet 1 is seeded (seed.invoice.json); tests that
    /// change an invoice make their own, dated now so it heads the list.
    /// </summary>
    public class InvoiceTests
    {
        static ServerData Data => TestApp.Server.Data;

        /// <summary>
        /// The bytes every photo file holds; uploads are checked by comparing the stored image with
        /// this same array.
        /// </summary>
        static readonly byte[] Photo = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAQAAAAECAIAAAAmkwkpAAAAEElEQVR4nGP4z8AARwzEcQCukw/x0F8jngAAAABJRU5ErkJggg==");

        /// <summary>The image file the camera or gallery gives next.</summary>
        internal static string PhotoFile()
        {
            // Writes Photo to receipt.png in a folder from TestApp.NewDataFolder and returns the
            // path for a photo command.
            var path = Path.Combine(TestApp.NewDataFolder(), "receipt.png");
            File.WriteAllBytes(path, Photo);
            return path;
        }

        internal static Task<HostSession> LoggedIn() => TestApp.LoggedIn();

        /// <summary>
        /// Starts from the tick count modulo 10000: a count of 123456789 gives 6789, so the first
        /// NewNumber("DD") returns DD-T6790.
        /// </summary>
        static int Number = Environment.TickCount % 10000;

        static string NewNumber(string prefix) => $"{prefix}-T{++Number}";

        /// <summary>An invoice of outlet 1 without a PDF, made now.</summary>
        static PurchaseInvoice NewInvoice()
        {
            // The lock keeps reading the highest id and adding together, as the refusal test also
            // locks this list to remove an invoice; the new id is one past the highest.
            lock (Data.PurchaseInvoices)
            {
                // CreatedDate now puts the invoice at the head of the list, which is sorted newest
                // created first, and with no PdfFile its row offers Attach Image.
                var invoice = new PurchaseInvoice
                {
                    InvoiceId = Data.PurchaseInvoices.Max(i => i.InvoiceId) + 1, InvoiceNo = NewNumber("DD"), InvoiceDate = DateTime.Today,
                    CreatedDate = DateTime.Now, SupplierId = 3, SupplierName = "Dairy Direct", TotalAmount = 27.3, Status = "COMPLETE", OutletId = 1,
                };
                Data.PurchaseInvoices.Add(invoice);
                return invoice;
            }
        }

        /// <summary>
        /// Keeps only lines made of four spaces, a number, a dot and a space, such as "    1.
        /// 24/04/2025 | Harbour Seafood Co | ...", joined with newlines; a screen with no such line
        /// gives an empty string.
        /// </summary>
        static string Rows(string screen) => string.Join("\n", Regex.Matches(screen, @"^    \d+\. .*$", RegexOptions.Multiline).Select(m => m.Value));

        /// <summary>"New" on the invoice list, the header filled in and a photo taken; the total and tax as typed.</summary>
        static void NewInvoiceWithPhoto(HostSession app, string supplier, string number, string total, string tax = "0")
        {
            app.Run("menu Invoice");
            app.Run("tap New");
            app.Run("tap SelectSupplierButton");
            app.Run($"row TheSupplierList \"{supplier}\"");
            app.Run($"type InvoiceNumberTextBox {number}");
            // The invoice date is two days back; the receipt and list assertions later expect that
            // date.
            app.Run($"date PurchaseInvoiceDatePicker {DateTime.Today.AddDays(-2):yyyy-MM-dd}");
            app.Run($"type TotalAmountTextBox {total}");
            app.Run($"type TaxTextBox {tax}");
            // The photo is queued before tapping +, which opens the camera-or-gallery choice that
            // the answer below settles with the queued file.
            app.Run($"photo {PhotoFile()}");
            app.Run("tap +");
            app.Run("answer \"Use Camera\"");
        }

        [Fact]
        public async Task InvoiceList_ComesInPagesOf22_NewestFirst_EachRowOfferingAttachImageOrDetail()
        {
            // The expected order: outlet 1's invoices, newest created first, read before logging
            // in.
            var outlet = Data.PurchaseInvoices.Where(i => i.OutletId == 1).OrderByDescending(i => i.CreatedDate).ToList();
            await using var app = await LoggedIn();

            var screen = app.Run("menu Invoice");

            Assert.IsType<PurchaseInvoiceList>(app.CurrentPage);
            // Only the first page of 22 rows loads at first.
            Assert.Contains("[List Name=\"TheList\"] 22 rows", screen);
            Assert.StartsWith($"    1. {outlet[0].InvoiceDate:dd/MM/yyyy} | {outlet[0].SupplierName} | {outlet[0].InvoiceNo} |", Rows(screen));

            // Scrolling to the end loads every page, so the row count then equals all of outlet
            // 1's invoices.
            screen = app.Run("scroll end");

            Assert.Contains($"[List Name=\"TheList\"] {outlet.Count} rows", screen);
            // A return shows its amount in brackets and, having a PDF, a Detail button; FF-30261
            // has none and offers Attach Image.
            Assert.Contains("24/04/2025 | Harbour Seafood Co | HS-30149 | Return | (¤64.00) | Detail", screen);
            Assert.Contains("19/06/2025 | Fresh Fields Produce | FF-30261 | Purchase | ¤132.45 | Attach Image", screen);
            Assert.DoesNotContain("FF-30400", screen);
        }

        [Fact]
        public async Task Search_ByNumber_ByDateRange_OrBySupplier_ShowsWhatTheServerFindsForThatSearchType()
        {
            await using var app = await LoggedIn();
            app.Run("menu Invoice");

            app.Run("type search HS-30");
            var rows = Rows(app.Run("tap Search")).Split('\n');
            // Only the first page shows, so the expected count is capped: 30 matching invoices
            // would give 22 rows, 5 would give 5.
            Assert.Equal(Math.Min(22, Data.PurchaseInvoices.Count(i => i.OutletId == 1 && i.InvoiceNo.Contains("HS-30"))), rows.Length);
            Assert.All(rows, r => Assert.Contains("| Harbour Seafood Co | HS-30", r));

            app.Run("pick \"By Invoice Number\" \"By Date Range\"");
            // Choosing the date range hides the search entry, leaving the two date pickers.
            Assert.DoesNotContain("Name=\"search\"", app.Screen);
            app.Run("date StartDate 2025-05-01");
            app.Run("date EndDate 2025-05-31");
            rows = Rows(app.Run("tap Search")).Split('\n');
            Assert.Equal(Math.Min(22, Data.PurchaseInvoices.Count(i => i.OutletId == 1 && i.InvoiceDate?.Year == 2025 && i.InvoiceDate?.Month == 5)), rows.Length);
            // Every row must be dated in May 2025, the range picked.
            Assert.All(rows, r => Assert.Matches(@"^    \d+\. \d\d/05/2025 \|", r));

            app.Run("pick \"By Invoice Number\" \"By Supplier Name\"");
            app.Run("type search dairy");
            rows = Rows(app.Run("tap Search")).Split('\n');
            // The search "dairy" matches Dairy regardless of case.
            Assert.Equal(Math.Min(22, Data.PurchaseInvoices.Count(i => i.OutletId == 1 && i.SupplierName.Contains("Dairy", StringComparison.OrdinalIgnoreCase))), rows.Length);
            Assert.All(rows, r => Assert.Contains("| Dairy Direct |", r));
        }

        [Fact]
        public async Task Detail_OfAnInvoiceWithAPdf_IsReadOnly_AndShowsThePdf()
        {
            await using var app = await LoggedIn();
            app.Run("menu Invoice");
            app.Run("type search PW-30254");
            app.Run("tap Search");

            // "in 1 tap Detail" taps the Detail button inside row 1 of the search result.
            var screen = app.Run("in 1 tap Detail");

            Assert.IsType<PurchaseInvoiceDetail>(app.CurrentPage);
            // An invoice with a PDF opens with no toolbar, entries or buttons, so nothing on it
            // can be edited.
            Assert.DoesNotContain("toolbar:", screen);
            Assert.DoesNotContain("[Entry", screen);
            Assert.DoesNotContain("[Button", screen);
            Assert.Contains("[Label Name=\"TabletSupplierLabel\"] Pantry Wholesale", screen);
            Assert.Contains("[Label] PW-30254\n#8 [Label] 17/06/2025\n#9 [Label] 212.6\n#10 [Label] 7.9", screen);
            Assert.Contains($"[WebView Name=\"InvoicePdfView\"] {TestApp.Server.BaseUrl}/files/Invoice?fileName=PW-30254.pdf", screen);
            // The PDF link is fetched outside the app to check the server sends it as
            // application/pdf.
            var pdf = await new HttpClient().GetAsync($"{TestApp.Server.BaseUrl}/files/Invoice?fileName=PW-30254.pdf");
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType?.MediaType);

            // Back on the list, tapping the row itself opens the same detail as its Detail button.
            app.Run("back");
            app.Run("row 1");
            Assert.IsType<PurchaseInvoiceDetail>(app.CurrentPage);
        }

        [Fact]
        public async Task AttachPhoto_SaveUploadsIt_AndTheListThenShowsTheInvoiceWithItsImage()
        {
            // Made before logging in so the list loaded by menu Invoice already starts with it.
            var invoice = NewInvoice();
            await using var app = await LoggedIn();
            Assert.Contains($"1. {DateTime.Today:dd/MM/yyyy} | Dairy Direct | {invoice.InvoiceNo} | Purchase | ¤27.30 | Attach Image", app.Run("menu Invoice"));
            app.Run("in 1 tap \"Attach Image\"");
            Assert.Contains("toolbar: [Save]", app.Screen);

            // The photo is queued first; Save without an image asks camera or gallery, the answer
            // picks the file and the image shows; the second Save uploads it.
            app.Run($"photo {PhotoFile()}");
            app.Run("tap Save");
            app.Run("answer \"Open Gallery\"");
            Assert.Contains("[Image Name=\"RecieptImageView\"] (StreamImageSource)", app.Screen);
            app.Run("tap Save");

            // The upload ends after the command returns, so the test waits for the toast.
            await TestApp.WaitForToast(app, $"Receipt attached to invoice {invoice.InvoiceNo}");
            Assert.IsType<PurchaseInvoiceList>(app.CurrentPage);
            Assert.Contains($"1. {DateTime.Today:dd/MM/yyyy} | Dairy Direct | {invoice.InvoiceNo} | Purchase | ¤27.30 | Detail", app.Screen);
            // The server stores the upload under the invoice's PdfFile, after which the row turns
            // to Detail and the detail's web view shows the file link.
            Assert.Equal(Photo, Data.ReceiptImages[invoice.PdfFile]);
            Assert.Equal(Photo, await new HttpClient().GetByteArrayAsync($"{TestApp.Server.BaseUrl}/files/Invoice?fileName={invoice.PdfFile}"));
            app.Run("in 1 tap Detail");
            Assert.Contains($"[WebView Name=\"InvoicePdfView\"] {TestApp.Server.BaseUrl}/files/Invoice?fileName={invoice.PdfFile}", app.Screen);
        }

        [Fact]
        public async Task AttachPhoto_RefusedByTheServer_ShowsItsMessage_AndStaysOnTheInvoice()
        {
            var invoice = NewInvoice();
            await using var app = await LoggedIn();
            app.Run("menu Invoice");
            app.Run("in 1 tap \"Attach Image\"");
            app.Run($"photo {PhotoFile()}");
            app.Run("tap Save");
            app.Run("answer \"Use Camera\"");
            // The image count is read, then the invoice is taken from the server, so the Save
            // below meets an invoice the server no longer has.
            var images = Data.ReceiptImages.Count;
            lock (Data.PurchaseInvoices) Data.PurchaseInvoices.Remove(invoice);

            app.Run("tap Save");

            // The server's message names the invoice id, not its number.
            await TestApp.WaitForToast(app, $"Invoice {invoice.InvoiceId} was not found.");
            // Last picks the newest toast with that text, which must be an error.
            Assert.Equal("Error", app.Toasts.Last(t => t.Description == $"Invoice {invoice.InvoiceId} was not found.").Type);
            Assert.IsType<PurchaseInvoiceDetail>(app.CurrentPage);
            Assert.Contains("toolbar: [Save]", app.Screen);
            // Nothing is stored for a refused upload.
            Assert.Equal(images, Data.ReceiptImages.Count);
        }

        [Fact]
        public async Task NewInvoiceWithoutItems_Submit_CreatesTheReceipt_ThatTheReceiveOrderListShows()
        {
            // Taken from the same counter, used both for the form and to find the proforma
            // invoice.
            var number = NewNumber("DD");
            await using var app = await LoggedIn();
            NewInvoiceWithPhoto(app, "Dairy Direct", number, "45.5", "4.1");

            app.Run("tap Submit");

            await TestApp.WaitForToast(app, $"Invoice {number} sent to Receive Order");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            // A new invoice without lines appears in the receive order list as a receipt with the
            // total typed and status INCOMPLETE_INVOICE; dates there read dd/MM/yy.
            Assert.StartsWith($"    1. Receipt | {DateTime.Today:dd/MM/yy} | Dairy Direct | ¤45.50 | INCOMPLETE_INVOICE", Rows(app.Screen));
            var invoice = Data.ProformaInvoices.Single(p => p.InvoiceNumber == number);
            // Date two days back from the form, supplier 3 for Dairy Direct, tax and paper total
            // as typed, and no lines.
            Assert.Equal((DateTime.Today.AddDays(-2), 3, 4.1, 45.5, 0), (invoice.InvoiceDate, invoice.SupplierId, invoice.TotalTax, invoice.TotalAmountOnPaper.Value, invoice.Lines.Count));
            Assert.Equal(Photo, Data.ReceiptImages[invoice.PdfFile]);
            // StockOrderId links the proforma invoice to its receiving order.
            var order = Data.FindReceivingOrder(invoice.StockOrderId);
            Assert.Equal((1, "INCOMPLETE_INVOICE", "INCOMPLETE_INVOICE"), (order.OutletId, order.ReceivingOrderType, order.Status));

            app.Run("row 1");
            // The receipt's detail titles itself with supplier and invoice number.
            Assert.Contains($"\"Dairy Direct - Invoice #{number}\"", app.Screen);
        }

        [Fact]
        public async Task NewInvoice_WithABadNumber_NoInvoiceNumber_NoSupplier_OrNoPhoto_ShowsTheCodesMessage_AndSendsNothing()
        {
            // Counts taken first and compared at the end, to show no order or image was sent.
            var (orders, images) = (Data.ReceivingOrders.Count, Data.ReceiptImages.Count);
            await using var app = await LoggedIn();
            app.Run("menu Invoice");
            app.Run("tap New");

            // Each Submit shows the first failing check in this order: total as a number ("12,5x"
            // fails), invoice number, supplier, photo; each step fixes one and taps again.
            app.Run("type TotalAmountTextBox 12,5x");
            app.Run("tap Submit");
            await TestApp.WaitForToast(app, "Wrong number in total box");

            app.Run("type TotalAmountTextBox 12.5");
            app.Run("tap Submit");
            await TestApp.WaitForToast(app, "Please input an invoice number");

            app.Run($"type InvoiceNumberTextBox {NewNumber("FF")}");
            app.Run("tap Submit");
            await TestApp.WaitForToast(app, "Please select a supplier");
            // With no supplier chosen, the supplier list is shown holding every supplier.
            Assert.Contains($"[List Name=\"TheSupplierList\"] {Data.Suppliers.Count} rows", app.Screen);

            app.Run("row TheSupplierList \"Fresh Fields Produce\"");
            app.Run("tap Submit");
            await TestApp.WaitForToast(app, "Please attach a photo");
            // A missing photo also opens the Attach a photo choice, which cancel closes without
            // picking.
            Assert.Equal("Attach a photo", app.Dialog?.Title);
            app.Run("answer cancel");

            Assert.IsType<PurchaseInvoiceDetail>(app.CurrentPage);
            Assert.Equal((orders, images), (Data.ReceivingOrders.Count, Data.ReceiptImages.Count));
        }

        [Fact]
        public async Task NewInvoiceWithItems_StockListWithTheSuppliersDiscount_PlusMinusAndRemove_FinishPartiallySavesTheLines()
        {
            var number = NewNumber("PW");
            await using var app = await LoggedIn();
            // Tax is left at its default of 0.
            NewInvoiceWithPhoto(app, "Pantry Wholesale", number, "80");

            app.Run("tap \"Add items\"");
            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Contains("toolbar: [Finish partially] [Complete invoice]", app.Screen);
            // The label shows the invoice total typed on the form while the cart is still empty.
            Assert.Contains("[Label Name=\"TotalPriceInvoiceLabel\"] 80", app.Screen);
            // Each tap on a stock row adds one of it to the cart; the second Cling Film tap raises
            // it to two.
            app.Run("row TheList \"Olive Oil\"");
            app.Run("row TheList \"Cling Film\"");
            app.Run("row TheList \"Cling Film\"");
            app.Run("row TheList Flour");
            // Each line is unit price, the supplier's 5% discount, a zero column and the line
            // total: 1 × 38.00 × 0.95 = 36.10, 2 × 21.00 × 0.95 = 39.90, 1 × 16.50 × 0.95 = 15.675
            // shown as 15.68.
            Assert.Contains("1. Olive Oil, Extra Virgin | - | 1 | + | ¤38.00 | 5% | ¤0.00 | ¤36.10", app.Screen);
            Assert.Contains("2. Cling Film 45cm | - | 2 | + | ¤21.00 | 5% | ¤0.00 | ¤39.90", app.Screen);
            Assert.Contains("3. Flour, Plain | - | 1 | + | ¤16.50 | 5% | ¤0.00 | ¤15.68", app.Screen);

            // Olive Oil goes to 2, Cling Film to 1 and Flour to 0, and a line reaching 0 leaves
            // the cart, so two rows remain.
            app.Run("in SelectedList 1 tap +");
            app.Run("in SelectedList 2 tap -");
            app.Run("in SelectedList 3 tap -");
            Assert.Contains("[List Name=\"SelectedList\"] 2 rows", app.Screen);
            // Deleting Cling Film and tapping it again brings it back at quantity 1: 21.00 × 0.95
            // = 19.95.
            app.Run("action SelectedList 2 Delete");
            app.Run("row TheList \"Cling Film\"");
            Assert.Contains("2. Cling Film 45cm | - | 1 | + | ¤21.00 | 5% | ¤0.00 | ¤19.95", app.Screen);
            // Total 2 × 38.00 × 0.95 = 72.20 plus 19.95 = 92.15, above the 80 typed, which Finish
            // partially accepts.
            Assert.Matches(@"\[Label\] TOTAL:\n#\d+ \[Label\] ¤92\.15", app.Screen);

            app.Run("tap \"Finish partially\"");

            await TestApp.WaitForToast(app, $"Invoice {number} sent to Receive Order");
            Assert.IsType<StockReceiveList>(app.CurrentPage);
            // The receipt shows the cart total 92.15 while the invoice keeps 80 as its paper
            // total.
            Assert.StartsWith($"    1. Receipt | {DateTime.Today:dd/MM/yy} | Pantry Wholesale | ¤92.15 | INCOMPLETE_INVOICE", Rows(app.Screen));
            var invoice = Data.ProformaInvoices.Single(p => p.InvoiceNumber == number);
            // Lines keep quantity, undiscounted unit cost and discount percentage apart.
            Assert.Equal(new[] { (11, 2.0, 38.0, 5.0), (12, 1.0, 21.0, 5.0) },
                invoice.Lines.Select(l => (l.StockSupplierId, l.StockQty, l.SupplierCost, l.DiscountPercentage)));
            Assert.Equal(80, invoice.TotalAmountOnPaper);
        }

        [Fact]
        public async Task CompleteInvoice_WithTheCartTotalOff_ShowsTheCodesMessage_AndWithItEqual_SavesItIntoTheInvoiceList()
        {
            var number = NewNumber("PW");
            // Invoice count first, to show a refused completion saves nothing.
            var saved = Data.PurchaseInvoices.Count;
            await using var app = await LoggedIn();
            NewInvoiceWithPhoto(app, "Pantry Wholesale", number, "56.05", "1.2");
            app.Run("tap \"Add items\"");
            app.Run("row TheList \"Olive Oil\"");

            // Olive Oil alone makes 38.00 × 0.95 = 36.10, not the 56.05 typed, so completion is
            // refused.
            app.Run("tap \"Complete invoice\"");
            await TestApp.WaitForToast(app, "Total price must match invoice total price");
            Assert.IsType<StockList>(app.CurrentPage);
            Assert.Equal(saved, Data.PurchaseInvoices.Count);

            // Cling Film adds 19.95, and 36.10 + 19.95 = 56.05 matches the typed total.
            app.Run("row TheList \"Cling Film\"");
            app.Run("tap \"Complete invoice\"");

            await TestApp.WaitForToast(app, $"Invoice {number} saved");
            Assert.IsType<PurchaseInvoiceList>(app.CurrentPage);
            var first = $"    1. {DateTime.Today.AddDays(-2):dd/MM/yyyy} | Pantry Wholesale | {number} | Purchase | ¤56.05 | Detail";
            // The list refreshes after the toast, so the test polls until the saved invoice leads
            // it with the date picked two days back.
            Assert.True(TestApp.WaitFor(app, () => Rows(app.Screen).StartsWith(first)), "the refreshed list starts with the saved invoice");
            var invoice = Data.PurchaseInvoices.Single(i => i.InvoiceNo == number);
            // Outlet 1, supplier 4 for Pantry Wholesale, and the total and tax typed.
            Assert.Equal((1, 4, 56.05, 1.2), (invoice.OutletId, invoice.SupplierId, invoice.TotalAmount, invoice.TotalTax));
            Assert.Equal(new[] { 11, 12 }, invoice.Lines.Select(l => l.StockSupplierId));
            // A completed invoice is stored as a purchase invoice, with the photo under its
            // PdfFile.
            Assert.Equal(Photo, Data.ReceiptImages[invoice.PdfFile]);
        }
    }
}
