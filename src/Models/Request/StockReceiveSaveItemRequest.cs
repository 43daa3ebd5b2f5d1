/*
 * Invoice line sent when stock is received: quantity, cost, tax, discount, subtotal, supplier,
 * stock item and metadata. A serialization callback logs a trace line and maps an unset invoice
 * detail id to -1.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using BraneTro.Service;

namespace BraneTro.Models.Request
{
    public class StockReceiveSaveItemRequest
    {
        [JsonProperty(PropertyName = "invoiceDetailId")]
        public int InvoiceDetailId { get; set; }
        [JsonProperty(PropertyName = "stockQty")]
        public double StockQty { get; set; }
        [JsonProperty(PropertyName = "invoiceDetailCost")]
        public double InvoiceDetailCost { get; set; }
        [JsonProperty(PropertyName = "invoiceDetailTax")]
        public double InvoiceDetailTax { get; set; }
        [JsonProperty(PropertyName = "stockSupplierId")]
        public int StockSupplierId { get; set; }
        [JsonProperty(PropertyName = "stockId")]
        public int StockId { get; set; }
        [JsonProperty(PropertyName = "discountPercentage")]
        public double DiscountPercentage { get; set; }
        [JsonProperty(PropertyName = "metaData")]
        public string MetaData { get; set; }
        [JsonProperty(PropertyName = "stockDesc")]
        public string StockDesc { get; set; }
        [JsonProperty(PropertyName = "invoiceDetailSubtotal")]
        public double InvoiceDetailSubtotal { get; set; }

        /// <summary>
        /// Newtonsoft.Json runs this just before writing the object, so an InvoiceDetailId of 0
        /// goes out as -1 and any other value goes out unchanged.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // This trace line is written on every serialization of the item, each time it is
            // serialized.
            Toaster.Log("Stream point 9");
            // The instance is changed, not a copy, so a later read of InvoiceDetailId sees -1
            // where it was 0.
            InvoiceDetailId = InvoiceDetailId == 0 ? -1 : InvoiceDetailId;
        }
    }
}
