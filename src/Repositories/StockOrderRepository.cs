/*
 * Wraps the stock-ordering web endpoints in static async methods. Each method builds a
 * query-string key/value list or a JSON body, sends it through Service.WebClient, and turns the
 * reply's "data" array into objects of the caller's type. The success callback fills a local list
 * or value that the method returns after the awaited call. Negative or non-positive order ids and
 * the InternetManager offline flags send many calls to OfflineStockOrderRepository instead.
 * Several methods first probe the server on port 80 with a 5000 ms limit and call
 * InternetManager.GoOffline when it cannot be reached. Failures are shown as Toaster toasts or
 * logs, and some are also reported through SendEmailRepository.SendError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using BraneTro.Service;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;

namespace BraneTro.Repositories
{
    public static class StockOrderRepository
    {
        /// <summary>
        /// User ids that GetAvailableParLevels checks before adding a fourth par level. It holds
        /// the constant declared below plus 268.
        /// </summary>
        public static int[] MAGIC_NUMBERS = new int[] { MAGIC_NUMBER_VELLATIX_ID, 268 };
        /// <summary>
        /// Returns a name-to-number map of par levels: Low=1, Medium=2 and High=3 for every user.
        /// Users whose id is in MAGIC_NUMBERS also get a fourth entry numbered 4, so for user id
        /// 268 the map has four entries.
        /// </summary>
        public async static Task<Dictionary<string, int>> GetAvailableParLevels()
        {
            Dictionary<string, int> parLevelDict = new Dictionary<string, int>();
            parLevelDict.Add("Low", 1);
            parLevelDict.Add("Medium", 2);
            parLevelDict.Add("High", 3);

            // The stored user id goes through int.Parse, so a missing or non-numeric id throws
            // here instead of yielding the three basic levels.
            if (MAGIC_NUMBERS.Contains(int.Parse(await LocalData.GetUserId())))
            {
                parLevelDict.Add("Per $1000 revenue feature", 4);
            }

            return parLevelDict;
        }


        /// <summary>
        /// Compared against the signed-in user's id through MAGIC_NUMBERS.
        /// </summary>
        public const int MAGIC_NUMBER_VELLATIX_ID = 865;

        /// <summary>
        /// Fetches one page of orders for a single supplier within a date range and deserializes
        /// each into TResult. The searchType, keyword and stockOrderID values are fixed, so callers
        /// can vary only the supplier, the dates and the paging.
        /// </summary>
        public async static Task<List<TResult>> GetOrdersToLinkWithPDF<TResult>(int supplierId, DateTime fromDate, DateTime toDate, int start = 0, int limit = 100)
        {
            var keyValuePairList = new List<Service.KeyValuePair>();
            keyValuePairList.Add(new Service.KeyValuePair("start", start.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("limit", limit.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("searchType", "2"));
            keyValuePairList.Add(new Service.KeyValuePair("keyword", ""));
            keyValuePairList.Add(new Service.KeyValuePair("supplierId", supplierId.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("stockOrderID", "-1"));
            // The "s" format gives a culture-independent sortable pattern
            // (year-month-dayThour:minute:second) with no time-zone offset, so both bounds are
            // sent as local clock values.
            keyValuePairList.Add(new Service.KeyValuePair("fromDate", fromDate.ToString("s")));
            keyValuePairList.Add(new Service.KeyValuePair("toDate", toDate.ToString("s")));

            // Only the success callback adds to this list. If the failure callback runs instead,
            // the list is returned empty.
            List<TResult> orders = new List<TResult>();
            await Service.WebClient.Get
                (
                    WebEndpoint.StockOrderToLinkWithPDF,
                    keyValuePairList,
                    (responseBody) =>
                    {
                        // The reply must carry a "data" array. Each element is turned back into
                        // JSON text and deserialized on its own, so TResult decides which fields
                        // are kept.
                        var items = JObject.Parse(responseBody)["data"].Children().ToList();
                        foreach (var item in items)
                        {
                            var itemProper = JsonConvert.DeserializeObject<TResult>(item.ToString());
                            orders.Add(itemProper);
                        }
                    },
                    async (response) =>
                    {
                    // The failure handler shows the server's "Message" only when the error body is
                    // JSON that has one. A body that cannot be parsed lands in the catch, which
                    // shows the generic connection toast and sends an error report tagged with
                    // this method's name.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        JObject jObject = JObject.Parse(json);
                        JToken message;
                        jObject.TryGetValue("Message", out message);

                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                            SendEmailRepository.SendError(4303, "Internet exception: " + e, "GetOrdersToLinkWithPDF");
                    }
                    },
                    timeOut: 15
                );
            return orders;

        }

        /// <summary>
        /// Lists stock items whose category matches the given name, which is sent as the search
        /// keyword. Unlike the other list calls here, the caller chooses the timeout.
        /// </summary>
        public async static Task<List<TResult>> GetStockByCategory<TResult>(String stockCategoryName, int start = 0, int limit = 1000, int timeOut = 15)
        {
            List<TResult> items = new List<TResult>();

            var keyValuePairList = new List<Service.KeyValuePair>();
            keyValuePairList.Add(new Service.KeyValuePair("start", start.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("limit", limit.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("keyword", stockCategoryName));


            await Service.WebClient.Get
                (
                    WebEndpoint.StockByCategory,
                    keyValuePairList,
                    (responseBody) =>
                    {
                        // Same parsing as the other list calls: every element of "data" becomes
                        // one TResult, in the server's order.
                        var itemsToAdd = JObject.Parse(responseBody)["data"].Children().ToList();
                        foreach (var item in itemsToAdd)
                        {
                            var itemProper = JsonConvert.DeserializeObject<TResult>(item.ToString());
                            items.Add(itemProper);
                        }
                    },
                    async (response) =>
                    {
                        try
                        {
                            var json = await response.Content.ReadAsStringAsync();
                            JObject jObject = JObject.Parse(json);
                            JToken message;
                            jObject.TryGetValue("Message", out message);

                            if (message != null)
                                Toaster.Toast(message.ToString(), ToastType.Error);
                        }
                        catch (Exception e)
                        {
                            Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                            SendEmailRepository.SendError(3033335, "Internet exception: " + e, "GetStockByCategory");
                        }
                    },
                    timeOut: timeOut
                );
            return items;
        }

        /// <summary>
        /// Replays a locally stored order to the server by rebuilding its lines as save requests
        /// and passing them to SaveStockOrderAsync. Returns -1 when the server is unreachable;
        /// otherwise returns whatever SaveStockOrderAsync returns.
        /// </summary>
        internal static async Task<int> SaveOfflineOrder(StockOrderResponse order, Action<int> success = null, Action<JObject> fail = null)
        {
            // An unreachable server leaves the offline order as it is for the next reconnect,
            // rather than storing it offline again.
            if (!(await CrossConnectivity.Current.IsRemoteReachable(WebEndpoint.Server, 80, 5000)))
            {
                InternetManager.GoOffline();
                return -1;
            }
            // Only a positive id is treated as an existing server order. Any other id, for example
            // a local -5, is sent as -1.
            int stockOrderId = order.StockOrderId > 0 ? order.StockOrderId : -1;
            //remove OFFLINE_ORDER from status
            string orderStatus = order.Status.Contains("OFFLINE") ? "" : order.Status;

            var items = new List<StockOrderSaveItemRequest>();
            foreach (var item in order.items)
            {
                // Fields are copied one by one; anything on the response line that is not listed
                // here is not sent.
                var newItem = new StockOrderSaveItemRequest
                {
                    Notes = item.Notes,
                    StockDesc = item.StockDesc,
                    StockOrderCost = item.StockOrderCost,
                    StockOrderSubtotal = item.StockOrderSubtotal,
                    StockQty = item.StockQty,
                    StockOrderDetailId = item.StockOrderDetailId,
                    _id = item._id,

                };

                // A line with detail id 0 is new, and a missing supplier id on it is sent as -1.
                // An existing line keeps its supplier id even when that id is 0. For example,
                // detail 0 with supplier 0 sends -1, while detail 12 with supplier 0 sends 0.
                if (item.StockOrderDetailId == 0)
                {
                    newItem.StockSupplierId = item.StockSupplierId != 0 ? item.StockSupplierId : -1;
                }
                else
                {
                    newItem.StockSupplierId = item.StockSupplierId;
                }

                items.Add(newItem);
            }


            // The proforma invoice id is passed as -1, so an order replayed here never gets
            // credit-note metadata.
            return await SaveStockOrderAsync
                            (
                                order.StockOrderDate,
                                items,
                                stockOrderId,
                                order.StockOrderNo,
                                -1,
                                order.IsTemplate,
                                order.TemplateName,
                                order.SupplierId,
                                orderStatus,
                                success,
                                fail
                            );
        }

        /// <summary>
        /// Returns the lines of one order. Negative ids are local orders and are read from
        /// OfflineStockOrderRepository; zero and positive ids go to the server.
        /// </summary>
        public async static Task<List<StockOrderItemResponse>> GetOrderItems<TResult>(int orderId, int start = 0, int limit = 1000, bool callFromTemplate = false)
        {
            var items = new List<StockOrderItemResponse>();

            if (orderId < 0)
            {
                items = await OfflineStockOrderRepository.Instance.GetOrderItems<TResult>(orderId, start, limit, callFromTemplate);

                return items;
            }

            var keyValuePairList = new List<Service.KeyValuePair>();
            keyValuePairList.Add(new Service.KeyValuePair("start", start.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("limit", limit.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("stockOrderId", orderId.ToString()));
            // The template flag is added only when true, so ordinary calls send just paging and
            // the order id.
            if (callFromTemplate)
            {
                keyValuePairList.Add(new Service.KeyValuePair("callFromTemplate", "true"));
            }

            await Service.WebClient.Get
                (
                    WebEndpoint.StockOrderDetail,
                    keyValuePairList,
                    (responseBody) =>
                    {
                        var itemsToAdd = JObject.Parse(responseBody)["data"].Children().ToList();
                        foreach (var item in itemsToAdd)
                        {
                            var itemProper = JsonConvert.DeserializeObject<TResult>(item.ToString());
                            // The "as" cast means a TResult that is not a StockOrderItemResponse
                            // adds null entries to the list.
                            items.Add(itemProper as StockOrderItemResponse);
                        }
                    },
                    async (response) =>
                    {
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        JObject jObject = JObject.Parse(json);
                        JToken message;
                        jObject.TryGetValue("Message", out message);

                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                            SendEmailRepository.SendError(303333, "Internet exception: " + e, "GetOrderItems");
                    }
                    },
                    timeOut: 15
                );
            return items;
        }

        /// <summary>
        /// Fetches suggested order lines for a supplier at one par level (the numbers from
        /// GetAvailableParLevels). The date is always sent, including its default value when none
        /// is given, in the current culture's ToString format.
        /// </summary>
        public async static Task<List<TResult>> GetParLevelOrderItems<TResult>(int supplierId, int parLevel, int start = 0, int limit = 1000, DateTime date = default(DateTime))
        {
            List<TResult> items = new List<TResult>();

            var keyValuePairList = new List<Service.KeyValuePair>();
            keyValuePairList.Add(new Service.KeyValuePair("supplierId", supplierId.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("stockParLevelCategoryId", parLevel.ToString()));
            keyValuePairList.Add(new Service.KeyValuePair("stockOrderDate", date.ToString()));


            await Service.WebClient.Get
                (
                    WebEndpoint.StockOrderParLevel,
                    keyValuePairList,
                    (responseBody) =>
                    {
                        var itemsToAdd = JObject
                        .Parse(responseBody)["data"]
                        .Children().ToList();

                        foreach (var item in itemsToAdd)
                        {
                            var itemProper = JsonConvert.DeserializeObject<TResult>(item.ToString());
                            // TResult must be StockOrderDetailItemViewModel or a subtype, because
                            // the lines below write through this cast.
                            var itemVm = itemProper as StockOrderDetailItemViewModel;

                            // Cost and supplier id are read straight from the raw JSON fields
                            // "supplierCost" and "stockSupplierId", replacing whatever
                            // deserialization set. double.Parse uses the current culture.
                            itemVm.StockOrderCost = double.Parse(item["supplierCost"].ToString());
                            itemVm.StockSupplierId = int.Parse(item["stockSupplierId"].ToString());

                            // A detail id of -1 falls under the below-1 rule in
                            // DeleteStockOrderDetailItem, so removing such a line before saving
                            // makes no server call.
                            itemVm.StockOrderDetailId = -1;

                            items.Add(itemProper);
                        }
                    },
                    async (response) =>
                    {
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        JObject jObject = JObject.Parse(json);
                        JToken message;
                        jObject.TryGetValue("Message", out message);

                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);

                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                            SendEmailRepository.SendError(5303, "Internet exception: " + e, "GetParLevelOrderItems");
                    }
                    },
                    timeOut: 15
                );
            return items;
        }


        /// <summary>
        /// Deletes orders by the ids in the request, locally, on the server, or both.
        /// </summary>
        public async static Task DeleteStockOrder(StockOrderDeleteRequest data, Action success = null, Action<string> fail = null)
        {
            // Only ids below -1 are offline orders and are removed from local storage; the server
            // is asked only when the request holds an order of its own.
            foreach (var id in data.ListOfNumbers)
            {
                if (id < -1)
                {
                    await OfflineStockOrderRepository.Instance.DeleteOfflineOrder(id);
                }

            }
            // All is true for an empty list, so an empty request reports success without a server
            // call. Ids of -1 and above, including -1 itself, send the request to the server.
            if (data.ListOfNumbers.All(id => id < -1))
            {
                success?.Invoke();
                return;
            }
            // The whole request is posted, including any ids below -1 that were already removed
            // from local storage above.
            await Service.WebClient.PostJSON( WebEndpoint.StockOrderDelete,  JsonConvert.SerializeObject(data),
                    (responseBody) =>
                    {
                        // An IsSuccess of false calls neither callback, so the caller hears
                        // nothing.
                        var isSuccess = JObject.Parse(responseBody)["message"]["IsSuccess"].ToObject<bool>();
                        if (isSuccess)
                        {
                            //to trigger project refresh
                            success?.Invoke();
                        }
                    },
                    (response) => {
                        // fail receives the status code's enum name, for example "NotFound" for a
                        // 404.
                        try
                        {
                            var statusCode = response.StatusCode.ToString();
                            fail?.Invoke(statusCode);
                        }
                        catch (Exception e)
                        {
                            Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                            SendEmailRepository.SendError(9635655, "Internet exception: " + e, "DeleteStockOrder");
                        }
                    }
                );
        }

        /// <summary>
        /// Marks an order with the "MULTI_SUPPLIERS_ORDER" status. An id below 1 goes to local
        /// storage only while running offline; online, it is posted to the server like any other
        /// id.
        /// </summary>
        public async static Task UpdateMultiSupplierOrderStatus(int stockOrderId, Action successAction, Action failAction)
        {
            if(stockOrderId<1 && InternetManager.RunOffline)
            {
                await OfflineStockOrderRepository.Instance.UpdateMultiSupplierOrderStatus(stockOrderId, successAction, failAction);
                return;
            }

            var requestBody = new UpdateStockOrderStatusRequest
            {
                stockOrderId = stockOrderId,
                orderStatus = "MULTI_SUPPLIERS_ORDER"
            };
            await Service.WebClient.PostJSON(WebEndpoint.UpdateMultiSupplierOrderStatus, JsonConvert.SerializeObject(requestBody),
                    (responseBody) =>
                    {
                        var isSuccess = JObject.Parse(responseBody)["message"]["IsSuccess"].ToObject<bool>();
                        if (isSuccess)
                        {
                            // The server's IsSuccess flag decides which callback runs when a body
                            // comes back.
                            successAction?.Invoke();
                        }
                        else
                        {
                            failAction?.Invoke();
                        }
                    },
                    (responseBody) =>
                    {
                        // The failure callback calls failAction only for a non-success status
                        // code.
                        var isSuccess = responseBody.IsSuccessStatusCode;
                        if (!isSuccess)
                        {
                            failAction?.Invoke();
                        }
                    }
                );
        }

        /// <summary>
        /// Sends a requisition order via a GET request. Any id below 1 is handled by the offline
        /// repository whatever the connection state, so only server-side orders reach the endpoint.
        /// </summary>
        public async static Task UpdateRequisitionOrderStatus(int stockOrderId, Action<string> success, Action<string> failure)
        {
            if (stockOrderId < 1)
            {
                await OfflineStockOrderRepository.Instance.UpdateRequisitionOrderStatus(stockOrderId, success, failure);
                return;
            }
            var keyValuePairList = new List<Service.KeyValuePair>
            {
                new Service.KeyValuePair("stockOrderId", stockOrderId.ToString())
            };
            await Service.WebClient.Get(WebEndpoint.StockOrderSendRequisition, keyValuePairList,
                    (responseBody) =>
                    {
                        // success runs only when IsSuccess is true; a false result hands the
                        // server's reason to failure.
                        var message = JObject.Parse(responseBody)["message"];
                        // A reply without a "message" object or IsSuccess field throws here and is
                        // not caught inside this callback.
                        var isSuccess = message["IsSuccess"].ToObject<bool>();
                        if (isSuccess)
                        {
                            //to trigger project refresh
                            success?.Invoke("Requsition order sent successfully");
                        }
                        else
                            failure?.Invoke(message["Info"].ToString());
                    },
                    async (response) => {
                        try
                        {
                            // An error body that is not JSON, or that has no "Message" field, ends
                            // in the catch below, so failure still runs with the generic text.
                            var json = await response.Content.ReadAsStringAsync();
                            JObject jObject = JObject.Parse(json);
                            JToken message;
                            jObject.TryGetValue("Message", out message);
                            failure?.Invoke(message.ToString());
                        }
                        catch (Exception e)
                        {
                            // Only the stack trace is logged; the user sees the text passed to
                            // failure.
                            Toaster.Log(e.StackTrace, "UpdateRequisitionOrderStatus");
                            failure?.Invoke($"Error occurred while sending requisition order");
                        }
                    }
                );
        }

        /// <summary>
        /// Deletes order lines by detail id and reports the result through the two callbacks.
        /// </summary>
        public async static Task DeleteStockOrderDetailItem(List<int> stockOrderDetailItemIDs, Action successAction, Action failAction)
        {
            // Lines the server has not saved (ids below 1), and any line while offline, leave the
            // cart without a call.
            if (InternetManager.RunOffline || stockOrderDetailItemIDs.All(id => id < 1))
            {
                successAction?.Invoke();
                return;
            }
            // The body is the bare JSON array of ids, for example [12,15].
            await Service.WebClient.PostJSON(WebEndpoint.StockOrderDetailDelete, JsonConvert.SerializeObject(stockOrderDetailItemIDs),
                    (responseBody) =>
                    {
                        // IsSuccess picks the callback; a reply body without that field throws
                        // here.
                        var isSuccess = JObject.Parse(responseBody)["message"]["IsSuccess"].ToObject<bool>();
                        if (isSuccess)
                        {
                            successAction?.Invoke();
                        }
                        else
                        {
                            failAction?.Invoke();
                        }
                    },
                    (responseBody) =>
                    {
                        var isSuccess = responseBody.IsSuccessStatusCode;
                        if (!isSuccess)
                        {
                            failAction?.Invoke();
                        }
                    }
                );
        }

        /// <summary>
        /// Returns one page of orders as T (T must derive from StockOrderResponse), from local
        /// storage, the server, or both. A sync call always asks the server and never adds local
        /// orders.
        /// </summary>
        public async static Task<List<StockOrderResponse>> GetStockOrders<T>(int start = 0, int limit = 22, int searchType = -1, string keyWord = "",bool syncCall=false,Action successAction = null, Action failAction = null) where T : StockOrderResponse
        {
            List<StockOrderResponse> list = new List<StockOrderResponse>();
            // With no connection or a server that does not answer, a sync call only probes the
            // server and still goes on to the web request. Any other call switches the app offline.
            if (!CrossConnectivity.Current.IsConnected || !(await CrossConnectivity.Current.IsRemoteReachable(WebEndpoint.Server, 80, 5000)))
            {
                if (syncCall)
                {
                    // The result of this second probe is discarded. The sync call goes on to the
                    // web request whatever it returns.
                    await CrossConnectivity.Current.IsReachable("www.web.ordering-server.example");
                    //to be 100% sure that there is no way to reach the server
                    Toaster.Log("tryed to contact server twice", "GetStockOrders");

                }
                else
                {
                    InternetManager.GoOffline();
                    Toaster.Log("Now Offline and should continue", "GetStockOrders");
                }
            }
            else
            {
                // A server that answers brings the app back online in the background. The request
                // below does not wait for that.
                InternetManager.BackgroundGoOnline();
            }

            // When offline, a non-sync call returns local orders only and makes no web request.
            if (InternetManager.RunOffline && !syncCall) {
                list = await OfflineStockOrderRepository.Instance.GetStockOrders<T>(start, limit, searchType, keyWord, false, successAction, failAction);
                return list;
            }

            var keyValuePairList = new List<Service.KeyValuePair>
            {
                new Service.KeyValuePair("start", start.ToString()),
                new Service.KeyValuePair("limit", limit.ToString()),
                new Service.KeyValuePair("searchType", searchType.ToString()),
                new Service.KeyValuePair("keyword", keyWord),
            };


            await Service.WebClient.Get
                (
                    WebEndpoint.StockOrderList,
                    keyValuePairList,
                    (responseBody) =>
                    {

                        var items = JObject.Parse(responseBody)["data"].Children().ToList();
                        foreach (var item in items)
                        {

                            // Each element is deserialized as T, then stored in a list typed as
                            // the base StockOrderResponse.
                            var itemVm =  JsonConvert.DeserializeObject<T>(item.ToString());
                            list.Add(itemVm);

                        }
                        // successAction runs once, after all items of the page have been added.
                        successAction?.Invoke();
                    },
                     (response) =>
                     {
                         failAction?.Invoke();
                     },
                     timeOut: 15
                );

            // When offline mode is enabled, local orders are put in front of the server page. For
            // example, 3 local orders plus a full page of 22 returns 25, with the local ones
            // first.
            if (InternetManager.OfflineModeEnabled && !syncCall)
            {
                List<StockOrderResponse> stockOrders = await OfflineStockOrderRepository.Instance.GetStockOrders<T>(start, limit, searchType, keyWord, true);
                list.InsertRange(0, stockOrders);
            }
            return list;
        }

        public async static Task<message> DoesSupplierAcceptDeliveryOnDate(int supplierId, DateTime date, double? orderTotalValue = null)
        {
            // The optional order total is sent as null when not given. The server gets the
            // supplier, the date and the value together.
            SupplierDeliveryAcceptWrapper request = new SupplierDeliveryAcceptWrapper()
            {
                orderTotalValue = orderTotalValue,
                stockOrderDate = date,
                supplierId = supplierId
            };

            // This default is returned as it is if neither callback runs. On failure, Info takes
            // the reason; an error answer refuses the date, while no answer at all (reported as
            // RequestTimeout, as when offline) leaves IsSuccess true so the order can go ahead.
            var result = new message { Info = "Did this work?", IsSuccess = true };
            await Service.WebClient.PostJSON(WebEndpoint.DoesSupplierAcceptDeliveryOnDate, JsonConvert.SerializeObject(request),
                    (obj) =>
                    {
                        BaseResponse baseResponse = JsonConvert.DeserializeObject<BaseResponse>(obj);
                        // A reply body replaces the default wholesale, so Info and IsSuccess come
                        // entirely from the server's message object.
                        result = baseResponse.message;
                    },
                    (obj) =>
                    {
                        result.Info = obj.ReasonPhrase;
                        // For example, a 500 reply gives IsSuccess false with Info "Internal
                        // Server Error", while a 408 keeps IsSuccess true.
                        result.IsSuccess = obj.StatusCode == System.Net.HttpStatusCode.RequestTimeout;
                    }
                );

            return result;
        }

        /// <summary>
        /// Lists order templates matching a keyword, from local storage when running offline.
        /// Otherwise it asks the server for up to 1000 templates in a single page.
        /// </summary>
        public async static Task<List<OrderTemplateResponse>> GetStockOrderTemplates(string keyword = "")
        {
            if (InternetManager.RunOffline)
                return await OfflineStockOrderRepository.Instance.GetStockOrderTemplates(keyword);
            var templates = new List<OrderTemplateResponse>();
            var keyValuePairList = new List<Service.KeyValuePair>();
            keyValuePairList.Add(new Service.KeyValuePair("start", "0"));
            keyValuePairList.Add(new Service.KeyValuePair("limit", "1000"));
            keyValuePairList.Add(new Service.KeyValuePair("keyword", keyword));
            keyValuePairList.Add(new Service.KeyValuePair("searchType", "-1"));

            await Service.WebClient.Get
                (
                    WebEndpoint.StockOrderTemplate,
                    keyValuePairList,
                    (responseBody) =>
                    {
                        var items = JObject.Parse(responseBody)["data"].Children().ToList();
                        foreach (var item in items)
                        {
                            var template = JsonConvert.DeserializeObject<OrderTemplateResponse>(item.ToString());
                            // Templates carrying the status set by UpdateMultiSupplierOrderStatus
                            // are left out of the list.
                            if (template.Status != "MULTI_SUPPLIERS_ORDER")
                            {
                                templates.Add(template);
                            }
                        }
                    },
                    (response) =>
                    {
                        // On failure the reason phrase is toasted and the empty list is still
                        // returned.
                        Toaster.Toast(response.ReasonPhrase, ToastType.Error);
                    },
                    timeOut: 15
                );

            return templates;
        }

        /// <summary>
        /// Asks the server which real stock-supplier id belongs to each given item supplier id.
        /// Returns null when running offline and a dictionary otherwise. The server is probed only
        /// when offline mode is enabled.
        /// </summary>
        internal static async Task<Dictionary<int, int>> GetRealStockSupplierIds(List<int> itemStockSupplierIds, int supId)
        {
            if (InternetManager.OfflineModeEnabled && !(await CrossConnectivity.Current.IsRemoteReachable(WebEndpoint.Server, 80, 5000)))
            {
                //to be 100% sure that there is no way to reach the server
                InternetManager.GoOffline();
            }
            if (InternetManager.RunOffline) return null;

            Dictionary<int, int> actualIds = new Dictionary<int, int>();
            var keyValuePairList = new List<Service.KeyValuePair>
            {
                new Service.KeyValuePair("requisitionSupplierId", supId.ToString())
            };

            // The requisition supplier id travels in the query string and the item ids as a JSON
            // array body. No failure callback is given, so a failed request returns the empty
            // dictionary.
            await Service.WebClient.PostJSONWithQueryString(WebEndpoint.StockOrderGetRealStockSupplierId, keyValuePairList, JsonConvert.SerializeObject(itemStockSupplierIds),
                (responseBody) =>
                {
                    var jResult = JObject.Parse(responseBody);
                    bool IsSuccess = jResult["message"]["IsSuccess"].ToObject<bool>();
                    // An IsSuccess of false also yields an empty dictionary, which callers can
                    // tell apart from the null returned offline.
                    if (IsSuccess)
                    {

                        // Keys are the actual supplier ids and values the submitted ones. A
                        // duplicate actual id makes Add throw; the catch logs it and keeps the
                        // first mapping.
                        foreach (var item in jResult["data"])
                        {
                            var ids = (JObject)item;
                            try
                            {
                                int supplierCode = ids["stockSupplierId"].ToObject<int>();
                                int actualCode = ids["actualStockSupplierId"].ToObject<int>();
                                actualIds.Add(actualCode, supplierCode);
                            }
                            catch (Exception e)
                            {
                                Toaster.Log("Requisition exception: " + e, "GetRealStockSupplierIds");
                            }

                        }
                    }
                },
                null
            );

            return actualIds;
        }

        /// <summary>
        /// Adds stock items to a whiteboard order: stored locally when offline or unreachable,
        /// otherwise posted to the server.
        /// </summary>
        internal static async Task AddItemsToWhiteBoard(WhiteboardStockItemRequest data, Action successAction, Action failure)
        {
            // Only an app that thinks it is online probes the server; a failed probe switches it
            // offline, so the local branch below handles the request.
            if (!InternetManager.RunOffline && !(await CrossConnectivity.Current.IsRemoteReachable(WebEndpoint.Server, 80, 5000)))
            {
                //to be 100% sure that there is no way to reach the server
                InternetManager.GoOffline();
                Toaster.Log("Now Offline and should continue", "AddItemsToWhiteBoard");
            }
            if (InternetManager.RunOffline)
            {
                // The request object is kept as it is, to be added to the whiteboard when the app
                // is next online.
                var success = await OfflineStockOrderRepository.Instance.CreateOfflineWhiteboardOrder(data);

                // When the local save fails, successAction is not called and only an error toast
                // is shown.
                if (success)
                {
                    Toaster.Toast("Order saved locally, will be added to Whiteboard when next online.", ToastType.Success);
                    successAction?.Invoke();
                }
                else
                    Toaster.Toast("Order failed to save locally, please connect to internet and try again", ToastType.Error);
                return;
            }

            await Service.WebClient.PostJSON( WebEndpoint.AddNewStockItemToWhiteboardOrder, JsonConvert.SerializeObject(data),
                (responseBody) =>
                {
                    var isSuccess = JObject.Parse(responseBody)["message"]["IsSuccess"].ToObject<bool>();
                    if (isSuccess)
                    {
                        // With a callback the caller handles the refresh and no toast is shown;
                        // without one, a success toast is shown instead.
                        if (successAction != null)
                        {
                            //to trigger project refresh
                            successAction?.Invoke();
                        }
                        else
                        {
                            Toaster.Toast("Order added to whiteboard", ToastType.Success);
                        }
                    }
                },
                async (response) => {
                    // Shows the server's Message when the error body has one, and a generic
                    // failure toast when it does not. A body that is not JSON goes to the catch,
                    // which toasts and sends an error report.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        JObject jObject = JObject.Parse(json);
                        JToken message;
                        jObject.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        else
                            Toaster.Toast("Adding to whiteboard failed", ToastType.Error);
                    }
                    catch(Exception e)
                    {
                        Toaster.Toast("Error while saving order to Whiteboard", ToastType.Error);
                        SendEmailRepository.SendError(6066, "Internet exception: " + e, "AddItemsToWhiteBoard");
                    }
                });
        }

        /// <summary>
        /// Creates or updates an order on the server and returns the new stockOrderId. Returns -1
        /// when the order is stored offline or when the server does not confirm the save;
        /// failAction is used only by the offline path.
        /// </summary>
        internal static async Task<int> SaveStockOrderAsync
                    (
                        DateTime orderDate,
                        List<StockOrderSaveItemRequest> items,
                        int stockOrderId = -1,
                        string stockOrderNo = "",
                        int proformaInvoiceId = -1,
                        bool isTemplate = false,
                        string templateName = "",
                        int supplierId = 0,
                        string status = "",
                        Action<int> successAction = null,
                        Action<JObject> failAction = null
                    )
        {
            var newId = -1;

            // The probe runs only when the app thinks it is online. If the server cannot be
            // reached, the app switches offline and the offline branch below stores the order.
            if (!InternetManager.RunOffline && !(await CrossConnectivity.Current.IsRemoteReachable(WebEndpoint.Server, 80, 5000)))
            {
                //to be 100% sure that there is no way to reach the server
                InternetManager.GoOffline();
                Toaster.Log("Now Offline and should continue","SaveStockOrderAsync");
            }
            if (InternetManager.RunOffline)
            {
                // The status argument is not passed to local storage, and the method returns -1
                // whether or not the local save succeeds.
                await OfflineStockOrderRepository.Instance.CreateOfflineStockOrder(orderDate,items,stockOrderId,stockOrderNo, proformaInvoiceId, isTemplate,templateName,supplierId,successAction,failAction);
                return -1;
            }

            var stockOrderRequest = new StockOrderSaveRequest
            {
                IsActive = true,
                StockOrderDate = orderDate,
                StockOrderId = stockOrderId,
                StockOrderNo = stockOrderNo,
                IsTemplate = isTemplate,
                TemplateName = templateName,
                Items = items
            };
            // Any proforma id other than -1 marks the order as a credit-note order, for example
            // metadata {"isCreditNoteOrder": true, "proformaInvoiceId": 42} stored as a string.
            if (proformaInvoiceId != -1)
            {
                var metadata = new JObject();
                metadata.Add("isCreditNoteOrder", true);
                metadata.Add("proformaInvoiceId", proformaInvoiceId);
                stockOrderRequest.MetaData = metadata.ToString();
            }
            // Ids below -1 are local order ids and are sent as -1. The original value is kept for
            // the local delete below, so a local -7 is posted as -1 and later deleted as -7.
            var oldStockOrderId = stockOrderRequest.StockOrderId;
            if (stockOrderRequest.StockOrderId < -1)
                stockOrderRequest.StockOrderId = -1;


            await Service.WebClient.PostJSON( WebEndpoint.StockOrderSave, JsonConvert.SerializeObject(stockOrderRequest),
                    async (responseBody) =>
                    {
                        var jResult = JObject.Parse(responseBody);
                        bool IsSuccess = jResult["message"]["IsSuccess"].ToObject<bool>();
                        // When IsSuccess is false, newId stays -1 and no callback runs.
                        if (IsSuccess)
                        {
                            var jdata = jResult["data"];
                            newId = jdata["stockOrderId"].ToObject<int>();
                            successAction?.Invoke(newId);
                        }

                        // This check sits outside the IsSuccess branch, so it runs for any reply
                        // body the success callback receives.
                        if (status == "OFFLINE_ORDER")
                        {
                            await OfflineStockOrderRepository.Instance.DeleteOfflineOrder(oldStockOrderId);
                        }

                    },
                    async (response) => {
                        // Same handling as the other failures: the server's Message is toasted
                        // when present, and an unparsable body sends an error report tagged with
                        // this method's name.
                        try
                        {
                            var json = await response.Content.ReadAsStringAsync();
                            JObject jObject = JObject.Parse(json);
                            JToken message;
                            jObject.TryGetValue("Message", out message);
                            if (message != null)
                                Toaster.Toast(message.ToString(), ToastType.Error);
                        }
                        catch (Exception e)
                        {
                            Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                            SendEmailRepository.SendError(30366, "Internet exception: " + e, "SaveStockOrderAsync");
                        }
                    }
                );
            return newId;
        }

    }
}
