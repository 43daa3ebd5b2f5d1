/*
 * Lists the actions a received stock item may require, from approving changes to pending delivery.
 * APPROVE_CHANGES is 0 and each later member counts up by one, so inserting or reordering members
 * changes every later value.
 */
using System.Net.Http;
using Xamarin.Forms;
using BraneTro.Models.Response;
using BraneTro.Service;
using BraneTro.Models.UI;
using BraneTro.ViewModels.Components;
using BraneTro.Views;
using BraneTro.Views.Interfaces;
using PCLStorage;
using XLabs.Forms.Mvvm;
using XLabs.Platform.Device;

namespace BraneTro.ViewModels
{
	#region [ StockReceiveItemRequiredActionEnum ]
	public enum StockReceiveItemRequiredAction
	{
		APPROVE_CHANGES = 0,
		DAMAGED_PRODUCT,
		INCORRECT_PRODUCT,
		INCORRECT_QUANTITY,
		LOCKED_IN_PRICE_OVERCHARGED,
		SUBSTITUTED_PRODUCT,
		NEW_STOCK_ITEM_NEEDS_APPROVAL,
		PARK_COMING_IN_LATER,
		SUBSTITUTE_ONE_OFF,
		PENDING_DELIVERY
	}
	#endregion


}
