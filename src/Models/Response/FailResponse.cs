/*
 * Response with a success flag and a message that defaults to empty.
 */
namespace BraneTro.Models.Response
{
    public class FailResponse:BaseResponse
    {
        public string message { get; set; } = "";

    }
}
