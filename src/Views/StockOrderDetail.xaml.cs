using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.ViewModels;
using BraneTro.Views.Components;

namespace BraneTro.Views
{
	/// <summary>
	/// An existing order, or a credit-note return order, shown in a StockOrderShoppingCart. The
	/// page holds the cart's toolbar buttons and shows its calculator popup.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StockOrderDetail : ContentPage
	{
		private StockOrderShoppingCart _shoppingCart;

		/// <summary>
		/// The order's lines are loaded first, so the cart is built with them.
		/// </summary>
		public StockOrderDetail(StockOrderResponse order, bool creatingOrder, bool requisitionOrder)
		{
			InitializeComponent();
			Title = string.Format("{0} - Order #{1}", order.SupplierName, order.StockOrderNo);
			LoadOrder(order, creatingOrder, requisitionOrder);
		}

		/// <summary>
		/// A return order for a proforma invoice; its lines come through AddItem.
		/// </summary>
		public StockOrderDetail(StockOrderResponse order, int proformaInvoiceId, Action requestedCreditNote)
		{
			InitializeComponent();
			Title = string.Format("{0} - Order #{1}", order.SupplierName, order.StockOrderNo);
			ShowCart(new StockOrderShoppingCart(order, proformaInvoiceId, requestedCreditNote));
		}

		private async void LoadOrder(StockOrderResponse order, bool creatingOrder, bool requisitionOrder)
		{
			PopupController.ShowIndicator(true);

			var items = new ObservableCollection<StockOrderDetailItemViewModel>();
			var lines = await StockOrderRepository.GetOrderItems<StockOrderDetailItemViewModel>(order.StockOrderId);
			foreach (var item in lines.OfType<StockOrderDetailItemViewModel>())
			{
				item.Index = items.Count;
				items.Add(item);
			}

			ShowCart(new StockOrderShoppingCart(items, order, (calculator) =>
			{
				ShowPopup(calculator);
			}, () =>
			{
				DismissPopup();
			}, creatingOrder, requisitionOrder));

			PopupController.ShowIndicator(false);
		}

		private void ShowCart(StockOrderShoppingCart shoppingCart)
		{
			_shoppingCart = shoppingCart;
			foreach (ToolbarItem button in shoppingCart.ToolbarButtons)
			{
				ToolbarItems.Add(button);
			}
			CartContainer.Content = shoppingCart;
		}

		public void AddItem(StockOrderDetailItemViewModel item)
		{
			_shoppingCart.AddItem(item);
		}

		private void ShowPopup(View popup)
		{
			PopupController.ShowPopup(popup);
		}

		public void DismissPopup()
		{
			PopupController.HidePopup();
		}
	}
}
