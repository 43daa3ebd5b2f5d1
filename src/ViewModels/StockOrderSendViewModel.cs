/*
 * Sends a stock order to its supplier by email, or queues the email on the offline order when the
 * app runs offline, and loads the supplier's contacts for picking recipients. Init must run first
 * to set the supplier, the order, whether to pop to the root page afterwards, and an optional
 * follow-up action. SendEmail builds a SendEmailRequest and then either hands it to
 * SendEmailRepository with success and fail handlers or stores it on the offline order.
 * ShowIndicator must be assigned before SendEmail runs, since every path calls it.
 */
using System;
using XLabs.Forms.Mvvm;
using BraneTro.Models.Response;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BraneTro.Repositories;
using BraneTro.Models.Request;
using static BraneTro.Service.Routing;
using BraneTro.Views;
using Xamarin.Forms;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace BraneTro.ViewModels
{
    public class StockOrderSendViewModel : ViewModel
    {

		// #property
        protected Int32 _supplierId;
        protected Int32 _orderId;
		protected Boolean _isViewWillPopAfterFinish;
		/// <summary>
		/// Optional action run after a successful send or an offline queue; a null value is
		/// skipped.
		/// </summary>
		protected Action _requestedCreditNote;
		public Action<bool> ShowIndicator { get; set; }
        public ObservableCollection<SupplierContactResponse> Contacts { get; set; }

        public StockOrderSendViewModel()
        {
            Contacts = new ObservableCollection<SupplierContactResponse>();
        }

        public void Init(int supplierId, int orderId, bool willPopAfterFinish = true, Action requestedCreditNote = null)
        {
            this._supplierId			= supplierId;
            this._orderId				= orderId;
			this._isViewWillPopAfterFinish = willPopAfterFinish;
			this._requestedCreditNote	= requestedCreditNote;
        }

        public async void SendEmail(string recipient, string message)
        {
			// When online, an order id below -1 is first pushed to the server, and the id that
			// comes back replaces _orderId so that the email refers to the saved order. An id of
			// exactly -1 is not pushed.
			if(!InternetManager.RunOffline && this._orderId < -1)
            {
				this._orderId				= await ElectronicOrderCaching.SaveOfflineOrderToNet(this._orderId, false);
			}

            var email					= new SendEmailRequest()
            {
                Recipients				= recipient,
                Subject					= "",
                Body					= message,
                StockOrderId			= _orderId,
                CreditNoteProformaInvoiceId = -1,
                ReportCode				= "1",
                RecordId				= "",
            };

			ShowIndicator( true );

			// Hides the indicator, optionally returns to the root page and refreshes the
			// StockOrderList if that is now the current page (any exception there is only logged),
			// then runs the follow-up action.
			Action successHandler = async () => {
				ShowIndicator( false );

				if(_isViewWillPopAfterFinish) {
					
					await NavPage.PopToRootAsync();
					try
					{
						(NavPage.CurrentPage as StockOrderList).RefreshData();
                    } catch (Exception e)
                    {
						Toaster.Log("Stockorder send exception 1212" + e, "SendEmail");
					}
				}

				if(this._requestedCreditNote != null)
                {
					this._requestedCreditNote();
                }
            };

			Action failHandler = () => {
				ShowIndicator( false );
			};

			// Offline, only orders with a negative id can be queued; they are updated with
			// SaveAndSend and the request so they can be sent on reconnect, and then the success
			// path runs as if the email had gone out.
			if(InternetManager.RunOffline)
            {

				if(this._orderId < 0)
                {

					var order				= await OfflineStockOrderRepository.Instance.GetStockOrderById(_orderId);
					order.ReconnectAction	= OrderReconnectAction.SaveAndSend;
					order.ReconnectEmail	= email;

					await OfflineStockOrderRepository.Instance.UpdateStockOrder( order );

					Device.BeginInvokeOnMainThread(async () => {
						await UserDialogs.Instance.AlertAsync("Order will be sent to the supplier when you reconnect.", "Order Saved Offline", "Okay");
					});
					if(successHandler != null)
                    {
						successHandler();
                    }
				} else
                {
					Device.BeginInvokeOnMainThread(async () => {
						await UserDialogs.Instance.AlertAsync("This Order has been saved Online but cannot be sent. Please try again when online.", "Cannot Send While Offline", "Okay");
						this.ShowIndicator( false );
					});
                }
			} else {
				await SendEmailRepository.SendEmail(email, successHandler, failHandler);
			}
        }

        public async Task<List<SupplierContactResponse>> GetContacts()
        {
            return await SupplierRepository.GetContacts( _supplierId );
        }

    }

}
