/*
 * Provides a stock order row that carries every StockOrderResponse field, plus an Index and a
 * trimmed supplier name for display.
 */
using System;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using BraneTro.Repositories;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Service;
using static BraneTro.Service.Routing;


namespace BraneTro.ViewModels
{
    public class StockOrderItemViewModel : StockOrderResponse
	{

		public Int32 Index { get; set; }

		/// <summary>
		/// Null when SupplierName is null.
		/// </summary>
		public string TrimmedSupName { get => this.SupplierName?.Trim(); }



		/// <summary>
		/// Creates an empty instance and passes it by ref to ClassConverter.ConvertObject together
		/// with the source order, then returns whatever the variable holds afterwards.
		/// </summary>
		public static StockOrderItemViewModel GetVM(StockOrderResponse order)
		{
			var retVal					= new StockOrderItemViewModel();
			ClassConverter.ConvertObject( order, ref retVal );

			return retVal;
		}

	}
}
