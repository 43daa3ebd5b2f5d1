using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Views;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace BraneTro.ViewModels
{
    /// <summary>
    /// The stock shown by the StockList page: one supplier's stock, all stock (supplier -2), a
    /// category's stock or an advertisement's products, loaded StockList.ITEMS_PER_PAGE at a time
    /// and appended to Stocks.
    /// </summary>
    public class StockListViewModel : ViewModel
    {
        public enum SortOrder
        {
            CATEGORY_ASCENDING,
            CATEGORY_DESCENDING,
            DESC_ASCENDING,
            DESC_DESCENDING,
            SUPP_ASCENDING,
            SUPP_DESCENDING
        }

        public int _supplierID = -1;
        public string _categoryName = "";
        public string _description = "";

        /// <summary>
        /// Set once a page comes back shorter than a full page, so no further page is asked for
        /// until Reset.
        /// </summary>
        public bool allStocksReady;

        /// <summary>
        /// Rows received so far for the current list. It is the offset of the next page, and
        /// differs from Stocks.Count once rows are filtered out or removed by the page's callers.
        /// </summary>
        private int _receivedCount;
        private SortOrder? _sortOrder;
        private AdOrderRequest _adOrder;

        public ObservableCollection<StockListItemViewModel> Stocks { get; private set; }

        public StockCategoryResponse Category { get; set; }
        public bool IsCategoryOrder { get; set; }
        public bool IsAdvertisementOrder { get; set; }

        /// <summary>
        /// Lines already chosen on the page; stocks with the same StockSupplierId are left out of
        /// the list.
        /// </summary>
        public IEnumerable Items { get; set; }

        public Action<bool> ShowIndicatorAction { get; set; }
        public bool IncludeRecipes { get; set; }

        /// <summary>
        /// The "All stocks" entry is chosen: a description search then goes through SearchAllStocks.
        /// </summary>
        public bool SearchingAllStocks { get; set; }

        /// <summary>
        /// Set by the Search button and cleared by Clear; only then is _description applied.
        /// </summary>
        public bool IsSearching { get; set; }

        public ICommand LoadStocksCommand
        {
            get
            {
                return new Command(async () => await GetStocks(), () => !IsBusy && !allStocksReady);
            }
        }

        public StockListViewModel()
        {
            Stocks = new ObservableCollection<StockListItemViewModel>();
        }

        /// <summary>
        /// Loads the next page into Stocks and hides the page's indicator when done.
        /// </summary>
        public async Task GetStocks()
        {
            IsBusy = true;
            ShowIndicatorAction?.Invoke(true);

            string keyword = IsSearching ? _description : "";
            int pageSize = StockList.ITEMS_PER_PAGE;
            List<StockListItemViewModel> stocks;

            if (IsAdvertisementOrder)
            {
                // An advertisement's products all come at once.
                stocks = AdvertisementStocks().Where(x => MatchesDescription(x, keyword)).Select(StockListItemViewModel.GetVM).ToList();
                allStocksReady = true;
            }
            else if (IsCategoryOrder)
            {
                // The category endpoint takes the category name as its keyword, so a description
                // search is applied to the rows received.
                var categoryStocks = await StockOrderRepository.GetStockByCategory<StockResponse>(_categoryName, _receivedCount, pageSize);
                stocks = categoryStocks.Select(StockListItemViewModel.GetVM).ToList();
                _receivedCount += stocks.Count;
                allStocksReady = stocks.Count < pageSize;
                stocks = stocks.Where(x => MatchesDescription(x, keyword)).ToList();
            }
            else if (SearchingAllStocks && IsSearching)
            {
                var found = await StockRepository.SearchAllStocks(keyword, _receivedCount, pageSize, IncludeRecipes);
                stocks = found == null ? new List<StockListItemViewModel>() : found.Cast<StockListItemViewModel>().ToList();
                _receivedCount += stocks.Count;
                allStocksReady = stocks.Count < pageSize;
            }
            else
            {
                stocks = await StockRepository.GetStocksVM(_supplierID, IncludeRecipes, _receivedCount, pageSize, keyword);
                _receivedCount += stocks.Count;
                allStocksReady = stocks.Count < pageSize;
            }

            var chosenIds = Items == null ? new List<int>() : Items.OfType<BaseSupplierStockResponse>().Select(x => x.StockSupplierId).ToList();
            foreach (var stock in stocks)
            {
                if (chosenIds.Contains(stock.StockSupplierId))
                    continue;

                stock.Index = Stocks.Count;
                Stocks.Add(stock);
            }
            Sort();

            IsBusy = false;
            ShowIndicatorAction?.Invoke(false);
        }

        /// <summary>
        /// Lists the products of the advertisement the order is placed from.
        /// </summary>
        public Task GetStocks(AdOrderRequest adOrder)
        {
            _adOrder = adOrder;
            return GetStocks();
        }

        /// <summary>
        /// Empties the list so the next GetStocks starts again from the first page. The supplier,
        /// search and sort settings are kept.
        /// </summary>
        public void Reset()
        {
            Stocks.Clear();
            _receivedCount = 0;
            allStocksReady = false;
        }

        /// <summary>
        /// Sorts the loaded stocks, and every page loaded after them, by the given order.
        /// </summary>
        public void SetOrder(SortOrder order)
        {
            _sortOrder = order;
            Sort();
        }

        private void Sort()
        {
            if (_sortOrder == null)
                return;

            Func<StockListItemViewModel, string> key;
            switch (_sortOrder.Value)
            {
                case SortOrder.CATEGORY_ASCENDING:
                case SortOrder.CATEGORY_DESCENDING:
                    key = x => x.StockCategoryName;
                    break;
                case SortOrder.SUPP_ASCENDING:
                case SortOrder.SUPP_DESCENDING:
                    key = x => x.SupplierName;
                    break;
                default:
                    key = x => x.StockDesc;
                    break;
            }

            bool descending = _sortOrder == SortOrder.CATEGORY_DESCENDING
                || _sortOrder == SortOrder.DESC_DESCENDING
                || _sortOrder == SortOrder.SUPP_DESCENDING;
            var sorted = descending
                ? Stocks.OrderByDescending(key, StringComparer.CurrentCultureIgnoreCase).ToList()
                : Stocks.OrderBy(key, StringComparer.CurrentCultureIgnoreCase).ToList();

            // Rows are moved rather than replaced, so the list keeps the same item instances; each
            // row's Index follows its new position for the zebra colouring.
            for (int i = 0; i < sorted.Count; i++)
            {
                int current = Stocks.IndexOf(sorted[i]);
                if (current != i)
                    Stocks.Move(current, i);

                sorted[i].Index = i;
                sorted[i].OnPropertyChanged("RowColor");
            }
        }

        private List<StockResponse> AdvertisementStocks()
        {
            return _adOrder.orderWrapper.stockOrders.Select(x => new StockResponse
            {
                StockCode = x.stockCode,
                StockDesc = x.stockDesc,
                StockUnit = x.stockUnit,
                UnitOfMeasurementName = x.stockUnitOfMeasurement,
                SupplierCost = x.stockSupplierCost,
                SupplierSellingUnit = x.stockSupplierSellingUnit,
                SupplierUnitMeasurement = x.stockSupplierUnitMeasurement,
                SupplierName = _adOrder.orderWrapper.supplierName
            }).ToList();
        }

        private static bool MatchesDescription(StockResponse stock, string keyword)
        {
            if (string.IsNullOrWhiteSpace(keyword))
                return true;

            return stock.StockDesc != null && stock.StockDesc.IndexOf(keyword.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
