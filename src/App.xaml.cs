using System;
using System.Collections.Generic;
using BraneTro.Service.Interface;
using BraneTro;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using BraneTro.Views;
using System.Linq;
using BraneTro.ViewModels;
using XLabs.Ioc;
using BraneTro.Repositories;
using XLabs.Platform.Device;
using Com.OneSignal.Abstractions;
using Com.OneSignal;
using BraneTro.Service;
using WebClient = BraneTro.Service.WebClient;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using System.Threading.Tasks;
using Routing = BraneTro.Service.Routing;

namespace BraneTro
{
    public partial class App : Application
    {
        /// <summary>
        /// Selects the brand for themes, App Center keys and push notifications. A new value needs
        /// its own case in InitThemes and in the App Center switch. The build picks it with
        /// -p:Brand=LORRIRIA (or IR); DTP when none is given.
        /// </summary>
        public static readonly AppCodes AppCode =
#if BRAND_LORRIRIA
            AppCodes.LORRIRIA;
#elif BRAND_IR
            AppCodes.IR;
#else
            AppCodes.DTP;
#endif

        public static readonly Staging Staging = Staging.PRODUCTION;

        public static readonly Protocol Protocol = Protocol.SECURE;

        public static readonly bool NewFeaturesEnabled = true;

        public static List<string> Features = new List<string> { };

        public static bool outletLoaded = false;

        private MasterPage master;

        public static bool SingleOutlet { get; set; }

        public App(IDevice device, INetworkConnection networkConnection)
        {
            MainPage = new NavigationPage(new ContentPage())
            {
                BarTextColor = Color.White
            };

            // The resolver is set only once. A later App instance reuses the existing container
            // instead of replacing it.
            if (!Resolver.IsSet)
            {
                this.SetIoc(device, networkConnection);
            }

            SetViewFactory();
            Init();
        }

        public App()
        {
            MainPage = new ContentPage();

            if (!Resolver.IsSet)
            {
                Resolver.SetResolver(new SimpleContainer().GetResolver());
            }

            SetViewFactory();

            Init();
        }

        private async void Init()
        {
            // Init is async void, so the constructor returns before it finishes and its exceptions
            // never reach the caller. The placeholder MainPage set in the constructor is what
            // shows until then.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
            }
            // Runs before InitializeComponent and before the MasterPage exists, so anything
            // PreLoadData touches on the menu may not be built yet.
            await PreLoadData();

            InitializeComponent();

            BraneTro.Service.PageManager.Init();
            master = new MasterPage();

            // Must follow InitializeComponent, which loads the brand keys such as LoginImageLORRIRIA
            // and LogoDTP that this copies. It must run only once per App instance, because
            // Resources.Add throws if "Spinner" is already present.
            InitThemes();

            Toaster.Log("1");
            Toaster.Log("2");

            await Routing.Register(master, this);

            // Push notification handlers are wired only for the LORRIRIA brand. DTP and IR never
            // receive the invoice prompts below.
            if(AppCode == AppCodes.LORRIRIA)
            {
                //ONE SIGNAL
                OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                                 .HandleNotificationOpened(HandleNotificationOpened)
                                 .InFocusDisplaying(OSInFocusDisplayOption.Notification)
                                 .HandleNotificationReceived(HandleNotificationReceived)
                                 .EndInit();
            }

