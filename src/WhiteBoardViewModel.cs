/*
 * View model that only carries an optional advertisement order request.
 */
using BraneTro.Repositories;
using BraneTro.Service;
using Xamarin.Forms;

namespace BraneTro
{
	public class WhiteBoardViewModel
	{

		public AdOrderRequest AdOrder { get; set; }
		public WhiteBoardViewModel()
		{
		}
	}
}
