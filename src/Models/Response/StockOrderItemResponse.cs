/*
 * One line of a stock order, extending the shared supplier-stock response with code, description,
 * unit, quantity, cost, subtotal, par level, notes and category. StockOrderId ties the line to its
 * order.
 */
using SQLite;

namespace BraneTro.Models.Response
{
    public class StockOrderItemResponse : BaseSupplierStockResponse
    {
        public int StockOrderDetailId { get; set; }
        public string StockCode { get; set; }
        public string StockDesc { get; set; }
        public double StockUnit { get; set; }
        public int StockUnitOfMeasurementId { get; set; }
        public string StockUnitOfMeasurementName { get; set; }
        public double SupplierSellingUnit { get; set; }
        public string SupplierUnitMeasurement { get; set; }
        public double StockOrderCost { get; set; }
        public double StockQty { get; set; }
        public double StockParLevel { get; set; }
        public double StockOrderSubtotal { get; set; }
        public string Notes { get; set; }
        public string StockCategoryName { get; set; }
        public bool CheckingStatus { get; set; }
        public int StockOrderId { get; set; }
        #region CacheItem
        /// <summary>
        /// Local auto-increment SQLite key, separate from StockOrderDetailId, so cached rows stay
        /// distinct even when that server id repeats.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int _id { get; set; }
        #endregion
    }
}
