// Stand-in for the app's web API server: the records of receiving (receipts, proforma invoices, their lines, the invoice box).
using System.Text.Json.Serialization;

namespace BraneTro.Server
{
    // An order waiting to be received, with the lines that were ordered. ReceivingOrderType and Status are enum names
    // (StockReceiveType, StockReceiveStatus); SupplierId 0 is the "Anonymous Supplier" of an unlinked PDF invoice.
    public class ReceivingOrder
    {
        public int StockOrderId { get; set; }
        public int UniqueId { get; set; }
        public string StockOrderNo { get; set; }
        public string SupplierReferenceOrderNumber { get; set; }
        public DateTime StockOrderDate { get; set; }
        public int SupplierId { get; set; }
        public int OutletId { get; set; }
        public string ReceivingOrderType { get; set; }
        public string Status { get; set; }
        public bool IsSplit { get; set; }
        public string CreatedBy { get; set; }
        public List<ReceivingOrderLine> Lines { get; set; } = new();
    }

    public class ReceivingOrderLine
    {
        public int StockSupplierId { get; set; }
        public string StockDesc { get; set; }
        public double StockQty { get; set; }
        public double StockOrderCost { get; set; }
    }

    // The supplier's invoice for a receipt, as received before it is checked; Status UNPROCESSED until it is
    // transferred to the invoice box (PROCESSED). MetaData is the receiving checklist JSON the app saves.
    public class ProformaInvoice
    {
        public int ProformaInvoiceId { get; set; }
        public int StockOrderId { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime? PromisedDate { get; set; }
        public double TaxInclusiveFreight { get; set; }
        public double Rounding { get; set; }
        public double TotalTax { get; set; }
        public bool IsTaxInclusive { get; set; }
        public bool IsReturned { get; set; }
        public int SupplierId { get; set; }
        public string Status { get; set; } = "UNPROCESSED";
        public bool IsFromNormalOrder { get; set; }
        public string PdfFile { get; set; }
        public double TotalAmountFromInvoiceRipper { get; set; }
        public double? TotalAmountOnPaper { get; set; }
        public string MetaData { get; set; }
        public List<ProformaInvoiceLine> Lines { get; set; } = new();
    }

    // One invoice line; StockDesc and the units come from the stock list when the line names a stock supplier.
    // MetaData is the app's JSON with the line's "status" (NONE, PARKED, CHECKED).
    public class ProformaInvoiceLine
    {
        public int ProformaInvoiceDetailId { get; set; }
        public int StockSupplierId { get; set; }
        public int StockId { get; set; }
        public string StockDesc { get; set; }
        public double StockQty { get; set; }
        public double SupplierCost { get; set; }
        public double DiscountPercentage { get; set; }
        public double InvoiceDetailTax { get; set; }
        public string MetaData { get; set; }
        public double SubTotal => Math.Round(StockQty * SupplierCost * (1 - DiscountPercentage / 100) + InvoiceDetailTax, 2);
    }

    // An invoice in the invoice box, with the keys SearchInvoices answers in.
    public class PurchaseInvoice
    {
        public int InvoiceId { get; set; }
        public string InvoiceNo { get; set; }
        [JsonPropertyName("invoiceDate")] public DateTime? InvoiceDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public double TotalAmount { get; set; }
        public double Discount { get; set; }
        public double TotalDiscount { get; set; }
        public string OrderReferenceNo { get; set; }
        public double TotalTax { get; set; }
        public string Status { get; set; }
        [JsonPropertyName("isReturned")] public bool IsReturned { get; set; }
        public string CreditNoteStatus { get; set; }
        [JsonPropertyName("pdfFile")] public string PdfFile { get; set; }
        public string AttachedFileType { get; set; }
        public List<Outlet> Outlets { get; set; } = new();
        public int ProformaInvoiceId { get; set; }
        public int StockOrderId { get; set; }
        public int OutletId { get; set; }
        public List<ProformaInvoiceLine> Lines { get; set; } = new();
    }

    // RequestForEntryData: a receipt's PDF sent for data entry.
    public class DataEntryRequest
    {
        public string fileName { get; set; }
        public int stockOrderId { get; set; }
        public int proformaInvoiceId { get; set; }
        public int? outletId { get; set; }
        public string UserName { get; set; }
        public DateTime RequestedAt { get; set; }
    }

}
