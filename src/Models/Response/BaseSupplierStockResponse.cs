/*
 * Binds the JSON field stockSupplierId to the StockSupplierId property.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class BaseSupplierStockResponse
    {
        [JsonProperty("stockSupplierId")]
        public int StockSupplierId { get; set; }
    }
}
