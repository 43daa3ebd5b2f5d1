/*
 * Wastage record and its detail lines, serialized as one JSON body. Ids default to -1 and the
 * active flag defaults to true, so a record built from scratch is sent with -1 in each id field it
 * does not set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class WastageSaveRequest
    {
        /// <summary>
        /// Id -1 is the value sent when the record has no id of its own set.
        /// </summary>
        [JsonProperty(PropertyName = "wastageRecordId")]
        public int Id { get; set; } = -1;
        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive { get; set; } = true;
        [JsonProperty(PropertyName = "wastageRecordDescription")]
        public string Description { get; set; }
        [JsonProperty(PropertyName = "total")]
        public double Total { get; set; }
        [JsonProperty(PropertyName = "wastageRecordDetails")]
        public List<WastageSaveItemRequest> Items { get; set; }

        /// <summary>
        /// The list is created here, so Items is never null on a freshly built request and lines
        /// can be added straight away.
        /// </summary>
        public WastageSaveRequest()
        {
            Items = new List<WastageSaveItemRequest>();
        }
    }

    public class WastageSaveItemRequest
    {
        /// <summary>
        /// Each reference id defaults to -1, so a line that names no supplier item or recipe sends
        /// -1 in that field.
        /// </summary>
        [JsonProperty(PropertyName = "wastageRecordDetailId")]
        public int WastageRecordDetailId { get; set; } = -1;
        [JsonProperty(PropertyName = "recordDate")]
        public DateTime RecordDate { get; set; }
        [JsonProperty(PropertyName = "quantity")]
        public double Quantity { get; set; }
        /// <summary>
        /// This key is written with a capital C, unlike the camel-case keys around it.
        /// </summary>
        [JsonProperty(PropertyName = "Cost")]
        public double Cost { get; set; }
        [JsonProperty(PropertyName = "stockSupplierId")]
        public int StockSupplierId { get; set; } = -1;
        [JsonProperty(PropertyName = "recipeId")]
        public int RecipeId { get; set; } = -1;
        /// <summary>
        /// Text fields default to empty strings, so they are sent as "" rather than null when
        /// unset.
        /// </summary>
        [JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; } = "";
        [JsonProperty(PropertyName = "peopleInvolved")]
        public string PeopleInvolved { get; set; } = "";
        [JsonProperty(PropertyName = "isActive")]
        public bool IsActive { get; set; } = true;
    }
}
