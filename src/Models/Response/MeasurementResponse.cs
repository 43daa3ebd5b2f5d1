/*
 * Unit of measure read from the JSON fields UOMId, UOMName and UOMShortname; ToString returns
 * Name, so string conversion shows the name.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class MeasurementResponse
    {
        /// <summary>
        /// Id stays 1 when the JSON omits UOMId.
        /// </summary>
        [JsonProperty(PropertyName = "UOMId")]
        public int Id { get; set; } = 1;
        [JsonProperty(PropertyName = "UOMName")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "UOMShortname")]
        public string Shortname { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
