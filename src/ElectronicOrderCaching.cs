/*
 * Moves stock-order data between the server and the local offline store in both directions.
 * Uploads start in SaveAllOrders, which replays each stored offline order through
 * SaveOfflineOrderToNet. That method picks a branch from the order's reconnect action, saves the
 * order through StockOrderRepository, runs that action's follow-up step and deletes the local copy
 * once the save callback fires. Downloads run through DownloadAll, which stores orders, suppliers
 * with their stock and contacts, and templates, then stamps the sync time. The static flags are
 * shared state: ShouldStop makes downloads skip their local writes, and IsBusy turns away a second
 * DownloadAll while one runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace BraneTro
{
    public class ElectronicOrderCaching
    {
        /// <summary>
        /// When set, DownloadContacts and DownloadStockOrderData still fetch from the server but
        /// skip writing the result to the local store.
        /// </summary>
        public static bool ShouldStop;
        public static bool OutletChangedRefreshRequested;
        /// <summary>
        /// Set at the start of DownloadStocks and DownloadContacts and cleared after their awaited
        /// work.
        /// </summary>
        public static bool priorityCallInProgress;
        /// <summary>
        /// Holds the supplier id of the latest DownloadStocks or DownloadContacts call; nothing
        /// here resets it when the call ends.
        /// </summary>
        public static int SupplierAlreadyCaching;

        public ElectronicOrderCaching()
        {
        }

        /// <summary>
        /// Set and cleared only by DownloadAll, which clears it after success and after a caught
        /// failure alike.
        /// </summary>
        public static bool IsBusy { get; private set; }


        /// <summary>
        /// Returns true only when every stored order uploads, either on its first try or on its
        /// single retry.
        /// </summary>
        public static async Task<bool> SaveAllOrders()
        {
            // Reads up to 10000 offline orders in one page; a null or empty result counts as
            // success so callers report nothing to upload.
            var orders = await OfflineStockOrderRepository.Instance.GetStockOrders<StockOrderResponse>(0, 10000, -1, "", true);
            if (orders == null || orders.Count < 1)
                return true;

            var allSuccessfull = true;
            foreach (var order in orders)
            {
                var orderId = await SaveOfflineOrderToNet(order);
                // An id below 1 is a failure: 0 when no save callback fired, -1 when the
                // save-and-send branch got no id. An order deleted for having no items also
                // returns 0, so it is retried once and counted as failed. The loop goes on after a
                // failure, so later orders still upload.
                if (orderId < 1)
                {
                    orderId = await SaveOfflineOrderToNet(order);
                    if (orderId < 1)
                        allSuccessfull = false;
                }
            }

            return allSuccessfull;
        }

        /// <summary>
        /// Returns the server's new order id, 0 when no save callback fired, or -1 when the
        /// save-and-send branch got no id back.
        /// </summary>
        public static async Task<int> SaveOfflineOrderToNet(StockOrderResponse order, bool shouldSendEmail = true)
        {
            Toaster.Log("1");
            var newOrderId = 0;

            // Items are reloaded from the local store (up to 10000) and replace the list the order
            // carried, so the save call gets the stored lines.
            order.items = await OfflineStockOrderRepository.Instance.GetOrderItems<StockOrderItemResponse>(order.StockOrderId, 0, 10000, false);

            // An order with no items or with any zero-quantity line is deleted locally and not
            // uploaded.
            if (order.items.Count == 0 || order.items.Any((x) => x.StockQty == 0))
            {
                Toaster.Log("11");
                await OfflineStockOrderRepository.Instance.DeleteOfflineOrder(order.StockOrderId);
                return newOrderId;
            }
            // saveSuccess and newOrderId change only inside the repository callbacks and are read
            // once each awaited call has returned.
            var saveSuccess = false;

            Toaster.Log("2");
            // Plain save: the shared tail below deletes the local copy if the callback fired.
            if (order.ReconnectAction == OrderReconnectAction.Save)
            {
                await StockOrderRepository.SaveOfflineOrder(order, (int newId) =>
                {
                    Toaster.Log("3");
                    newOrderId = newId;
                    saveSuccess = true;
                });
                Toaster.Log("4");
            }
            else if (order.ReconnectAction == OrderReconnectAction.SaveAndSend && shouldSendEmail)
            {
                // In this branch the email is linked through the save call's return value, not the
                // callback's newId.
                var orderId = await StockOrderRepository.SaveOfflineOrder(order, (int newId) =>
                {
                    Toaster.Log("5");
                    newOrderId = newId;
                    saveSuccess = true;
                });
                Toaster.Log("6");

                Toaster.Log("7");

                var sendSuccess = false;
                var emailRecord = order.ReconnectEmail;
                emailRecord.StockOrderId = orderId;
                // An id below 1 means the save produced no server order, so the method returns -1
                // and the local order is kept.
                if (emailRecord.StockOrderId < 1)
                {
                    Toaster.Log("8");
                    Toaster.Toast("Stock Not Saved", ToastType.Error);
                    Toaster.Log(($"Stock or is negative: {emailRecord.StockOrderId}"));
                    saveSuccess = false;
                    return -1;
                }
                await SendEmailRepository.SendEmail(emailRecord, () =>
                {
                    Toaster.Log("9");
                    sendSuccess = true;
                });
                Toaster.Log("10");
                // If the save worked but the email did not go out, the shared tail below still
                // deletes the local order because saveSuccess is set.
                if (sendSuccess)
                {
                    Toaster.Log("11");
                    await OfflineStockOrderRepository.Instance.DeleteOfflineOrder(order.StockOrderId);
                }
                Toaster.Log("12");
            }
            else if (order.ReconnectAction == OrderReconnectAction.SaveAndAddToWhiteboard)
            {
                await StockOrderRepository.SaveOfflineOrder(order, (int newId) =>
                {
                    Toaster.Log("13");
                    newOrderId = newId;
                    saveSuccess = true;
                });
                Toaster.Log("14");
                // A failed save keeps the order for the next reconnect and skips the whiteboard.
                if (!saveSuccess)
                    return newOrderId;
                // saveSuccess is already true here, so the shared tail deletes the local order
                // whether or not this status update succeeds.
                await StockOrderRepository.UpdateMultiSupplierOrderStatus(newOrderId, async () =>
                {
                    await OfflineStockOrderRepository.Instance.DeleteOfflineOrder(order.StockOrderId);
                }, null);
            }
            else if (order.ReconnectAction == OrderReconnectAction.SendRequisition)
            {
                // Collects each line's supplier-stock id so the server can return replacement ids
                // for this supplier.
                var stockIds = new List<int>();
                foreach (var item in order.items)
                {
                    stockIds.Add(item.StockSupplierId);
                }

                var stockRelations = await StockOrderRepository.GetRealStockSupplierIds(stockIds, order.SupplierId);
                if (stockRelations != null)
                {
                    // Lines whose id is in the returned map take the mapped id; other lines, or
                    // all lines when the map is null, keep theirs. Example: a map {12: 40} turns a
                    // line with id 12 into 40 and leaves id 15 alone.
                    foreach (var item in order.items)
                    {
                        if (stockRelations.ContainsKey(item.StockSupplierId))
                        {
                            stockRelations.TryGetValue(
                                item.StockSupplierId, out int replacementId);
                            item.StockSupplierId = replacementId;
                        }
                    }
                }

                await StockOrderRepository.SaveOfflineOrder(order, (int newId) =>
                {
                    Toaster.Log("15");
                    newOrderId = newId;
                    saveSuccess = true;
                });
                Toaster.Log("16");
                // A failed save keeps the order for the next reconnect and sends no requisition.
                if (!saveSuccess)
                    return newOrderId;
                // As in the whiteboard branch, the shared tail deletes the local order whatever
                // this status call reports; both callbacks only log their message.
                await StockOrderRepository.UpdateRequisitionOrderStatus(newOrderId, async (obj) =>
                {
                    await OfflineStockOrderRepository.Instance.DeleteOfflineOrder(order.StockOrderId);
                    Toaster.Log((obj));
                }, (obj) =>
                {
                    Toaster.Log((obj));
                });
            }

            // Every branch whose save callback fired ends with the local order deleted; otherwise
            // the order stays for the next reconnect.
            if (saveSuccess)
            {
                Toaster.Log("17");
                await OfflineStockOrderRepository.Instance.DeleteOfflineOrder(order.StockOrderId);
            }
            else
            {
                Toaster.Log("saving failed");
            }
            Toaster.Log("18");
            return newOrderId;
        }


        /// <summary>
        /// Replaces the supplier's cached stock with up to 10000 items, but only when the server
        /// answers within 1000 ms; otherwise the cache is left as it is.
        /// </summary>
        internal static async Task DownloadStocks(int supplierId)
        {
            priorityCallInProgress = true;
            SupplierAlreadyCaching = supplierId;
            var connected = await CrossConnectivity.Current.IsReachable(WebEndpoint.Server, 1000);
            if (connected)
            {
                var stocks = await StockRepository.GetStocks(supplierId, false, 0, 10000);
                await OfflineStockRepository.Instance.SaveStocks(stocks, true);
            }
            priorityCallInProgress = false;
        }

        /// <summary>
        /// Contacts are fetched only when the server is reachable, and an unreachable server yields
        /// an empty list. The supplier record is fetched either way.
        /// </summary>
        internal static async Task<List<SupplierContactResponse>> DownloadContacts(int supplierId)
        {
            priorityCallInProgress = true;
            SupplierAlreadyCaching = supplierId;
            var contacts = new List<SupplierContactResponse>();
            var connected = await CrossConnectivity.Current.IsReachable(WebEndpoint.Server, 1000);
            if (connected)
            {
                contacts = await BraneTro.Repositories.SupplierRepository.GetContacts(supplierId, 0, 10000);
                if (!ShouldStop)
                    await OfflineSupplierRepository.Instance.SaveContacts(contacts);
            }

            var supplier = await BraneTro.Repositories.SupplierRepository.GetSupplierById(supplierId);
            if (!ShouldStop)
                await OfflineSupplierRepository.Instance.SaveSupplier(supplier);
            priorityCallInProgress = false;
            return contacts;
        }

        /// <summary>
        /// Loads the order by its local id and passes it to the upload overload above.
        /// </summary>
        internal static async Task<int> SaveOfflineOrderToNet(int orderId, bool shouldsendEmail = true)
        {
            var order = await OfflineStockOrderRepository.Instance.GetStockOrderById(orderId);
            return await SaveOfflineOrderToNet(order, shouldsendEmail);
        }

        /// <summary>
        /// Always returns 0, so callers learn the result of each order only through the toasts.
        /// </summary>
        public static async Task<int> SaveOfflineWhiteboardOrdersToNet()
        {
            var orders = await OfflineStockOrderRepository.Instance.GetWhiteboardOrders();
            // Each whiteboard order is removed locally only after its own success callback, so
            // failed ones stay for the next reconnect. The removal is awaited before the next
            // replay can read the orders again.
            foreach (var order in orders)
            {
                var added = false;
                await StockOrderRepository.AddItemsToWhiteBoard(order, () =>
                {
                    Toaster.Toast("Order Added to whiteboard", ToastType.Success);
                    added = true;
                }, () =>
                {
                    Toaster.Toast("Order failed to add to whiteboard", ToastType.Error);
                });
                if (added)
                    await OfflineStockOrderRepository.Instance.DeleteWhiteboardOrder(order.id);
            }
            return 0;
        }

        /// <summary>
        /// Stores the setting that OrderDatabase reads, through InternetManager.CheckIfEnabled,
        /// before it opens a database.
        /// </summary>
        public static async Task Enable(bool shouldEnable)
        {
            await LocalData.SetOfflineOrdersEnabled(shouldEnable);
        }

        /// <summary>
        /// Fetches up to 10000 server orders. Returns false without saving when ShouldStop is set,
        /// otherwise whatever the local save reports.
        /// </summary>
        public static async Task<bool> DownloadStockOrderData()
        {
            var stockOrders = await StockOrderRepository.GetStockOrders<StockOrderResponse>(0, 10000, -1);
            var success = false;
            if (!ShouldStop)
                success = await OfflineStockOrderRepository.Instance.SaveStockOrders(stockOrders, true, false);
            return success;
        }

        /// <summary>
        /// A full sync: fills what the offline path reads (orders, suppliers with their stock and
        /// contacts, templates) and stamps it, so CheckValidity holds for a day.
        /// </summary>
        public static async Task DownloadAll()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Turns on the offline-orders setting, so the GetConnection calls made by the
                // saves below can open the outlet's database.
                await InternetManager.EnableOfflineMode();
                await DownloadStockOrderData();
                var suppliers = await SupplierRepository.GetSuppliers();
                await OfflineSupplierRepository.Instance.SaveAllSuppliers(suppliers);
                foreach (var supplier in suppliers)
                {
                    await DownloadStocks(supplier.SupId);
                    await DownloadContacts(supplier.SupId);
                }
                await OfflineStockOrderRepository.Instance.SaveStockOrderTemplates(await StockOrderRepository.GetStockOrderTemplates());
                // Written only after every step above has finished; any exception skips it and
                // leaves the previous stamp in place.
                await OrderDatabase.SetLastFullSync(DateTime.Now);
            }
            catch (Exception e)
            {
                Toaster.Log("Offline data not downloaded " + e);
            }
            IsBusy = false;
        }
    }
}
