/*
 * Exposes an existing StockReceiveDetailViewModel through StockReceiveDetail. Init stores the
 * instance given, and outside code can read it but not replace it.
 */
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using BraneTro.Repositories;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Service;
using static BraneTro.Service.Routing;
using BraneTro.Views;

namespace BraneTro.ViewModels
{
    public class StockReceiveDetailMetaViewModel : ViewModel
	{

		// --------------------------------------------
		// #property
		// --------------------------------------------

		// #output
		public StockReceiveDetailViewModel StockReceiveDetail { get; private set;}

		// --------------------------------------------
		// #constructor
		// --------------------------------------------

		public StockReceiveDetailMetaViewModel()
		{
		}

		/// <summary>
		/// No copy is made, so the caller and this view model share one detail instance and see
		/// each other's changes.
		/// </summary>
		public void Init( StockReceiveDetailViewModel vm )
        {
			this.StockReceiveDetail		= vm;
		}
	}

}
