/*
 * Common response envelope: a payload, a success flag with info text, and a total count.
 */
namespace BraneTro
{
	public class BaseResponse
	{
		public object data { get; set; }
		public message message { get; set; }
		public int totalCount { get; set; }
	}

	public class message
	{
		public bool IsSuccess { get; set; }

		public string Info { get; set; }
	}
}
