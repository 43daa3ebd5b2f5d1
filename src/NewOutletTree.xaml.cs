/*
 * Hosts a local HTML outlet tree in a web view, with a popup overlay above it for the loading
 * indicator. The first time the page finishes navigating, two JavaScript-to-C# callbacks are
 * registered and outlets are loaded from the repository. Each outlet is pushed into the page as an
 * addData call, followed by reload and a switchOutlet for the current outlet. When the page calls
 * updateOutlet, the current outlet is switched through the repository, and csDebug calls are
 * logged. All script passes through InjectJS, which wraps it so JavaScript errors come back
 * through csDebug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xam.Plugin.WebView.Abstractions;

namespace BraneTro
{
    public partial class NewOutletTree : ContentPage
    {
        private FormsWebView internetContent;
        private Forms.LORRIRIANewPopup PopupController;
        /// <summary>
        /// Guards RegisterCallbacks so callbacks are added and data is loaded only on the first
        /// completed navigation.
        /// </summary>
        private bool firstRun = true;

        public NewOutletTree()
        {
            InitializeComponent();
            internetContent = new Xam.Plugin.WebView.Abstractions.FormsWebView
            {
                ContentType = Xam.Plugin.WebView.Abstractions.Enumerations.WebViewContentType.LocalFile,
                Source = "HTML/OutletTree/index.html"
            };
            PopupController = new Forms.LORRIRIANewPopup();
            TheLayout.Children.Add(internetContent, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Added after the web view so the popup sits on top, and both fill the whole layout
            // through proportional bounds.
            TheLayout.Children.Add(PopupController, new Rectangle(0, 0, 1, 1.0), AbsoluteLayoutFlags.All);
            RegisterEvents();
        }

        private void RegisterEvents()
        {
            this.internetContent.OnNavigationCompleted += RegisterCallbacks;
        }

        private void RegisterCallbacks(object sender, object e)
        {

            // Later navigations return here, so the callbacks are not added a second time and the
            // outlets are not pushed again.
            if (!firstRun)
                return;
            internetContent.AddLocalCallback("csDebug", CSDebug);
            internetContent.AddLocalCallback("updateOutlet", UpdateOutlet);
            AddData();
            firstRun = false;
        }

        public async void AddData()
        {
            PopupController.ShowIndicator(true);
            List<Models.Response.OutletResponse> outlets = await OutletRepository.GetOutlets();
            // An empty list shows a warning and skips all injection, but the indicator is still
            // hidden below.
            if (outlets.Count < 1)
            {
                Toaster.Toast("Could not load outlets", ToastType.Warning);
            }
            else
            {
                foreach (Models.Response.OutletResponse outlet in outlets)
                {
                    // The unique id and names go inside single-quoted JS strings, so they are escaped
                    // first. The id and level are numbers and are inserted as they are.
                    InjectJS(String.Format("addData({0},'{1}','{2}','{3}','{4}', {5} );", outlet.OutletId, EscapeJs(outlet.UniqueId), EscapeJs(outlet.DisplayOutletName), EscapeJs(outlet.OutletName), EscapeJs(outlet.ParentOutletName), outlet.OutletLevel));
                }
                // Runs only after every addData call, and the current outlet is selected after
                // that; when no id comes back, JavaScript null is passed.
                InjectJS("reload();");
                var oid = await OutletRepository.GetCurrentOutletId(true);
                InjectJS(String.Format("switchOutlet({0});", oid ?? "null"));
            }

            PopupController.ShowIndicator(false);
        }

        /// <summary>
        /// Backslashes are doubled first so the backslashes added before quotes are not doubled
        /// again, e.g. a\'b in C# becomes a\\\'b. A null value stays null, which String.Format
        /// writes as an empty string between the quotes.
        /// </summary>
        private static string EscapeJs(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        async private void UpdateOutlet(string obj)
        {
            int outletid = 0;
            Int32.TryParse(obj, out outletid);

            await OutletRepository.SwitchOutlet(obj);
        }

        private void CSDebug(string obj)
        {
            Toaster.Log(">" + obj, "CSDebug");
        }

        internal void InjectJS(string js)
        {
            if (internetContent != null)
            {
                // Injection touches the web view control, so it runs on the main thread; the call
                // is not awaited, and the catch only sees exceptions thrown synchronously.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        // Doubled braces are literal braces in String.Format, so reload(); becomes
                        // try { reload(); } catch(err) { csDebug('jsExc' + err); }.
                        string jsWrapped = string.Format("try {{ {0} }} catch(err) {{ csDebug('jsExc' + err); }}", js);
                        Toaster.Log("Sending js:D " + jsWrapped, "InjectJS");
                        internetContent.InjectJavascriptAsync(jsWrapped);
                    }
                    catch (Exception e)
                    {
                        Toaster.Log(js + e.Message, "InjectJS");
                    }
                });
            }
        }
    }
}
