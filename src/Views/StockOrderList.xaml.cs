/*
 * Shows a paged list of stock orders that are fetched from StockOrderRepository in batches of 22
 * and appended to Orders, which the XAML list binds to. On first appearance the page loads from
 * offset zero; when online, it then checks the electronic-order cache and downloads it again if
 * the check fails. LoadOrdersCommand appends further pages, and a MessagingCenter refresh message
 * clears and reloads the list on the main thread. Tapping a row opens either the whiteboard or the
 * order detail, and the delete action removes an order on the server and then from the list.
 */
using BraneTro.Models.UI;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BraneTro.Forms;
using BraneTro.Models;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using BraneTro.Repositories;
using BraneTro.Service;
using BraneTro.ViewModels;
using Plugin.Connectivity;
using Task = System.Threading.Tasks.Task;
using Routing = BraneTro.Service.Routing;

namespace BraneTro.Views
{
	public partial class StockOrderList : ContentPage
	{
		/// <summary>
		/// Together with TASK_RELOAD forms the ThreadManager task name stopped in OnDisappearing.
		/// </summary>
		private const string ASYNC_ID = "stock_order_list";
		private const string TASK_RELOAD = "_reload";

		/// <summary>
		/// Cleared by GetData's finished callback, so returning to this page does not reload it.
		/// </summary>
		private bool _isFirstTimeAppear = true;

		/// <summary>
		/// Holds the latest load; RefreshData replaces it without awaiting.
		/// </summary>
		private Task DataLoaded;

		public ObservableCollection<StockOrderItemViewModel> Orders { get; set; }

		public ICommand LoadOrdersCommand
		{
			get
			{
				// CanExecute reads IsBusy, so a load request is refused while a fetch is running
				// when the list checks it.
				return new Command(
					async () => {
						// Loading more appends after the last loaded order rather than reloading
						// from zero. Online, the offline orders shown in front of each page are not
						// counted in the server's offset.
						await GetData(InternetManager.RunOffline ? Orders.Count : Orders.Count(o => o.Status != "OFFLINE_ORDER"));
					},
					() => !IsBusy
				);
			}
		}

		public StockOrderList()
		{
			IsBusy = false;

			Orders = new ObservableCollection<StockOrderItemViewModel>();

			InitializeComponent();

			// Every app code except IR gets a Whiteboard shortcut.
			if (App.AppCode != AppCodes.IR)
				ToolbarItems.Add(new ToolbarItem
				{
					Text = "Whiteboard",
					Icon = "whiteboard.png",
					Order = ToolbarItemOrder.Primary,
					Command = new Command(obj =>
					{
						Routing.OpenPage(LORRIRIAPage.Whiteboard);
					})
				});


			ToolbarItems.Add (new ToolbarItem
			{
				Text = "New",
				Icon = "icnew.png",
				Order = ToolbarItemOrder.Primary,
				Command = new Command (obj => {
					// New orders need a connection; offline only a toast is shown.
					if (CrossConnectivity.Current.IsConnected)
						Navigation.PushAsync (new StockOrderAdd ());
					else
					{
						Toaster.Toast ("Internet Not Connected, Cannot create a new order while offline", ToastType.Error);
					}
				})
			});

			BindingContext = this;

			// Subscribe method to refresh whiteboard order calculations after item confirm
			MessagingCenter.Subscribe<InternetMessageManager>(this, InternetMessageManager.Refresh, (obj) => {
				Refresh();
			});

		}


        void DisplayOfflineSettings()
        {
		}

		protected async Task GetData(int start = 0, Action finished = null)
		{
			if (Orders == null) Orders = new ObservableCollection<StockOrderItemViewModel>();

			// Must display indicator in ui thread after the page appears
			IsBusy = true;
			PopupController.ShowIndicator ();

			// start is an offset into the server list, for example 22 asks for the second batch.
			var data = await StockOrderRepository.GetStockOrders<StockOrderItemViewModel>(start, limit: 22);

			foreach (var item in data)
			{
				var vmodel = item as StockOrderItemViewModel;
				// Index is the position the item takes in Orders, so numbering runs 0, 1, 2 across
				// all loaded batches.
				vmodel.Index = Orders.Count;
				Orders.Add(vmodel);
			}

			IsBusy = false;
			PopupController.ShowIndicator (false);

			// Runs only after the batch has been added and the indicator hidden.
			finished?.Invoke();
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

		    // Awaited before the first load and before RunOffline is read below.
		    await InternetManager.CheckIfEnabled();

			if (_isFirstTimeAppear)
			{
				DataLoaded = GetData(0, () => _isFirstTimeAppear = false);
				Toaster.Log(DataLoaded.Status);
				await DataLoaded;
				// Offline ordering reads what the last full sync cached; a stale or incomplete cache
				// is downloaded again while the server answers.
				if (!InternetManager.RunOffline && !await InternetManager.CheckValidity())
					await ElectronicOrderCaching.DownloadAll();
			}
		}
	

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Stops the reload task if one is registered, so it does not keep running after the
			// page is left.
			if (ThreadManager.Instance.TaskExist(ASYNC_ID + TASK_RELOAD))
				ThreadManager.Instance.Stop(ASYNC_ID + TASK_RELOAD);

		}

		public void RefreshData()
		{
			// Clearing first makes GetData start at offset zero and restart Index at zero.
			Orders.Clear();
			DataLoaded = GetData();
		}

		public void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// Disable selection

			var order = e.Item as StockOrderResponse;

			// Multi-supplier entries open the whiteboard for that order's date; all others open
			// the order detail.
			if (order.Status == "MULTI_SUPPLIERS_ORDER")
				Routing.NavPage.PushAsync(new WhiteboardPage(order.StockOrderDate));
			else
				Routing.NavPage.PushAsync(new StockOrderDetail(order, false, false));

			((ListView)sender).SelectedItem = null;
		}

		public async void OnDeleteItem(object sender, EventArgs e)
		{
			var menuItem = ((MenuItem)sender);
			var orderId = menuItem.CommandParameter;

			var order = new StockOrderDeleteRequest ();
			// CommandParameter carries the order id, sent as a one-element list.
			order.ListOfNumbers = new int [] { (int) orderId };

			await StockOrderRepository.DeleteStockOrder (
				order,
				() =>
				{
					StockOrderItemViewModel target = null;
					// Scans every order; with duplicate ids the last match is the one removed.
					foreach(var order_item in Orders)
					{
						if(order_item.StockOrderId == (int) orderId)
						{
							target = order_item;
						}
					}

					if(target != null)
					Orders.Remove(target);

					// Runs only from the success callback; the failure callback toasts the
					// returned message instead.
					Toaster.Toast("Item deleted successfully", ToastType.Success);
				},
				message => Toaster.Toast(message, ToastType.Error)
			);
		}

		void Refresh()
		{
			// MessagingCenter calls back on the sender's thread, while Orders is bound to the UI,
			// so the reload is moved to the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				RefreshData();
			});
		}
	}
}
