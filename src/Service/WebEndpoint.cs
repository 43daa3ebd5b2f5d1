/*
 * Builds the URLs the app calls on its web backend. Base, DashboardURL and WhiteboardURL are
 * properties that pick a scheme, subdomain and host from App.Protocol, App.AppCode and App.Staging
 * on every read, unless the BRANETRO_SERVER setting replaces them. Every other endpoint is a
 * static field concatenated from Base, or from a group prefix built from Base, during type
 * initialization. Those fields keep the values that held at that moment. Field initializers run in
 * textual order, so each group prefix is declared above the endpoints that use it.
 */
using System.Collections.Generic;
using System.Net.Http;
using Acr.UserDialogs;
using BraneTro.Models.ORM;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;
using XLabs.Ioc;
using XLabs.Platform.Device;

namespace BraneTro.Service
{
    #region WEB ENDPOINT
    /// <summary>
    /// List of endpoints for website
    /// </summary>
    public class WebEndpoint
    {
        /// <summary>
        /// The BRANETRO_SERVER setting (e.g. http://127.0.0.1:5080), when given, is the scheme, host
        /// and port of Base, DashboardURL, WhiteboardURL and Server, whatever the brand.
        /// </summary>
        static readonly string ServerSetting = System.Environment.GetEnvironmentVariable("BRANETRO_SERVER")?.TrimEnd('/');

        /// <summary>
        /// Returns the scheme prefix including the "://" separator. Any App.Protocol value other
        /// than the two handled leaves it empty, so URLs built from it have no scheme.
        /// </summary>
        public static string Protocol
        {
            get
            {
                string _protocol = "";
                switch (App.Protocol)
                {
                    case BraneTro.Service.Protocol.SECURE:
                        _protocol = "https://";
                        break;
                    case BraneTro.Service.Protocol.INSECURE:
                        _protocol = "http://";
                        break;
                }
                return _protocol;
            }
        }
		/// <summary>
		/// Initialized after ServerSetting because it is declared later. When the setting is
		/// absent, the fixed default host is used regardless of app code or staging.
		/// </summary>
		public static string Server = ServerSetting ?? "https://web.kitchenledger.example";
        

        /// <summary>
        /// Read on every access, so it follows App.AppCode, App.Staging and App.Protocol as they
        /// are at the time of the call. For example, AppCodes.LORRIRIA with Staging.PRODUCTION and
        /// a secure protocol gives the https scheme, the "api." subdomain and the brand domain
        /// ending in /api.
        /// </summary>
        public static string Base
        {
            get {
                // The setting replaces the whole choice below; only the /api path is appended.
                if (ServerSetting != null)
                    return ServerSetting + "/api";
                // An AppCode with no case here returns this empty string.
                string _baseURL = "";
                string _subdomain = "";
                string _domain = "";
                switch (App.AppCode)
                {
                    case AppCodes.LORRIRIA:
                        // A Staging with no case leaves subdomain and domain empty, so the result
                        // is just the scheme prefix.
                        switch (App.Staging)
                        {
                            case Staging.PRODUCTION:
                                _subdomain = "api.";
                                _domain = "kitchenledger.example/api";
                                break;
                            case Staging.LOCALDEVEL:
                                // Local stagings use no subdomain; the domain value carries host,
                                // port and the /api path together.
                                _subdomain = "";
                                _domain = "192.168.0.10:8080/api";
                                break;
                            case Staging.LOCALRELEASE:
                                _subdomain = "";
                                _domain = "192.168.0.10:9080/api";
                                break;
                            // Staging.AIR differs from production only in the subdomain.
                            case Staging.AIR:
                                _subdomain = "airapi.";
                                _domain = "kitchenledger.example/api";
                                break;
                        }
                        _baseURL = $"{Protocol}{_subdomain}{_domain}";
                        break;
                    case AppCodes.IR:
                        switch (App.Staging)
                        {
                            case Staging.PRODUCTION:
                                _subdomain = "api.";
                                _domain = "billshredder.example/api";
                                break;
                            case Staging.LOCALDEVEL:
                                _subdomain = "";
                                _domain = "192.168.0.12:8080/api";
                                break;
                            case Staging.LOCALRELEASE:
                                _subdomain = "";
                                _domain = "192.168.0.12:9080/api";
                                break;
                            // For IR, the AIR staging maps to the "devel." subdomain, not an
                            // "air"-prefixed one.
                            case Staging.AIR:
                                _subdomain = "devel.";
                                _domain = "billshredder.example/api";
                                break;
                        }
                        _baseURL = $"{Protocol}{_subdomain}{_domain}";
                        break;
                }
                return _baseURL;
            }
        }

