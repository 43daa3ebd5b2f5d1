/*
 * Keeps one shared SQLite connection to a database file named per user and outlet, plus the
 * metadata row stored in that file. GetConnection opens the connection lazily and opens it again
 * when the current outlet differs from the one it was opened for. Init opens it only while offline
 * orders are enabled, creates the tables and loads or creates the metadata row. The last-full-sync
 * get and set calls read and write that row.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.Service;
using PCLStorage;
using SQLite;

namespace BraneTro
{
    public static class OrderDatabase
    {
        private static SQLiteAsyncConnection _Connection;

        public static async Task<SQLiteAsyncConnection> GetConnection()
        {
            // Runs Init on first use and after an outlet switch, so each outlet gets its own file.
            if (_Connection == null ||
                LocalData.OutletId != CurrentOutletId)
                await Init();
            return _Connection;
        }

        private static async Task Init()
        {
            if (!await InternetManager.CheckIfEnabled())
            {
                // With offline orders disabled, GetConnection returns null, and each later call
                // tries Init again.
                _Connection = null;
                return;
            }

            var path = await GetFilePath();
            // Without FullMutex each call takes the connection's lock, so a background read cannot
            // hold the tables while a sync drops and refills them ("database table is locked").
            _Connection = new SQLiteAsyncConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true);
            await _Connection.CreateTablesAsync<StockResponse, StockOrderResponse, StockOrderItemResponse, SupplierContactResponse>();
            await _Connection.CreateTablesAsync<StockOrderItemResponse, SupplierResponse, WhiteboardStockItemRequest, WhiteboardStockItemDetailsRequest>();
            await _Connection.CreateTableAsync<OrderingMetadata>();
            CurrentOutletId = LocalData.OutletId;
            var dbName = $"LORRIRIA_{LocalData.UserId}_{LocalData.OutletId}.db3";
            // The metadata row always has Id 0. The first open of a file creates it with the file
            // name and outlet, and later opens reuse the stored row with its sync stamps.
            var meta = await _Connection.FindAsync<OrderingMetadata>(x => x.Id == 0);
            if (meta == null)
            {
                meta = new OrderingMetadata() { DatabaseName = dbName, OutletId = LocalData.OutletId };
                await _Connection.InsertOrReplaceAsync(meta);
            }
            MetaData = meta;
        }

        public static async Task<string> GetFilePath()
        {
            var folder = FileSystem.Current.LocalStorage;
            // Uses the same name pattern as Init, so the path follows the current user and outlet;
            // OpenIfExists reuses an existing file.
            var dbName = $"LORRIRIA_{LocalData.UserId}_{LocalData.OutletId}.db3";

            var file = await folder.CreateFileAsync(dbName, CreationCollisionOption.OpenIfExists);
            return file.Path;
        }


        private static string CurrentOutletId;
        private static OrderingMetadata MetaData { get; set; }



        public static void ChangeOutlet()
        {
            if (CurrentOutletId == LocalData.OutletId)
                return;

            GetConnection();
        }

        public static async Task SetLastFullSync(DateTime lastSync)
        {
            var conn = await GetConnection();
            MetaData.LastFullSync = lastSync;
            await conn.InsertOrReplaceAsync(MetaData);
        }

        public static async Task<DateTime> GetLastFullSync()
        {
            var conn = await GetConnection();
            Toaster.Log($"DB connected:{conn}");
            return MetaData.LastFullSync;
        }
    }
}
