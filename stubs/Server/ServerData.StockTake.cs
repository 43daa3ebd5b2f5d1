// Stand-in for the app's web API server: the stock take store (seed.stocktake.json) and what is worked out from it.
using System.Globalization;

namespace BraneTro.Server
{
    public partial class ServerData
    {
        public List<StockTake> StockTakes { get; set; } = new();
        public List<StockTakeCountLine> StockTakeCountLines { get; set; } = new();
        public List<StocktakeTemplate> StocktakeTemplates { get; set; } = new();
        public List<StocktakeTemplateCount> StocktakeTemplateCounts { get; set; } = new();
        public List<StockBarcode> StockBarcodes { get; set; } = new();
        public List<OrderedStockLine> OrderedStockLines { get; set; } = new();

        // Dates come as the app's DateTime.ToString("D"), in the app's culture.
        public static DateTime? ParseAppDate(string text) =>
            DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d) || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
                ? d.Date : null;

        public static double ParseAppNumber(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var n) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out n) ? n : 0;

        public double StockTakeValue(int stockTakeId, Func<StockSupplier, bool> which = null) =>
            StockTakeCountLines.Where(l => l.StockTakeId == stockTakeId
                                           && (which == null || StockSuppliers.FirstOrDefault(s => s.StockSupplierId == l.StockSupplierId) is StockSupplier s && which(s)))
                .Sum(l => l.QtyCount * l.StocktakeDetailCost);

        public object StockTakeView(StockTake t) => new
        {
            StockTakeId = t.StockTakeId,
            t.StocktakeDate,
            t.StocktakeDesc,
            FindOutlet(t.OutletId)?.OutletName,
            TotalStockValue = Math.Round(StockTakeValue(t.StockTakeId), 2),
            StocktakeTemplates = StocktakeTemplateCounts.Where(c => c.StocktakeId == t.StockTakeId).OrderBy(c => c.countTime).Select(c => new
            {
                c.StocktakeTemplateCountId,
                c.StocktakeTemplateId,
                c.StocktakeId,
                t.StocktakeDate,
                t.StocktakeDesc,
                StocktakeTemplates.FirstOrDefault(p => p.StocktakeTemplateId == c.StocktakeTemplateId)?.StocktakeTemplateName,
                c.countTime,
                c.CountBy,
            }).ToList(),
        };

        public object TemplateView(StocktakeTemplate t) => new
        {
            t.StocktakeTemplateId,
            t.StocktakeTemplateName,
            t.DateCreated,
            FindOutlet(t.OutletId)?.OutletName,
            t.MetaData,
        };

        public Stock StockOf(StockSupplier s) => Stocks.FirstOrDefault(x => x.StockId == s.StockId);

        public string CategoryName(int id) => StockCategories.FirstOrDefault(c => c.StockCategoryId == id)?.StockCategoryName;

        // The stock suppliers of active stock, in the order a stock take lists them: by category, then description.
        public List<StockSupplier> CountableStock() =>
            StockSuppliers.Where(s => StockOf(s)?.IsActive == true)
                .OrderBy(s => CategoryName(StockOf(s).StockCategoryId)).ThenBy(s => StockOf(s).StockDesc).ThenBy(s => s.StockSupplierId).ToList();

        // One line of a stock take (or of one of its template counts) as the app reads it.
        public object StockTakeRow(StockSupplier s, int stockTakeId, int templateId)
        {
            var stock = StockOf(s);
            var uom = Uoms.FirstOrDefault(u => u.UOMId == s.SupplierUOMId);
            var line = StockTakeCountLines.FirstOrDefault(l => l.StockTakeId == stockTakeId && l.StocktakeTemplateId == templateId && l.StockSupplierId == s.StockSupplierId);
            var codes = StockBarcodes.Where(b => b.StockSupplierId == s.StockSupplierId).Select(b => b.Barcode).ToList();
            var qty = line?.QtyCount ?? 0;
            var cost = line?.StocktakeDetailCost ?? s.SupplierCost;
            return new
            {
                Id = s.StockSupplierId,
                StocktakeDetailId = line?.StocktakeDetailId ?? -1,
                stock.StockCategoryId,
                StockCategoryName = CategoryName(stock.StockCategoryId),
                stock.StockId,
                stock.StockCode,
                stock.StockDesc,
                StockUnit = s.SupplierSellingUnit,
                StockUnitOfMeasurementId = s.SupplierUOMId,
                StockUnitOfMeasurementName = uom?.UOMName,
                SupplierUnitMeasurement = uom?.UOMName,
                UOMShortName = uom?.UOMShortname,
                QtyCount = qty,
                QtyCountByMeasurement = qty * s.SupplierSellingUnit,
                stock.StockParLevel,
                s.SupplierId,
                SupplierName = Suppliers.FirstOrDefault(x => x.SupId == s.SupplierId)?.SupName,
                s.StockSupplierId,
                StocktakeDetailCost = cost,
                BarCode = codes.FirstOrDefault(),
                barcodes = codes,
                OrderNumber = (string)null,
                IsCurrentPosition = false,
                SubTotal = Math.Round(qty * cost, 2),
                StockSupplierIdSeq = s.StockSupplierId.ToString(),
                StocktakeAreaIdSeq = templateId > 0 ? templateId.ToString() : "",
            };
        }

        // Saves the counts the app sent into a stock take (a new one when its id is -1) and returns the stock take.
        public StockTake SaveStockTakeCounts(Session caller, StockTakeSaveRequest request)
        {
            lock (StockTakes)
            {
                var take = StockTakes.FirstOrDefault(t => t.StockTakeId == request.stocktakeId && t.OutletId == caller.OutletId);
                if (take == null)
                {
                    if (request.stocktakeId > 0) return null;
                    take = new StockTake
                    {
                        StockTakeId = StockTakes.Select(t => t.StockTakeId).DefaultIfEmpty(0).Max() + 1,
                        OutletId = caller.OutletId,
                        StocktakeDate = ParseAppDate(request.stocktakeDate) ?? DateTime.Today,
                    };
                    StockTakes.Add(take);
                }
                if (!string.IsNullOrEmpty(request.stocktakeDesc)) take.StocktakeDesc = request.stocktakeDesc;
                var template = request.stocktakeTemplateId > 0 ? request.stocktakeTemplateId : -1;
                foreach (var d in request.stocktakeDetails ?? new())
                {
                    var supplier = StockSuppliers.FirstOrDefault(s => s.StockSupplierId == d.stockSupplierId);
                    if (supplier == null) continue;
                    var line = StockTakeCountLines.FirstOrDefault(l => l.StockTakeId == take.StockTakeId && l.StocktakeTemplateId == template && l.StockSupplierId == d.stockSupplierId);
                    if (line == null)
                        StockTakeCountLines.Add(line = new StockTakeCountLine
                        {
                            StocktakeDetailId = StockTakeCountLines.Select(l => l.StocktakeDetailId).DefaultIfEmpty(0).Max() + 1,
                            StockTakeId = take.StockTakeId,
                            StocktakeTemplateId = template,
                            StockSupplierId = d.stockSupplierId,
                        });
                    line.QtyCount = ParseAppNumber(d.qtyCount);
                    line.StockUnitOfMeasurementId = d.stockUnitOfMeasurementId;
                    line.StocktakeDetailCost = supplier.SupplierCost;
                }
                if (template > 0)
                {
                    var count = StocktakeTemplateCounts.FirstOrDefault(c => c.StocktakeId == take.StockTakeId && c.StocktakeTemplateId == template);
                    if (count == null)
                        StocktakeTemplateCounts.Add(count = new StocktakeTemplateCount
                        {
                            StocktakeTemplateCountId = StocktakeTemplateCounts.Select(c => c.StocktakeTemplateCountId).DefaultIfEmpty(0).Max() + 1,
                            StocktakeTemplateId = template,
                            StocktakeId = take.StockTakeId,
                        });
                    count.countTime = DateTime.Now;
                    count.CountBy = caller.User.FullName;
                }
                return take;
            }
        }
    }
}
