/*
 * Request body holding the integer ids to delete, written under the JSON key ListOfNumbers.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class StockOrderDeleteRequest
    {
        /// <summary>
        /// A bare JsonProperty keeps the member name as the key, and a public field is used here
        /// rather than a property.
        /// </summary>
        [JsonProperty]
        public int[] ListOfNumbers;
    }
}
