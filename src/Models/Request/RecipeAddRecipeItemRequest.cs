/*
 * Request body naming a recipe by id and name, sent as JSON keys recipeId and recipeName.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class RecipeAddRecipeItemRequest
    {
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; }
        [JsonProperty(PropertyName = "recipeName")]
        public string RecipeName { get; set; }
    }
}
