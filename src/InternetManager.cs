/*
 * Tracks whether the app runs offline and moves it between the online and offline modes. GoOffline
 * sets RunOffline and starts a background CheckForReconnect loop, which polls the server and calls
 * GoOnline once the server is reachable (after the user confirms, when asked). GoOnline clears
 * RunOffline, uploads stored orders and whiteboard orders through ProcessOfflineOrders, and
 * broadcasts a Refresh message. CurrentlyProcessing and ReconnectCheckerActive are static guards:
 * a second upload or reconnect checker that finds them set returns at once. CheckValidity decides
 * whether the local store is recent and full enough to use.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Connectivity;
using BraneTro.Service;
using BraneTro.Models.Response;
using System;
using Xamarin.Forms;

namespace BraneTro
{

    public static class InternetManager
    {
        /// <summary>
        /// Set by GoOffline and cleared by GoOnline; a waiting reconnect checker stops when it
        /// finds this cleared.
        /// </summary>
        public static bool RunOffline { get; set; }

        static bool CurrentlyProcessing = false;

        public static bool ReconnectCheckerActive = false;

        /// <summary>
        /// Cached copy of the stored offline-orders setting, refreshed by CheckIfEnabled; GoOffline
        /// does nothing while this is false.
        /// </summary>
        public static bool OfflineModeEnabled = true;

        /// <summary>
        /// Runs GoOnline with no failure toast; being async void, callers cannot await it or see
        /// its result.
        /// </summary>
        public static async void BackgroundGoOnline()
        {
            await GoOnline(false, false);
        }

        public static async Task<bool> GoOnline(bool showConfirmations = true, bool showFailToast = true)
        {
            var wasOffline = RunOffline;
            RunOffline = false;

            // Only the first 22 offline orders decide whether processing starts; SaveAllOrders then
            // reloads up to 10000.
            var offlineOrders = await OfflineStockOrderRepository.Instance.GetStockOrders<StockOrderResponse>(0, 22, -1, "", true);
            var offlineWhiteboardOrders = await OfflineStockOrderRepository.Instance.GetWhiteboardOrders();

            var processed = true;
            if (offlineOrders.Count > 0 || offlineWhiteboardOrders.Count > 0)
                processed = await ProcessOfflineOrders(offlineOrders, offlineWhiteboardOrders, showFailToast);

            // Listeners are told to refresh only when this call ends a period offline; after
            // offline orders, the save dialogs have told them already.
            if (!wasOffline || offlineOrders.Count > 0)
            {
                return processed;
            }
            RunOffline = false;
            MessagingCenter.Send(new InternetMessageManager(), InternetMessageManager.Refresh);

            return processed;
        }


        /// <summary>
        /// Returns false without uploading when another run is active or the device reports no
        /// network. IsConnected checks the local network only, not the server. CurrentlyProcessing
        /// is cleared on every exit, including the exception path.
        /// </summary>
        static async Task<bool> ProcessOfflineOrders(List<StockOrderResponse> offlineOrders, List<WhiteboardStockItemRequest> whiteboardOrders, bool showFailToast)
        {
            if (CurrentlyProcessing)
                return false;
            try
            {
                CurrentlyProcessing = true;
                var connected = CrossConnectivity.Current.IsConnected;
                if (!connected)
                {
                    Toaster.Log(Toaster.COULDNOTCONNECT);
                    if (showFailToast)
                        Toaster.Toast(Toaster.COULDNOTCONNECT, ToastType.Error);

                    CurrentlyProcessing = false;
                    return false;
                }
                // SaveAllOrders reloads the orders itself; the passed list only decides whether it
                // runs.
                if (offlineOrders.Count > 0)
                {
                    var allOrdersSuccessFull = await ElectronicOrderCaching.SaveAllOrders();
                    if (allOrdersSuccessFull)
                    {
                        OfflineOrderingDialogs.DisplaySaveSuccess();
                    }
                    else
                    {
                        OfflineOrderingDialogs.DisplaySaveFail();
                    }
                }
                if (whiteboardOrders.Count > 0)
                    await ElectronicOrderCaching.SaveOfflineWhiteboardOrdersToNet();

                // Returns true once the uploads have been attempted, even when some orders failed
                // and the fail dialog was shown.
                CurrentlyProcessing = false;
                return true;
            }
            catch (Exception e)
            {
                Toaster.Log("Error resending orders " + e);
                CurrentlyProcessing = false;
                return false;
            }
        }

        /// <summary>
        /// Opens the database before the setting is turned on, so if it was off the connection
        /// stays null until the next GetConnection call runs Init again.
        /// </summary>
        internal static async Task EnableOfflineMode()
        {
            await OrderDatabase.GetConnection();
            await LocalData.GetCurrentOutletId();
            await LocalData.SetOfflineOrdersEnabled(true);
        }

        public static void GoOffline(bool triggeredManually = false)
        {
            if (!OfflineModeEnabled)
                return;

            if (RunOffline)
                return;

            RunOffline = true;
            // Manual offline waits 300000 ms before the first check and then asks before
            // reconnecting; automatic offline waits 20000 ms and reconnects without asking.
            var retryAfter = triggeredManually ? 300000 : 20 * 1000;
            var reconnectTask = Task.Run(() => CheckForReconnect(retryAfter, triggeredManually));
            Toaster.Log($"{reconnectTask} is delibertately running in the background and not awaited");
        }

        /// <summary>
        /// Shown on the main thread; Yes goes offline as an automatic switch, which uses the 20000
        /// ms interval and no reconnect prompt.
        /// </summary>
        public static void PromptForOffline()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await UserDialogs.Instance.ConfirmAsync("Your internet seems unstable. If you would like to place orders in an area with poor internet you can continue offline and save orders when internet becomes available \n\n would you like to go offline now?", "Offline usage", "Yes", "No");
                if (result)
                {
                    GoOffline();
                }
            });
        }

        internal static async Task<bool> CheckIfEnabled()
        {
            OfflineModeEnabled = await LocalData.GetOfflineOrdersEnabled();
            return OfflineModeEnabled;
        }

        /// <summary>
        /// After waiting retryAfter ms it returns if the app is already online. A server not
        /// reachable within 5000 ms schedules a new check with the same settings. The guard is
        /// cleared before each reschedule so that the new check can run.
        /// </summary>
        public static async Task CheckForReconnect(int retryAfter = 60000, bool requirePromptForReconnect = false)
        {
            if (ReconnectCheckerActive)
                return;
            ReconnectCheckerActive = true;
            await Task.Delay(retryAfter);
            if (!RunOffline)
            {
                ReconnectCheckerActive = false;
                return;
            }
            var connected = await CrossConnectivity.Current.IsReachable(WebEndpoint.Server, 5000);

            if (!connected)
            {
                ReconnectCheckerActive = false;
                var task = Task.Run(() => CheckForReconnect(retryAfter, requirePromptForReconnect));
                return;
            }

            var reconnect = !requirePromptForReconnect;
            if (!reconnect)
            {
                reconnect = await UserDialogs.Instance.ConfirmAsync("Internet connected, would you like to go back online?", "Internet available", "Yes", "No");
            }
            if (reconnect)
            {
                ReconnectCheckerActive = false;
                await GoOnline();
            }
            else
            {
                // After a No, the next check uses the defaults: it waits 60000 ms and asks
                // nothing, so it reconnects on its own.
                ReconnectCheckerActive = false;
                var task = Task.Run(() => CheckForReconnect());
                Toaster.Log($"Not connected, will check again {task.Status}");
            }
        }

        public static async Task<bool> CheckValidity()
        {
            // An unset stamp is DateTime.MinValue, so the check fails until DownloadAll writes
            // one. Example: a stamp of 10:00 yesterday plus one day is 10:00 today, so at 10:01
            // this returns false.
            var lastSync = await OrderDatabase.GetLastFullSync();
            var expiresAfterDays = 1;
            if (lastSync.AddDays(expiresAfterDays).CompareTo(DateTime.Now) < 0)
                return false;
            // Beyond freshness, the store needs at least one supplier, one stock order and one
            // stock item.
            var suplliers = await OfflineSupplierRepository.Instance.GetSuppliers("");
            if (suplliers.Count < 1)
                return false;
            var stockOrders = await OfflineStockOrderRepository.Instance.GetStockOrders<StockOrderResponse>(0, 22, -1, "", false);
            if (stockOrders.Count < 1)
                return false;
            var stocks = await OfflineStockRepository.Instance.GetStocks(-1, false, 0, 30);
            if (stocks.Count < 1)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Holds the MessagingCenter key that GoOnline sends when it ends a period offline.
    /// </summary>
    public class InternetMessageManager
    {
        public const string Refresh = "Refresh";
    }
}
