/*
 * Builds a stock-supplier payload from a PendingStockItem. The code and description are taken from
 * the item's edited values, and unit, category and supplier selling details are copied as they
 * are. Only isNonFoodItem stores the food flag.
 */
using System;
using BraneTro.Models.Response;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class StockSupplierWrapper
    {
        /// <summary>
        /// Reads each value once, so later changes to the item's properties do not show up here.
        /// </summary>
        public StockSupplierWrapper(PendingStockItem item)
        {
            this.supplierStockCode = item.editedStockCode;
            this.stockDesc = item.editedStockDesc;
            this.stockUnit = item.stockUnit;
            this.unitOfMeasurementId = item.unitOfMeasurementId;
            this.stockCategoryId = item.stockCategoryId;
            this.isNonFoodItem = item. isNonFoodItem;
            this.supplierSellingUnit = item.supplierSellingUnit;
            this.supplierUnitMeasurement = item.supplierUnitMeasurement;
        }

        public String supplierStockCode { get; set; }
        public String stockDesc { get; set; }
        public double stockUnit { get; set; }
        public int unitOfMeasurementId { get; set; }
        public int stockCategoryId { get; set; }
        public bool isNonFoodItem { get; set; }
        /// <summary>
        /// Has no storage of its own: setting it to true sets isNonFoodItem to false, so whichever
        /// of the two a deserializer assigns last decides the value.
        /// </summary>
        public bool isFoodItem
        {
            get
            {
                return !isNonFoodItem;
            }
            set
            {
                isNonFoodItem = !value;
            }
        }
        public double supplierSellingUnit { get; set; }
        public String supplierUnitMeasurement { get; set; }
    }
}
