/*
 * Holds grouped stock takes for a list view and a flag that enables the list. Disabling it also
 * halves ListOpacity to 0.5 through the IsListEnabled setter.
 */
using MvvmHelpers;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using Microsoft.AppCenter.Analytics;

namespace BraneTro.ViewModels.Components
{
    public class StockTakeListSimpleViewModel : BaseViewModel
    {
        public ObservableCollection<StockTakeGroupResponse> StockTakeGroups { get; set; }
        public bool IsListEnabled
        {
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
        protected bool _isEnabled = true;
        public StockTakeListSimpleViewModel()
        {


            IsListEnabled = true;
            StockTakeGroups = new ObservableCollection<StockTakeGroupResponse>();
        }
        /// <summary>
        /// Fetches groups from the stock-take repository with the fixed arguments 0 and 10. It adds
        /// them one by one to the existing collection without clearing it, so repeated calls
        /// accumulate items.
        /// </summary>
        public async Task GetStockTakes()
        {
            var stockTakes = await StockTakeRepository.GetStockTakesInGroup(0, 10);
            foreach (var st in stockTakes)
            {
                StockTakeGroups.Add(st);
            }
        }
    }
}
