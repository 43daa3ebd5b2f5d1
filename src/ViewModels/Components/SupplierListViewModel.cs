/*
 * Loads suppliers for the current outlet into grouped, filterable form, backed by a static list
 * shared by every instance. GetSuppliers fetches afresh only when that list is empty or was filled
 * for another outlet; otherwise it uses a copy and refreshes the list in the background. The name
 * filter and grouping are applied to the result, which replaces SupplierGroups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using MvvmHelpers;
using Plugin.Connectivity;

namespace BraneTro.ViewModels.Components
{
    public class SupplierListViewModel : BaseViewModel
    {
        public static List<SupplierResponse> CachedSuppliers { get; set; } = new List<SupplierResponse>();
        static string outletIdWhenCached;
        

        public bool IsListEnabled {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("IsListEnabled");
                OnPropertyChanged("ListOpacity");
            }
        }
        public double ListOpacity
        {
            get
            {
                if (!_isEnabled)
                {
                    return 0.5;
                }
                return 1;
            }
        }
        public ObservableRangeCollection<SupplierGroupResponse> SupplierGroups { get; set; } = new ObservableRangeCollection<SupplierGroupResponse>();
        public int? selectedId { get; set; }
        protected bool _isEnabled = true;

        public SupplierListViewModel()
        {
            IsListEnabled = true;

        }
        public async Task GetSuppliers(string name = "")
        {
            var outletId = await Service.LocalData.GetCurrentOutletId();
            List<SupplierResponse> suppliers;
            // When CachedSuppliers is null the lifted '<' comparison is false, so only an outlet
            // change forces a fetch.
            if (CachedSuppliers?.Count < 1 || outletIdWhenCached != outletId)
            {
                // When online, the outlet id is re-fetched with a true flag before the local id is
                // read again, so the cache is tagged with the id in effect after that call.
                if (CrossConnectivity.Current.IsConnected)
                {
                    await OutletRepository.GetCurrentOutletId(true);
                }

                outletId = await Service.LocalData.GetCurrentOutletId();
                suppliers = await SupplierRepository.GetSuppliers();
                CachedSuppliers = suppliers;
                outletIdWhenCached = outletId;
            }
            else
            {
                suppliers = new List<SupplierResponse>(CachedSuppliers);
                RefreshCacheInBackground();
            }


            if (!string.IsNullOrWhiteSpace(name))
            {
                // Case-insensitive substring match on SupName; for example 'ake' matches 'Bakery'.
                suppliers = new List<SupplierResponse>(suppliers.Where(x => x.SupName.ToLower().Contains(name.ToLower())));
            }
            var supplierGroups = SupplierRepository.GroupSuppliers(suppliers);
            SupplierGroups.Clear();
            SupplierGroups.AddRange(supplierGroups);
        }

        /// <summary>
        /// Declared async void with an empty catch, so a failed refresh neither reaches nor blocks
        /// the caller.
        /// </summary>
        public static async void RefreshCacheInBackground()
        {
            try
            {
                await RefreshCache();
            }
            catch
            {

            }
        }

        public static async Task<bool> RefreshCache()
        {
            bool success = false;
            try
            {
                var outletId = await OutletRepository.GetCurrentOutletId();
                var outletIdNow = await Service.LocalData.GetCurrentOutletId();
                var cachedSuppliers = await SupplierRepository.GetSuppliers();
                // An empty result leaves the previous cache in place. True is returned only when
                // the cache was replaced, and any exception gives false.
                if (cachedSuppliers.Count > 0)
                {
                    CachedSuppliers = cachedSuppliers;
                    outletIdWhenCached = outletIdNow;
                    success = true;
                }
            }
            catch { }
            return success;
        }
    }
}
