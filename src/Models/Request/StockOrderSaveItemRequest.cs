/*
 * Line of a stock order sent for saving: the detail id, quantity, cost, subtotal, supplier, notes
 * and description. A serialization callback turns an unset detail id into -1 before it is written.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace BraneTro.Models.Request
{
    public class StockOrderSaveItemRequest
    {
        [JsonProperty(PropertyName = "stockOrderDetailId")]
        public int StockOrderDetailId { get; set; }
        [JsonProperty(PropertyName = "stockQty")]
        public double StockQty { get; set; }
        [JsonProperty(PropertyName = "stockOrderCost")]
        public double StockOrderCost { get; set; }
        [JsonProperty(PropertyName = "stockOrderSubtotal")]
        public double StockOrderSubtotal { get; set; }
        [JsonProperty(PropertyName = "stockSupplierId")]
        public int StockSupplierId { get; set; }
        [JsonProperty(PropertyName = "notes")]
        public string Notes { get; set; }
        [JsonProperty(PropertyName = "stockDesc")]
        public string StockDesc { get; set; }

        /// <summary>
        /// Newtonsoft.Json calls this before writing the object, so the JSON carries -1 for an
        /// unset detail id. For example, 0 is sent as -1 while 57 is sent as 57.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // The change is made on the instance itself, so StockOrderDetailId is still -1 after
            // the call returns.
            StockOrderDetailId = StockOrderDetailId == 0 ? -1 : StockOrderDetailId;
        }

        /// <summary>
        /// This value is excluded from the JSON and kept only on the client.
        /// </summary>
        [JsonIgnore]
        public int _id { get; set; }
    }
}
