using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    /// <summary>
    /// StocktakeDate is a string, so the caller picks the date format and Json.NET sends it
    /// unchanged. The keys spell "stocktake" as one lower-case word.
    /// </summary>
    public class StockTakeSaveRequest
    {
        /// <summary>
        /// Gets or sets the stock taker id.
        /// </summary>
        /// <value>The stock taker id.</value>
        [JsonProperty(PropertyName = "stocktakeId")]
        public int StocktakeId { get; set; }

        /// <summary>
        /// Gets or sets the stock take template id.
        /// </summary>
        /// <value>The stock take template id.</value>
        [JsonProperty(PropertyName = "stocktakeTemplateId")]
        public int StocktakeTemplateId { get; set; }

        /// <summary>
        /// Gets or sets the stock taker date.
        /// </summary>
        /// <value>The StockTakerDate.</value>
        [JsonProperty(PropertyName = "stocktakeDate")]
        public string StocktakeDate { get; set; }

        /// <summary>
        /// Gets or sets the stock taker desc.
        /// </summary>
        /// <value>The stocktaker desc.</value>
        [JsonProperty(PropertyName = "stocktakeDesc")]
        public string StocktakeDesc { get; set; }

        /// <summary>
        /// Gets or sets the stock taker details.
        /// </summary>
        /// <value>The stock taker details.</value>
        [JsonProperty(PropertyName = "stocktakeDetails")]
        public List<StockTakeSaveItemRequest> Items { get; set; }

        /// <summary>
        /// Items goes out under "stocktakeDetails" and starts empty, so lines can be added
        /// directly.
        /// </summary>
        public StockTakeSaveRequest()
        {
            Items = new List<StockTakeSaveItemRequest>();
        }
    }
}
