/*
 * Shows a web-based whiteboard inside a hybrid web view and connects the page's script calls to
 * native dialogs and navigation. Each constructor builds the page address from the whiteboard
 * endpoint, device idiom, a yyyy-MM-dd date and the stored token, then registers named callbacks
 * the page can call. Most ad and stock handlers do not navigate at once: they store one action in
 * RunWhenDateAvailable and ask the page for its date. DateCallback saves that date into
 * CurrentDate and then runs the stored action. Dialog results go back to the page through
 * window.confirmLastAction, and leaving the page unloads it so that OnAppearing can load it again.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BraneTro.Forms;
using BraneTro.Service;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.Models.Response;
using Toasts.Forms.Plugin.Abstractions;
using System.Collections.ObjectModel;
using BraneTro.ViewModels;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Connectivity;
using BraneTro.Views;
using Routing = BraneTro.Service.Routing;

namespace BraneTro
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class WhiteboardPage : ContentPage
    {
        string Source;
        /// <summary>
        /// The date the whiteboard shows. It is used in the address and in each date pushed to the
        /// page, and DateCallback overwrites it with whatever date the page reports.
        /// </summary>
        public DateTime CurrentDate = DateTime.Now;
        public bool ShouldUpdateDate;
        /// <summary>
        /// Holds the advertisement order that OnClickOrder builds, which is then handed to the
        /// stock list page.
        /// </summary>
        public WhiteBoardViewModel vm = new WhiteBoardViewModel();
        /// <summary>
        /// The one pending action waiting for the page's date. Each new request replaces the
        /// previous one, so only the most recent click is run.
        /// </summary>
        Command RunWhenDateAvailable;


        /// <summary>
        /// Setup must run first, because internetContent only exists once the XAML is loaded.
        /// </summary>
        public WhiteboardPage()
        {
            Setup();

            // Source has no value yet on a new instance, so this always builds the address with an
            // empty date segment and the page picks its own date.
            Source = string.IsNullOrEmpty(Source) ?
                string.Format(WebEndpoint.WhiteboardURL, Device.Idiom, "", LocalData.Token) : Source;
            internetContent.Source = Source; 
            Toaster.Log("Navigating to whiteboard");
        }

        public WhiteboardPage(DateTime date)
        {
            Setup();
            CurrentDate = date;
            // The invariant culture keeps the digits and separators the same on every device
            // culture, giving a four-digit year and two-digit month and day.
            Source = string.Format(WebEndpoint.WhiteboardURL, Device.Idiom, date.ToString( "yyyy-MM-dd", CultureInfo.InvariantCulture ), LocalData.Token);
            internetContent.Source = Source;
        }

        void Setup()
        {
            // InitializeComponent creates internetContent, which ConfigureCallbacks and
            // ConfigureEvents both use right after it.
            InitializeComponent();
            ConfigureCallbacks();
            ConfigureEvents();
        }

        void ConfigureEvents()
        {
            internetContent.OnContentLoaded += PageLoaded;
        }

        /// <summary>
        /// Sends a fixed advertisement JSON through the same order path that a click from the page
        /// would take.
        /// </summary>
        void ClickOrder()
        {
            string id = "{\n\t\"AdvId\": \"72d70c2f-d57f-4644-bdec-965a6498e993\",\n\t\"AdvTitle\": \"Cold Chain Monitor\",\n\t\"AdvDescription\": \"Ready to take the next step in going paperless in your kitchen? We want to make it even easier with Cold Chain Monitor. Get started today with the basic set up and add extra temperature sensors as you need them.\",\n\t\"AdvImageUrl\": \"http://supplier.whiteboard-app.example/../FileUploads/ads/71e525d6-39ec-4e92-8987-3fea33a13846/Instagram_CCM_software.png\",\n\t\"AdvVideoId\": null,\n\t\"AdvProLink\": \"www.sample-supplier.example\",\n\t\"AdvUploadType\": 1,\n\t\"AdvSupplierId\": \"2eb174b7-4492-4161-8cd9-ffc0ee3814e7\",\n\t\"AdvSupplierCompany\": \"Sample Supplier Co\",\n\t\"AdvSupplierABNNo\": null,\n\t\"AdvSupplierWebsite\": null,\n\t\"AdvOrderCusName\": null,\n\t\"AdvOrderCusPhone\": null,\n\t\"AdvOrderCusCompany\": null,\n\t\"AdvOrderCusEmail\": null,\n\t\"AdvOrderCusAddress\": null,\n\t\"APIProductAds\": [{\n\t\t\"AdvProductId\": \"521d4ca2-70db-4941-aa5e-2b6dc343b3a6\",\n\t\t\"AdvProductTypeId\": 1,\n\t\t\"AdvProductTypeTitle\": null,\n\t\t\"AdvProductPrice\": 1500.0000,\n\t\t\"AdvProductName\": \"Cold Chain Monitor\",\n\t\t\"AdvProductDescription\": null,\n\t\t\"AdvProductUnit\": \"each\",\n\t\t\"AdvProductQuantity\": 0,\n\t\t\"AdvProductTotal\": 0.0,\n\t\t\"AdvProductCode\": \"CCM\",\n\t\t\"AdvProductAmount\": 1,\n\t\t\"AdvProductPackageType\": \"each\"\n\t}]\n}";

            OnClickOrder(id);

        }

        void Refresh()
        {
            PopupController.ShowIndicator( true );
            Source = string.Format(WebEndpoint.WhiteboardURL, Device.Idiom, CurrentDate.ToString( @"yyyy-MM-dd", CultureInfo.InvariantCulture ), LocalData.Token);
            // Setting a different address first makes the view reload even when Source has not
            // changed, since assigning the same value again may not count as a change.
            internetContent.Source = "https://whiteboard-app.example";
            internetContent.Source = Source;
        }

        /// <summary>
        /// Opens a text prompt whose input RunScript evaluates in the page.
        /// </summary>
        void ShowConsole()
        {
            UserDialogs.Instance.Prompt(new PromptConfig()
            {
                Title = "JS Console",
                OkText = "Run",
                OnAction = RunScript, IsCancellable = true, CancelText = "Cancel"
            });
        }

		/// <summary>
		/// Stores the date in the page as window.currentDate, which RequestCurrentDate later reads
		/// back.
		/// </summary>
		void SendDate(DateTime date)
		{
			Toaster.Log("Date is: " + date.ToString());
            // JavaScript months start at zero, so month 3 is sent as 2 while the day stays as it
            // is.
            string sendDate = string.Format(@"window.currentDate = new Date({0}, {1}, {2})", date.Year, date.Month - 1, date.Day);

            InjectJS(sendDate);
		}

        /// <summary>
        /// Cancel returns here without reopening the prompt, which ends the console loop.
        /// </summary>
        void RunScript(PromptResult obj)
        {
            if (!obj.Ok)
            {
                return;
            }
            var txt = obj.Text;
            // Wraps the entry as an assignment so its value is logged, for example "1+1" becomes
            // "var output = 1+1; csDebug(output);".
            var wrappedJS = string.Format("var output = {0}; csDebug(output);", txt);
            InjectJS(wrappedJS);
            // Reopens the prompt so the console stays open until the user cancels.
            ShowConsole();
        }

        void SendDate()
		{
            Toaster.Log("Sending current date");
			SendDate(CurrentDate);
        }

        void RequestCurrentDate()
        {
            // This starts a round trip: the page answers through the dateCallback name registered
            // below, and DateCallback then runs the pending action.
            internetContent.InjectJavascriptAsync(@"dateCallback(window.currentDate.toJSON());");
            Toaster.Log("Am I here");
        }

        /// <summary>
        /// Each name must match a function the page calls. A name that does not match is simply
        /// never invoked.
        /// </summary>
        void ConfigureCallbacks()
        {
            // Hybrid web view local callbacks
            internetContent.AddLocalCallback("csDebug", CSDebug);
            internetContent.AddLocalCallback("alert", NativeAlert);
            internetContent.AddLocalCallback("showConfirmMsgBox", ShowConfirmMsgBox);
            internetContent.AddLocalCallback("showAlertMsgBox", ShowAlertMessageBox);
            internetContent.AddLocalCallback("onRequestAddStock", OnRequestAddStock);
            internetContent.AddLocalCallback("onRequestAddContact", OnRequestAddContact);
            internetContent.AddLocalCallback("onClickMoreInfo", OnClickMoreInfo);
            internetContent.AddLocalCallback("onClickContact", OnClickContact);
            internetContent.AddLocalCallback("onClickOrder", OnClickOrder);
            internetContent.AddLocalCallback("onClickAdImage", OnClickAdImage);
            internetContent.AddLocalCallback("csFinishedLoading", FinishedLoading);
            internetContent.AddLocalCallback("dateCallback", DateCallback);
        }

        void FinishedLoading(string obj)
        {
            PopupController.ShowIndicator(false);
        }

        void DateCallback(string date)
        {
            // DateTime.Parse throws on malformed text, and then the pending action does not run.
            CurrentDate = DateTime.Parse(date);

            // The command is not cleared after it runs, so it runs again on each later
            // dateCallback until another handler replaces it.
            if( RunWhenDateAvailable != null )
            {
				Device.BeginInvokeOnMainThread( () => {
                    RunWhenDateAvailable.Execute( null );
                } );
            }
        }

        /// <summary>
        /// The work is deferred, so the finally block hides the indicator almost at once. The
        /// deferred command shows it again while it runs.
        /// </summary>
        void OnRequestAddStock( string response )
        {
            try
            {
                PopupController.ShowIndicator( true );

                ShouldRefresh = true;

                // Malformed JSON throws here and is caught below, so nothing is scheduled. A JSON
                // null gives a null supplier and the plain stock order path.
                var supplier = JsonConvert.DeserializeObject<WhiteBoardAddStockResponse>( response );

                // NavigateToStockOrder only schedules another command and asks for the date again,
                // so navigation happens on a second dateCallback round trip.
                RunWhenDateAvailable = new Command( async obj => {
                    try
                    {
                        PopupController.ShowIndicator( true );
                        if( supplier != null )
                        {
                            await NavigateToStockOrder( supplier.SupplierId );
                            return;
                        }

                        await NavigateToStockOrder();
                    }
                    catch(Exception)
                    { }
                    finally
                    {
                        PopupController.ShowIndicator( false );
                    }
                });

                RequestCurrentDate();
            }
            catch(Exception)
            {
            }
            finally
            {
                PopupController.ShowIndicator( false );
            }
        }

        async void OnClickMoreInfo( string adResponse )
        {
            var ad = JsonConvert.DeserializeObject<Advertisement>(adResponse);
            string[] buttons;
            // Only product type 1 offers the Order choice. The decision rests on the first product
            // alone.
            if( ad.APIProductAds[0].AdvProductTypeId == 1 )
            {
                buttons = new[]{"Go To Website", "Contact", "Order"};
            }
            else
            {
                buttons = new[]{"Go To Website", "Contact"};
            }

            // The sheet returns the chosen label, or Cancel, which matches no case below. The
            // cases must match these labels exactly.
            var menuCall = await this.DisplayActionSheet(ad.AdvDescription, "Cancel", null, buttons);

            switch( menuCall )
            {
                case "Go To Website":
                    // new Uri needs an absolute address, so a link without a scheme throws inside
                    // the command, and that exception is swallowed.
                    OnClickAdImage(ad.AdvProLink);
                    break;
                case "Contact":
                    // The raw JSON is passed on and parsed again by each handler.
                    OnClickContact( adResponse );
                    break;
                case "Order":
                    OnClickOrder( adResponse );
                    break;
            }

            Toaster.Log( ad, @"OnClickMoreInfo" );
        }

        void OnClickContact( string adResponse )
        {
            var ad = JsonConvert.DeserializeObject<Advertisement>(adResponse);
            // The contact page is built now but pushed only after the page reports its date.
            var contactPage = new AdvertiserContact( ad );

            RunWhenDateAvailable = new Command( async obj => {
                try
                {
                    await Routing.NavPage.PushAsync( contactPage );
                }
                catch(Exception)
                { }
            });

            RequestCurrentDate();
        }

        async void OnClickOrder( string adResponse )
        {
            var ad = JsonConvert.DeserializeObject<Advertisement>(adResponse);
            var userinfo = await LocalData.GetUserInfo();

            // The ad and user info together produce the stock orders that become list rows below.
            vm.AdOrder = new AdOrderRequest(ad, userinfo);

            var pg = new StockList();

			ObservableCollection<StockOrderDetailItemViewModel> items = new ObservableCollection<StockOrderDetailItemViewModel>();
            // Rows are numbered from 0 in order, and each one starts with a quantity of 0.
            int i = 0;
			foreach (var stockOrder in vm.AdOrder.orderWrapper.stockOrders)
			{
				items.Add(new StockOrderDetailItemViewModel()
				{
					Index = i++,
					StockOrderCost = stockOrder.stockOrderCost,
					StockCategoryName = "",
					StockDesc = stockOrder.stockDesc,
					SupplierName = ad.AdvSupplierCompany,
					StockQty = 0,
					StockUnitOfMeasurementName = stockOrder.stockUnitOfMeasurement,
					SupplierUnitMeasurement = stockOrder.stockSupplierUnitMeasurement
				});
			}
			StockOrderResponse saveOrder = new StockOrderResponse()
			{
				CreatedDate = DateTime.Now,
				SupplierName = ad.AdvSupplierCompany,
			};
			// The list page is set up before the date is known. StockOrderDate is filled in only
			// when the command runs.
			pg.InitOrder(items, saveOrder, false, false, false, false, null ,vm.AdOrder);

            RunWhenDateAvailable = new Command( async obj => {
                try
                {
                    // CurrentDate here is the value that DateCallback has just parsed.
                    saveOrder.StockOrderDate = CurrentDate;
                    await Routing.NavPage.PushAsync( pg );
                }
                catch(Exception)
                { }
            });

            RequestCurrentDate();
        }

        void OnClickAdImage( string url )
        {
            RunWhenDateAvailable = new Command( obj => {
                try
                {
                    Device.OpenUri(new Uri( url ));
                }
                catch(Exception)
                { }
            });

            RequestCurrentDate();
        }

        void OnRequestAddContact( string id )
        {
            int supplierId;
            // If the text does not parse, supplierId stays 0, and AddSupplier receives 0.
            int.TryParse(id, out supplierId);

            RunWhenDateAvailable = new Command( async obj => {
                try
                {
                    var page = new AddSupplier( supplierId );
                    await Routing.NavPage.PushAsync( page );
                }
                catch(Exception)
                { }
            });

            RequestCurrentDate();
        }

        /// <summary>
        /// The default of -1 means no supplier. Because the check is greater than zero, 0 also
        /// takes the plain order path.
        /// </summary>
        async Task NavigateToStockOrder( int supplierId = -1 )
        {
            RunWhenDateAvailable = new Command( async obj => {
                try
                {
                    var page = new StockOrderAdd();
                    page.IsWhiteBoardOrder = true;
                    page.Date = CurrentDate;

                    if( supplierId > 0 )
                    {
                        // A non-empty warning string means the order page was not opened, so it is
                        // shown as a toast instead.
                        var warning = await page.GoToOrderPage( WhiteboardSupplierId:supplierId );
                        if( ! string.IsNullOrEmpty( warning ) )
                        {
                            Toaster.Toast( warning, ToastType.Warning );
                            return;
                        }
                    }
                    else
                    {
                        // This path pushes through this page's own Navigation, while the other
                        // handlers use Routing.NavPage.
                        await this.Navigation.PushAsync(page, true);
                    }
                }
                catch(Exception)
                { }
            });

            RequestCurrentDate();
        }

        void NativeAlert( string obj )
        {
            // The alert is not awaited, so the page's call returns before the user closes it.
            base.DisplayAlert( "Alert", obj, "Okay" );
        }

        void ShowAlertMessageBox( string msg )
        {
            ShouldRefresh = true;
            // The task is started without waiting for it. The page hears back only through
            // ConfirmLastAction after the alert closes.
            ShowAlertMessageBoxAsync( msg );
        }

        async Task ShowAlertMessageBoxAsync( string msg )
        {
            await base.DisplayAlert( "Warning", msg, "Okay" );
            // A plain alert always reports false to the page.
            ConfirmLastAction();
        }

        void ShowConfirmMsgBox( object msg )
        {
            ShouldRefresh = true;
            // Anything other than a string becomes a null message.
            var str = msg as string;
            ShowConfirmMessageBoxAsync( str );
        }

        async Task ShowConfirmMessageBoxAsync( string msg )
        {
            bool confirmation = await base.DisplayAlert( "Confirmation", msg, "Yes", "No" );
            // Yes sends true and No sends false.
            ConfirmLastAction( confirmation );
        }

        void CSDebug( string obj )
        {
            Toaster.Log( ">" + obj , "CSDebug");
        }

        void ConfirmLastAction( bool status = false )
        {
            // bool.ToString gives "True" or "False", and lowering it gives the JavaScript literal
            // true or false.
            var js = string.Format(@"window.confirmLastAction({0});", status.ToString().ToLower());
            Toaster.Log("Sending: " + js);
            internetContent.InjectJavascriptAsync( js );
        }

        public void UpdateDate( DateTime date )
        {
            // The date goes into the script as a quoted yyyy-MM-dd string literal.
            var js = string.Format(@"window.reloadWhiteboard('{0}');", date.ToString( "yyyy-MM-dd", CultureInfo.InvariantCulture ) );
            InjectJS(js);
        }

        internal void InjectJS( string js )
        {
            if(internetContent != null)
            {
                // The injection is queued on the main thread, so the caller returns before the
                // script runs.
                Device.BeginInvokeOnMainThread(() => {
                    try
                    {
                        // Doubled braces become literal braces, so "x=1" becomes "try { x=1 }
                        // catch(err) { csDebug('jsExc' + err); }". Script errors come back through
                        // csDebug.
                        string wrappedJs = string.Format("try {{ {0} }} catch(err) {{ csDebug('jsExc' + err); }}", js);
                        Toaster.Log("Sending js: " + wrappedJs);
                        internetContent.InjectJavascriptAsync( wrappedJs );
                    }
                    catch( Exception ex )
                    {
                        Toaster.Log(js, ex.Message);
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            PopupController.ShowIndicator( true );
            // The date is pushed before any reload, into whatever page is currently loaded.
            SendDate();

            try
            {
                // OnDisappearing sets Source to null, so coming back always takes this branch. The
                // Contains check is case-sensitive.
                if( internetContent.Source == null || !internetContent.Source.Contains( "Getwhiteboard" ))
                {
                    // OnDisappearing cleared the page and took off its load handler; both come back.
                    internetContent.OnContentLoaded += PageLoaded;
                    Source = string.Format(WebEndpoint.WhiteboardURL, Device.Idiom, CurrentDate.ToString( @"yyyy-MM-dd", CultureInfo.InvariantCulture ), LocalData.Token);
                    internetContent.Source = Source;
                }
            }
            catch( Exception ) { }
        }

        /// <summary>
        /// Set to true by the stock request and the message box handlers.
        /// </summary>
        public bool ShouldRefresh {get; set;}

        void PageLoaded( object sender, EventArgs e )
        {
            PopupController.ShowIndicator( false );
        }

        protected override void OnDisappearing()
        {
            // Unloading the page here is what makes OnAppearing rebuild the address from
            // CurrentDate.
            internetContent.Source = null;
            internetContent.OnContentLoaded -= PageLoaded;
        }
    }
}
