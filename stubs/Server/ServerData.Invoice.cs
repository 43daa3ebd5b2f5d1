// Stand-in for the app's web API server: the invoice box's answers and the receipt photos uploaded for invoices.
using System.Text.Json.Serialization;

namespace BraneTro.Server
{
    public partial class ServerData
    {
        // Run-time state, never in the seed: each uploaded receipt image under the file name it was stored as.
        [JsonIgnore] public Dictionary<string, byte[]> ReceiptImages { get; } = new();

        public PurchaseInvoice FindPurchaseInvoice(int invoiceId) => PurchaseInvoices.FirstOrDefault(i => i.InvoiceId == invoiceId);

        // The address a stored invoice file is served at (the file name follows the last '=').
        public static string FileAddress(HttpRequest request, string fileName) =>
            fileName == null ? null : $"{request.Scheme}://{request.Host}/files/Invoice?fileName={Uri.EscapeDataString(fileName)}";

        // The stored file an address (or a bare file name) names.
        public static string FileNameOf(string address) =>
            string.IsNullOrEmpty(address) ? null : Uri.UnescapeDataString(address[(address.LastIndexOf('=') + 1)..]);

        // Keeps an uploaded receipt image under a new file name, .png or .jpg by its first bytes.
        public string KeepReceiptImage(byte[] image)
        {
            lock (ReceiptImages)
            {
                var name = $"receipt-{ReceiptImages.Count + 1}{(image.Length > 3 && image[0] == 0x89 && image[1] == 'P' ? ".png" : ".jpg")}";
                ReceiptImages[name] = image;
                return name;
            }
        }

        // SearchInvoices' row (PurchaseInvoiceResponse keys); pdfFile is the file's address.
        public Dictionary<string, object> InvoiceRow(PurchaseInvoice invoice, HttpRequest request) => new()
        {
            ["InvoiceId"] = invoice.InvoiceId, ["InvoiceNo"] = invoice.InvoiceNo, ["invoiceDate"] = invoice.InvoiceDate,
            ["CreatedDate"] = invoice.CreatedDate, ["SupplierId"] = invoice.SupplierId, ["SupplierName"] = invoice.SupplierName,
            ["TotalAmount"] = invoice.TotalAmount, ["Discount"] = invoice.Discount, ["TotalDiscount"] = invoice.TotalDiscount,
            ["OrderReferenceNo"] = invoice.OrderReferenceNo, ["TotalTax"] = invoice.TotalTax, ["Status"] = invoice.Status,
            ["isReturned"] = invoice.IsReturned, ["CreditNoteStatus"] = invoice.CreditNoteStatus, ["pdfFile"] = FileAddress(request, invoice.PdfFile),
            ["AttachedFileType"] = invoice.AttachedFileType,
            ["Outlets"] = invoice.Outlets.Count > 0 ? invoice.Outlets : Outlets.Where(o => o.OutletId == invoice.OutletId).ToList(),
        };
    }
}
