/*
 * Stock ingredient line of a recipe, read from JSON, with portion weight and unit, supplier
 * purchase size and unit, wastage, usable share and costs. Two read-only properties join a number
 * with its unit name as text.
 */
namespace BraneTro.Models.Response
{
    public class RecipeIngredientResponse
    {
        public int RecipeDetailId { get; set; }

        public int StockId { get; set; }

        public int StockSupplierId { get; set; }

        public double PortionWeight { get; set; }

        public int UnitOfMeasurementId { get; set; }

        public string UnitOfMeasurementName { get; set; }

        public int RecipeId { get; set; }

        public string StockCode { get; set; }

        public string SupplierStockCode { get; set; }

        public string StockDesc { get; set; }

        public double StockWastage { get; set; }

        public double StockUsable { get; set; }

        public double CostPerUnit { get; set; }


        public double CostPerQty { get; set; }

        public bool IsNutritionLinked { get; set; }

        /// <summary>
        /// Size of the unit bought from the supplier
        /// </summary>
        public double StockUnit { get; set; }


        /// <summary>
        /// Unit measurement type: KG, LTR etc
        /// </summary>
        public int StockUnitOfMeasurementId { get; set; }

        /// <summary>
        /// Unit measurement type: KG, LTR etc
        /// </summary>
        public string StockUnitOfMeasurementName { get; set; }

        public string IngredientDescription { get; set; }

        /// <summary>
        /// Joins with a space, e.g. PortionWeight 250 and UnitOfMeasurementName g give "250 g"; a
        /// null name leaves "250 " with a trailing space.
        /// </summary>
        public string PortionUnit
        {
            get => ($"{PortionWeight} {UnitOfMeasurementName}");
        }

        /// <summary>
        /// Same form built from the purchase unit, e.g. 1.5 and KG give "1.5 KG"; the number
        /// follows the current culture's decimal separator.
        /// </summary>
        public string UnitSize
        {
            get => ($"{StockUnit} {StockUnitOfMeasurementName}");
        }

    }
}
