// Stand-in for the app's web API server: wastage records and their lines, and the recipes the wastage page reads.
namespace BraneTro.Server
{
    public class WastageRecord
    {
        public int WastageRecordId { get; set; }
        public string WastageRecordDescription { get; set; }
        public int OutletId { get; set; }
        public bool IsActive { get; set; } = true;
        public List<WastageRecordDetail> Details { get; set; } = new();
    }

    // One wasted stock item (StockSupplierId) or recipe (RecipeId); the other id is -1. Cost is per unit.
    // Also what SaveWastageRecords receives for a line (keys matched without regard to case).
    public class WastageRecordDetail
    {
        public int WastageRecordDetailId { get; set; } = -1;
        public int StockSupplierId { get; set; } = -1;
        public int RecipeId { get; set; } = -1;
        public double Quantity { get; set; }
        public double Cost { get; set; }
        public string Reason { get; set; }
        public string PeopleInvolved { get; set; }
        public DateTime RecordDate { get; set; }
        public bool IsActive { get; set; } = true;
    }

    // One element of the array SaveWastageRecords receives (the app's WastageSaveRequest).
    public class WastageSaveRecord
    {
        public int WastageRecordId { get; set; } = -1;
        public bool IsActive { get; set; } = true;
        public string WastageRecordDescription { get; set; }
        public List<WastageRecordDetail> WastageRecordDetails { get; set; } = new();
    }
}
