/*
 * A stock order used as a template, plus an observable collection of such templates grouped under
 * one initial character.
 */
namespace BraneTro.Models.Response
{
	public class OrderTemplateResponse : StockOrderResponse
	{
		public OrderTemplateResponse()
		{
		}
	}

    public class OrderTemplateGroupResponse : System.Collections.ObjectModel.ObservableCollection<OrderTemplateResponse>
    {
		public char Initial { get; set; }

		public OrderTemplateGroupResponse(char initial)
		{
			this.Initial = initial;
		}
	}
}
