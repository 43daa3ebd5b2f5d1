/*
 * Wraps the stocktake web endpoints as static async calls that build query parameters as
 * KeyValuePair lists or a JSON body, hand them to WebClient with a success callback and a failure
 * callback, and turn the JSON reply into typed results. Each list- or value-returning method fills
 * its result inside the success callback and returns it after WebClient finishes. If the failure
 * callback runs instead, the caller gets an empty list or null. Replies are read from a "data"
 * array or object, and action-style calls read message.IsSuccess to choose which caller-supplied
 * action runs. Failures are shown to the user through Toaster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BraneTro.Models.Filters;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Service;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneTro.Repositories
{

    public static class StockTakeRepository
    {
        /// <summary>
        /// Pages through stocktake templates, with start as the offset and limit as the page size,
        /// both sent as text along with searchType and keyword. Each element of the reply's data
        /// array is deserialised separately into TResult, so callers choose the shape they need.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<TResult>> GetTemplates<TResult>(int start = 0, int limit = 100, string keyword = "", int searchType = -1)
        {
            var items = new List<TResult>();
            var list = new List<KeyValuePair>();
            list.Add(new KeyValuePair("start", start.ToString()));
            list.Add(new KeyValuePair("limit", limit.ToString()));
            list.Add(new KeyValuePair("searchType", searchType.ToString()));
            list.Add(new KeyValuePair("keyword", keyword));
            await WebClient.Get(WebEndpoint.StocktakeTemplateSearch, list, (string responseBody) =>
            {
                JObject responseObject = JObject.Parse(responseBody);
                // Children of data keep the server's order, and an empty array yields an empty
                // list.
                List<JToken> jsonList = responseObject["data"].Children().ToList();

                foreach (JToken item in jsonList)
                {
                    TResult stockTakeResponse = JsonConvert.DeserializeObject<TResult>(item.ToString());
                    items.Add(stockTakeResponse);
                }
            },
            (HttpResponseMessage response) =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            });
            return items;
        }
        /// <summary>
        /// Uses the same paging query as GetTemplates, but against the stocktake list endpoint and
        /// with a default page size of 16.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<ReturnType>> GetStockTakes<ReturnType>(int start = 0, int limit = 16, string keyword = "", int searchType = -1)
        {
            List<KeyValuePair> list = new List<KeyValuePair>();
            List<ReturnType> items = new List<ReturnType>();
            list.Add(new KeyValuePair("start", start.ToString()));
            list.Add(new KeyValuePair("limit", limit.ToString()));
            list.Add(new KeyValuePair("searchType", searchType.ToString()));
            list.Add(new KeyValuePair("keyword", keyword));
            await WebClient.Get(WebEndpoint.StockTakeList, list, (responseBody) =>
            {

                JObject responseObject = JObject.Parse(responseBody);
                List<JToken> jsonList = responseObject["data"].Children().ToList();

                foreach (JToken item in jsonList)
                {
                    ReturnType stockTakeResponse = JsonConvert.DeserializeObject<ReturnType>(item.ToString());

                    items.Add(stockTakeResponse);
                }

            },
            (HttpResponseMessage response) =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            });
            return items;
        }
        /// <summary>
        /// A convenience overload that fixes the element type to StockTakeResponse.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<StockTakeResponse>> GetStockTakes(int start = 0, int limit = 16, string keyword = "", int searchType = -1)
        {
            return await GetStockTakes<StockTakeResponse>(start, limit, keyword, searchType);
        }

        /// <summary>
        /// Reads the same stocktake list page and buckets it by calendar month. Groups appear in
        /// the order their first stocktake arrives, and each group keeps its stocktakes in reply
        /// order.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<StockTakeGroupResponse>> GetStockTakesInGroup(int start = 0, int limit = 16, string keyword = "", int searchType = -1)
        {
            List<KeyValuePair> list = new List<KeyValuePair>();
            List<StockTakeGroupResponse> groups = new List<StockTakeGroupResponse>();
            list.Add(new KeyValuePair("start", start.ToString()));
            list.Add(new KeyValuePair("limit", limit.ToString()));
            list.Add(new KeyValuePair("searchType", searchType.ToString()));
            list.Add(new KeyValuePair("keyword", keyword));
            await WebClient.Get(WebEndpoint.StockTakeList, list, (responseBody) =>
            {

                JObject responseObject = JObject.Parse(responseBody);
                List<JToken> jsonList = responseObject["data"].Children().ToList();

                foreach (JToken item in jsonList)
                {
                    StockTakeResponse stockTakeResponse = JsonConvert.DeserializeObject<StockTakeResponse>(item.ToString());
                    // Both labels are formatted with the current culture, so month names and the
                    // separator in the short form follow it. Only the long month text is compared
                    // when matching groups; shortDate is just stored on a new group.
                    string month = stockTakeResponse.StocktakeDate.ToString("MMMM, yyyy");
                    string shortDate = stockTakeResponse.StocktakeDate.ToString("M/yy");

                    // A linear search over the groups built so far. For example, three stocktakes
                    // from two months give two groups, with the later stocktake of the repeated
                    // month joining the group already there.
                    var existingMonth = groups.ToList().Find((i) => i.Month == month);

                    if (existingMonth != null)
                    {
                        existingMonth.Add(stockTakeResponse);
                    }
                    else
                    {
                        groups.Add(new StockTakeGroupResponse(month, shortDate) { stockTakeResponse });
                    }

                }

            },
            (HttpResponseMessage response) =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            });
            return groups;
        }

        /// <summary>
        /// Posts the request serialised as JSON. A success callback from WebClient still has to
        /// check message.IsSuccess, and the failure callback tries to show a Message field from the
        /// error body.
        /// </summary>
        public static async System.Threading.Tasks.Task SaveStockTake(StockTakeSaveRequest requestData, Action successAction = null, Action failureAction = null)
        {
            // A StocktakeTemplateId of -1 means no template and picks the plain save endpoint. Any
            // other value, such as 5, goes to the save-by-template endpoint.
            await WebClient.PostJSON(requestData.StocktakeTemplateId == -1
                                    ? WebEndpoint.StockTakeSave
                                    : WebEndpoint.StockTakeSaveByTemplate, JsonConvert.SerializeObject(requestData), (responseBody) =>
            {
                // Only a true IsSuccess triggers the toast and successAction. A false flag shows
                // the server's reason and calls failureAction.
                var message = JObject.Parse(responseBody)["message"];
                bool isSuccess = message["IsSuccess"].ToObject<bool>();
                if (isSuccess)
                {
                    Toaster.Toast("Stocktake saved successfully", ToastType.Success);
                    if (successAction != null)
                        successAction();
                }
                else
                {
                    Toaster.Toast(message["Info"].ToString(), ToastType.Warning);
                    if (failureAction != null)
                        failureAction();
                }
            }, async (response) =>
            {
			    // If the error body is not JSON or cannot be read, the catch shows a connection
			    // message and reports the exception through SendEmailRepository. A JSON body
			    // without Message shows nothing.
			    try
                {
				    var responseData = JObject.Parse(await response.Content.ReadAsStringAsync());
				    JToken token;
				    if (responseData.TryGetValue("Message", out token))
				    {
				        Toaster.Toast(token.ToString(), ToastType.Error);
				    }
                }
                catch (Exception ex) {
					Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
					SendEmailRepository.SendError(3032225, "Internet exception: " + ex, "SaveStockTake");
                }
            });
        }

        /// <summary>
        /// Asks the server whether a stocktake may be created on the given date, sent in the
        /// current culture's long date pattern. validAction runs when IsSuccess is true; otherwise
        /// the stocktakeId in data is passed to invalidAction.
        /// </summary>
        public static async System.Threading.Tasks.Task CheckAvaiableDate(DateTime date, Action validAction = null, Action<int> invalidAction = null)
        {
            var list = new List<KeyValuePair>();
            list.Add(new KeyValuePair("stocktakeDate", date.ToString("D")));
            await WebClient.Get(WebEndpoint.StockTakeCheckAvailableDate, list, (responseBody) =>
            {
                JObject root = JObject.Parse(responseBody);
                var isSuccess = root["message"]["IsSuccess"].ToObject<bool>();
                if (isSuccess)
                {
                    if (validAction != null)
                        validAction();
                }
                else
                {
                    // Read only on the false branch, where the reply is expected to carry
                    // data.stocktakeId.
                    var stocktakeId = root["data"]["stocktakeId"].ToObject<int>();
                    if (invalidAction != null)
                        invalidAction(stocktakeId);
                }
            }, (HttpResponseMessage response) =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            });
        }

        /// <summary>
        /// Fetches total values for a stocktake, with -1 as the default for both ids. The result
        /// stays null when the failure callback runs instead of the success one.
        /// </summary>
        public static async System.Threading.Tasks.Task<StockTakeValueResponse> GetStockTakeValues(int stockTakeId = -1, int templateId = -1)
        {
            List<KeyValuePair> list = new List<KeyValuePair>();
            StockTakeValueResponse value = null;
            list.Add(new KeyValuePair("stocktakeId", stockTakeId.ToString()));
            list.Add(new KeyValuePair("currentStocktakeTemplateId", templateId.ToString()));
            await WebClient.Get(WebEndpoint.StockTakeGetTotalValues, list, (responseBody) =>
            {
                JObject root = JObject.Parse(responseBody);
                var data = root["data"];
                value = JsonConvert.DeserializeObject<StockTakeValueResponse>(data.ToString());
            }, (HttpResponseMessage response) =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            });
            return value;
        }

        /// <summary>
        /// Deletes one stocktake by sending its id as the stocktakeIds parameter of a GET request.
        /// The message.IsSuccess flag decides which optional action runs, and neither action is
        /// called on the HTTP failure path.
        /// </summary>
        public static async System.Threading.Tasks.Task DeleteStockTake(int id, Action successAction = null, Action failureAction = null)
        {
            List<KeyValuePair> list = new List<KeyValuePair>();
            list.Add(new KeyValuePair("stocktakeIds", id.ToString()));
            await WebClient.Get(WebEndpoint.StockTakeDelete, list, (responseBody) =>
            {
                JObject root = JObject.Parse(responseBody);
                var isSuccess = root["message"]["IsSuccess"].ToObject<bool>();
                if (isSuccess)
                {
                    if (successAction != null)
                        successAction();
                }
                else
                {
                    if (failureAction != null)
                        failureAction();
                }
            }, (HttpResponseMessage response) =>
            {
			    try
                {
                    Toaster.Toast(response.ReasonPhrase, ToastType.Error);
                }
                catch (Exception ex) {
					Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
					SendEmailRepository.SendError(12303, "Internet exception: " + ex, "DeleteStockTake");
                }
            });
        }

        /// <summary>
        /// Builds the detail query from the filter. Paging, search and stockTakeId always go out,
        /// while optional filters are added only when they are set.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<TResult>> GetStockTakeDetails<TResult>(StockTakeDetailFilter filter, int start = 0, int limit = 22) where TResult : StockTakeDetailResponse
        {
            List<KeyValuePair> list = new List<KeyValuePair>();
            List<TResult> items = new List<TResult>();
            list.Add(new KeyValuePair("start", start.ToString()));
            list.Add(new KeyValuePair("limit", limit.ToString()));
            list.Add(new KeyValuePair("searchType", filter.SearchType.ToString()));
            list.Add(new KeyValuePair("keyword", filter.Keyword));
            list.Add(new KeyValuePair("stockTakeId", filter.StockTakeId.ToString()));

            // A value of -1 marks an unused category or template, and the matching parameter is
            // then omitted entirely.
            if (filter.CategoryId != -1)
            {
                list.Add(new KeyValuePair("stockCategoryId", filter.CategoryId.ToString()));
            }
            if (filter.TemplateId != -1)
            {
                list.Add(new KeyValuePair("stocktakeTemplateId", filter.TemplateId.ToString()));
            }
            // Each boolean on the filter switches on its own group of parameters. The date filter
            // sends both bounds in the long date pattern.
            if (filter.IsFilterByStockTake)
            {
                list.Add(new KeyValuePair("isFilterByLastStocktakeCount", "true"));
                list.Add(new KeyValuePair("filterByLastStocktakeId", filter.LastStockTakeId.ToString()));
            }
            if (filter.IsFilterBySupplier)
            {
                list.Add(new KeyValuePair("filterBySupplierId", filter.SupplierId.ToString()));
            }
            if (filter.IsFilterByDate)
            {
                list.Add(new KeyValuePair("isFilterByItemsHaveBeenOrdered", "true"));
                list.Add(new KeyValuePair("filterByItemsHaveBeenOrderedStartDate", filter.StartDate.ToString("D")));
                list.Add(new KeyValuePair("filterByItemsHaveBeenOrderedEndDate", filter.EndDate.ToString("D")));
            }
            // These three flags are sent with fixed values on every call.
            list.Add(new KeyValuePair("isDisplayAll", "true"));
            list.Add(new KeyValuePair("isIgnoreOrder", "false"));
            list.Add(new KeyValuePair("isDisplayOrderedStockItems", "false"));

            await WebClient.Get(WebEndpoint.StockTakeDetail, list, (responseBody) =>
            {

                JObject responseObject = JObject.Parse(responseBody);
                List<JToken> jsonList = responseObject["data"].Children().ToList();
                // Index is a 1-based position counted only among kept items, so three kept items
                // get 1, 2 and 3.
                int index = 1;
                foreach (JToken item in jsonList)
                {
                    TResult stockTakeResponse = JsonConvert.DeserializeObject<TResult>(item.ToString());

                    // GetType is an exact comparison, so items are kept and numbered only when
                    // TResult is StockTakeDetailItemViewModel itself. For any other TResult,
                    // including derived types, the list comes back empty.
                    if (stockTakeResponse.GetType() == typeof(StockTakeDetailItemViewModel))
                    {
                        (stockTakeResponse as StockTakeDetailItemViewModel).Index = index++;
                        items.Add(stockTakeResponse);
                    }
                }

            },
            (HttpResponseMessage response) =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            });
            return items;
        }
    }
}