        /// <summary>
        /// Static fields like this one are computed once from Base when the type is first
        /// initialized. Changing App.Staging or App.AppCode afterwards does not change them, unlike
        /// DashboardURL and WhiteboardURL.
        /// </summary>
        public static string Login = Base + "/Account/Login";
        public static string DashboardLogin = Base + "/Account/DashboardLogin";
        /// <summary>
        /// Recomputed on each read from the same three App values as Base. The URL ends in
        /// "?token=", so the caller appends the token: with a token T, the final URL is this value
        /// followed by T.
        /// </summary>
        public static string DashboardURL
        {
            get {
                // The override keeps the dashboard path but drops any brand subdomain.
                if (ServerSetting != null)
                    return ServerSetting + "/Dashboard/GetDashboard?token=";
                string _dashboardURL = "";
                string _subdomain = "";
                string _domain = "";
                switch (App.AppCode)
                {
                    case AppCodes.LORRIRIA:
                        switch (App.Staging)
                        {
                            case Staging.PRODUCTION:
                                // Dashboard addresses use "web." in production and "air." for AIR
                                // here, not the "api." subdomains used by Base.
                                _subdomain = "web.";
                                _domain = "kitchenledger.example/Dashboard/GetDashboard?token=";
                                break;
                            case Staging.LOCALDEVEL:
                                _subdomain = "";
                                _domain = "192.168.0.12:8001/Dashboard/GetDashboard?token=";
                                break;
                            case Staging.LOCALRELEASE:
                                _subdomain = "";
                                _domain = "192.168.0.12:9001/Dashboard/GetDashboard?token=";
                                break;
                            case Staging.AIR:
                                _subdomain = "air.";
                                _domain = "kitchenledger.example/Dashboard/GetDashboard?token=";
                                break;
                        }
                        _dashboardURL = $"{Protocol}{_subdomain}{_domain}";
                        break;
                    case AppCodes.IR:
                        switch (App.Staging)
                        {
                            case Staging.PRODUCTION:
                                _subdomain = "web.";
                                _domain = "billshredder.example/Dashboard/GetDashboard?token=";
                                break;
                            // Both brands share the same local host and ports for the dashboard,
                            // so local stagings do not tell the brands apart.
                            case Staging.LOCALDEVEL:
                                _subdomain = "";
                                _domain = "192.168.0.12:8001/Dashboard/GetDashboard?token=";
                                break;
                            case Staging.LOCALRELEASE:
                                _subdomain = "";
                                _domain = "192.168.0.12:9001/Dashboard/GetDashboard?token=";
                                break;
                            case Staging.AIR:
                                _subdomain = "devel.";
                                _domain = "billshredder.example/Dashboard/GetDashboard?token=";
                                break;
                        }
                        _dashboardURL = $"{Protocol}{_subdomain}{_domain}";
                        break;
                }
                return _dashboardURL;
            }
        }
        public static string GetRegistrationInfo = Base + "/Setting/GetRegistrationInfo";
        public static string GetFeaturesForCurrentUser = Base + "/Account/GetFeaturesForCurrentUser";

