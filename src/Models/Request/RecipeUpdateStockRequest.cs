using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    /// <summary>
    /// Carries no recipe id of its own. Each item is sent under "listOfRecipeDetails".
    /// </summary>
    public class RecipeUpdateStockRequest
    {
        /// <summary>
        /// Gets or sets the recipe details.
        /// </summary>
        /// <value>The recipe details.</value>
        [JsonProperty(PropertyName = "listOfRecipeDetails")]
        public List<RecipeUpdateStockItemRequest> Items { get; set; }

        /// <summary>
        /// Items starts empty, not null.
        /// </summary>
        public RecipeUpdateStockRequest()
        {
            Items = new List<RecipeUpdateStockItemRequest>();
        }
    }
}
