/*
 * Shows a local HTML page in a web view that lists outlets, and lets the user pick outlets to
 * allocate the given stock to. When the page first finishes loading, two JavaScript callbacks are
 * registered and each outlet is pushed into the page through injected script, followed by a reload
 * call. Pressing Allocate asks the page for the chosen ids. These arrive in SendIds, which stores
 * them on the request, sends it to the repository and then dismisses the popup. Cancel only
 * dismisses.
 */
using System;
using System.Collections.Generic;
using BraneTro.Models;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xam.Plugin.WebView.Abstractions;


using static BraneTro.StockPendingRepository;
using System.Linq;
using BraneTro.Models.Response;
using BraneTro.Repositories;

namespace BraneTro
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class AllocateStockToOutletPopup : ContentView
	{

        private FormsWebView internetContent;
		private Button SaveButton;
		private Button CancelButton;
		private AbsoluteLayout TheLayout;
	    private AllocateStocksToOutletsWrapper Request;
	    private Action Dismiss;


	    /// <summary>
	    /// Guards RegisterCallbacks so that callbacks and outlet data are added on the first
	    /// completed navigation only; later navigations would otherwise register the callbacks
	    /// again and inject every outlet a second time.
	    /// </summary>
	    private bool firstRun = true;
        
        public AllocateStockToOutletPopup(AllocateStocksToOutletsWrapper request, Action dismiss)
        {
            Request = request;
            Dismiss = dismiss;
            
            // The bottom margin of 40 leaves a strip below the page where the buttons sit.
            internetContent = new FormsWebView
            {
                ContentType = Xam.Plugin.WebView.Abstractions.Enumerations.WebViewContentType.LocalFile,
                Source = "HTML/OutletAllocation/outlet.html",
                BackgroundColor = Color.White,
                Margin = new Thickness(4, 4,4,40),
            };
            
            SaveButton = new Button
            {
                Text = "Allocate",
                Margin = new Thickness(0, 4, 10, 4),
                FontSize = 20,
                BorderRadius = 7,
                BackgroundColor = Color.FromHex("#f1f1f2"),
                TextColor = Color.FromHex("#595859")
            };
            
            CancelButton = new Button
            {
                Text = "Cancel",
                Margin = new Thickness(0, 4, 120, 4),
                FontSize = 20,
                BorderRadius = 7,
                BackgroundColor = Color.FromHex("#f1f1f2"),
                TextColor = Color.FromHex("#595859")
            };
            
            TheLayout = new AbsoluteLayout
            {
                BackgroundColor=Color.FromHex("#404041")
            };
            
            // With PositionProportional, x and y of 1 anchor each button at the bottom-right
            // corner while width and height stay absolute; Cancel is 210 wide with a right margin
            // of 120, so it shows to the left of the 100-wide Save button.
            TheLayout.Children.Add(internetContent, new Rectangle(0,0,1,1), AbsoluteLayoutFlags.All);
            TheLayout.Children.Add(SaveButton, new Rectangle(1, 1, 100, 40), AbsoluteLayoutFlags.PositionProportional);
            TheLayout.Children.Add(CancelButton, new Rectangle(1, 1, 210, 40),AbsoluteLayoutFlags.PositionProportional );
            
            Content = TheLayout;

            InitializeComponent();

            SaveButton.Clicked += Save;
            CancelButton.Clicked += Cancel;
            
            RegisterEvents();
        }

	    private void Cancel(object sender, EventArgs e)
	    {
	        Dismiss.Invoke();
	    }

	    private void Save(object sender, EventArgs e)
	    {
            // Nothing is saved here directly; the ids come back asynchronously through the sendIds
            // callback handled by SendIds.
            InjectJS("requestIds();");
	    }

	    

		private void RegisterEvents()
		{
			// Setup waits for navigation to complete because injected script and callbacks need
			// the page to be loaded.
			internetContent.OnNavigationCompleted += RegisterCallbacks;
		}

		private void RegisterCallbacks(object sender, string e)
		{
			if (!firstRun)
			{
				return;
			}

			internetContent.AddLocalCallback("csDebug", CSDebug);
			internetContent.AddLocalCallback("sendIds", SendIds);
			
			AddData();
			
			firstRun = false;
		}

	    private async void SendIds(string obj)
	    {
	        // The page sends a JSON array of integers, for example "[3,7]", which becomes a list
	        // holding 3 and 7.
	        List<int> ids = JsonConvert.DeserializeObject<List<int>>(obj);
	        Request.outletIds = ids;
	        Toaster.Log("Allocating stock id: " + Request.stockSupplierIds[0] +  "To outlets" + obj);
	        await StockPendingRepository.AllocateStocksToOutletsWrapper(Request);
	        // Dismissal happens only after the allocation call has finished.
	        Dismiss.Invoke();
	        Toaster.Log(ids);
	    }

        public async void AddData()
	    {
            List<OutletResponse> outlets = await OutletRepository.GetOutlets();
            foreach (OutletResponse outlet in outlets)
            {
                // Numeric fields go in bare, while text fields are escaped and single-quoted, so a
                // name like O'Brien becomes 'O\'Brien'; a null text field formats as an empty
                // string.
                InjectJS(string.Format("addData({0},'{1}','{2}','{3}','{4}', {5} );",outlet.OutletId,EscapeJs(outlet.UniqueId), EscapeJs(outlet.DisplayOutletName), EscapeJs(outlet.OutletName), EscapeJs(outlet.ParentOutletName), outlet.OutletLevel));
            }
            
            InjectJS("reload();");
	    }

	    //Escapes a value for use inside a single-quoted javascript string
	    private static string EscapeJs(object value)
	    {
	        if (value == null)
	        {
	            return null;
	        }

	        // Backslashes are doubled first so that the backslashes added by the later
	        // replacements are not doubled again.
	        return value.ToString()
	            .Replace("\\", "\\\\")
	            .Replace("'", "\\'")
	            .Replace("\r", "\\r")
	            .Replace("\n", "\\n");
	    }
	    

		//Call this to output javascript debug to the log
		private void CSDebug(string obj)
		{
			Toaster.Log(">" + obj);
		}

		//Helper to inject javascript to the webview
		internal void InjectJS(string js)
		{
			if (internetContent != null)
			{
				// Web view calls are marshalled to the main thread, so this method can be called
				// from any thread.
				Device.BeginInvokeOnMainThread(() =>
				{
					try
					{
						//It is useful to wrap any javascript injection in a try catch to debug errors
						var divertedJS =
							string.Format("try {{ {0} }} catch(err) {{ csDebug('jsExc' + err); }}",
							js);

						Toaster.Log("Sending js:D " + divertedJS);

						// This call is not awaited, so only exceptions thrown while starting it
						// reach the catch below.
						internetContent.InjectJavascriptAsync(divertedJS);
					}
					catch (Exception ex)
					{
						Toaster.Log(js + ex.Message);
					}
				});
			}
		}
	}
}
