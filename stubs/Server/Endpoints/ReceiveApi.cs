// Stand-in for the app's web API server: receiving (receipt list, proforma invoices, checking, comparing, the invoice box).
using System.Text.Json.Nodes;

namespace BraneTro.Server
{
    public static class ReceiveApi
    {
        // SaveProformaInvoiceFromRealInvoiceData's body (StockReceiveSaveRequest).
        public class SaveRequest
        {
            public int InvoiceId { get; set; }
            public DateTime InvoiceDate { get; set; }
            public string InvoiceNo { get; set; }
            public double Discount { get; set; }
            public double FreightIncludeGST { get; set; }
            public bool IsReturned { get; set; }
            public int SupplierId { get; set; }
            public double TotalAmountOnPaper { get; set; }
            public double TotalTax { get; set; }
            public List<SaveLine> InvoiceDetail { get; set; } = new();
        }

        public class SaveLine
        {
            public int InvoiceDetailId { get; set; }
            public double StockQty { get; set; }
            public double InvoiceDetailCost { get; set; }
            public double InvoiceDetailTax { get; set; }
            public int StockSupplierId { get; set; }
            public int StockId { get; set; }
            public double DiscountPercentage { get; set; }
            public string MetaData { get; set; }
            public string StockDesc { get; set; }
        }

        static int Int(string value, int otherwise = 0) => int.TryParse(value, out var n) ? n : otherwise;

        public static void Map(WebApplication app)
        {
            var orders = app.MapGroup("/api/StockOrder");
            var proforma = app.MapGroup("/api/ProformaInvoice");
            var invoices = app.MapGroup("/api/Invoice");

            // The receipts of the caller's outlet still to be received, newest first; a keyword matches the order number or supplier.
            orders.MapGet("/SearchReceivingStockOrders", (HttpContext http, ServerData data, string start, string limit, string keyword) =>
            {
                var found = data.ReceivingOrders
                    .Where(o => o.OutletId == http.Caller().OutletId && o.Status != "ORDER_RECEIVED")
                    .Where(o => string.IsNullOrWhiteSpace(keyword) || (o.StockOrderNo ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase)
                                || data.SupplierNameOf(o.SupplierId).Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(o => o.StockOrderDate).ThenByDescending(o => o.StockOrderId).ToList();
                var page = found.Skip(Int(start)).Take(Int(limit, 22)).Select(data.ReceiptRow).ToList();
                return Api.Ok(page, totalCount: found.Count);
            });

            proforma.MapGet("/GetUnprocessedProformaInvoicesByStockOrderId", (ServerData data, string stockOrderId) =>
            {
                var invoice = data.UnprocessedInvoiceOf(Int(stockOrderId));
                return Api.Ok(invoice == null ? new List<object>() : new List<object> { data.InvoiceHeader(invoice) });
            });

            // Refused when the invoice is gone or already in the invoice box: the app then goes back to its list.
            proforma.MapGet("/GetProformaInvoiceDetailsByProformaInvoiceId", (ServerData data, string proformaInvoiceId, string start, string limit) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                if (invoice == null) return Api.Fail($"Proforma invoice {proformaInvoiceId} was not found.");
                if (invoice.Status != "UNPROCESSED") return Api.Fail($"Proforma invoice {invoice.InvoiceNumber} has already been moved to the invoice box.");
                var rows = invoice.Lines.Skip(Int(start)).Take(Int(limit, 20)).Select(l => data.InvoiceLineRow(invoice, l)).ToList();
                return Api.Ok(rows, totalCount: invoice.Lines.Count);
            });

            invoices.MapGet("/GetInvoiceDetailFromProformaInvoice", (ServerData data, string proformaInvoiceId) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                return invoice == null ? Api.Error(404, $"Proforma invoice {proformaInvoiceId} was not found.")
                    : Api.Ok(invoice.Lines.Select(l => data.InvoiceLineRow(invoice, l)).ToList());
            });

            proforma.MapGet("/GetProformaInvoiceMetaDataByProformaInvoiceId", (ServerData data, string proformaInvoiceId) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                return invoice == null ? Api.Error(404, $"Proforma invoice {proformaInvoiceId} was not found.")
                    : Api.Ok(invoice.MetaData == null ? null : JsonNode.Parse(invoice.MetaData));
            });

