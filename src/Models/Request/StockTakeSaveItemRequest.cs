/*
 * Counted line in a stocktake: the detail id, the supplier item, the counted quantity and the unit
 * of measure.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class StockTakeSaveItemRequest
    {
        [JsonProperty(PropertyName = "stocktakeDetailId")]
        public int StocktakeDetailId { get; set; }
        [JsonProperty(PropertyName = "stockSupplierId")]
        public int StockSupplierId { get; set; }
        /// <summary>
        /// The count is sent as a string, not a number, so the caller formats it.
        /// </summary>
        [JsonProperty(PropertyName = "qtyCount")]
        public string QtyCount { get; set; }
        [JsonProperty(PropertyName = "stockUnitOfMeasurementId")]
        public int StockUnitOfMeasurementId { get; set; }
    }
}