            // An AppCode with no case here leaves App Center unstarted, but the analytics calls
            // below still run.
            switch (AppCode)
            {
                case AppCodes.LORRIRIA:
                    AppCenter.Start("ios={Your LORRIRIA iOS App secret here};" +
                        "uwp={Your UWP App secret here};" +
                        "android={Your LORRIRIA Android App secret here};",
                        typeof(Analytics),typeof(Microsoft.AppCenter.Crashes.Crashes));
                    break;
                case AppCodes.DTP:
                    AppCenter.Start("ios={Your DTP iOS App secret here};" +
                        "uwp={Your UWP App secret here};" +
                        "android={Your DTP Android App secret here};",
                        typeof(Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
                    break;
                case AppCodes.IR:
                    AppCenter.Start("ios={Your IR iOS App secret here};" +
                        "uwp={Your UWP App secret here};" +
                        "android={Your IR Android App secret here};",
                        typeof(Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
                    break;
            }

            AppCenter.LogLevel = LogLevel.Verbose;
            await Analytics.SetEnabledAsync(true);
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "App", AppCode.ToString() },
                { "User", await LocalData.GetUsername() },
                { "Platform", global::Xamarin.Forms.Device.RuntimePlatform }
            };
            Analytics.TrackEvent("App Launched", properties);

            await AccountRepository.GetRegistrationInfo();
        }

        public static async Task PreLoadData()
        {
            // Without a stored token nothing loads. Features and SingleOutlet keep their current
            // values, which are empty and false on a first launch.
            if(await LocalData.GetToken() != null)
            {
                var requestParameters = new List<BraneTro.Service.KeyValuePair>();
                requestParameters.Add(new BraneTro.Service.KeyValuePair("", ""));
                await WebClient.Get(WebEndpoint.GetFeaturesForCurrentUser, requestParameters,
                responseBody =>
                {
                    Toaster.Log("Features Loaded");
                    Features = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(responseBody);
                    Routing._masterPage?.UpdateMenu();

                },
                response =>
                {
                    Toaster.Log("Features Not Loaded");
                    // A failed load clears the list rather than keeping a stale one from an
                    // earlier call.
                    Features = new List<string>();
                });

                await MeasurementManager.Init();
                await LocalData.GetCurrentOutletId();
                await LocalData.GetUserId();
                var outlets = await OutletRepository.GetOutlets();
                SingleOutlet = outlets.Count<2;

                // A menu update failure is only logged, so preloading still completes.
                try
                {
                  Routing._masterPage?.UpdateMenu();
                }
                catch (Exception ex)
                {
                    Toaster.Log(ex.StackTrace);
                }
            }
        }

        private void SetIoc(IDevice device, INetworkConnection networkConnection)
        {
            var container = new SimpleContainer();
            container.Register(t => device);
            container.Register<IToast, Toast>();
            container.Register(t => networkConnection);
            Resolver.SetResolver(container.GetResolver());
        }

        private void SetViewFactory()
        {
            ViewFactory.Register<Views.StockList, ViewModels.StockListViewModel>();
            ViewFactory.Register<Views.StockTakeAdd, ViewModels.StockTakeAddViewModel>();
            ViewFactory.Register<Views.StockTakeDetail, ViewModels.StockTakeDetailViewModel>();
            ViewFactory.Register<Views.StockTakeFilter, ViewModels.StockTakeFilterViewModel>();
            ViewFactory.Register<Views.StockOrderSend, ViewModels.StockOrderSendViewModel>();
            ViewFactory.Register<Views.StockReceiveDetail, ViewModels.StockReceiveDetailViewModel>();
            ViewFactory.Register<Views.StockReceiveDetailMeta, ViewModels.StockReceiveDetailMetaViewModel>();
            ViewFactory.Register<Views.StockReceiveComparing, ViewModels.StockReceiveComparingViewModel>();
            ViewFactory.Register<Views.LinkPDFInvoice, ViewModels.LinkPDFInvoiceViewModel>();
            ViewFactory.Register<Views.LinkPDFInvoiceToSupplier, ViewModels.LinkPDFInvoiceToSupplierViewModel>();
            ViewFactory.Register<Views.InvoicePDF, ViewModels.InvoicePDFViewModel>();
            ViewFactory.Register<Views.PurchaseInvoiceDetail, ViewModels.PurchaseInvoiceViewModel>();
            ViewFactory.Register<Views.RecipeCosting, ViewModels.RecipeCostingViewModel>();
            ViewFactory.Register<Views.RecipeIngredient, ViewModels.RecipeIngredientViewModel>();
            ViewFactory.Register<Views.RecipeDetail, ViewModels.RecipeDetailViewModel>();
            ViewFactory.Register<Views.RecipeBook, ViewModels.RecipeBookViewModel>();
            ViewFactory.Register<Views.WastageDetail, ViewModels.WastageDetailViewModel>();
            ViewFactory.Register<Views.Dashboard, XLabs.Forms.Mvvm.ViewModel>();
            ViewFactory.Register<Views.ReportError, BraneTro.ViewModels.ReportErrorViewModel>();
            ViewFactory.Register<WhiteboardPage, XLabs.Forms.Mvvm.ViewModel>();
            ViewFactory.Register<Views.UnallocatedItemsPage, UnallocatedItemsViewModel>();
        }

        private void InitThemes()
        {
            // On Android the frames sit under Icons/Loading/; elsewhere only the bare file name is
            // used. For example, DTP on Android gives "Icons/Loading/spinner0_DTP.png".
            string icons = global::Xamarin.Forms.Device.RuntimePlatform == "Android" ? "Icons/Loading/" : "";
            switch (AppCode)
            {
                case AppCodes.LORRIRIA: //LorriRia
                    Resources["LoginBackgroundImage"] = Resources["LoginImageLORRIRIA"];
                    Resources["LogoImage"] = Resources["LogoLORRIRIA"];
                    // The frame count differs by brand: LORRIRIA has 5, DTP has 6 and IR has 7.
                    Resources.Add("Spinner", new[] { icons + "spinner0.png", icons + "spinner1.png", icons + "spinner2.png", icons + "spinner3.png", icons + "spinner4.png" });
                    break;
                case AppCodes.DTP: //DTP
                    Resources["LoginBackgroundImage"] = Resources["LoginImageDTP"];
                    Resources["LogoImage"] = Resources["LogoDTP"];
                    Resources.Add("Spinner", new[] { icons + "spinner0_DTP.png", icons + "spinner1_DTP.png", icons + "spinner2_DTP.png", icons + "spinner3_DTP.png", icons + "spinner4_DTP.png", icons + "spinner5_DTP.png" });
                    break;
                case AppCodes.IR: //IR
                    Resources["LoginBackgroundImage"] = Resources["LoginImageIR"];
                    Resources["LogoImage"] = Resources["LogoIR"];
                    Resources.Add("Spinner", new[] { icons + "spinner0_IR.png", icons + "spinner1_IR.png", icons + "spinner2_IR.png", icons + "spinner3_IR.png", icons + "spinner4_IR.png", icons + "spinner5_IR.png", icons + "spinner6_IR.png" });

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// For a received notification, the user is asked before leaving the current page. Only an
        /// "action" of exactly "Invoices" is handled; any other action is ignored.
        /// </summary>
        static async void HandleNotificationReceived(OSNotification notification)
        {
            OSNotificationPayload payload = notification.payload;
            string message = payload.body;

            Dictionary<string, object> payloadData = payload.additionalData;
            if (payloadData != null)
            {
                if (payloadData.ContainsKey("action") && payloadData["action"].ToString() == "Invoices")
                {

                    if (payloadData.ContainsKey("invoiceNo"))
                    {
                        var invoiceNo = payloadData["invoiceNo"];
                        if(await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(message + "\n\n Would you like to view the invoice now?", "Invoice Received", "Yes", "No", null))
                        {
                            NavigateToInvoice(invoiceNo.ToString());
                        }
                    } else {
                        // If there is no invoice number, the invoice list opens without a prompt.
                        Routing.OpenPage(BraneTro.Models.UI.LORRIRIAPage.Invoice);
                    }
                }
            }
        }

        /// <summary>
        /// For an opened notification, the user has already tapped it, so navigation happens at
        /// once with no confirmation.
        /// </summary>
        static void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            if (result.notification.payload.additionalData != null)
            {

                if (result.notification.payload.additionalData.ContainsKey("action") && result.notification.payload.additionalData["action"].ToString() == "Invoices")
                {

                    if (result.notification.payload.additionalData.ContainsKey("invoiceNo"))
                    {
                        NavigateToInvoice(result.notification.payload.additionalData["invoiceNo"].ToString());
                    } else {
                      Routing.OpenPage(BraneTro.Models.UI.LORRIRIAPage.Invoice);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the invoice by number. If no single match is found, it falls back to the
        /// invoice list.
        /// </summary>
        static async void NavigateToInvoice(string invoiceNo)
        {
            var start = 0;
            // At most one result is requested, starting at offset 0. For example, keyword "INV-42"
            // sends start=0, limit=1, searchType=1.
            var limit = 1;
            int searchType = 1;

            PurchaseInvoiceViewModel invoice = null;
            var requestParameters = new List<KeyValuePair>();
            requestParameters.Add(new KeyValuePair("start", start.ToString()));
            requestParameters.Add(new KeyValuePair("limit", limit.ToString()));
            requestParameters.Add(new KeyValuePair("searchType", searchType.ToString()));
            requestParameters.Add(new KeyValuePair("keyword", invoiceNo));
            await WebClient.Get(WebEndpoint.SearchInvoices, requestParameters,
             responseBody =>
             {
                 // The response is expected to be an object with a "data" array. A missing key
                 // throws inside the callback.
                 var jsonList = Newtonsoft.Json.Linq.JObject.Parse(responseBody)["data"].Children().ToList();
                 foreach (var jsonStock in jsonList)
                 {
                     invoice = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseInvoiceViewModel>(jsonList[0].ToString());
                 }

             });

            // invoice stays null when the search returns no rows or the callback never runs.
            if (invoice != null)
            {
                Routing.OpenNavigationPage(new PurchaseInvoiceDetail(invoice));
            } else {
                Routing.OpenPage(BraneTro.Models.UI.LORRIRIAPage.Invoice);
            }
        }
    }
}
