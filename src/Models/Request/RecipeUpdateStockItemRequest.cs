/*
 * JSON request body for one stock line inside a recipe. It names the recipe, the detail row and
 * the stock-supplier id, and gives a portion weight with its unit, a wastage figure, a cost per
 * unit and a description. Each value uses the camel-case key in its attribute.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class RecipeUpdateStockItemRequest
    {
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; }

        [JsonProperty(PropertyName = "recipeDetailId")]
        public int RecipeDetailId { get; set; }

        [JsonProperty(PropertyName = "stockSupplierId")]
        public int StockSupplierId { get; set; }

        [JsonProperty(PropertyName = "portionWeight")]
        public double PortionWeight { get; set; }

        [JsonProperty(PropertyName = "unitOfMeasurementId")]
        public int UnitOfMeasurementId { get; set; }

        [JsonProperty(PropertyName = "stockWastage")]
        public double StockWastage { get; set; }

        [JsonProperty(PropertyName = "costPerUnit")]
        public double CostPerUnit { get; set; }

        [JsonProperty(PropertyName = "ingredientDescription")]
        public string IngredientDescription { get; set; }

    }
}
