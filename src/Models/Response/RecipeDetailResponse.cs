/*
 * Recipe costing details read from JSON: portions, chef rate, selling price, cost, revenue and
 * profit figures, food-cost limits and approval flags. The recipe date arrives as text, and Date
 * converts between that text and DateTime on every read and write.
 */
using System;
using Newtonsoft.Json;
using System.Globalization;

namespace BraneTro.Models.Response
{
    //this is kinda not full version of objec in expected 
    //json answer, but more a recipe info object with list 
    //of ingredients in it
    public class RecipeDetailResponse
    {
        public int RecipeId { get; set; }

        public int NoOfPortion { get; set; }

        public double CostChefPerHour { get; set; }

        public bool IsActive { get; set; }

        public string MenuDescription { get; set; }

        public double MenuSellingPrice { get; set; }

        public double PortionSize { get; set; }

        /// <summary>
        /// Raw text of recipeDate; Date parses it on each read and rewrites it on each set.
        /// </summary>
        [JsonProperty(PropertyName = "recipeDate")]
        public string DateString { get; set; }

        /// <summary>
        /// Invariant culture makes the slashes literal; e.g. setting 5 March 2020 stores
        /// "05/03/2020", which reads back as the same date.
        /// </summary>
        public DateTime Date
        {
            // A null DateString throws ArgumentNullException here, and text whose month is not two
            // digits or whose year is not four throws FormatException.
            get => DateTime.ParseExact(DateString, "d/MM/yyyy", CultureInfo.InvariantCulture);
            set => DateString = value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        public string RecipeDesc { get; set; }

        public string RecipeHandyHints { get; set; }

        public int RecipeFolderId { get; set; }

        public string RecipeName { get; set; }

        public int RecipeMediaId { get; set; }

        public int RecipeUnitOfMeasurementId { get; set; }

        public string RecipeUnitOfMeasurementName { get; set; }

        public double TimeTaken { get; set; }

        public double TotalCost { get; set; }

        public double LabourCost { get; set; }

        public double PortionIncludingLabour { get; set; }

        public double KitchenRevenue { get; set; }

        public double LessGST { get; set; }

        public double CostPerPortion { get; set; }

        public double GrossProfit { get; set; }

        public double FoodCost { get; set; }

        public double FoodCostWithLabour { get; set; }

        public double MarginContributionWithLabour { get; set; }

        public double DifficultyRating { get; set; }

        public string CookingVideoURL { get; set; }

        public bool IsHavingApprovalPermission { get; set; }

        public bool IsRequireApprovalPermission { get; set; }

        public string WarningMessage { get; set; }

        /// <summary>
        /// These limits are stored as sent; nothing in this type compares FoodCost or
        /// FoodCostWithLabour against them.
        /// </summary>
        public double CustomFoodCostPercentageLimit { get; set; }
        public double CustomFoodCostPercentageLimitWithLabour { get; set; }
        public double GlobalFoodCostLimit { get; set; }


    }
}
