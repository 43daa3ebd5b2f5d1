/*
 * JSON request body naming a recipe and a second recipe id to use as its ingredient. It also gives
 * a portion weight with its unit-of-measurement id and a free-text description.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class RecipeUpdateRecipeItemRequest
    {
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; }

        [JsonProperty(PropertyName = "recipeAsIngredientId")]
        public int RecipeAsIngredientId { get; set; }


        [JsonProperty(PropertyName = "portionWeight")]
        public double PortionWeight { get; set; }

        [JsonProperty(PropertyName = "unitOfMeasurementId")]
        public int UnitOfMeasurementId { get; set; }

        [JsonProperty(PropertyName = "ingredientDescription")]
        public string IngredientDescription { get; set; }

    }
}
