// Stand-in for the app's web API server: purchase invoices (receipt photos, a new invoice with or without its lines) and
// the supplier's default discount the invoice's stock list applies.
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace BraneTro.Server
{
    public static class InvoiceApi
    {
        static int Int(string value, int otherwise = 0) => int.TryParse(value, out var n) ? n : otherwise;

        // The photo the app posts (PostBytes): the first part of a multipart body, or the whole body.
        static async Task<byte[]> ReadImage(HttpRequest request)
        {
            using var bytes = new MemoryStream();
            if (MediaTypeHeaderValue.TryParse(request.ContentType, out var type) && type.MediaType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase) && type.Boundary.HasValue)
            {
                var section = await new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value, request.Body).ReadNextSectionAsync();
                if (section != null) await section.Body.CopyToAsync(bytes);
            }
            else await request.Body.CopyToAsync(bytes);
            return bytes.ToArray();
        }

        // The invoice the app sends (StockReceiveSaveRequest) with the address of its uploaded photo in the query; null and
        // the refusal when it cannot be taken.
        static async Task<(ReceiveApi.SaveRequest, string, IResult)> ReadInvoice(HttpContext http, ServerData data)
        {
            var request = await Api.ReadBody<ReceiveApi.SaveRequest>(http.Request);
            var file = ServerData.FileNameOf(http.Request.Query["fileName"]);
            IResult refusal = request == null ? Api.Error(400, "The request is invalid.")
                : string.IsNullOrWhiteSpace(request.InvoiceNo) ? Api.Fail("The invoice number is required.")
                : data.Suppliers.All(s => s.SupId != request.SupplierId) ? Api.Fail($"Supplier {request.SupplierId} was not found.")
                : file == null || !data.ReceiptImages.ContainsKey(file) ? Api.Fail("The photo of the receipt was not uploaded.")
                : null;
            return (request, file, refusal);
        }

        static List<ProformaInvoiceLine> Lines(ReceiveApi.SaveRequest request, ref int lastId)
        {
            var lines = new List<ProformaInvoiceLine>();
            foreach (var l in request.InvoiceDetail)
                lines.Add(new ProformaInvoiceLine
                {
                    ProformaInvoiceDetailId = ++lastId, StockSupplierId = l.StockSupplierId, StockId = l.StockId, StockDesc = l.StockDesc,
                    StockQty = l.StockQty, SupplierCost = l.InvoiceDetailCost, DiscountPercentage = l.DiscountPercentage, InvoiceDetailTax = l.InvoiceDetailTax,
                });
            return lines;
        }

        public static void Map(WebApplication app)
        {
            // An uploaded receipt photo, at the address UploadReceipt answered, or the PDF of an invoice that came with one.
            app.MapGet("/files/Invoice", (ServerData data, string fileName) =>
                fileName != null && data.ReceiptImages.TryGetValue(fileName, out var image)
                    ? Results.File(image, fileName.EndsWith(".png") ? "image/png" : "image/jpeg")
                    : data.PurchaseInvoices.FirstOrDefault(i => i.PdfFile != null && i.PdfFile == fileName) is PurchaseInvoice invoice
                        ? Results.Bytes(data.InvoicePdf(invoice), "application/pdf")
                        : Results.NotFound());

            // Keeps the photo and answers its address; an existing invoice (invoiceId > 0) of the caller's outlet gets it as its file.
            app.MapPost("/api/Invoice/UploadReceipt", async (HttpContext http, ServerData data, string invoiceId) =>
            {
                var invoice = data.FindPurchaseInvoice(Int(invoiceId, -1));
                if (Int(invoiceId, -1) > 0 && invoice?.OutletId != http.Caller().OutletId) return Api.Fail($"Invoice {invoiceId} was not found.");
                var image = await ReadImage(http.Request);
                if (image.Length == 0) return Api.Fail("No photo was sent.");
                var file = data.KeepReceiptImage(image);
                if (invoice == null) return Api.Ok(ServerData.FileAddress(http.Request, file), $"Receipt {file} uploaded");
                invoice.PdfFile = file;
                invoice.AttachedFileType = "IMAGE";
                return Api.Ok(ServerData.FileAddress(http.Request, file), $"Receipt attached to invoice {invoice.InvoiceNo}", invoice.InvoiceId);
            });

            // A complete invoice, its lines and photo, straight into the caller's invoice box.
            app.MapPost("/api/Invoice/SaveInvoice", async (HttpContext http, ServerData data) =>
            {
                var (request, file, refusal) = await ReadInvoice(http, data);
                if (refusal != null) return refusal;
                lock (data.PurchaseInvoices)
                {
                    var lastLine = data.PurchaseInvoices.SelectMany(i => i.Lines).Concat(data.ProformaInvoices.SelectMany(p => p.Lines))
                        .Select(l => l.ProformaInvoiceDetailId).DefaultIfEmpty(8000).Max();
                    var invoice = new PurchaseInvoice
                    {
                        InvoiceId = data.PurchaseInvoices.Select(i => i.InvoiceId).DefaultIfEmpty(9000).Max() + 1,
                        InvoiceNo = request.InvoiceNo, InvoiceDate = request.InvoiceDate, CreatedDate = DateTime.Now, SupplierId = request.SupplierId,
                        SupplierName = data.SupplierNameOf(request.SupplierId), TotalAmount = request.TotalAmountOnPaper, Discount = request.Discount,
                        TotalDiscount = request.Discount, TotalTax = request.TotalTax, Status = "COMPLETE", IsReturned = request.IsReturned,
                        PdfFile = file, AttachedFileType = "IMAGE", OutletId = http.Caller().OutletId, Lines = Lines(request, ref lastLine),
                    };
                    data.PurchaseInvoices.Add(invoice);
                    return Api.Ok(info: $"Invoice {invoice.InvoiceNo} saved", returnId: invoice.InvoiceId);
                }
            });

            // An invoice still to be entered or finished: a receipt of the caller's outlet (type and status INCOMPLETE_INVOICE)
            // with a proforma invoice holding the lines entered so far and the photo, heading the Receive Order list.
            app.MapPost("/api/ProformaInvoice/CreatePrormaInvoiceFromReceipt", async (HttpContext http, ServerData data) =>
            {
                var (request, file, refusal) = await ReadInvoice(http, data);
                if (refusal != null) return refusal;
                lock (data.ProformaInvoices)
                {
                    var lastLine = data.PurchaseInvoices.SelectMany(i => i.Lines).Concat(data.ProformaInvoices.SelectMany(p => p.Lines))
                        .Select(l => l.ProformaInvoiceDetailId).DefaultIfEmpty(8000).Max();
                    var orderId = data.ReceivingOrders.Select(o => o.StockOrderId).DefaultIfEmpty(5000).Max() + 1;
                    data.ReceivingOrders.Add(new ReceivingOrder
                    {
                        StockOrderId = orderId, UniqueId = orderId + 10000, StockOrderNo = request.InvoiceNo, StockOrderDate = DateTime.Now,
                        SupplierId = request.SupplierId, OutletId = http.Caller().OutletId, ReceivingOrderType = "INCOMPLETE_INVOICE",
                        Status = "INCOMPLETE_INVOICE", CreatedBy = http.Caller().User.UserName,
                    });
                    var invoice = new ProformaInvoice
                    {
                        ProformaInvoiceId = data.ProformaInvoices.Select(p => p.ProformaInvoiceId).DefaultIfEmpty(7000).Max() + 1, StockOrderId = orderId,
                        InvoiceNumber = request.InvoiceNo, InvoiceDate = request.InvoiceDate, SupplierId = request.SupplierId, TotalTax = request.TotalTax,
                        Rounding = -request.Discount, IsReturned = request.IsReturned, PdfFile = file, TotalAmountFromInvoiceRipper = request.TotalAmountOnPaper,
                        TotalAmountOnPaper = request.TotalAmountOnPaper, Lines = Lines(request, ref lastLine),
                    };
                    data.ProformaInvoices.Add(invoice);
                    return Api.Ok(info: $"Invoice {invoice.InvoiceNumber} sent to Receive Order", returnId: invoice.ProformaInvoiceId);
                }
            });
        }
    }
}
