using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    /// <summary>
    /// Stock order save request.
    /// </summary>
    public class StockOrderSaveRequest
    {
        /// <summary>
        /// Gets or sets the stock order id.
        /// </summary>
        /// <value>The stock order id.</value>
        [JsonProperty(PropertyName = "stockOrderId")]
        public int StockOrderId { get; set; }

        /// <summary>
        /// Gets or sets the stock order date.
        /// </summary>
        /// <value>The StockOrderDate.</value>
        [JsonProperty(PropertyName = "stockOrderDate")]
        public DateTime StockOrderDate { get; set; }

        /// <summary>
        /// Gets or sets the stock order number.
        /// </summary>
        /// <value>The stock order number.</value>
        [JsonProperty(PropertyName = "stockOrderNo")]
        public string StockOrderNo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is template.
        /// </summary>
        /// <value><c>true</c> if this instance is template; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "isTemplate")]
        public bool IsTemplate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets the name of the template.
        /// </summary>
        /// <value>The name of the template.</value>
        [JsonProperty(PropertyName = "templateName")]
        public string TemplateName { get; set; }


        /// <summary>
        /// Sent as a single JSON string, so any structured content has to be encoded into it before
        /// sending.
        /// </summary>
        [JsonProperty(PropertyName = "metaData")]
        public string MetaData { get; set; }

        /// <summary>
        /// Gets or sets the stock order details.
        /// </summary>
        /// <value>The stock order details.</value>
        [JsonProperty(PropertyName = "stockOrderDetails")]
        public List<StockOrderSaveItemRequest> Items { get; set; }

        /// <summary>
        /// Items goes out under "stockOrderDetails" and starts empty, so lines can be added without
        /// a null check. Unlike StockTakeSaveRequest, the date here is a DateTime formatted by
        /// Json.NET.
        /// </summary>
        public StockOrderSaveRequest()
        {
            // Setting Items to null later would send null for "stockOrderDetails" rather than an
            // empty array.
            Items = new List<StockOrderSaveItemRequest>();
        }
    }
}
