/*
 * Each test logs in through InvoiceTests.LoggedIn and sends push commands carrying a JSON payload,
 * with action Invoices and an optional invoiceNo, followed by the notification text; a received
 * push asks first, an opened one does not, and a missing or unknown number ends on the purchase
 * invoice list.
 */
using System.Threading.Tasks;
using BraneTro.Views;
using Xunit;

namespace BraneTro.Tests
{
    /// <summary>
    /// An invoice from a push notification (action "Invoices"): only the LORRIRIA brand wires OneSignal.
    /// </summary>
    public class InvoiceLorririaTests
    {
        [LorririaFact]
        public async Task PushReceived_AsksToViewTheInvoice_NoStays_YesOpensItsDetail()
        {
            await using var app = await InvoiceTests.LoggedIn();

            // The dialog message is the notification text, then a blank line, then the question.
            app.Run("push received {\"action\":\"Invoices\",\"invoiceNo\":\"HS-30212\"} Invoice HS-30212 from Harbour Seafood Co");
            Assert.Equal(("Invoice Received", "Invoice HS-30212 from Harbour Seafood Co\n\n Would you like to view the invoice now?"), (app.Dialog?.Title, app.Dialog?.Message));
            app.Run("answer No");
            Assert.IsType<Dashboard>(app.CurrentPage);

            // The same push is sent again after No so that Yes can be tried from the same
            // Dashboard.
            app.Run("push received {\"action\":\"Invoices\",\"invoiceNo\":\"HS-30212\"} Invoice HS-30212 from Harbour Seafood Co");
            var screen = app.Run("answer Yes");

            Assert.IsType<PurchaseInvoiceDetail>(app.CurrentPage);
            Assert.Contains("[Label Name=\"TabletSupplierLabel\"] Harbour Seafood Co", screen);
            // The detail shows invoice number, date and total in consecutive numbered screen
            // elements.
            Assert.Contains("[Label] HS-30212\n#8 [Label] 27/05/2025\n#9 [Label] 298.8", screen);
            Assert.Contains("/files/Invoice?fileName=HS-30212.pdf", screen);
        }

        [LorririaFact]
        public async Task PushOpened_GoesStraightToTheInvoicesDetail()
        {
            await using var app = await InvoiceTests.LoggedIn();

            var screen = app.Run("push opened {\"action\":\"Invoices\",\"invoiceNo\":\"FF-30261\"} Invoice FF-30261");

            Assert.Null(app.Dialog);
            Assert.IsType<PurchaseInvoiceDetail>(app.CurrentPage);
            Assert.Contains("[Label] FF-30261\n#8 [Label] 19/06/2025\n#9 [Label] 132.45", screen);
            // A Save toolbar means this invoice's detail is editable; InvoiceTests lists FF-30261
            // as a row still offering Attach Image.
            Assert.Contains("toolbar: [Save]", screen);
        }

        [LorririaFact]
        public async Task Push_WithNoInvoiceNo_OrAnUnknownOne_OpensTheInvoiceList()
        {
            await using var app = await InvoiceTests.LoggedIn();

            app.Run("push received {\"action\":\"Invoices\"} New invoices");
            Assert.Null(app.Dialog);
            Assert.IsType<PurchaseInvoiceList>(app.CurrentPage);

            app.Run("menu Dashboard");
            // An invoice number the server does not know, opened directly, also falls back to the
            // list.
            app.Run("push opened {\"action\":\"Invoices\",\"invoiceNo\":\"XX-404\"} Invoice XX-404");
            Assert.IsType<PurchaseInvoiceList>(app.CurrentPage);

            app.Run("menu Dashboard");
            // Received with an unknown number, the app still asks, and Yes leads to the list's
            // first page of 22 rows.
            app.Run("push received {\"action\":\"Invoices\",\"invoiceNo\":\"XX-404\"} Invoice XX-404");
            app.Run("answer Yes");
            Assert.IsType<PurchaseInvoiceList>(app.CurrentPage);
            Assert.Contains("[List Name=\"TheList\"] 22 rows", app.Screen);
        }
    }
}
