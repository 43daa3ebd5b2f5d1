// Stand-in for the app's web API server: the recipe book's store (seed.recipe.json) and how a recipe's costs follow from its lines.
namespace BraneTro.Server
{
    public partial class ServerData
    {
        public List<RecipeFolder> RecipeFolders { get; set; } = new();
        public List<Recipe> Recipes { get; set; } = new();
        public List<RecipeStockLine> RecipeStockLines { get; set; } = new();
        public List<RecipeSubLine> RecipeSubLines { get; set; } = new();
        public List<Media> Medias { get; set; } = new();

        /// <summary>The company's food cost limit in percent, the same for every recipe.</summary>
        public double RecipeGlobalFoodCostLimit { get; set; } = 30;

        public const double RecipeGst = 0.1;

        public Recipe FindRecipe(int recipeId) => Recipes.FirstOrDefault(r => r.RecipeId == recipeId);

        public string UomShortname(int uomId) => Uoms.FirstOrDefault(u => u.UOMId == uomId)?.UOMShortname;

        /// <summary>Converts an amount in one unit to another; 1 when no conversion is known, as the app does.</summary>
        public double RecipeMultiplicator(int fromId, int toId) =>
            MeasurementConversions.FirstOrDefault(c => c.ConvertFrom == fromId && c.ConvertTo == toId)?.Multiplicator ?? 1;

        /// <summary>A stock line's cost: the portion's share of the supplier pack, grossed up for wastage, as the app's calculator works it.</summary>
        public double RecipeStockLineCost(RecipeStockLine line)
        {
            var pack = StockSuppliers.FirstOrDefault(s => s.StockSupplierId == line.StockSupplierId);
            if (pack == null || pack.SupplierSellingUnit <= 0) return 0;
            var wastage = line.StockWastage / 100;
            return line.PortionWeight / pack.SupplierSellingUnit * line.CostPerUnit * RecipeMultiplicator(line.UnitOfMeasurementId, pack.SupplierUOMId)
                   * (wastage / (1 - wastage) + 1);
        }

        public record RecipeCosts(double TotalCost, double LabourCost, double CostPerPortion, double PortionIncludingLabour);

        /// <summary>Total cost of the stock and sub-recipe lines, the labour, and both per portion.</summary>
        public RecipeCosts CostsOf(Recipe recipe, HashSet<int> path = null)
        {
            path = new HashSet<int>(path ?? new HashSet<int>()) { recipe.RecipeId };
            var total = RecipeStockLines.Where(l => l.RecipeId == recipe.RecipeId).Sum(RecipeStockLineCost)
                        + RecipeSubLines.Where(l => l.RecipeId == recipe.RecipeId && !path.Contains(l.RecipeUsedId)).Sum(l => SubLineCosts(l, path).CostPerQty);
            var labour = Math.Round(recipe.TimeTaken / 60 * recipe.CostChefPerHour, 2);
            var portions = recipe.NoOfPortion > 0 ? recipe.NoOfPortion : 1;
            return new RecipeCosts(total, labour, total / portions, (total + labour) / portions);
        }

        /// <summary>A sub-recipe line's cost without and with the used recipe's labour: its share of a portion of that recipe.</summary>
        public (double CostPerQty, double CostPerQtyIncludingLabour) SubLineCosts(RecipeSubLine line, HashSet<int> path = null)
        {
            var used = FindRecipe(line.RecipeUsedId);
            if (used == null || used.PortionSize <= 0) return (0, 0);
            var costs = CostsOf(used, path);
            var share = line.PortionWeight / used.PortionSize * RecipeMultiplicator(line.UnitOfMeasurementId, used.RecipeUnitOfMeasurementId);
            var cost = line.PortionWeight / used.PortionSize * costs.CostPerPortion * RecipeMultiplicator(line.UnitOfMeasurementId, used.RecipeUnitOfMeasurementId);
            return (cost, cost + costs.LabourCost / (used.NoOfPortion > 0 ? used.NoOfPortion : 1) * share);
        }

        /// <summary>True when the recipe uses the other one, directly or through its sub-recipes.</summary>
        public bool RecipeUses(int recipeId, int otherId, HashSet<int> seen = null)
        {
            seen ??= new HashSet<int>();
            if (!seen.Add(recipeId)) return false;
            return RecipeSubLines.Where(l => l.RecipeId == recipeId).Any(l => l.RecipeUsedId == otherId || RecipeUses(l.RecipeUsedId, otherId, seen));
        }

        /// <summary>A supplier's offer of a stock item as the app's StockResponse: the pack is SupplierSellingUnit of SupplierUOMId.</summary>
        public Dictionary<string, object> RecipeStockRow(StockSupplier offer)
        {
            var stock = Stocks.FirstOrDefault(s => s.StockId == offer.StockId);
            return new Dictionary<string, object>
            {
                ["StockSupplierId"] = offer.StockSupplierId, ["SupplierStockCode"] = offer.SupplierStockCode, ["SupplierCost"] = offer.SupplierCost,
                ["SupplierId"] = offer.SupplierId, ["SupplierName"] = Suppliers.FirstOrDefault(s => s.SupId == offer.SupplierId)?.SupName,
                ["StockId"] = offer.StockId, ["StockCode"] = stock?.StockCode, ["StockDesc"] = stock?.StockDesc,
                ["StockUnit"] = offer.SupplierSellingUnit, ["UnitOfMeasurementId"] = offer.SupplierUOMId, ["UnitOfMeasurementName"] = UomShortname(offer.SupplierUOMId),
                ["StockCategoryId"] = stock?.StockCategoryId ?? 0,
                ["StockCategoryName"] = StockCategories.FirstOrDefault(c => c.StockCategoryId == stock?.StockCategoryId)?.StockCategoryName,
                ["StockWastage"] = stock?.StockWastage ?? 0, ["StockParLevel"] = stock?.StockParLevel ?? 0,
                ["IsGstApplied"] = stock?.IsGstApplied ?? false, ["IsNonFoodItem"] = stock?.IsNonFoodItem ?? false, ["IsActive"] = stock?.IsActive ?? false,
                ["SupplierSellingUnit"] = offer.SupplierSellingUnit, ["SupplierUnitMeasurement"] = Uoms.FirstOrDefault(u => u.UOMId == offer.SupplierUOMId)?.UOMName,
            };
        }

        int _recipeLineIds;

        /// <summary>A new id for a stock or sub-recipe line, above every id in the seed.</summary>
        public int NewRecipeLineId()
        {
            lock (Recipes)
            {
                if (_recipeLineIds == 0)
                    _recipeLineIds = RecipeStockLines.Select(l => l.RecipeDetailId).Concat(RecipeSubLines.Select(l => l.RecipeAsIngredientId)).DefaultIfEmpty(0).Max();
                return ++_recipeLineIds;
            }
        }
    }
}
