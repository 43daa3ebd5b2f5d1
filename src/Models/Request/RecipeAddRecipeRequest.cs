using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    /// <summary>
    /// Same shape and keys as RecipeDeleteRecipeRequest; only the item type differs.
    /// </summary>
    public class RecipeAddRecipeRequest
    {
        /// <summary>
        /// Gets or sets the recipe id.
        /// </summary>
        /// <value>The recipe id.</value>
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; }

        /// <summary>
        /// Gets or sets the recipes to add.
        /// </summary>
        /// <value>The recipes to add.</value>
        [JsonProperty(PropertyName = "listOfRecipes")]
        public List<RecipeAddRecipeItemRequest> Items { get; set; }

        /// <summary>
        /// Items starts empty, so entries can be added directly.
        /// </summary>
        public RecipeAddRecipeRequest()
        {
            Items = new List<RecipeAddRecipeItemRequest>();
        }
    }
}