            // The checked invoice: its lines (kept ids, -1 for new ones), totals and the receiving checklist replace the stored ones.
            proforma.MapPost("/SaveProformaInvoiceFromRealInvoiceData", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<SaveRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                var invoice = data.FindProformaInvoice(request.InvoiceId);
                if (invoice == null) return Api.Fail($"Proforma invoice {request.InvoiceId} was not found.");
                if (invoice.Status != "UNPROCESSED") return Api.Fail($"Proforma invoice {invoice.InvoiceNumber} has already been moved to the invoice box.");
                if (string.IsNullOrWhiteSpace(request.InvoiceNo)) return Api.Fail("The invoice number is required.");
                var metaData = http.Request.Query["proformaInvoiceMetaDataJSON"].ToString();
                lock (data.ProformaInvoices)
                {
                    var nextId = data.ProformaInvoices.SelectMany(p => p.Lines).Select(l => l.ProformaInvoiceDetailId).DefaultIfEmpty(8000).Max();
                    invoice.Lines = request.InvoiceDetail.Select(l => new ProformaInvoiceLine
                    {
                        ProformaInvoiceDetailId = invoice.Lines.Any(old => old.ProformaInvoiceDetailId == l.InvoiceDetailId) ? l.InvoiceDetailId : ++nextId,
                        StockSupplierId = l.StockSupplierId, StockId = l.StockId, StockDesc = l.StockDesc, StockQty = l.StockQty,
                        SupplierCost = l.InvoiceDetailCost, DiscountPercentage = l.DiscountPercentage, InvoiceDetailTax = l.InvoiceDetailTax,
                        MetaData = l.MetaData,
                    }).ToList();
                    invoice.InvoiceNumber = request.InvoiceNo;
                    invoice.TaxInclusiveFreight = request.FreightIncludeGST;
                    invoice.Rounding = -request.Discount;
                    invoice.TotalTax = request.TotalTax;
                    invoice.IsReturned = request.IsReturned;
                    invoice.TotalAmountOnPaper = request.TotalAmountOnPaper;
                    invoice.MetaData = string.IsNullOrEmpty(metaData) ? invoice.MetaData : metaData;
                }
                return Api.Ok(info: $"Proforma invoice {invoice.InvoiceNumber} saved", returnId: invoice.ProformaInvoiceId);
            });

            proforma.MapGet("/GetComparisionDataBetweenProformaInvoiceAndOrder", (ServerData data, string proformaInvoiceId) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                return invoice == null ? Api.Fail($"Proforma invoice {proformaInvoiceId} was not found.") : Api.Ok(data.Comparison(invoice));
            });

            proforma.MapGet("/TransferProformaInvoiceToInvoiceBox", (ServerData data, string proformaInvoiceId) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                if (invoice == null) return Api.Fail($"Proforma invoice {proformaInvoiceId} was not found.");
                if (invoice.Status != "UNPROCESSED") return Api.Fail($"Proforma invoice {invoice.InvoiceNumber} has already been moved to the invoice box.");
                var moved = data.Transfer(invoice);
                return Api.Ok(info: $"Invoice {moved.InvoiceNo} moved to the invoice box", returnId: moved.InvoiceId);
            });

            // The address of the invoice's PDF (the app takes the file name after the last '=').
            proforma.MapGet("/GetStockProformaInvoiceMetaDataByProformaInvoiceId", (HttpContext http, ServerData data, string proformaInvoiceId, string isReturnFullUrl) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                if (invoice?.PdfFile == null) return Api.Fail("The proforma invoice has no PDF file.");
                return Api.Ok(isReturnFullUrl == "true"
                    ? $"{http.Request.Scheme}://{http.Request.Host}/files/ProformaInvoice?fileName={Uri.EscapeDataString(invoice.PdfFile)}" : invoice.PdfFile);
            });

            proforma.MapPost("/RequestForEntryData", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<DataEntryRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                if (data.FindProformaInvoice(request.proformaInvoiceId)?.PdfFile is not string file || file != Uri.UnescapeDataString(request.fileName ?? ""))
                    return Api.Fail($"No PDF {request.fileName} for proforma invoice {request.proformaInvoiceId}.");
                request.UserName = http.Caller().User.UserName;
                request.RequestedAt = DateTime.UtcNow;
                lock (data.DataEntryRequests) data.DataEntryRequests.Add(request);
                return Api.Ok(info: $"Data entry requested for {file}");
            });

            // The invoice box, newest first; searchType 1 invoice number, 2 date range "from;to", 3 supplier name.
            invoices.MapGet("/SearchInvoices", (HttpContext http, ServerData data, string start, string limit, string searchType, string keyword) =>
            {
                var dates = (keyword ?? "").Split(';');
                var found = data.PurchaseInvoices.Where(i => i.OutletId == http.Caller().OutletId).Where(i => string.IsNullOrWhiteSpace(keyword) || searchType switch
                {
                    "2" => dates.Length == 2 && DateTime.TryParse(dates[0], out var from) && DateTime.TryParse(dates[1], out var to) && i.InvoiceDate >= from && i.InvoiceDate <= to,
                    "3" => (i.SupplierName ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase),
                    _ => (i.InvoiceNo ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase),
                }).OrderByDescending(i => i.CreatedDate).ThenByDescending(i => i.InvoiceId).ToList();
                return Api.Ok(found.Skip(Int(start)).Take(Int(limit, 22)).Select(i => data.InvoiceRow(i, http.Request)).ToList(), totalCount: found.Count);
            });
        }
    }
}
