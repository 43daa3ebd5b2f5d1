// Stand-in for the app's web API server: the records of stock ordering (orders, templates, par levels, counts, delivery days).
namespace BraneTro.Server
{
    // An order or a template (IsTemplate) of one outlet; its supplier is that of its lines.
    public class StockOrder
    {
        public int StockOrderId { get; set; }
        public int OutletId { get; set; }
        public DateTime StockOrderDate { get; set; }
        public string StockOrderNo { get; set; }
        public int SupplierId { get; set; }
        public bool IsTemplate { get; set; }
        public string TemplateName { get; set; }
        public string Status { get; set; }
        public string MetaData { get; set; }
        public string SupplierReferenceOrderNumber { get; set; }
        public string InvoiceReferenceNo { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CreatedBy { get; set; }
        public List<StockOrderLine> Lines { get; set; } = new();
    }

    public class StockOrderLine
    {
        public int StockOrderDetailId { get; set; }
        public int StockSupplierId { get; set; }
        public double StockQty { get; set; }
        public double StockOrderCost { get; set; }
        public string Notes { get; set; }
        public bool CheckingStatus { get; set; }
    }

    // The week days a supplier delivers on ("Monday", ...); a supplier without an entry delivers every day.
    public class SupplierDelivery
    {
        public int SupplierId { get; set; }
        public List<string> DeliveryDays { get; set; } = new();
    }

    // A stock's par level for one par-level category (1 Low, 2 Medium, 3 High).
    public class StockParLevel
    {
        public int StockId { get; set; }
        public int StockParLevelCategoryId { get; set; }
        public double ParLevel { get; set; }
    }

    // What the last stock takes of an outlet counted of a stock.
    public class StocktakeCount
    {
        public int OutletId { get; set; }
        public int StockId { get; set; }
        public DateTime StocktakeDate { get; set; }
        public double QtyCount { get; set; }
    }

    // A requisition supplier's item as the ordering outlet knows it (StockSupplierId), and the supplying
    // outlet's own item it stands for (ActualStockSupplierId, in StockSuppliers).
    public class RequisitionStockSupplier
    {
        public int StockSupplierId { get; set; }
        public int ActualStockSupplierId { get; set; }
    }

    // A recipe that stock lists offer when recipes are included.
    public class StockRecipe
    {
        public int RecipeId { get; set; }
        public string RecipeName { get; set; }
        public int StockCategoryId { get; set; }
        public double Cost { get; set; }
        public double Unit { get; set; }
        public int UnitOfMeasurementId { get; set; }
    }

    public class StockOrderSaveRequest
    {
        public int StockOrderId { get; set; }
        public DateTime StockOrderDate { get; set; }
        public string StockOrderNo { get; set; }
        public bool IsTemplate { get; set; }
        public bool IsActive { get; set; }
        public string TemplateName { get; set; }
        public string MetaData { get; set; }
        public List<StockOrderSaveLine> StockOrderDetails { get; set; }
    }

    public class StockOrderSaveLine
    {
        public int StockOrderDetailId { get; set; }
        public double StockQty { get; set; }
        public double StockOrderCost { get; set; }
        public double StockOrderSubtotal { get; set; }
        public int StockSupplierId { get; set; }
        public string Notes { get; set; }
        public string StockDesc { get; set; }
    }

    public class DeliveryCheckRequest
    {
        public DateTime StockOrderDate { get; set; }
        public int SupplierId { get; set; }
        public double? OrderTotalValue { get; set; }
    }

    public class DeleteOrdersRequest
    {
        public List<int> ListOfNumbers { get; set; }
    }
}
