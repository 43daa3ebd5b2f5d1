/*
 * Wraps the server calls for new stock items found on a proforma invoice: checking whether any
 * exist, listing them, and adding, deleting, linking, editing or allocating them. Each method
 * builds query pairs or a JSON body, awaits WebClient.Get or PostJSON, and lets the success or
 * failure callback set a local variable that is returned after the await. The returned value is
 * only meaningful if those callbacks have run by the time the await finishes. Failures are shown
 * as toasts or logged, not thrown. The classes below hold the deserialized responses, and
 * PendingStockItem adds row-display properties.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Net;
using BraneTro.Service;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraneTro.Models.Request;
using WebClient = BraneTro.Service.WebClient;

namespace BraneTro
{
	public static class StockPendingRepository
	{
        /// <summary>
        /// Asks the server whether the invoice has new stock items, reading the answer by casting
        /// the response's data field to bool. On an HTTP failure a generic toast is shown and false
        /// is returned.
        /// </summary>
        public async static Task<bool> CheckIfTheProformaInvoiceHaveNewStockItems(int proformaInvoiceId)
        {
            // Defaults to false so the failure callback, which never assigns it, yields false.
            bool exists = false;

            List<KeyValuePair> kvpList = new List<KeyValuePair>();
            kvpList.Add(new KeyValuePair("proformaInvoiceId", proformaInvoiceId.ToString()));

            await WebClient.Get(WebEndpoint.CheckForNewItems, kvpList, (string responseBody) =>
            {
                BaseResponse baseResult = JsonConvert.DeserializeObject<BaseResponse>(responseBody);
                exists = (bool)baseResult.data;

            }, (HttpResponseMessage obj) =>
            {
                Toaster.Toast("Fail", ToastType.Error);
            });

            return exists;
        }
        /// <summary>
        /// Lists pending items for one proforma invoice, sending an empty keyword alongside the
        /// invoice filter. A failure is only logged, never toasted.
        /// </summary>
        public async static Task<List<PendingStockItem>> GetPendingStock(int proformaInvoiceId)
        {
            // Starts as an empty list so a failed request returns an empty collection rather than
            // null. A successful response replaces it with data, which is whatever the JSON holds.
            List<PendingStockItem> result = new List<PendingStockItem>();

            List<KeyValuePair> kvpList = new List<KeyValuePair>();
            kvpList.Add(new KeyValuePair("keyword", ""));
            kvpList.Add(new KeyValuePair("filterByProformaInvoiceId", proformaInvoiceId.ToString()));

            await WebClient.Get(WebEndpoint.SearchStockPendingRequest, kvpList, (string response) =>
            {
                PendingStockResponse thisResult = JsonConvert.DeserializeObject<PendingStockResponse>(response);
                result = thisResult.data;

                Toaster.Log(thisResult);
            }, (HttpResponseMessage response) =>
            {
                Toaster.Log(response);
            });

            return result;
        }
        /// <summary>
        /// Deletes a pending item; any successful HTTP response counts as success without
        /// inspecting its body.
        /// </summary>
        public async static Task<bool> DeleteTheNewStockItem(int stockPendingId)
        {
            bool success = false;

            List<KeyValuePair> kvpList = new List<KeyValuePair>();
            kvpList.Add(new KeyValuePair("stockPendingId", stockPendingId.ToString()));

            await WebClient.Get(WebEndpoint.DeleteTheNewStockItem, kvpList, (string result) =>
            {
                success = true;

            }, async (HttpResponseMessage response) =>
            {
                success = false;

                // With a response, the server's message Info is toasted. Without one there is no
                // body to read, so fixed text is shown instead.
                if (response != null)
                {
                    // The error payload is read from the response body, and a message-less body
                    // shows no toast at all.
                    BaseResponse obj = JsonConvert.DeserializeObject<BaseResponse>(await response.Content.ReadAsStringAsync());

                    if (obj?.message != null)
                    {
                        Toaster.Toast(obj.message.Info, ToastType.Error);
                    }
                }
                else
                {
                    Toaster.Toast("Could not delete item.", ToastType.Error);
                }
            });

            return success;
        }
        /// <summary>
        /// Adds a pending item as a new stock item, following the same success and failure handling
        /// as DeleteTheNewStockItem but with its own fallback text.
        /// </summary>
        public async static Task<bool> AddTheNewStockItem(int stockPendingId)
        {
            bool success = false;

            List<KeyValuePair> kvpList = new List<KeyValuePair>();
            kvpList.Add(new KeyValuePair("stockPendingId", stockPendingId.ToString()));

            await WebClient.Get(WebEndpoint.AddTheNewStockItem, kvpList, (string result) =>
            {
                success = true;

            }, async (HttpResponseMessage response) =>
            {
                success = false;

                if (response != null)
                {
                    BaseResponse obj = JsonConvert.DeserializeObject<BaseResponse>(await response.Content.ReadAsStringAsync());

                    if (obj?.message != null)
                    {
                        Toaster.Toast(obj.message.Info, ToastType.Error);
                    }
                }
                else
                {
                    Toaster.Toast("Could not add item", ToastType.Error);

                }
            });

            return success;
        }
        /// <summary>
        /// Links a pending item to an existing stock supplier entry by sending both ids as query
        /// pairs. Unlike add and delete, it also toasts on success.
        /// </summary>
        public async static Task<bool> LinkNewStockItemToExistingStockItem(int stockPendingId, int linkToExistingStockSupplierId)
        {
            bool success = false;

            List<KeyValuePair> kvpList = new List<KeyValuePair>();
            kvpList.Add(new KeyValuePair("stockPendingId", stockPendingId.ToString()));
            kvpList.Add(new KeyValuePair("linkToExistingStockSupplierId", linkToExistingStockSupplierId.ToString()));

            await WebClient.Get(WebEndpoint.LinkNewStockItemToExistingStockItem, kvpList, (string result) =>
            {
                success = true;
                Toaster.Toast("Item Linked Succesfully.", ToastType.Success);

            }, async (HttpResponseMessage response) =>
            {
                success = false;

                if (response != null)
                {
                    BaseResponse obj = JsonConvert.DeserializeObject<BaseResponse>(await response.Content.ReadAsStringAsync());

                    if (obj?.message != null)
                    {
                        Toaster.Toast(obj.message.Info, ToastType.Error);
                    }
                }
                else
                {
                    Toaster.Toast("Could not add item", ToastType.Error);

                }
            });

            return success;
        }
        /// <summary>
        /// Posts an edited stock record for a pending item. Here success requires message.IsSuccess
        /// in the response body, not just a successful HTTP response.
        /// </summary>
        public async static Task<bool> EditTheNewStockItem(StockSupplierWrapper stockSupplierWrapperData, int stockPendingId)
        {
            bool success = false;

            // The anonymous type's property names become the JSON keys, e.g.
            // {"stockSupplierWrapperData":{...},"stockPendingId":12}.
            var requestObject = new
            {
                stockSupplierWrapperData = stockSupplierWrapperData,
                stockPendingId = stockPendingId
            };

            await WebClient.PostJSON(WebEndpoint.EditTheNewStockItem, JsonConvert.SerializeObject(requestObject), (string result) =>
            {
                BaseResponse obj = JsonConvert.DeserializeObject<BaseResponse>(result);

                // Three outcomes: IsSuccess gives a success toast and true. A failure with
                // non-empty Info toasts that Info. Anything else, including a null body, gives the
                // generic message.
                if (obj != null && obj.message.IsSuccess)
                {
                    Toaster.Toast("Item Edited successfully", ToastType.Success);
                    success = true;
                }
                else if (obj != null && !obj.message.IsSuccess && !String.IsNullOrEmpty(obj.message.Info))
                {
                    Toaster.Toast(obj.message.Info, ToastType.Error);
                }
                else
                {
                    Toaster.Toast("Could not save edited item.", ToastType.Error);
                }

            }, (HttpResponseMessage obj) =>
            {
                Toaster.Toast("Could not save edited item.", ToastType.Error);
                success = false;
            });

            return success;
        }
        /// <summary>
        /// Sends the allocation request as-is in JSON. If the HTTP call succeeds but IsSuccess is
        /// false, it returns false and shows no toast.
        /// </summary>
        public async static Task<bool> AllocateStocksToOutletsWrapper(AllocateStocksToOutletsWrapper request)
        {
            bool success = false;

            await WebClient.PostJSON(WebEndpoint.AllocateSelectedStocksOfSupplierToMultipleOutlets, JsonConvert.SerializeObject(request), (string result) =>
            {
                BaseResponse obj = JsonConvert.DeserializeObject<BaseResponse>(result);

                if (obj != null && obj.message.IsSuccess)
                {
                    Toaster.Toast("Item Allocated Successfully", ToastType.Success);
                    success = true;
                }
            }, (HttpResponseMessage obj) =>
            {
                Toaster.Toast("Could not allocate stock", ToastType.Error);
                success = false;
            });

            return success;
        }

     
    }
    /// <summary>
    /// Request shape for entry data. outletId is nullable, so it can serialize as null when no
    /// outlet applies.
    /// </summary>
    public class RequestForEntryDataWrapper
    {
        public string fileName { get; set; }
        public int stockOrderId { get; set; }
        public int proformaInvoiceId { get; set; }
        public int? outletId { get; set; }
    }
    /// <summary>
    /// Uses public fields instead of properties; Newtonsoft.Json serializes public fields too, so
    /// it produces the same JSON keys.
    /// </summary>
    public class DummyOrder
    {
        public int stockOrderId;
        public int proformaInvoiceId;
        public int? outletId;
    }
    /// <summary>
    /// Matches the response envelope read by GetPendingStock: a status message plus the list of
    /// pending items in data.
    /// </summary>
    public class PendingStockResponse
    {
        public Message message { get; set; }
        public List<PendingStockItem> data { get; set; }
    }
    /// <summary>
    /// One pending stock row as returned by the server, plus computed properties used to display
    /// and act on it.
    /// </summary>
    public class PendingStockItem
    {
        public int stockPendingId { get; set; }
        public int stockSupplierId { get; set; }
        public decimal supplierCost { get; set; }
        public string invoiceNumber { get; set; }
        public int supplierId { get; set; }
        public string supplierName { get; set; }
        public int proformaInvoiceId { get; set; }
        public int stockOrderId { get; set; }
        public int outletId { get; set; }
        public string outletName { get; set; }
        public string invoiceContentURL { get; set; }
        public bool isDeleted { get; set; }
        public bool isApproved { get; set; }
        public int linkToExistingStockSupplierId { get; set; }
        public string linkToExistingStockSupplierCode { get; set; }
        public string linkToExistingStockSupplierDesc { get; set; }
        public string dateAdded { get; set; }
        public string dateActionTaken { get; set; }
        public string actionTakenByUser { get; set; }
        public string actionTakenDescription { get; set; }
        public string stockDesc { get; set; }
        public string stockCode { get; set; }
        public string editedStockDesc { get; set; }
        public string editedStockCode { get; set; }
        public bool isEdited { get; set; }

        public Action Selected;

        /// <summary>
        /// Uses ordinal string inequality, so null versus null is unedited while null versus ""
        /// counts as edited.
        /// </summary>
        public bool isCodeEdited
        {
            get
            {
                return stockCode != editedStockCode;
            }
        }
        public bool isDescEdited
        {
            get
            {
                return stockDesc != editedStockDesc;
            }
        }
        public bool isExistedInCorporate { get; set; }

        /// <summary>
        /// A row is tall (85) when there is extra information to show, i.e. the item was edited or
        /// already exists in corporate. Otherwise it is 40. For example, isEdited false and
        /// isExistedInCorporate true gives 85.
        /// </summary>
        public int RowHeight
        {
            get
            {
                if (!isEdited && !isExistedInCorporate)
                {
                    return 40;
                }
                else
                {
                    return 85;
                }
            }
        }
        public double supplierSellingUnit { get; set; }
        public string supplierUnitMeasurement { get; set; }
        public double stockUnit { get; set; }
        public int unitOfMeasurementId { get; set; }
        public string unitOfMeasurementName { get; set; }
        public int stockCategoryId { get; set; }
        public bool isNonFoodItem { get; set; }

        /// <summary>
        /// Each read flips a static flag shared by every item, so the colour follows the order of
        /// reads, not the row's position. Starting from false, the first read gives "fff" and the
        /// next gives "f1f1f1". Reading the same item twice alternates its colour.
        /// </summary>
        public Color RowColor
        {
            get
            {
                RowIsEven = !RowIsEven;

                if(!RowIsEven)
                {
                    return Color.FromHex("f1f1f1");
                }
                return Color.FromHex("fff");
            }
        }

        /// <summary>
        /// Static, so one toggle state spans all PendingStockItem instances for the app's lifetime.
        /// </summary>
        static bool RowIsEven { get; set; }

        /// <summary>
        /// Builds a new list on each read. The first entry is a prompt rather than an action. Items
        /// already in corporate omit "Add", so indexes shift: "Edit" sits at index 2 there but at 3
        /// otherwise. Any index-based handling must follow the label.
        /// </summary>
        public List<string> Actions
        {
            get
            {
                if (isExistedInCorporate)
                {
                    return new List<string>() { "Please select an action", "Link", "Edit", "Delete", "Allocate" };
                }
                else
                {
                    return new List<string>() { "Please select an action", "Link", "Add", "Edit", "Delete", "Allocate" };
                }
            }
        }
    }
    /// <summary>
    /// Status block of server responses. IsSuccess and Info drive the toasts in the methods above.
    /// </summary>
    public class Message
    {
        public bool IsSuccess { get; set; }
        public string Info { get; set; }
        public int ReturnId { get; set; }
    }
}
