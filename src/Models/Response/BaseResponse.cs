/*
 * Base response carrying the success flag that derived responses inherit.
 */
namespace BraneTro.Models.Response
{
    public class BaseResponse
    {
        public bool success { get; set; }

    }
}
