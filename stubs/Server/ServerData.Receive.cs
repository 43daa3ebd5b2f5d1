// Stand-in for the app's web API server: the receiving store (receipts, proforma invoices, the invoice box) and its answers.
using System.Text.Json.Serialization;

namespace BraneTro.Server
{
    public partial class ServerData
    {
        // Seed data (seed.receive.json).
        public List<ReceivingOrder> ReceivingOrders { get; set; } = new();
        public List<ProformaInvoice> ProformaInvoices { get; set; } = new();
        public List<PurchaseInvoice> PurchaseInvoices { get; set; } = new();

        // Run-time state, never in the seed.
        [JsonIgnore] public List<DataEntryRequest> DataEntryRequests { get; } = new();

        public const double Gst = 0.1;

        public string SupplierNameOf(int supplierId) =>
            Suppliers.FirstOrDefault(s => s.SupId == supplierId)?.SupName ?? "Anonymous Supplier";

        public ReceivingOrder FindReceivingOrder(int stockOrderId) => ReceivingOrders.FirstOrDefault(o => o.StockOrderId == stockOrderId);

        public ProformaInvoice FindProformaInvoice(int proformaInvoiceId) => ProformaInvoices.FirstOrDefault(p => p.ProformaInvoiceId == proformaInvoiceId);

        public ProformaInvoice UnprocessedInvoiceOf(int stockOrderId) =>
            ProformaInvoices.FirstOrDefault(p => p.StockOrderId == stockOrderId && p.Status == "UNPROCESSED");

        public static string LineStatus(ProformaInvoiceLine line) =>
            line.MetaData != null && System.Text.Json.Nodes.JsonNode.Parse(line.MetaData) is System.Text.Json.Nodes.JsonObject o
                ? (string)o["status"] ?? "NONE" : "NONE";

        string UomShortName(int uomId) => Uoms.FirstOrDefault(u => u.UOMId == uomId)?.UOMShortname;

        // A receipt row of SearchReceivingStockOrders (StockReceiveResponse keys); the total is what was ordered, or the
        // invoice's when nothing was ordered.
        public Dictionary<string, object> ReceiptRow(ReceivingOrder order)
        {
            var invoice = UnprocessedInvoiceOf(order.StockOrderId);
            var total = order.Lines.Count > 0 ? order.Lines.Sum(l => l.StockQty * l.StockOrderCost) : invoice == null ? 0 : InvoiceTotal(invoice);
            return new Dictionary<string, object>
            {
                ["StockOrderId"] = order.StockOrderId, ["UniqueId"] = order.UniqueId, ["SupplierReferenceOrderNumber"] = order.SupplierReferenceOrderNumber,
                ["StockOrderDate"] = order.StockOrderDate, ["StockOrderNo"] = order.StockOrderNo, ["SupplierId"] = order.SupplierId,
                ["SupplierName"] = SupplierNameOf(order.SupplierId), ["StockOrderTotal"] = Math.Round(total, 2), ["TemplateName"] = null,
                ["IsTemplate"] = false, ["OutletName"] = FindOutlet(order.OutletId)?.OutletName, ["CreatedDate"] = order.StockOrderDate,
                ["CreatedBy"] = order.CreatedBy, ["ProformaInvoiceId"] = invoice?.ProformaInvoiceId ?? 0,
                ["IsHavingParkItems"] = invoice != null && invoice.Lines.Any(l => LineStatus(l) == "PARKED"),
                ["IsLockedInPricing"] = Suppliers.FirstOrDefault(s => s.SupId == order.SupplierId)?.IsLockedInPricing ?? false,
                ["IsSplit"] = order.IsSplit, ["ReceivingOrderType"] = order.ReceivingOrderType, ["Status"] = order.Status,
            };
        }

        // A PDF invoice not yet entered has no lines: its total is the one read from the PDF.
        public static double InvoiceTotal(ProformaInvoice invoice) => invoice.Lines.Count == 0 ? invoice.TotalAmountFromInvoiceRipper
            : Math.Round(invoice.Lines.Sum(l => l.SubTotal) + invoice.TaxInclusiveFreight + invoice.Rounding, 2);

