// Stand-in for the app's web API server: the PDF invoices' store (new stock items, allocations, hidden receipts) and its answers.
using System.Text;
using System.Text.Json.Serialization;

namespace BraneTro.Server
{
    public partial class ServerData
    {
        // Seed data (seed.pdf.json).
        public List<StockPending> StockPendings { get; set; } = new();

        // Run-time state, never in the seed.
        [JsonIgnore] public List<StockAllocation> StockAllocations { get; } = new();
        [JsonIgnore] public List<ReceivingOrder> HiddenStockOrders { get; } = new();

        public List<StockPending> PendingItemsOf(int proformaInvoiceId)
        {
            lock (StockPendings) return StockPendings.Where(p => p.ProformaInvoiceId == proformaInvoiceId && p.Status == "PENDING").ToList();
        }

        int UomIdOf(string name) =>
            Uoms.FirstOrDefault(u => string.Equals(u.UOMName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(u.UOMShortname, name, StringComparison.OrdinalIgnoreCase))?.UOMId ?? 0;

        // SearchStockPendingRequest's row (PendingStockItem keys); units by their full names, as the edit popup's pickers list them.
        public Dictionary<string, object> PendingRow(StockPending p)
        {
            var invoice = FindProformaInvoice(p.ProformaInvoiceId);
            var outlet = FindOutlet(FindReceivingOrder(invoice?.StockOrderId ?? 0)?.OutletId ?? 0);
            return new Dictionary<string, object>
            {
                ["stockPendingId"] = p.StockPendingId, ["stockSupplierId"] = p.StockSupplierId, ["supplierCost"] = p.SupplierCost,
                ["invoiceNumber"] = invoice?.InvoiceNumber, ["supplierId"] = invoice?.SupplierId ?? 0, ["supplierName"] = SupplierNameOf(invoice?.SupplierId ?? 0),
                ["proformaInvoiceId"] = p.ProformaInvoiceId, ["stockOrderId"] = invoice?.StockOrderId ?? 0, ["outletId"] = outlet?.OutletId ?? 0,
                ["outletName"] = outlet?.DisplayOutletName, ["invoiceContentURL"] = invoice?.PdfFile, ["dateAdded"] = p.DateAdded.ToString("s"),
                ["stockCode"] = p.StockCode, ["stockDesc"] = p.StockDesc, ["editedStockCode"] = p.Code, ["editedStockDesc"] = p.Desc,
                ["isEdited"] = p.IsEdited, ["isExistedInCorporate"] = p.IsExistedInCorporate, ["supplierSellingUnit"] = p.SupplierSellingUnit,
                ["supplierUnitMeasurement"] = p.SupplierUnitMeasurement, ["stockUnit"] = p.StockUnit, ["unitOfMeasurementId"] = p.UnitOfMeasurementId,
                ["unitOfMeasurementName"] = Uoms.FirstOrDefault(u => u.UOMId == p.UnitOfMeasurementId)?.UOMName,
                ["stockCategoryId"] = p.StockCategoryId, ["isNonFoodItem"] = p.IsNonFoodItem,
            };
        }

        // Null when the new item may join the supplier's catalogue, else why not.
        public string CatalogueRefusal(StockPending p, ProformaInvoice invoice)
        {
            if (p.Status != "PENDING") return $"{p.Desc} has already been {p.Status.ToLowerInvariant()}.";
            if (invoice == null || invoice.SupplierId == 0) return "Link the invoice to its supplier first.";
            lock (StockSuppliers)
                return StockSuppliers.Any(s => s.SupplierId == invoice.SupplierId && string.Equals(s.SupplierStockCode, p.Code, StringComparison.OrdinalIgnoreCase))
                    ? $"{SupplierNameOf(invoice.SupplierId)} already has stock code {p.Code}." : null;
        }

        // The new item joins the supplier's stock under its own code, price and pack, as the given stock item.
        public StockSupplier AddToCatalogue(StockPending p, ProformaInvoice invoice, int stockId, string status, string userName)
        {
            var offer = new StockSupplier
            {
                StockSupplierId = p.StockSupplierId, StockId = stockId, SupplierId = invoice.SupplierId, SupplierStockCode = p.Code,
                SupplierCost = p.SupplierCost, SupplierSellingUnit = p.SupplierSellingUnit, SupplierUOMId = UomIdOf(p.SupplierUnitMeasurement),
            };
            lock (StockSuppliers) StockSuppliers.Add(offer);
            Resolve(p, status, userName);
            return offer;
        }

        public Stock NewStock(StockPending p)
        {
            lock (Stocks)
            {
                var stock = new Stock
                {
                    StockId = Stocks.Select(s => s.StockId).DefaultIfEmpty(1000).Max() + 1, StockCode = p.Code, StockDesc = p.Desc,
                    StockCategoryId = p.StockCategoryId, UnitOfMeasurementId = p.UnitOfMeasurementId, StockUnit = p.StockUnit,
                    IsNonFoodItem = p.IsNonFoodItem, IsActive = true,
                };
                Stocks.Add(stock);
                return stock;
            }
        }

        // "Delete invoice": the receipt leaves the list, kept aside, and its invoice is no longer waiting to be received.
        public void Hide(ReceivingOrder order)
        {
            lock (ReceivingOrders)
            {
                ReceivingOrders.Remove(order);
                HiddenStockOrders.Add(order);
            }
            lock (ProformaInvoices)
                foreach (var invoice in ProformaInvoices.Where(p => p.StockOrderId == order.StockOrderId && p.Status == "UNPROCESSED"))
                    invoice.Status = "HIDDEN";
        }

        public void Resolve(StockPending p, string status, string userName)
        {
            p.Status = status;
            p.DateActionTaken = DateTime.Now;
            p.ActionTakenByUser = userName;
        }

        public byte[] InvoicePdf(ProformaInvoice invoice) =>
            InvoicePdf(invoice.SupplierId, invoice.InvoiceNumber, invoice.InvoiceDate, InvoiceTotal(invoice));

        public byte[] InvoicePdf(PurchaseInvoice invoice) =>
            InvoicePdf(invoice.SupplierId, invoice.InvoiceNo, invoice.InvoiceDate, invoice.TotalAmount);

        // An invoice as a one-page PDF: supplier, number, date and total.
        byte[] InvoicePdf(int supplierId, string invoiceNumber, DateTime? invoiceDate, double total)
        {
            var lines = new[]
            {
                "TAX INVOICE", SupplierNameOf(supplierId), $"Invoice No: {invoiceNumber}",
                $"Date: {invoiceDate:dd/MM/yyyy}", $"Total: {total:0.00}",
            };
            var text = string.Concat(lines.Select((l, i) =>
                $"BT /F1 14 Tf 60 {780 - 24 * i} Td ({new string(l.Select(c => c < 128 ? c : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")}) Tj ET\n"));
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {text.Length} >>\nstream\n{text}endstream", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
