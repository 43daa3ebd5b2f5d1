/*
 * Fetches stock categories and stock items from the web service for the stock screens, and adds
 * barcodes to stock suppliers. Most methods build a list of key/value request parameters and call
 * WebClient with two callbacks: a success callback that parses the response body, and a failure
 * callback that shows a toast. They then return whatever the success callback collected, so a
 * failed call leaves the list empty. The generic GetStocks parses items into whichever type the
 * caller picks, and GetStocksVM reads from OfflineStockRepository instead when the app runs
 * offline. Category responses are also stored in Caching under a per-template key.
 */
using BraneTro.Service.Storage;
using BraneTro;
using BraneTro.Models.Response;
using BraneTro.Service;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneTro.Repositories
{
    public static class StockRepository
    {
        /// <summary>
        /// Cache key used when no template is given; template requests use a key that ends in the
        /// template id instead.
        /// </summary>
        private const string CACHE_STOCK_CATEGORIES = "stock_categories";

        public async static Task<List<StockCategoryResponse>> GetCategories(int templateId = -1, bool isFromImportDatabase = false, bool ignoreCache = false)
        {
            var items = new List<StockCategoryResponse>();
            // Example: templateId 12 gives "stock_categories_template_id_12"; the default -1, or
            // 0, gives "stock_categories".
            var cachedKey = templateId > 0 ? $"stock_categories_template_id_{templateId}" : CACHE_STOCK_CATEGORIES;
            var dataKeys = new List<KeyValuePair>();

            var endpoint = "";
            if (templateId > 0)
            {
                // A positive templateId switches both the parameter and the endpoint to the
                // template-category request.
                dataKeys.Add(new KeyValuePair("stocktakeTemplateId", templateId.ToString()));
                endpoint = WebEndpoint.StocktakeTemplateCategory;
            }
            else
            {
                // isFromImportDatabase is only sent on the all-categories request, and
                // bool.ToString() sends it as "True" or "False".
                dataKeys.Add(new KeyValuePair("isFromImportDatabase", (isFromImportDatabase.ToString())));
                endpoint = WebEndpoint.StockCategoryGetAll;
            }

            await WebClient.PostQueryString(endpoint, dataKeys,
                async (responseBody) =>
                {
                    ConvertCategories(responseBody, ref items);
                    // The raw body, not the parsed list, is what gets cached, so anything reading
                    // this key must parse it the same way ConvertCategories does.
                    await Caching.Instance.Set(cachedKey, responseBody);
                },
                (response) => { Toaster.Toast(response.ReasonPhrase); }
                );
            return items;
        }

        /// <summary>
        /// Appends one category per child of the top-level "data" token, in response order, to the
        /// list the caller passed in.
        /// </summary>
        private static void ConvertCategories(string data, ref List<StockCategoryResponse> items)
        {
            var responseData = JObject.Parse(data);
            foreach (var value in responseData["data"].Children().ToList())
            {
                var category = JsonConvert.DeserializeObject<StockCategoryResponse>(value.ToString());
                items.Add(category);
            }
        }

        /// <summary>
        /// Shared by GetStocks and GetStocksVM, which get the same request and the same per-item
        /// parsing; T decides the shape each element of "data" is deserialized into. A supplierId
        /// of -2 leaves the supplierId parameter out entirely, while any other value, -1 included,
        /// is sent. The description is sent even when empty, and timeOut is handed on to
        /// WebClient.Get.
        /// </summary>
        private static async Task<List<T>> GetStocks<T>(int supplierId, bool includeRecipes, int start, int limit, string description = "", int timeOut = 15)
        {
            Toaster.Log("Method 3");
            Toaster.Log("get stocks repo 4");
            var dataKeys = new List<KeyValuePair>();
            dataKeys.Add(new KeyValuePair("start", start.ToString()));
            dataKeys.Add(new KeyValuePair("limit", limit.ToString()));
            if (supplierId != -2) dataKeys.Add(new KeyValuePair("supplierId", supplierId.ToString()));
            // Sent in lowercase here, unlike the bool.ToString() values that the other requests
            // send.
            dataKeys.Add(new KeyValuePair("isIncludeRecipes", includeRecipes ? "true" : "false"));
            dataKeys.Add(new KeyValuePair("description", description));

            // Filled by the success callback; it stays empty when the failure callback runs
            // instead.
            List<T> stocks = new List<T>();
            await WebClient.Get(WebEndpoint.StockBySupplier, dataKeys,
                (responseBody) => {
                    Toaster.Log("response received");
                    JObject responseData = JObject.Parse(responseBody);
                    foreach (var value in responseData["data"].Children().ToList())
                    {
                        var stock = JsonConvert.DeserializeObject<T>(value.ToString());
                        stocks.Add(stock);
                    }
                },
                (response) => {
                    Toaster.Toast(response.ReasonPhrase);
                },
                timeOut
                );
            Toaster.Log("get stocks repo 5");
            return stocks;
        }

        public async static Task<List<StockResponse>> GetStocks(int supplierId, bool includeRecipes, int start, int limit, string description = "", int timeOut = 15)
        {
            Toaster.Log("Method 1");
            return await GetStocks<StockResponse>(supplierId, includeRecipes, start, limit, description, timeOut);
        }
        /// <summary>
        /// Online, items are deserialized straight into list view models; offline, results are
        /// mapped through StockListItemViewModel.GetVM, and timeOut is not used.
        /// </summary>
        public async static Task<List<StockListItemViewModel>> GetStocksVM(int supplierId, bool includeRecipes, int start, int limit, string description = "", int timeOut = 15)
        {
            // Offline, the supplier's stock of the last full sync.
            if (InternetManager.RunOffline)
                return (await OfflineStockRepository.Instance.GetStocks(supplierId, includeRecipes, start, limit, description)).Select(StockListItemViewModel.GetVM).ToList();
            return await GetStocks<StockListItemViewModel>(supplierId, includeRecipes, start, limit, description, timeOut);
        }


        /// <summary>
        /// Sends the recipe ids, the requisition supplier and the requisition outlet as one JSON
        /// body, and returns the stock held by each wrapper element. The anonymous type's property
        /// names become the JSON keys exactly as written, so renaming them changes the request
        /// body.
        /// </summary>
        public async static Task<List<StockResponse>> GetStockResponsesFromRecipeIds(List<int> recipeIds , int requisitionSupplierId, int requisitionOutletId)
        {
            var item = new 
            {
                RecipeIds = recipeIds,
                RequistionSupplierId = requisitionSupplierId,
                RequistionOutletId = requisitionOutletId
            };
            List<StockResponse> stocks = new List<StockResponse>();
            await WebClient.PostJSON( WebEndpoint.GetStockSuppliersFromRecipeIds ,
                JsonConvert.SerializeObject(item),
                ( obj )=>
                {
                    var result =  JsonConvert.DeserializeObject<StockResponseWrapper>(obj);
                    // Each element of the wrapper's data list carries its stock in its own data
                    // member; this unwraps that one level and replaces the empty list.
                    stocks = result.data.Select((y) => y.data).ToList();
                },
                (obj)=>
                {
                    Toaster.Toast("Could not add recipe");
                }
                );

            return stocks;
        }

        /// <summary>
        /// Searches all stock with a fixed searchType of 2, paged by start and limit (22 items by
        /// default).
        /// </summary>
        public async static Task<List<SearchStockListItemViewModel>> SearchAllStocks(string keyword = "", int start = 0, int limit = 22,bool includeRecipes = false)
        {
            var apis = new List<KeyValuePair>();
            apis.Add(new KeyValuePair("start", start.ToString()));
            apis.Add(new KeyValuePair("limit", limit.ToString()));
            // A blank or whitespace keyword is left out of the request rather than sent empty.
            if (!string.IsNullOrWhiteSpace(keyword)) apis.Add(new KeyValuePair("keyword", keyword));
            apis.Add(new KeyValuePair("searchType", "2"));
            apis.Add(new KeyValuePair("isIncludeRecipeStockItems", includeRecipes.ToString()));
            List<SearchStockListItemViewModel> list = new List<SearchStockListItemViewModel>();
            await WebClient.Get(WebEndpoint.SearchStocks, apis,
                (obj) => {
					var stockResponse = JsonConvert.DeserializeObject<SearchStockResponse>(obj);
					// The response's data list replaces the empty list, so the caller gets exactly
					// the list the service returned.
					list = stockResponse.data;
					Toaster.Log("Search Success");
                },
                (obj) => {
                    Toaster.Toast("Could not load stocks");
                }
            );
            return list;
        }

		/// <summary>
		/// Links a barcode to a stock supplier within a stocktake through a GET request. The
		/// outcome is reported only as a toast, so callers get no result to act on.
		/// </summary>
		public async static Task AddBarcode(int stockSupplierId, string barcode, int stockTakeId)
		{
			var apis = new List<KeyValuePair>() {
				new KeyValuePair("stockSupplierId", stockSupplierId.ToString()),
				new KeyValuePair("barcode", barcode),
				new KeyValuePair("stockTakeId", stockTakeId.ToString())
				};

			await WebClient.Get(WebEndpoint.AddBarcode, apis,
				(obj) => {
					Toaster.Toast("Barcode added successfully", ToastType.Success);
				},
				(obj) => {
					Toaster.Toast("Could not add barcode", ToastType.Email);
				}
			);
		}
	}
}