        // GetUnprocessedProformaInvoicesByStockOrderId's row (ProformaInvoiceResponse keys).
        public Dictionary<string, object> InvoiceHeader(ProformaInvoice invoice)
        {
            var lines = Math.Round(invoice.Lines.Sum(l => l.SubTotal), 2);
            return new Dictionary<string, object>
            {
                ["ProformaInvoiceId"] = invoice.ProformaInvoiceId, ["InvoiceNumber"] = invoice.InvoiceNumber, ["InvoiceDate"] = invoice.InvoiceDate,
                ["PromisedDate"] = invoice.PromisedDate, ["TaxExclusiveFreight"] = Math.Round(invoice.TaxInclusiveFreight / (1 + Gst), 2),
                ["TaxInclusiveFreight"] = invoice.TaxInclusiveFreight, ["TotalTax"] = invoice.TotalTax, ["TotalLines"] = lines,
                ["TotalAmount"] = InvoiceTotal(invoice), ["IsTaxInclusive"] = invoice.IsTaxInclusive, ["Discount"] = -invoice.Rounding,
                ["Rounding"] = invoice.Rounding, ["IsReturned"] = invoice.IsReturned, ["SupplierId"] = invoice.SupplierId,
                ["SupplierName"] = SupplierNameOf(invoice.SupplierId), ["IsActive"] = true, ["Status"] = invoice.Status,
                ["IsFromNormalOrder"] = invoice.IsFromNormalOrder, ["outletId"] = FindReceivingOrder(invoice.StockOrderId)?.OutletId,
            };
        }

        // GetInvoiceDetailFromProformaInvoice's row (InvoiceDetailResponse keys).
        public Dictionary<string, object> InvoiceLineRow(ProformaInvoice invoice, ProformaInvoiceLine line)
        {
            var offer = StockSuppliers.FirstOrDefault(s => s.StockSupplierId == line.StockSupplierId);
            var stock = Stocks.FirstOrDefault(s => s.StockId == (offer?.StockId ?? line.StockId));
            return new Dictionary<string, object>
            {
                ["stockSupplierId"] = line.StockSupplierId, ["ProformaInvoiceDetailId"] = line.ProformaInvoiceDetailId,
                ["ProformaInvoiceId"] = invoice.ProformaInvoiceId, ["SupplierStockCode"] = offer?.SupplierStockCode,
                ["StockDesc"] = line.StockDesc ?? stock?.StockDesc, ["StockUnit"] = stock?.StockUnit ?? 0,
                ["StockUnitOfMeasurementId"] = stock?.UnitOfMeasurementId ?? 0, ["StockUnitOfMeasurementName"] = stock == null ? null : UomShortName(stock.UnitOfMeasurementId),
                ["stockQty"] = line.StockQty, ["StockId"] = stock?.StockId ?? line.StockId, ["SupplierCost"] = line.SupplierCost,
                ["DiscountPercentage"] = line.DiscountPercentage, ["IsGstApplied"] = stock?.IsGstApplied ?? false,
                ["TotalAmountFromInvoiceRipper"] = invoice.TotalAmountFromInvoiceRipper, ["TotalDiscount"] = -invoice.Rounding,
                ["TotalFreight"] = invoice.TaxInclusiveFreight, ["InvoiceDetailTax"] = line.InvoiceDetailTax, ["InvoiceNo"] = invoice.InvoiceNumber,
                ["InvoiceDate"] = invoice.InvoiceDate, ["TotalTax"] = invoice.TotalTax, ["TotalAmount"] = InvoiceTotal(invoice),
                ["IsReturned"] = invoice.IsReturned, ["MetaData"] = line.MetaData,
                ["IsLockedInPricing"] = Suppliers.FirstOrDefault(s => s.SupId == invoice.SupplierId)?.IsLockedInPricing ?? false,
                ["ProformaMetaData"] = invoice.MetaData, ["PdfFile"] = invoice.PdfFile,
            };
        }

