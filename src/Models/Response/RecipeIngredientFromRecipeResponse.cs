/*
 * Ingredient entry that refers to a recipe, read from JSON, with its portion weight and size, the
 * units it is measured in, and costs per portion and per quantity with and without labour.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class RecipeIngredientFromRecipeResponse
    {
        public int RecipeAsIngredientId { get; set; }
        public int RecipeId { get; set; }
        public int RecipeUsedId { get; set; }
        public string RecipeName { get; set; }
        public string IngredientDescription { get; set; }
        public double PortionWeight { get; set; }
        public double OriginalPortionSize { get; set; }

        /// <summary>
        /// The Stock-prefixed unit properties bind to the JSON fields originalUOMId and
        /// originalUOM, not to fields of their own names.
        /// </summary>
        [JsonProperty(PropertyName = "originalUOMId")]
        public int StockUnitOfMeasurementId { get; set; }


        [JsonProperty(PropertyName = "originalUOM")]
        public string StockUnitOfMeasurementName { get; set; }

        /// <summary>
        /// Unattributed properties such as these bind by name, which Newtonsoft matches
        /// case-insensitively.
        /// </summary>
        public int UnitOfMeasurementId { get; set; }
        public string UnitOfMeasurementName { get; set; }

        public double CostPerPortion { get; set; }
        public double CostPerPortionIncludingLabour { get; set; }

        public double CostPerQty { get; set; }
        public double CostPerQtyIncludingLabour { get; set; }

        public double NoOfPortion { get; set; }

    }
}
