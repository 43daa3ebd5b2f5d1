/*
 * Lets the user tie a proforma invoice's PDF to one stock order, then moves on to the receive
 * screen. Init must store the invoice before the view appears, because OnViewAppearing reads its
 * id and supplier to load the PDF link and the candidate orders with their items. SelectOrder
 * records the choice, and LinkOrder sends the link with LinkOrderSuccessful as its callback.
 * LinkOrderSuccessful and NoMatchOrder both open the unallocated-items page first when the invoice
 * has new stock items, and each notes in isMatching which one did so, so that Resume can repeat
 * it.
 */
using System;
using XLabs.Forms.Mvvm;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using BraneTro.Views;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Routing = BraneTro.Service.Routing;

namespace BraneTro.ViewModels
{
	public class LinkPDFInvoiceViewModel : ViewModel
	{
		public ProformaInvoiceResponse ProformaInvoice { get; private set; }
		public string PDFLink { get;  set; }

		public DateTime FromDate { get;  set; }
		public DateTime ToDate { get; set; }

		public ObservableCollection<LinkPDFOrderItemViewModel> Orders { get; set; }

		public LinkPDFOrderItemViewModel SelectedOrder { get; private set; }

		public StockReceiveResponse StockOrder { get; private set;}

		public LinkPDFInvoiceViewModel ()
		{
			Orders = new ObservableCollection<LinkPDFOrderItemViewModel> ();
		}

		public void Init(ProformaInvoiceResponse invoice, StockReceiveResponse stockOrder = null)
		{
			ProformaInvoice = invoice;
            StockOrder = stockOrder;
		}

		/// <summary>
		/// Sets the window to two days either side of today and raises its notifications before
		/// searching, so the search below uses these dates. Each appearance reloads the link and
		/// the orders, since OnViewDisappearing clears both.
		/// </summary>
		public async override void OnViewAppearing()
		{
			FromDate = DateTime.Today.AddDays(-2);
			ToDate = DateTime.Today.AddDays(2);
			NotifyPropertyChanged("FromDate");
			NotifyPropertyChanged("ToDate");

			base.OnViewAppearing();
			
			PDFLink = await StockReceiveRepository.GetPDFLink (ProformaInvoice.ProformaInvoiceId);
			NotifyPropertyChanged ("PDFLink");

			await SearchOrder ();
		}

		/// <summary>
		/// Fetches the orders, then their items with one request per order, in sequence. When no
		/// orders come back, the current list is left as it was rather than emptied.
		/// </summary>
		public async Task SearchOrder()
		{
			var orders = await StockOrderRepository.GetOrdersToLinkWithPDF<LinkPDFOrderItemViewModel>(ProformaInvoice.SupplierId, FromDate, ToDate, 0, 100);
			if (orders.Count > 0)
			{
				if (Orders.Count > 0)
					Orders.Clear ();
				foreach (var order in orders) {
					var items = await StockOrderRepository.GetOrderItems<StockOrderItemResponse> (order.StockOrderId, 0, 1000, false);
				
					order.Items = items;

					Orders.Add (order);
				}
			}
		}

		/// <summary>
		/// Warns and stops when nothing is selected. Otherwise LinkOrderSuccessful runs as the
		/// callback passed to LinkPDF.
		/// </summary>
		public async void LinkOrder()
		{
			if (SelectedOrder == null)
			{
				Toaster.Toast("You must select an order first", ToastType.Warning);
				return;
			}

			await StockReceiveRepository.LinkPDF (ProformaInvoice.ProformaInvoiceId, SelectedOrder.StockOrderId, LinkOrderSuccessful);
		}

		/// <summary>
		/// True when LinkOrderSuccessful last opened the unallocated-items page, false after
		/// NoMatchOrder did. It starts false, so Resume runs NoMatchOrder if neither has run.
		/// </summary>
		bool isMatching { get; set; }

		public void Resume()
		{
			if (isMatching)
			{
                LinkOrderSuccessful();
			}
			else
			{
                NoMatchOrder();
			}
		}

