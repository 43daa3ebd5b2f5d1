/*
 * Holds a pair of unit ids and a double multiplier between them.
 */
namespace BraneTro.Models.Response
{
    public class MeasurementConversionResponse
    {
        public int ConvertFrom { get; set; }
        public int ConvertTo { get; set; }
        public double Multiplicator { get; set; }
    }
}
