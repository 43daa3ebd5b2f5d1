/*
 * Request body naming the recipe to delete by id and name, as JSON keys recipeId and recipeName.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class RecipeDeleteRecipeItemRequest
    {
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; }
        [JsonProperty(PropertyName = "recipeName")]
        public string RecipeName { get; set; }
    }
}
