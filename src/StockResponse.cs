/*
 * Response shapes for stock data. StockResponseWrapper extends BaseResponse and lists wrappers,
 * and each wrapper nests a StockResponse under data. RecipeStockResponse is a separate flat record
 * holding supplier, stock code, cost, unit and category fields.
 */
using System.Collections.Generic;
using BraneTro.Models.Response;

namespace BraneTro
{
    public class StockResponseWrapper : BaseResponse
    {
        public List<RecipeStockResponseWrapper> data { get; set; }
    }

    public class RecipeStockResponseWrapper
    {
        public StockResponse data { get; set; }
    }

    public class RecipeStockResponse
    {
        public int stockSupplierId { get; set; }
        public string supplierStockCode { get; set; }
        public double supplierCost { get; set; }
        public int supplierId { get; set; }
        public string supplierName { get; set; }
        public int stockId { get; set; }
        public string stockCode { get; set; }
        public string stockDesc { get; set; }
        public double stockUnit { get; set; }
        public int unitOfMeasurementId { get; set; }
        public int stockCategoryId { get; set; }
        public double supplierSellingUnit { get; set; }
        public string supplierUnitMeasurement { get; set; }
    }
}
