/*
 * Stores suppliers and their contacts in the local SQLite database so they can be used offline,
 * behind one shared instance created on first access. SaveAllSuppliers replaces suppliers as a
 * whole list, and SaveSupplier adds or replaces them one at a time. Contacts are added or replaced
 * one by one and read back per supplier, one page at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using Newtonsoft.Json.Linq;
using SQLite;

namespace BraneTro
{
    public class OfflineSupplierRepository
    {
        #region Instance

        private static OfflineSupplierRepository _instance;

        private OfflineSupplierRepository()
        {
        }

        /// <summary>
        /// Created on first access. The private constructor leaves this property as the only way to
        /// reach the repository.
        /// </summary>
        public static OfflineSupplierRepository Instance
        {
            get
            {
                if (_instance == null) _instance = new OfflineSupplierRepository();
                return _instance;
            }
        }

        #endregion

        #region Properties

        public bool IsAvailable { get; set; }

        #endregion

        #region Contact Methods

        /// <summary>
        /// Loads every contact of the supplier and then pages in memory. A start past the end gives
        /// an empty list, and a page that runs past the end is cut short.
        /// </summary>
        public async Task<List<SupplierContactResponse>> GetContacts(int supplierId, int start = 0, int limit = 1000)
        {
            List<SupplierContactResponse> allContacts = await (await OrderDatabase.GetConnection()).Table<SupplierContactResponse>().Where(x => x.SupplierId == supplierId).ToListAsync();

            if (start > allContacts.Count)
                return new List<SupplierContactResponse>();

            if (start + limit > allContacts.Count)
                limit = allContacts.Count - start;

            return allContacts.GetRange(start, limit);
        }

        #endregion

        #region Supplier Methods



        public async Task<List<SupplierResponse>> GetSuppliers(string name = "")
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            await db.CreateTableAsync<SupplierResponse>();
            // The name is matched ignoring case, and an empty name returns every supplier.
            return await db.Table<SupplierResponse>().Where(x => x.SupName.ToLower().Contains(name.ToLower())).ToListAsync();
        }

        public async Task<SupplierResponse> GetSupplierById(int id = -1)
        {
            // GetAsync throws when no supplier has this id.
            return await (await OrderDatabase.GetConnection()).GetAsync<SupplierResponse>(id);
        }

        public async Task<bool> SaveAllSuppliers(List<SupplierResponse> suppliers, bool clearOld = true)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();

            // An empty list returns false and leaves the stored suppliers untouched.
            if (suppliers.Count < 1)
                return false;

            // Dropping and recreating the table leaves it holding exactly the new list.
            await db.DropTableAsync<SupplierResponse>();
            await db.CreateTableAsync<SupplierResponse>();
            await db.InsertAllAsync(suppliers);

            // Reads the first supplier back by SupId and logs its name.
            SupplierResponse supplier = await db.GetAsync<SupplierResponse>(suppliers[0].SupId);
            Toaster.Log(supplier.SupName, "SaveAllSuppliers");

            return true;
        }

        public async Task<bool> SaveSupplier(SupplierResponse supplier)
        {
            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();
            // True when the insert or replace reports at least one row.
            return await db.InsertOrReplaceAsync(supplier) > 0;
        }

        internal async Task<bool> SaveContacts(List<SupplierContactResponse> contacts)
        {
            if (contacts == null || contacts.Count < 1)
                return false;

            SQLiteAsyncConnection db = await OrderDatabase.GetConnection();

            int added = 0;

            foreach (var contact in contacts)
            {
                added += await db.InsertOrReplaceAsync(contact);
            }

            // True only when every contact's insert or replace reported one row.
            if (added == contacts.Count)
                return true;

            return false;
        }

        #endregion
    }
}
