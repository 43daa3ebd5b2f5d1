/*
 * Pages stock items for a supplier into an observable collection for a popup list, and links a
 * pending stock item to a chosen existing one. GetStocks either loads the first page or appends
 * the next page, and it remembers the last search keyword so load-more requests reuse it.
 * SupplierId and PendingStockId must be set before GetStocks or Link is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BraneTro.Repositories;
using BraneTro.ViewModels;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using Debug = System.Diagnostics.Debug;
using System.Diagnostics;

namespace BraneTro
{
    public class StockListPopupViewModel : XLabs.Forms.Mvvm.ViewModel
    {
        public ObservableCollection<StockListItemViewModel> Stocks { get; set; } = new ObservableCollection<StockListItemViewModel>();

        private string LastSearch = "";

        public int PendingStockId { get; set; }

        /// <summary>
        /// When loadingMore is true, the passed keyword is ignored and LastSearch is used instead;
        /// otherwise the keyword becomes the new LastSearch.
        /// </summary>
        public async Task GetStocks(string keyword = "", bool loadingMore = true)
        {
            Views.UnallocatedItemsPage.ShowLoadingIndicator(true);

            if (loadingMore == true)
            {
                keyword = LastSearch;
            }
            else
            {
                LastSearch = keyword;
            }

            // An empty list loads from offset 0. A non-empty one appends from offset Stocks.Count,
            // so with 22 items shown the next request starts at 22, even when the keyword has just
            // changed.
            if (this.Stocks == null || this.Stocks.Count == 0)
            {
                //Create view of stock
                List<StockListItemViewModel> stocks = await StockRepository.GetStocksVM(this.SupplierId, false, 0, 22, keyword, 15);

                this.Stocks.Clear();
                foreach (StockListItemViewModel stock in stocks)
                {
                    this.Stocks.Add(stock);
                }
            }
            else
            {
                List<StockListItemViewModel> stocks = await StockRepository.GetStocksVM(this.SupplierId, false, this.Stocks.Count, 22, keyword, 15);

                foreach (StockListItemViewModel stock in stocks)
                {
                    this.Stocks.Add(stock);
                }

            }

            Views.UnallocatedItemsPage.ShowLoadingIndicator(false);
        }

        public async Task Link(int id)
        {
            await StockPendingRepository.LinkNewStockItemToExistingStockItem(this.PendingStockId, id);
        }

        public ICommand LoadStocksCommand
        {
            get
            {
                // A new Command is built on every read, and it always loads more under the last
                // keyword.
                return new Command(async (obj) =>
                {
                    await this.GetStocks(loadingMore: true);
                });
            }
        }

        public int SupplierId { get; internal set; }

        public string SupplierName { get; internal set; }

        public string PendingDescription { get; internal set; }
    }
}
