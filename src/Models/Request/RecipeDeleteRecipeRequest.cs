using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    /// <summary>
    /// Removal request for recipe RecipeId. Items go out as "listOfRecipes", the same key
    /// RecipeAddRecipeRequest uses.
    /// </summary>
    public class RecipeDeleteRecipeRequest
    {
        /// <summary>
        /// Gets or sets the recipe id.
        /// </summary>
        /// <value>The recipe id.</value>
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; }

        /// <summary>
        /// Gets or sets the recipes to remove.
        /// </summary>
        /// <value>The recipes to remove.</value>
        [JsonProperty(PropertyName = "listOfRecipes")]
        public List<RecipeDeleteRecipeItemRequest> Items { get; set; }

        /// <summary>
        /// Items starts empty, not null.
        /// </summary>
        public RecipeDeleteRecipeRequest()
        {
            Items = new List<RecipeDeleteRecipeItemRequest>();
        }
    }
}
