// Stand-in for the app's web API server: the records of PDF invoices (their new stock items, stock allocated to outlets).
namespace BraneTro.Server
{
    // A stock item of a proforma invoice that its supplier's catalogue does not have yet. Status is PENDING until it is
    // ADDED (a new stock item), LINKED (the supplier's code for an existing stock item) or DELETED (used this once only);
    // either of the first two makes StockSupplierId the supplier's offer of it. Edited* are the user's corrections.
    public class StockPending
    {
        public int StockPendingId { get; set; }
        public int ProformaInvoiceId { get; set; }
        public int StockSupplierId { get; set; }
        public string StockCode { get; set; }
        public string StockDesc { get; set; }
        public string EditedStockCode { get; set; }
        public string EditedStockDesc { get; set; }
        public bool IsEdited { get; set; }
        public double SupplierCost { get; set; }
        public double StockUnit { get; set; }
        public int UnitOfMeasurementId { get; set; }
        public int StockCategoryId { get; set; }
        public bool IsNonFoodItem { get; set; }
        public double SupplierSellingUnit { get; set; }
        public string SupplierUnitMeasurement { get; set; }
        public bool IsExistedInCorporate { get; set; }
        public string Status { get; set; } = "PENDING";
        public int LinkToExistingStockSupplierId { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime? DateActionTaken { get; set; }
        public string ActionTakenByUser { get; set; }

        public string Code => EditedStockCode ?? StockCode;
        public string Desc => EditedStockDesc ?? StockDesc;
    }

    // EditTheNewStockItem's body: {stockSupplierWrapperData: StockSupplierWrapper, stockPendingId}.
    public class StockPendingEdit
    {
        public StockSupplierWrapper StockSupplierWrapperData { get; set; }
        public int StockPendingId { get; set; }
    }

    public class StockSupplierWrapper
    {
        public string SupplierStockCode { get; set; }
        public string StockDesc { get; set; }
        public double StockUnit { get; set; }
        public int UnitOfMeasurementId { get; set; }
        public int StockCategoryId { get; set; }
        public bool IsNonFoodItem { get; set; }
        public double SupplierSellingUnit { get; set; }
        public string SupplierUnitMeasurement { get; set; }
    }

    // AllocateSelectedStocksOfSupplierToMultipleOutlets' body (AllocateStocksToOutletsWrapper).
    public class AllocateRequest
    {
        public int SupplierId { get; set; }
        public List<int> StockSupplierIds { get; set; } = new();
        public List<int> OutletIds { get; set; } = new();
        public bool IsDeallocate { get; set; }
    }

    // One supplier's stock item made available to one outlet.
    public class StockAllocation
    {
        public int SupplierId { get; set; }
        public int StockSupplierId { get; set; }
        public int OutletId { get; set; }
        public string UserName { get; set; }
    }
}
