/*
 * Wastage record summary read from JSON, with every property mapped to a renamed field: id,
 * description, active flag, outlet name and total.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class WastageResponse
    {
        [JsonProperty(PropertyName = "wastageRecordId")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "wastageRecordDescription")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "isActive")]
        public bool Active { get; set; }

        [JsonProperty(PropertyName = "outletName")]
        public string OutletName { get; set; }

        [JsonProperty(PropertyName = "total")]
        public double Total { get; set; }
    }
}
