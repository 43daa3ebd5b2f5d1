// Stand-in for the app's web API server: the wastage records, and the recipes and stock rows the wastage page reads.
namespace BraneTro.Server
{
    public partial class ServerData
    {
        public List<WastageRecord> WastageRecords { get; set; } = new();

        public string UomName(int uomId) => Uoms.FirstOrDefault(u => u.UOMId == uomId)?.UOMName;

        public WastageRecord FindWastageRecord(int id) => WastageRecords.FirstOrDefault(r => r.WastageRecordId == id);

        // Active records of the outlet and the outlets under it, newest first.
        public List<WastageRecord> WastageRecordsFor(int outletId)
        {
            var outlets = OutletsUnder(outletId).Select(o => o.OutletId).ToHashSet();
            lock (WastageRecords)
                return WastageRecords.Where(r => r.IsActive && outlets.Contains(r.OutletId)).OrderByDescending(r => r.WastageRecordId).ToList();
        }

        public static double WastageTotal(WastageRecord record) => record.Details.Where(d => d.IsActive).Sum(d => d.Quantity * d.Cost);

        public object WastageRow(WastageRecord r) => new
        {
            wastageRecordId = r.WastageRecordId,
            wastageRecordDescription = r.WastageRecordDescription,
            isActive = r.IsActive,
            outletName = FindOutlet(r.OutletId)?.OutletName,
            total = WastageTotal(r),
        };

        public object WastageLineRow(WastageRecord r, WastageRecordDetail d)
        {
            var offer = StockSuppliers.FirstOrDefault(s => s.StockSupplierId == d.StockSupplierId);
            var stock = offer == null ? null : Stocks.FirstOrDefault(s => s.StockId == offer.StockId);
            var recipe = stock == null ? Recipes.FirstOrDefault(x => x.RecipeId == d.RecipeId) : null;
            var unit = stock?.StockUnit ?? recipe?.PortionSize ?? 0;
            var uom = UomName(stock?.UnitOfMeasurementId ?? recipe?.RecipeUnitOfMeasurementId ?? 0);
            return new
            {
                wastageRecordId = r.WastageRecordId,
                wastageRecordName = r.WastageRecordDescription,
                wastageRecordDetailId = d.WastageRecordDetailId,
                stockDesc = stock?.StockDesc ?? recipe?.RecipeName,
                isActive = d.IsActive,
                d.StockSupplierId,
                d.RecipeId,
                SupplierName = offer == null ? null : Suppliers.FirstOrDefault(s => s.SupId == offer.SupplierId)?.SupName,
                d.Quantity,
                d.Cost,
                d.Reason,
                d.PeopleInvolved,
                d.RecordDate,
                UnitSize = $"{unit} {uom}",
                stockUnit = unit,
                unitOfMeasurementName = uom,
            };
        }

        // Checks every record first, then stores them all; returns the refusal, or null and the last record's id.
        public (string Error, int Id) SaveWastageRecords(List<WastageSaveRecord> sent, int outletId)
        {
            lock (WastageRecords)
            {
                foreach (var s in sent)
                {
                    var record = FindWastageRecord(s.WastageRecordId);
                    if (s.WastageRecordId != -1 && record == null) return ($"Wastage record {s.WastageRecordId} was not found.", 0);
                    if (record is { IsActive: false }) return ($"Wastage record {s.WastageRecordId} has been deleted.", 0);
                    if (!s.IsActive) continue;
                    if (record == null && string.IsNullOrWhiteSpace(s.WastageRecordDescription)) return ("A wastage record needs a description.", 0);
                    foreach (var d in s.WastageRecordDetails ?? new())
                    {
                        if (d.WastageRecordDetailId != -1 && record?.Details.Any(x => x.WastageRecordDetailId == d.WastageRecordDetailId) != true)
                            return ($"Wastage line {d.WastageRecordDetailId} is not in this record.", 0);
                        if (d.IsActive && !StockSuppliers.Any(x => x.StockSupplierId == d.StockSupplierId) && !Recipes.Any(x => x.RecipeId == d.RecipeId))
                            return ("A wastage line must name a stock item or a recipe.", 0);
                        if (d.IsActive && d.Quantity < 0) return ("A wasted quantity cannot be negative.", 0);
                    }
                }
                var id = 0;
                foreach (var s in sent)
                {
                    var record = FindWastageRecord(s.WastageRecordId);
                    if (record == null && !s.IsActive) continue;
                    if (record == null)
                    {
                        record = new WastageRecord { WastageRecordId = WastageRecords.Select(r => r.WastageRecordId).DefaultIfEmpty().Max() + 1, OutletId = outletId };
                        WastageRecords.Add(record);
                    }
                    id = record.WastageRecordId;
                    record.IsActive = s.IsActive;
                    if (!s.IsActive) continue;
                    record.WastageRecordDescription = s.WastageRecordDescription ?? record.WastageRecordDescription;
                    foreach (var d in s.WastageRecordDetails ?? new())
                    {
                        var line = record.Details.FirstOrDefault(x => x.WastageRecordDetailId == d.WastageRecordDetailId);
                        if (line == null && !d.IsActive) continue;  // added and deleted before it was saved
                        if (line == null)
                        {
                            line = new WastageRecordDetail { WastageRecordDetailId = WastageRecords.SelectMany(r => r.Details).Select(x => x.WastageRecordDetailId).DefaultIfEmpty().Max() + 1 };
                            record.Details.Add(line);
                        }
                        var isStock = StockSuppliers.Any(x => x.StockSupplierId == d.StockSupplierId);
                        line.StockSupplierId = isStock ? d.StockSupplierId : -1;
                        line.RecipeId = isStock ? -1 : d.RecipeId;
                        line.Quantity = d.Quantity;
                        line.Cost = d.Cost;
                        line.Reason = d.Reason ?? "";
                        line.PeopleInvolved = d.PeopleInvolved ?? "";
                        line.RecordDate = d.RecordDate;
                        line.IsActive = d.IsActive;
                    }
                }
                return (null, id);
            }
        }
    }
}
