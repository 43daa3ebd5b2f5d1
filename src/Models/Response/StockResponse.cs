/*
 * One stock item as sold by one supplier: codes, cost, category, wastage, par level, unit,
 * availability, tax and nutrition flags, approval permissions, selling unit, ordering template
 * column and a recipe id. StockSupplierId is the SQLite primary key, so the same StockId can
 * appear in several cached rows, one per supplier pairing.
 */
using SQLite;

namespace BraneTro.Models.Response
{
    public class StockResponse
    {
        [PrimaryKey]
        public int StockSupplierId { get; set; }
        public string SupplierStockCode { get; set; }
        public double SupplierCost { get; set; }
        public int SupplierId { get; set; }
        public string SupplierName { get; set; }
        public int StockId { get; set; } 
        public string StockCode { get; set; }
        public string StockDesc { get; set; }
        public double StockUnit { get; set; }
        public int StockCategoryId { get; set; }
        public string StockCategoryName { get; set; }
        public double StockWastage { get; set; }
        public double StockParLevel { get; set; }
        public int UnitOfMeasurementId { get; set; }
        public string UnitOfMeasurementName { get; set; }
        public double UnitAvailable { get; set; }
        public double UnitPoints { get; set; }
        public bool IsGstApplied { get; set; }
        public bool IsNutritionLinked { get; set; }
        public bool IsDisplayedOnReport { get; set; }
        public bool IsNonFoodItem { get; set; }
        public bool IsActive { get; set; }
        public bool IsFromOnline { get; set; }
        public bool IsLockedInPricing { get; set; }
        public string IconCls { get; set; }
        public string IconTip { get; set; }

		public bool IsHavingApprovalPermission { get; set; }
		public bool IsRequireApprovalPermission { get; set; }

        public double SupplierSellingUnit { get; set; }
        public string SupplierUnitMeasurement { get; set; }

		public int OrderingTemplateColumnIndex { get; set; }

        public int RecipeId { get; set; }
    }
}
