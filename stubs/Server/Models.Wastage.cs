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

    // Recipes until the recipes area brings its own (these are a subset of its shapes and seed, with the ingredients'
    // TotalCost stored instead of worked out from ingredient lines): folders nest under ParentFolderId (0 = the top).
    public class RecipeFolder
    {
        public int RecipeFolderId { get; set; }
        public int ParentFolderId { get; set; }
        public string FolderName { get; set; }
    }

    // TimeTaken is in minutes at CostChefPerHour; TotalCost is the ingredients' cost for NoOfPortion; RecipeDate is d/MM/yyyy.
    public class Recipe
    {
        public int RecipeId { get; set; }
        public int RecipeFolderId { get; set; }
        public string RecipeName { get; set; }
        public string RecipeDate { get; set; }
        public int NoOfPortion { get; set; }
        public double PortionSize { get; set; }
        public int RecipeUnitOfMeasurementId { get; set; }
        public double CostChefPerHour { get; set; }
        public double MenuSellingPrice { get; set; }
        public double TimeTaken { get; set; }
        public double TotalCost { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
