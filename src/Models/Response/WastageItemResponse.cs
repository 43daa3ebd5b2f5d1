/*
 * Line of a wastage record read from JSON, carrying supplier, recipe, quantity, cost, reason,
 * people involved and record date.
 */
using System;
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class WastageItemResponse
    {
        [JsonProperty(PropertyName = "wastageRecordId")]
        public int WastageId { get; set; }

        [JsonProperty(PropertyName = "wastageRecordName")]
        public string WastageName { get; set; }

        /// <summary>
        /// Id is the line's own id from wastageRecordDetailId, while WastageId holds the parent
        /// record id from wastageRecordId.
        /// </summary>
        [JsonProperty(PropertyName = "wastageRecordDetailId")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "stockDesc")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "isActive")]
        public bool Active { get; set; }

        public int StockSupplierId { get; set; }
        public int RecipeId{ get; set; }

        public string SupplierName { get; set; }

        public double Quantity { get; set; }
        public double Cost { get; set; }
        public string Reason { get; set; }

        public string PeopleInvolved { get; set; }

        public DateTime RecordDate { get; set; }

        /// <summary>
        /// UnitSize arrives as ready-made text, separate from the numeric stockUnit and
        /// unitOfMeasurementName.
        /// </summary>
        public string UnitSize { get; set; }

        public double stockUnit { get; set; }

        public string unitOfMeasurementName { get; set; }
    }
}
