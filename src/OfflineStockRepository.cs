/*
 * Keeps supplier stock lists in a local SQLite table that can be read without a connection,
 * through one shared repository instance. GetStocks reads rows, optionally filtered by supplier
 * and description, and pages through them in memory. SaveStocks replaces one supplier's rows, or
 * upserts row by row. SaveStocksDiagnotics upserts only keys not yet stored and logs row counts,
 * adding the shortfall to a static running total.
 */
using BraneTro.Models.Response;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BraneTro
{
    public class OfflineStockRepository
    {
        private static OfflineStockRepository _instance;
        /// <summary>
        /// Created on first access; the private constructor leaves this property as the only way to
        /// get an instance.
        /// </summary>
        public static OfflineStockRepository Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OfflineStockRepository();
                }

                return _instance;
            }
        }

        private OfflineStockRepository()
        {
        }

        /// <summary>
        /// Creates the table if absent, then loads every matching row before paging, so the page
        /// costs a full read. With the default supplierId of -1 the description is ignored.
        /// </summary>
        public async Task<List<StockResponse>> GetStocks(int supplierId = -1, bool includeRecipes = false, int start = 0, int limit = 30, string description = "")
        {
            var db = await OrderDatabase.GetConnection();
            await db.CreateTableAsync<StockResponse>();

            List<StockResponse> stocks;
            if (supplierId == -1)
            {
                stocks = await db.Table<StockResponse>().ToListAsync();
            }
            else
            {
                stocks = await db.Table<StockResponse>().Where(x => x.SupplierId == supplierId && x.StockDesc.ToLower().Contains(description.ToLower())).ToListAsync();
            }

            // Example: with 45 rows, start 30 and limit 30, limit becomes 15 and rows 30 to 44
            // come back. A start equal to the count gives an empty range.
            if (start > stocks.Count)
            {
                return new List<StockResponse>();
            }

            if (start + limit > stocks.Count)
            {
                limit = stocks.Count - start;
            }

            return stocks.GetRange(start, limit);
        }

        /// <summary>
        /// Returns true on each path that completes, including a null or empty list, which never
        /// opens the connection.
        /// </summary>
        public async Task<bool> SaveStocks(List<StockResponse> stocks, bool clearOld = true)
        {
            if (stocks == null || stocks.Count < 1) return true;

            var db = await OrderDatabase.GetConnection();

            if (clearOld)
            {
                // The supplier is taken from the first item only, so the list is assumed to hold
                // one supplier's stock.
                int supId = stocks[0].SupplierId;
                var stocksInDb = await db.Table<StockResponse>().Where(x => x.SupplierId == supId).ToListAsync();
                if (stocksInDb != null && stocksInDb.Count > 0)
                {
                    foreach (StockResponse res in stocksInDb)
                    {
                        // Rows are deleted before the insert and stay deleted even if the insert
                        // then fails and falls back to the retry.
                        await db.DeleteAsync(res);
                    }
                }

                try
                {
                    await db.InsertAllAsync(stocks);
                }
                catch (System.Exception e)
                {
                    Toaster.Log("Duplicate stocks" + e);
                    await Task.Delay(1000);
                    // The retry inserts or replaces each row, so a key given twice or saved under
                    // another supplier no longer fails it after the one-second pause.
                    return await this.SaveStocks(stocks, false);
                }
            }
            else
            {
                foreach (StockResponse s in stocks)
                {
                    await db.InsertOrReplaceAsync(s);
                }
            }

            return true;
        }

        /// <summary>
        /// Static, so it sums across every call and instance for the life of the process.
        /// </summary>
        public static int missingRows = 0;
        public async Task<bool> SaveStocksDiagnotics(List<StockResponse> stocks)
        {
            var db = await OrderDatabase.GetConnection();
            await db.CreateTableAsync<StockResponse>();
            int sizeBeforeInsert = await db.Table<StockResponse>().CountAsync();
            int noRowsUpdated = 0;
            foreach (var stock in stocks)
            {
                StockResponse keyInUse = null;
                
                try
                {
                    // Looks the row up by StockSupplierId; when no row is found the lookup throws,
                    // the catch leaves keyInUse null, and the stock is inserted.
                    keyInUse = await db.GetAsync<StockResponse>(stock.StockSupplierId);
                }
                catch (System.Exception e)
                {
                    Toaster.Log(e);
                }

                if (keyInUse == null)
                {
                    // Adds the row count each upsert reports, giving the total logged as
                    // successfully added.
                    noRowsUpdated += await db.InsertOrReplaceAsync(stock);
                    Toaster.Log((await db.GetAsync<StockResponse>(stock.StockSupplierId)).StockSupplierId + "added");
                }
                else
                {
                    Toaster.Log(stock.StockSupplierId + "exists for supplier: " + stock.SupplierId);
                }
            }

            int sizeAfterInsert = await db.Table<StockResponse>().CountAsync();
            // Example: 100 rows before, 10 stocks given, 3 already stored, 107 after: this adds
            // -3.
            missingRows += sizeAfterInsert - sizeBeforeInsert - stocks.Count;

            // Checked only after the loop, where an empty list has changed nothing; it keeps
            // stocks[0] below from being read.
            if (stocks.Count < 1)
            {
                Toaster.Log("No Stocks For This Supplier");
                return true;
            }

            Toaster.Log("\nAdding stock for supplier: " + stocks[0].SupplierId);
            Toaster.Log("Starting Size: " + sizeBeforeInsert + " rows");
            Toaster.Log("Tried to Add " + stocks.Count + " rows");
            Toaster.Log("Successfully Added: " + noRowsUpdated + " rows");
            Toaster.Log("EndingSize: " + sizeAfterInsert);

            Toaster.Log("Failed to add: " + (stocks.Count - noRowsUpdated) + " rows");

            Toaster.Log("\nTotal missing from this supplier: " + (sizeAfterInsert - sizeBeforeInsert - stocks.Count));

            Toaster.Log("\nTotal missing ever: " + missingRows);

            return true;
        }
    }
}
