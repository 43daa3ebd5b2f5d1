/*
 * Data recorded when goods are received: checks done, who entered it, a credit-note order id, a
 * tax override flag, a total written on paper, and per-item temperatures keyed by stock-supplier
 * id. Json.NET calls the parameterless constructor first and then sets only the keys present, so
 * missing keys keep the defaults set there.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class StockReceiveMetadataResponse
    {
        [JsonProperty(PropertyName = "checkedAllGoodsHaveBeenReceived")]
        public Boolean CheckedAllGoodsHaveBeenReceived { get; set; }

        [JsonProperty(PropertyName = "creditNoteStockOrderId")]
        public int CreditNoteStockOrderId { get; set; }

        [JsonProperty(PropertyName = "inputPersonName")]
        public String InputPersonName { get; set; }

        [JsonProperty(PropertyName = "isCheckedTemperatures")]
        public Boolean IsCheckedTemperatures { get; set; }

        [JsonProperty(PropertyName = "isCheckedWeights")]
        public Boolean IsCheckedWeights { get; set; }

        /// <summary>
        /// Nullable but starts true, so it is null only when the JSON holds an explicit null.
        /// </summary>
        [JsonProperty(PropertyName = "overrideTotalTax")]
        public bool? OverrideTotalTax { get; set; }

        [JsonProperty(PropertyName = "productTemperatures")]
        public List<StockReceiveMetadataProductTemperatureResponse> ProductTemperatures { get; set; }

        /// <summary>
        /// Null keeps "no paper total" distinct from a total of zero.
        /// </summary>
        [JsonProperty(PropertyName = "totalAmountOnPaper")]
        public double? TotalAmountOnPaper { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BraneTro.Models.Response.StockReceiveMetadataResponse"/> class.
        /// Default GST field is true
        /// </summary>
        public StockReceiveMetadataResponse()
        {
            // Starts empty; with Json.NET's default handling, a JSON array's items are added into
            // this list.
            this.ProductTemperatures = new List<StockReceiveMetadataProductTemperatureResponse>();
            // Stays -1 when the JSON has no creditNoteStockOrderId.
            this.CreditNoteStockOrderId = -1;
            this.IsCheckedTemperatures = false;
            this.IsCheckedWeights = false;
            this.CheckedAllGoodsHaveBeenReceived = false;
            this.OverrideTotalTax = true;
        }
    }

    public class StockReceiveMetadataProductTemperatureResponse
    {
        public StockReceiveMetadataProductTemperatureResponse()
        {
        }

        [JsonProperty(PropertyName = "productTemperature")]
        public double ProductTemperature { get; set; }

        [JsonProperty(PropertyName = "stockSupplierId")]
        public int StockSupplierId { get; set; }
    }
}
