using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraneTro.Models.Request
{
    public class RecipeUpdateRecipeRequest
    {
        /// <summary>
        /// Serialized and deserialized under the JSON key listOfRecipeAsIngredients rather than the
        /// property name.
        /// </summary>
        [JsonProperty(PropertyName = "listOfRecipeAsIngredients")]
        public List<RecipeUpdateRecipeItemRequest> Items {get;set;}

        public RecipeUpdateRecipeRequest()
        {
            // Starts empty so a body without that key still yields a non-null list.
            Items = new List<RecipeUpdateRecipeItemRequest>();
        }

    }
}