		/// <summary>
		/// Unallocated items come first. Otherwise the order from GetDummyOrder is looked up as an
		/// unprocessed invoice and opened on the receive screen.
		/// </summary>
		public async void NoMatchOrder()
		{
			if (await StockPendingRepository.CheckIfTheProformaInvoiceHaveNewStockItems(ProformaInvoice.ProformaInvoiceId)) //Unallocated Items
			{
				isMatching = false;
				await Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(UnallocatedItemsViewModel), (vm, page) =>
				{
					((UnallocatedItemsViewModel)vm).Init(ProformaInvoice.ProformaInvoiceId, ProformaInvoice.SupplierId, ProformaInvoice.SupplierName, this);
				}) as UnallocatedItemsPage);
				return;
			}

			var order = await StockReceiveRepository.GetDummyOrder(ProformaInvoice.ProformaInvoiceId); //Match Order
			// Null or -1 means no order was returned for the invoice.
			if (order != null && order.stockOrderId != -1)
			{
				var Params = new List<KeyValuePair>();
				Params.Add(new KeyValuePair("start", "0"));
				Params.Add(new KeyValuePair("limit", "1"));
				Params.Add(new KeyValuePair("stockOrderId", order.stockOrderId.ToString()));
				await WebClient.Get(WebEndpoint.ProformaInvoiceUnprocessed, Params, async (responseBody) =>
				{
					ProformaInvoiceResponse invoice = null;

					// If "data" holds several entries, the last one parsed wins. With none,
					// invoice stays null and the error toast below shows.
					foreach (JToken item in JObject.Parse(responseBody)["data"].Children().ToList()) {
					    invoice = JsonConvert.DeserializeObject<ProformaInvoiceResponse>(item.ToString());
					}

					if (invoice != null)
				    {
						// Copies the order's outlet onto the fetched invoice before it is opened.
						invoice.outletId = order.outletId;
						await Routing.NavPage.PopToRootAsync(false);
						await Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockReceiveDetailViewModel), (vm, page) =>
						{
							((StockReceiveDetailViewModel)(vm)).Init(invoice, StockOrder);
						}) as StockReceiveDetail);
					}
					else
					{
						Toaster.Toast("Couldn't find the Proforma Invoice", ToastType.Error);
					}

			    }, (HttpResponseMessage response) =>
				{
					// Runs when the request fails. If reading the status code throws, a connection
					// message is shown and the exception is reported instead.
					try
					{
						Toaster.Toast(response.StatusCode.ToString(), ToastType.Error);
					}
					catch (Exception e)
					{
						Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
						SendEmailRepository.SendError(303124, "Internet exception: " + e, "NoMatchOrder");
					}
				}, 15);
			}
			else
			{
				Toaster.Toast("Unexpected error happened", ToastType.Error);
			}
		}

        protected async void LinkOrderSuccessful()
        {
            if (await StockPendingRepository.CheckIfTheProformaInvoiceHaveNewStockItems(ProformaInvoice.ProformaInvoiceId))
            {
				isMatching = true; 
				await Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(UnallocatedItemsViewModel), (vm, page) =>
				{
					((UnallocatedItemsViewModel)vm).Init(ProformaInvoice.ProformaInvoiceId, ProformaInvoice.SupplierId, ProformaInvoice.SupplierName, this);
				}) as UnallocatedItemsPage);
            }
            else
            {
                Routing.SetRootPageForRefresh(true);
                await Routing.NavPage.PopToRootAsync(false);
				await Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockReceiveDetailViewModel), (vm, page) =>
				{
					((StockReceiveDetailViewModel)vm).Init(ProformaInvoice, new StockReceiveResponse { StockOrderId = SelectedOrder.StockOrderId });
				}) as StockReceiveDetail);
            }
        }

		/// <summary>
		/// Clears IsSelected on every other order so at most one stays marked. The chosen item's
		/// own flag is left as the caller set it.
		/// </summary>
		public void SelectOrder(LinkPDFOrderItemViewModel selectedOrder)
		{
			SelectedOrder = selectedOrder;

			foreach (var order in Orders)
				if (order != selectedOrder)
					order.IsSelected = false;
		}

		public override void OnViewDisappearing ()
		{
			PDFLink = null;
			NotifyPropertyChanged ("PDFLink");
			Orders.Clear ();
			base.OnViewDisappearing ();
		}
	}
}
