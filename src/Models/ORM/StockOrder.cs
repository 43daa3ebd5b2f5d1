/*
 * Declares an empty stock order type with only a parameterless constructor.
 */
using BraneTro.Models.Response;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace BraneTro.Models.ORM
{
    public class StockOrder
    {
        public StockOrder()
        {
        }
    }
}
