// Stand-in for the ZXing.Net.Mobile package: there is no camera, so the scanner returns what the platform
// host supplies as the next code read, or null when the scan is cancelled.
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        /// <summary>The text the next scan reads; null cancels it.</summary>
        public static string NextCode { get; set; }

        public Task<Result> Scan()
        {
            var code = NextCode;
            NextCode = null;
            return Task.FromResult(code == null ? null : new Result(code, null, null, BarcodeFormat.EAN_13));
        }
    }
}
