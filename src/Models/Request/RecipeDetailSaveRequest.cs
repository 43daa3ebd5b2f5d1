/*
 * Carries the fields sent to save a recipe's header: id, name, portion count, chef cost per hour,
 * menu selling price, time taken, two custom food-cost percentage limits and an update-costing
 * flag. Json.NET reads and writes each one under the camel-case key in its attribute. No logic
 * runs here.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class RecipeDetailSaveRequest
    {
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; }

        [JsonProperty(PropertyName = "recipeName")]
        public string RecipeName { get; set; }

        [JsonProperty(PropertyName = "noOfPortion")]
        public int NoOfPortion { get; set; }

        [JsonProperty(PropertyName = "costChefPerHour")]
        public double CostChefPerHour { get; set; }

        [JsonProperty(PropertyName = "menuSellingPrice")]
        public double MenuSellingPrice { get; set; }

        [JsonProperty(PropertyName = "timeTaken")]
        public double TimeTaken { get; set; }

        [JsonProperty(PropertyName = "customFoodCostPercentageLimit")]
        public double CustomFoodCostPercentageLimit { get; set; }

        [JsonProperty(PropertyName = "customFoodCostPercentageLimitWithLabour")]
        public double CustomFoodCostPercentageLimitWithLabour { get; set; }

        [JsonProperty(PropertyName = "isUpdateCosting")]
        public bool IsUpdateCosting { get; set; }

    }
}
