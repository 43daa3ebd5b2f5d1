/*
 * Shows a list of stock receives that it loads page by page from a web endpoint into an observable
 * collection, with the page as its own binding context. OnAppearing calls Refresh on the first
 * appearance or when NeedRefresh is set. Refresh empties the list and loads the first page, and
 * LoadStockReceivesCommand appends the next page. Tapping an item fetches its proforma invoice and
 * opens one of three pages, chosen by the order's status and supplier name. A busy indicator is
 * shown before each request and hidden in the success or failure callback.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BraneTro.ViewModels;
using BraneTro.Service;
using BraneTro.Repositories;
using BraneTro.Models.Response;
using static BraneTro.Service.Routing;
using BraneTro.Views.Interfaces;

using XLabs.Forms.Mvvm;

namespace BraneTro.Views
{
	public partial class StockReceiveList : ContentPage, IRefreshablePage
	{
        public bool NeedRefresh { get; set; }
		/// <summary>
		/// Because this is async void, callers cannot await it, so the list is cleared at once but
		/// refilled only after the request completes.
		/// </summary>
		public async void Refresh()
        {
            Toaster.Log("Refresh");
            StockReceives.Clear();
            Toaster.Log("Cleared");
            await GetStockReceives();
            Toaster.Log("Received");
        }
		public ObservableCollection<StockReceiveResponse> StockReceives { get; set; }
		public ICommand LoadStockReceivesCommand => new Command (
			async () => await GetStockReceives(StockReceives.Count));
		bool _isFirstTimeAppear = true;

		public StockReceiveList ()
		{
			InitializeComponent ();   
            StockReceives =	new ObservableCollection<StockReceiveResponse>();
			BindingContext = this;
		}

		/// <summary>
		/// Every argument is sent as a string query pair, and the defaults are searchType -1 and an
		/// empty keyword.
		/// </summary>
		protected async Task GetStockReceives(int start = 0, int limit = 22, int searchType = -1, string keyword = "") {
				var q = new List<KeyValuePair> {
					new KeyValuePair("start", start.ToString()),
					new KeyValuePair("limit", limit.ToString()),
        			new KeyValuePair("searchType", searchType.ToString()),
					new KeyValuePair("keyword", keyword),
				};
				PopupController.ShowIndicator(true);
				await WebClient.Get(WebEndpoint.StockReceiveList, q, responseBody =>
				{
					// Each child of the response's "data" token is deserialized on its own and
					// appended in order, so an empty array adds nothing.
					var objects = JObject.Parse(responseBody)["data"].Children().ToList();
					foreach (var v in objects)
                    {
                        StockReceives.Add(JsonConvert.DeserializeObject<StockReceiveResponse>(v.ToString()));
					}
					PopupController.ShowIndicator(false);
            	}, response =>
            	{
	            	// On a failed response, an alert shows the status code. If that throws, the
	            	// catch block hides the indicator, shows a toast and sends an error report
	            	// tagged with this method's name.
	            	try
	            	{
                        DisplayAlert("Error", response.StatusCode.ToString(), "OK");
						PopupController.ShowIndicator(false);
	            	} catch(Exception ex) {
                        PopupController.ShowIndicator(false);
                        Toaster.Toast("Internet Connection Interrupted. Please try again");
                        SendEmailRepository.SendError(35603, "Internet exception: " + ex, "GetStockReceives");
                    }
            	});
			
		}

        public async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Requests at most one record, filtered by the tapped order's stockOrderId.
            var q = new List<KeyValuePair> {
                new KeyValuePair("start", "0"),
                new KeyValuePair("limit", "1"),
                new KeyValuePair("stockOrderId", (e.Item as StockReceiveResponse).StockOrderId.ToString()),
            };
            (sender as ListView).SelectedItem = null;
            var order = e.Item as StockReceiveResponse;
            // The indicator is hidden only in the two callbacks, in the failure one also when
            // showing the reason throws.
            PopupController.ShowIndicator(true);
            await WebClient.Get(WebEndpoint.ProformaInvoiceUnprocessed, q, responseBody =>
            {
                ProformaInvoiceResponse invoice = null;
                var objects = JObject.Parse(responseBody)["data"].Children().ToList();
                // If several children arrive, the last one wins. An empty array leaves invoice
                // null, and the not-found toast below is shown.
                foreach (var v in objects)
                {
                    invoice = JsonConvert.DeserializeObject<ProformaInvoiceResponse>(v.ToString());
                }
                PopupController.ShowIndicator(false);
                if (invoice != null)
                {
                    // Any status other than waiting for a proforma invoice to be linked opens the
                    // detail page, which receives both the invoice and the order.
                    if (order.Status != StockReceiveStatus.WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED)
                    {
                        NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockReceiveDetailViewModel), (vm, page) =>
                        {
                            (vm as StockReceiveDetailViewModel).Init(invoice, order);
                        }) as StockReceiveDetail);
                    }
                    else
                    {
                        // This is an exact, case-sensitive string comparison on the supplier name.
                        if (order.SupplierName == "Anonymous Supplier")
                        {
							// The supplier-linking page receives only the order's id, not the
							// whole order.
							var stockOrderId = order.StockOrderId;
                            NavPage.PushAsync(ViewFactory.CreatePage(typeof(LinkPDFInvoiceToSupplierViewModel), (vm, page) =>
                            {
                                (vm as LinkPDFInvoiceToSupplierViewModel).Init(invoice, stockOrderId);
                            }) as LinkPDFInvoiceToSupplier);
                        }
                        else
                        {
                            NavPage.PushAsync(ViewFactory.CreatePage(typeof(LinkPDFInvoiceViewModel), (vm, page) =>
                            {
                                (vm as LinkPDFInvoiceViewModel).Init(invoice, order);
                            }) as LinkPDFInvoice);
                        }
                    }
                }
                else
                {
                    Toaster.Toast("Couldn't find the Proforma Invoice");
                }
            }, response =>
            {
                try
                {
                    Toaster.Toast(response.ReasonPhrase);
                    PopupController.ShowIndicator(false);
                }
                catch (Exception ex)
                {
                    PopupController.ShowIndicator(false);
                    Toaster.Toast("Internet Connection Interrupted. Please try again");
                    SendEmailRepository.SendError(303222, "Internet exception: " + ex, "OnItemTapped");
                }
            });
        }
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// Refresh is not awaited, so both flags are reset while the first load may still be in
			// flight.
			if (_isFirstTimeAppear || NeedRefresh) {
                Refresh();
                _isFirstTimeAppear = false;
                NeedRefresh = false;
            }
		}  	
	}
}
