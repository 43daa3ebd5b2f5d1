// Stand-in for the app's web API server: the stock take records (stock takes, their counts, templates, barcodes).
namespace BraneTro.Server
{
    public class StockTake
    {
        public int StockTakeId { get; set; }
        public int OutletId { get; set; }
        public DateTime StocktakeDate { get; set; }
        public string StocktakeDesc { get; set; }
    }

    // One counted line: a stock supplier's count in a stock take, in the plain count (template -1) or in a template count.
    public class StockTakeCountLine
    {
        public int StocktakeDetailId { get; set; }
        public int StockTakeId { get; set; }
        public int StocktakeTemplateId { get; set; } = -1;
        public int StockSupplierId { get; set; }
        public double QtyCount { get; set; }
        public int StockUnitOfMeasurementId { get; set; }
        // The supplier's cost when the count was saved; the line is worth QtyCount × this.
        public double StocktakeDetailCost { get; set; }
    }

    // A part of the stock (a store room, a bar) counted on its own: the stock categories it holds.
    public class StocktakeTemplate
    {
        public int StocktakeTemplateId { get; set; }
        public string StocktakeTemplateName { get; set; }
        public DateTime DateCreated { get; set; }
        public int OutletId { get; set; }
        public string MetaData { get; set; }
        public List<int> StockCategoryIds { get; set; } = new();
    }

    // A template counted within a stock take.
    public class StocktakeTemplateCount
    {
        public int StocktakeTemplateCountId { get; set; }
        public int StocktakeTemplateId { get; set; }
        public int StocktakeId { get; set; }
        public DateTime countTime { get; set; }
        public string CountBy { get; set; }
    }

    public class StockBarcode
    {
        public string Barcode { get; set; }
        public int StockSupplierId { get; set; }
    }

    // A stock supplier ordered by an outlet on a date: what "items ordered between" filters by.
    public class OrderedStockLine
    {
        public int OutletId { get; set; }
        public int StockSupplierId { get; set; }
        public DateTime OrderDate { get; set; }
    }

    public class StockTakeSaveLine
    {
        public int stocktakeDetailId { get; set; }
        public int stockSupplierId { get; set; }
        public string qtyCount { get; set; }
        public int stockUnitOfMeasurementId { get; set; }
    }

    public class StockTakeSaveRequest
    {
        public int stocktakeId { get; set; }
        public int stocktakeTemplateId { get; set; } = -1;
        public string stocktakeDate { get; set; }
        public string stocktakeDesc { get; set; }
        public List<StockTakeSaveLine> stocktakeDetails { get; set; } = new();
    }
}