        /// <summary>
        /// A composite-format template with three placeholders, {0}, {1} and {2}, for the query
        /// parameters ctbagent, date and token, in that order. For example,
        /// string.Format(WhiteboardURL, agent, date, token). Like DashboardURL, it is rebuilt on
        /// every read.
        /// </summary>
        public static string WhiteboardURL
        {
            get
            {
                // With the override, the template keeps its path and placeholders; only the
                // scheme, host and port change.
                if (ServerSetting != null)
                    return ServerSetting + "/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                string _wbURL = "";
                string _subdomain = "";
                string _domain = "";
                switch (App.AppCode)
                {
                    case AppCodes.LORRIRIA:
                        switch (App.Staging)
                        {
                            case Staging.PRODUCTION:
                                _subdomain = "web.";
                                _domain = "kitchenledger.example/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                            case Staging.LOCALDEVEL:
                                _subdomain = "";
                                _domain = "192.168.0.12:8001/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                            case Staging.LOCALRELEASE:
                                _subdomain = "";
                                _domain = "192.168.0.12:9001/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                            case Staging.AIR:
                                _subdomain = "air.";
                                _domain = "kitchenledger.example/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                        }
                        _wbURL = $"{Protocol}{_subdomain}{_domain}";
                        break;
                    case AppCodes.IR:
                        switch (App.Staging)
                        {
                            case Staging.PRODUCTION:
                                // For IR in production, the whiteboard uses the "api." subdomain,
                                // while the IR dashboard uses "web.".
                                _subdomain = "api.";
                                _domain = "billshredder.example/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                            case Staging.LOCALDEVEL:
                                _subdomain = "";
                                _domain = "192.168.0.12:8001/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                            case Staging.LOCALRELEASE:
                                _subdomain = "";
                                _domain = "192.168.0.12:9001/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                            case Staging.AIR:
                                _subdomain = "devel.";
                                _domain = "billshredder.example/stockorder/Getwhiteboard/?ctbagent={0}&date={1}&token={2}";
                                break;
                        }
                        _wbURL = $"{Protocol}{_subdomain}{_domain}";
                        break;
                }
                return _wbURL;
            }
        }

        #region STOCK ORDER
        /// <summary>
        /// Group prefixes are protected, so derived classes can build further endpoints from them.
        /// Each must be declared above its endpoints: a static field read before its initializer
        /// runs is still null, and concatenation would then yield only the path suffix, such as
        /// "/SearchStockOrders".
        /// </summary>
        protected static string StockOrder = Base + "/StockOrder";
        /// <summary>
        /// With Base equal to B, this resolves to B + "/StockOrder/SearchStockOrders"; every
        /// endpoint below follows the same prefix-plus-action pattern.
        /// </summary>
        public static string StockOrderList = StockOrder + "/SearchStockOrders";
        public static string StockOrderDetail = StockOrder + "/GetStockOrderDetailByStockOrderId";
        public static string StockOrderDelete = StockOrder + "/DeleteStockOrders";
        public static string StockOrderSave = StockOrder + "/SaveStockOrder";
        public static string StockReceiveList = StockOrder + "/SearchReceivingStockOrders";
        public static string StockOrderTemplate = StockOrder + "/SearchStockOrderTemplates";
        public static string StockOrderToLinkWithPDF = StockOrder + "/IRSearchStockOrders";
        public static string StockOrderSendRequisition = StockOrder + "/SendRequisitionOrder";
        public static string StockOrderGetRealStockSupplierId = StockOrder + "/GetRequisitionStockSupplierIDsFromActualData";
        public static string StockOrderParLevel = StockOrder + "/GetStockOrderBaseOnParLevelAndStocktakeCount";
        public static string StockOrderDetailDelete = StockOrder + "/DeleteStockOrderDetails";
        public static string HideStockOrderInInvoice = StockOrder + "/HideSuggestionStockOrdersInInvoice";
        /// <summary>
        /// Despite Whiteboard in its name, this path hangs off the StockOrder prefix from Base and
        /// shares nothing with WhiteboardURL.
        /// </summary>
        public static string AddNewStockItemToWhiteboardOrder = StockOrder + "/AddNewStockItemToWhiteboardOrder";
        public static string UpdateMultiSupplierOrderStatus = StockOrder + "/UpdateMultiSupplierOrderStatus";
        public static string SendAdvertisementOrder = StockOrder + "/AddNewStockOrderFromLORRIRIAAds";
        public static string SendAdvertisementMessage = StockOrder + "/AddContactFromLORRIRIAAds";
        public static string DoesSupplierAcceptDeliveryOnDate = StockOrder + "/DoesSupplierAcceptDeliveryOnDate";
        #endregion
        #region STOCK TAKE
        /// <summary>
        /// The prefix and SearchStockTakes spell StockTake, while the other actions here spell
        /// Stocktake with a lower-case t; each URL is sent with its casing as written.
        /// </summary>
        protected static string StockTake = Base + "/StockTake";
        public static string StockTakeList = StockTake + "/SearchStockTakes";
        public static string StockTakeDelete = StockTake + "/DeleteStocktakes";
        public static string StockTakeDetail = StockTake + "/GetStocktakeDetailByStocktakeId";
        public static string StockTakeSave = StockTake + "/SaveStocktake";
        public static string StockTakeCheckAvailableDate = StockTake + "/CheckStocktakeDateAvailable";
        public static string StockTakeGetTotalValues = StockTake + "/GetSumOfStocktakeValue";
        #endregion
        #region STOCK TAKE TEMPLATE
        /// <summary>
        /// The template group builds from Base + "/StocktakeTemplate". StockTakeSaveByTemplate
        /// belongs to this prefix even though its name starts like the StockTake group.
        /// </summary>
        protected static string StocktakeTemplate = Base + "/StocktakeTemplate";
        public static string StocktakeTemplateSearch = StocktakeTemplate + "/SearchStocktakeTemplates";
        public static string StocktakeTemplateCategory = StocktakeTemplate + "/GetStockCategoriesByStocktakeTemplate";
        public static string StockTakeSaveByTemplate = StocktakeTemplate + "/SaveStocktakeTemplateCount";
        #endregion

        #region STOCK / INGREDIENTS
        /// <summary>
        /// Prefix Base + "/Stock"; all five endpoints below share it, so editing this initializer
        /// moves all of them at once.
        /// </summary>
        protected static string Stock = Base + "/Stock";
        public static string StockBySupplier = Stock + "/GetStockBySupplier";
        public static string StockByCategory = Stock + "/GetStockByCategory";
        public static string GetStockSuppliersFromRecipeIds = Stock + "/GetStockSuppliersFromRecipeIds";
        public static string SearchStocks = Stock + "/SearchStocks";
        public static string AddBarcode = Stock + "/AddBarcode";

        #endregion
        #region CATEGORY
        protected static string StockCategory = Base + "/StockCategory";
        public static string StockCategoryGetAll = StockCategory + "/GetAllStockCategories";
        #endregion

        #region SUPPLIER
        /// <summary>
        /// SupplierGetById resolves to Base + "/Supplier/GetSupplierById"; no id is embedded in the
        /// string.
        /// </summary>
        protected static string Supplier = Base + "/Supplier";
        public static string SupplierGetAll = Supplier + "/GetAllSuppliers";
        public static string SupplierGetById = Supplier + "/GetSupplierById";
        #endregion

        #region PROFORMAINVOICE
        /// <summary>
        /// Proforma invoice endpoints under Base + "/ProformaInvoice". Field names and path actions
        /// often differ; for example, ProformaInvoicePDF requests
        /// GetStockProformaInvoiceMetaDataByProformaInvoiceId. Match server routes by path, not by
        /// field name.
        /// </summary>
        protected static string ProformaInvoice = Base + "/ProformaInvoice";
        public static string ProformaInvoiceUnprocessed = ProformaInvoice + "/GetUnprocessedProformaInvoicesByStockOrderId";
        public static string ProformaInvoiceDetail = ProformaInvoice + "/GetProformaInvoiceDetailsByProformaInvoiceId";
        public static string ProformaInvoiceMeta = ProformaInvoice + "/GetProformaInvoiceMetaDataByProformaInvoiceId";
        public static string ProformaInvoiceSave = ProformaInvoice + "/SaveProformaInvoiceFromRealInvoiceData";
        public static string ProformaInvoiceCompare = ProformaInvoice + "/GetComparisionDataBetweenProformaInvoiceAndOrder";
        public static string ProformaInvoiceTransfer = ProformaInvoice + "/TransferProformaInvoiceToInvoiceBox";
        public static string ProformaInvoicePDF = ProformaInvoice + "/GetStockProformaInvoiceMetaDataByProformaInvoiceId";
        public static string ProformaInvoiceLinkPDFToOrder = ProformaInvoice + "/LinkProformaInvoiceToOrder";
        /// <summary>
        /// Requests a stock order by proforma invoice, yet sits in this group rather than the
        /// StockOrder one.
        /// </summary>
        public static string ProformaInvoiceGetDummyOrder = ProformaInvoice + "/GetStockOrderByProformaInvoiceById";
        public static string LinkProformaInvoiceToSupplier = ProformaInvoice + "/LinkProformaInvoiceToCorrectSupplier";
        public static string CreatePrormaInvoiceFromReceipt = ProformaInvoice + "/CreatePrormaInvoiceFromReceipt";
        public static string RequestForEntryData = ProformaInvoice + "/RequestForEntryData";
        #endregion

        #region INVOICE
        /// <summary>
        /// Invoice endpoints under Base + "/Invoice"; UploadReceipt and SaveInvoice are plain
        /// actions with no query part.
        /// </summary>
        protected static string Invoice = Base + "/Invoice";
        public static string InvoiceDetailFromProforma = Invoice + "/GetInvoiceDetailFromProformaInvoice";
        public static string SearchInvoices = Invoice + "/SearchInvoices";
        public static string UploadReceipt = Invoice + "/UploadReceipt";
        public static string SaveInvoice = Invoice + "/SaveInvoice";
        #endregion

        #region CONTACT
        /// <summary>
        /// Contact endpoints; for example, UpdateContact resolves to Base +
        /// "/Contact/UpdateSupplierContacts".
        /// </summary>
        protected static string Contact = Base + "/Contact";
        public static string ContactsBySupplier = Contact + "/SearchContactsBySupplierId";
        public static string AllContacts = Contact + "/GetAllContactsForCurrentOutlet";
        public static string UpdateContact = Contact + "/UpdateSupplierContacts";
        #endregion

        #region MAILBOX
        /// <summary>
        /// Only one mailbox action is defined.
        /// </summary>
        protected static string Mailbox = Base + "/Mailbox";
        public static string SendEmailReport = Mailbox + "/SendReportEmail";
        #endregion

        #region OUTLET HIERARCHY
        /// <summary>
        /// The OutletHierarchy prefix is held in a field named Outlet, so OutletSwitch resolves to
        /// Base + "/OutletHierarchy/ChangeOutletIdInSession".
        /// </summary>
        protected static string Outlet = Base + "/OutletHierarchy";
        public static string OutletGetAll = Outlet + "/GetOutletsHierarchyData";
        public static string OutletSwitch = Outlet + "/ChangeOutletIdInSession";
        public static string OutletGetCurrent = Outlet + "/WhereIAm";
        public static string AllocateSelectedStocksOfSupplierToMultipleOutlets = Outlet + "/AllocateSelectedStocksOfSupplierToMultipleOutlets";
        #endregion

        #region Recipe Folder
        /// <summary>
        /// A recipe folder group with a single action, Base +
        /// "/RecipeFolder/GetTreeItemsUnderRecipeFolder".
        /// </summary>
        protected static string RecipeFolder = Base + "/RecipeFolder";
        public static string RecipeFolderGet = RecipeFolder + "/GetTreeItemsUnderRecipeFolder";
        #endregion

        #region Recipe Book
        /// <summary>
        /// Recipe book endpoints under Base + "/RecipeBook". Stock ingredients and
        /// recipe-as-ingredient entries have separate add, remove and update actions, for example
        /// RecipeAddStocks versus RecipeAddRecipes.
        /// </summary>
        protected static string RecipeBook = Base + "/RecipeBook";
        public static string RecipeDetail = RecipeBook + "/GetRecipeByRecipeId";
        public static string RecipeIngredient = RecipeBook + "/GetRecipeDetailByRecipeId";
        public static string RecipeIngredientFromRecipe = RecipeBook + "/GetIngredientFromExistingRecipesByRecipeId";
        public static string RecipeRemoveStocks = RecipeBook + "/DeleteIngredientsFromStock";
        public static string RecipeRemoveRecipes = RecipeBook + "/DeleteRecipeAsIngredientFromRecipe";
        public static string RecipeAddStocks = RecipeBook + "/AddStockToRecipe";
        public static string RecipeAddRecipes = RecipeBook + "/AddRecipeAsIngredientToRecipe";
        public static string RecipeUpdateStocks = RecipeBook + "/SaveRecipeDetails";
        public static string RecipeUpdateRecipes = RecipeBook + "/SaveRecipeAsIngredients";        
        public static string RecipeSaveDetails = RecipeBook + "/SaveRecipe";
        #endregion

        #region Media Manager
        /// <summary>
        /// MediaManagerGet resolves to Base + "/MediaManager/GetMediaByMediaId".
        /// </summary>
        protected static string MediaManager = Base + "/MediaManager";
        public static string MediaManagerGet = MediaManager + "/GetMediaByMediaId";
        #endregion

        #region MEASUREMENT
        /// <summary>
        /// The field is named Measurement, but its path segment is "/UOM", so MeasurementGetAll is
        /// Base + "/UOM/GetAllUOMs".
        /// </summary>
        protected static string Measurement = Base + "/UOM";
        public static string MeasurementGetAll = Measurement + "/GetAllUOMs";
        public static string MeasurementGetAllConversions = Measurement + "/GetAllMeasurementConversions";
        public static string GetAllDistinctSupplierMeasurements = Measurement + "/GetAllDistinctSupplierMeasurements";
        #endregion

        #region WASTAGE
        /// <summary>
        /// Wastage endpoints live under the "/WastageRecord" segment, not "/Wastage".
        /// </summary>
        protected static string Wastage = Base + "/WastageRecord";
        public static string WastageGetAll = Wastage + "/SearchWastageRecords";
        public static string WastageGetById = Wastage + "/GetWastageRecordDetailByWastageRecordId";
        public static string WastageSave = Wastage + "/SaveWastageRecords";
        #endregion

        #region ADVERTISEMENT
        /// <summary>
        /// Unlike the other group roots, this one is public and is itself the endpoint, with no
        /// action path appended here.
        /// </summary>
        public static string Advertisement = Base + "/APIAdvertisement";
        #endregion

        #region STOCK PENDING
        /// <summary>
        /// StockPending is public, unlike the other group prefixes, and the six actions below are
        /// built from it.
        /// </summary>
        public static string StockPending = Base + "/StockPending";
        public static string CheckForNewItems = StockPending + "/CheckIfTheProformaInvoiceHaveNewStockItems";
        public static string SearchStockPendingRequest = StockPending + "/SearchStockPendingRequest";
        public static string DeleteTheNewStockItem = StockPending + "/DeleteTheNewStockItem";
        public static string AddTheNewStockItem = StockPending + "/AddTheNewStockItem";
        public static string LinkNewStockItemToExistingStockItem = StockPending + "/LinkNewStockItemToExistingStockItem";
        public static string EditTheNewStockItem = StockPending + "/EditTheNewStockItem";
        #endregion
    }
    #endregion
}