        // GetComparisionDataBetweenProformaInvoiceAndOrder: the invoice lines against the ordered lines, paired by stock
        // supplier; prices tax exclusive, after the line discount.
        public Dictionary<string, object> Comparison(ProformaInvoice invoice)
        {
            var order = FindReceivingOrder(invoice.StockOrderId) ?? new ReceivingOrder();
            var locked = Suppliers.FirstOrDefault(s => s.SupId == invoice.SupplierId)?.IsLockedInPricing ?? false;
            var details = new List<object>();
            foreach (var line in invoice.Lines)
            {
                var ordered = order.Lines.FirstOrDefault(l => l.StockSupplierId == line.StockSupplierId);
                var offer = StockSuppliers.FirstOrDefault(s => s.StockSupplierId == line.StockSupplierId);
                var row = InvoiceLineRow(invoice, line);
                var price = Math.Round(line.SupplierCost * (1 - line.DiscountPercentage / 100), 2);
                var difference = ordered == null ? 0 : Math.Round(price - ordered.StockOrderCost, 2);
                details.Add(new
                {
                    invoiceSide = new Dictionary<string, object>
                    {
                        ["isNull"] = false, ["stockDesc"] = row["StockDesc"], ["taxExclusiveUnitPrice"] = price, ["quantity"] = line.StockQty,
                        ["priceDifference"] = difference,
                        ["priceDifferencePercentage"] = ordered == null || ordered.StockOrderCost == 0 ? 0 : Math.Round(difference / ordered.StockOrderCost * 100, 2),
                        ["stockSupplierId"] = line.StockSupplierId, ["supplierSellingUnit"] = offer?.SupplierSellingUnit ?? 0,
                        ["supplierUnitMeasurement"] = offer == null ? "" : UomShortName(offer.SupplierUOMId), ["supplierCost"] = offer?.SupplierCost ?? line.SupplierCost,
                        ["isLockedInPricing"] = locked, ["metaData"] = line.MetaData, ["stockUnitOfMeasurementName"] = row["StockUnitOfMeasurementName"],
                    },
                    orderSide = OrderSide(ordered),
                });
            }
            foreach (var ordered in order.Lines.Where(l => invoice.Lines.All(i => i.StockSupplierId != l.StockSupplierId)))
                details.Add(new { invoiceSide = new { isNull = true }, orderSide = OrderSide(ordered) });
            return new Dictionary<string, object>
            {
                ["invoiceSide"] = new { invoiceNumber = invoice.InvoiceNumber, invoiceDate = invoice.InvoiceDate },
                ["orderSide"] = new { orderNumber = order.StockOrderNo, orderDate = order.StockOrderDate },
                ["details"] = details,
            };
        }

        static object OrderSide(ReceivingOrderLine ordered) => ordered == null
            ? new Dictionary<string, object> { ["isNull"] = true }
            : new Dictionary<string, object>
            {
                ["isNull"] = false, ["description"] = ordered.StockDesc, ["stockSupplierId"] = ordered.StockSupplierId,
                ["taxExclusiveUnitPrice"] = ordered.StockOrderCost, ["quantity"] = ordered.StockQty,
            };

        // TransferProformaInvoiceToInvoiceBox: the checked invoice becomes an invoice of the box, its receipt is received.
        public PurchaseInvoice Transfer(ProformaInvoice invoice)
        {
            lock (PurchaseInvoices)
            {
                var order = FindReceivingOrder(invoice.StockOrderId);
                var moved = new PurchaseInvoice
                {
                    InvoiceId = PurchaseInvoices.Select(i => i.InvoiceId).DefaultIfEmpty(9000).Max() + 1,
                    InvoiceNo = invoice.InvoiceNumber, InvoiceDate = invoice.InvoiceDate, CreatedDate = DateTime.Now,
                    SupplierId = invoice.SupplierId, SupplierName = SupplierNameOf(invoice.SupplierId), TotalAmount = InvoiceTotal(invoice),
                    Discount = -invoice.Rounding, TotalDiscount = -invoice.Rounding, OrderReferenceNo = order?.StockOrderNo,
                    TotalTax = invoice.TotalTax, Status = "COMPLETE", IsReturned = invoice.IsReturned, PdfFile = invoice.PdfFile,
                    AttachedFileType = invoice.PdfFile == null ? null : "PDF", ProformaInvoiceId = invoice.ProformaInvoiceId,
                    StockOrderId = invoice.StockOrderId, OutletId = order?.OutletId ?? 0, Lines = invoice.Lines.ToList(),
                };
                if (FindOutlet(moved.OutletId) is Outlet outlet) moved.Outlets.Add(outlet);
                PurchaseInvoices.Add(moved);
                invoice.Status = "PROCESSED";
                if (order != null && UnprocessedInvoiceOf(order.StockOrderId) == null) order.Status = "ORDER_RECEIVED";
                return moved;
            }
        }

        /// <summary>A credit-note order (its metaData names the proforma invoice) is noted in that invoice's checklist.</summary>
        public void NoteCreditNoteOrder(string metaData, int stockOrderId)
        {
            var meta = string.IsNullOrEmpty(metaData) ? null : System.Text.Json.Nodes.JsonNode.Parse(metaData);
            if ((bool?)meta?["isCreditNoteOrder"] == true && FindProformaInvoice((int?)meta["proformaInvoiceId"] ?? 0) is ProformaInvoice invoice)
            {
                var checklist = System.Text.Json.Nodes.JsonNode.Parse(invoice.MetaData ?? "{}");
                checklist["creditNoteStockOrderId"] = stockOrderId;
                invoice.MetaData = checklist.ToJsonString();
            }
        }
    }
}
