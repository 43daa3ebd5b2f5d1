/*
 * Response that wraps a list of units of measure in data, next to the success flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class PackagingResponse : BaseResponse
    {
        public List<MeasurementResponse> data { get; set; }
    }
}
