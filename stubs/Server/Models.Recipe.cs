// Stand-in for the app's web API server: recipe folders, recipes, their stock and sub-recipe lines, and stored images.
namespace BraneTro.Server
{
    public class RecipeFolder
    {
        public int RecipeFolderId { get; set; }
        public int ParentFolderId { get; set; }
        public string FolderName { get; set; }
    }

    // A recipe's header and costing inputs; its costs are worked out from its lines when read.
    public class Recipe
    {
        public int RecipeId { get; set; }
        public int RecipeFolderId { get; set; }
        public string RecipeName { get; set; }
        public string MenuDescription { get; set; }
        public string RecipeDesc { get; set; }
        public string RecipeHandyHints { get; set; }
        public string RecipeDate { get; set; }
        public double DifficultyRating { get; set; }
        public int RecipeMediaId { get; set; }
        public int NoOfPortion { get; set; }
        public double PortionSize { get; set; }
        public int RecipeUnitOfMeasurementId { get; set; }
        public double CostChefPerHour { get; set; }
        public double MenuSellingPrice { get; set; }
        public double TimeTaken { get; set; }
        public double CustomFoodCostPercentageLimit { get; set; }
        public double CustomFoodCostPercentageLimitWithLabour { get; set; }
        public bool IsActive { get; set; } = true;
    }

    // A stock item used in a recipe: the portion taken, in which unit, at which price per supplier pack.
    public class RecipeStockLine
    {
        public int RecipeDetailId { get; set; }
        public int RecipeId { get; set; }
        public int StockSupplierId { get; set; }
        public double PortionWeight { get; set; }
        public int UnitOfMeasurementId { get; set; }
        public double StockWastage { get; set; }
        public double CostPerUnit { get; set; }
        public string IngredientDescription { get; set; }
    }

    // Another recipe used in a recipe (RecipeUsedId), by portion weight in a unit.
    public class RecipeSubLine
    {
        public int RecipeAsIngredientId { get; set; }
        public int RecipeId { get; set; }
        public int RecipeUsedId { get; set; }
        public double PortionWeight { get; set; }
        public int UnitOfMeasurementId { get; set; }
        public string IngredientDescription { get; set; }
    }

    public class Media
    {
        public int MediaId { get; set; }
        public string ContentType { get; set; }
        public string Base64 { get; set; }
    }

    // Bodies the app posts.
    public class RecipeSaveRequest
    {
        public int RecipeId { get; set; }
        public string RecipeName { get; set; }
        public int NoOfPortion { get; set; }
        public double CostChefPerHour { get; set; }
        public double MenuSellingPrice { get; set; }
        public double TimeTaken { get; set; }
        public double CustomFoodCostPercentageLimit { get; set; }
        public double CustomFoodCostPercentageLimitWithLabour { get; set; }
        public bool IsUpdateCosting { get; set; }
    }

    public class RecipeListRequest
    {
        public int RecipeId { get; set; }
        public List<RecipeListItem> ListOfRecipes { get; set; }
    }

    public class RecipeListItem
    {
        public int RecipeId { get; set; }
        public string RecipeName { get; set; }
    }

    public class RecipeStockFromRecipesRequest
    {
        public List<int> RecipeIds { get; set; }
        public int RequistionSupplierId { get; set; }
        public int RequistionOutletId { get; set; }
    }
}
