using System;
using System.Collections.ObjectModel;
using XLabs.Forms.Mvvm;

namespace BraneTro.ViewModels
{
    /// <summary>
    /// The lines of a purchase invoice picked from the stock list, with their total.
    /// </summary>
    public class InvoiceItemListViewModel : ViewModel
    {
        protected double _totalPrice;

        public ObservableCollection<InvoiceItemViewModel> ItemList { get; private set; }

        /// <summary>
        /// The line open in the calculator.
        /// </summary>
        public InvoiceItemViewModel CurrentItem { get; set; }

        /// <summary>
        /// Moves CurrentItem one line down and returns it; on the last line it stays there.
        /// </summary>
        public InvoiceItemViewModel NextItem
        {
            get
            {
                var index = ItemList.IndexOf(CurrentItem);
                if (index < ItemList.Count - 1)
                {
                    CurrentItem = ItemList[index + 1];
                }
                return CurrentItem;
            }
        }

        /// <summary>
        /// Moves CurrentItem one line up and returns it; on the first line it stays there.
        /// </summary>
        public InvoiceItemViewModel PreviousItem
        {
            get
            {
                var index = ItemList.IndexOf(CurrentItem);
                if (index > 0)
                {
                    CurrentItem = ItemList[index - 1];
                }
                return CurrentItem;
            }
        }

        public double TotalPrice
        {
            get
            {
                return _totalPrice;
            }
            private set
            {
                SetProperty(ref _totalPrice, value);
            }
        }

        public InvoiceItemListViewModel()
        {
            ItemList = new ObservableCollection<InvoiceItemViewModel>();
        }

        /// <summary>
        /// A stock already in the list gets one more; any other is added as a new line of
        /// quantity 1 with the given discount percentage.
        /// </summary>
        public void AddItemFromStockItem(StockListItemViewModel stock, double discount)
        {
            foreach (var item in ItemList)
            {
                if (item.StockSupplierId == stock.StockSupplierId)
                {
                    item.StockQty += 1;
                    calculateTotalPrice();
                    return;
                }
            }
            ItemList.Add(new InvoiceItemViewModel()
            {
                DiscountPercentage = discount,
                SupplierCost = stock.SupplierCost,
                StockDesc = stock.StockDesc,
                StockId = stock.StockId,
                StockSupplierId = stock.StockSupplierId,
                StockUnit = stock.StockUnit,
                StockUnitOfMeasurementName = stock.UnitOfMeasurementName,
                SupplierStockCode = stock.SupplierStockCode,
                StockQty = 1,
                Index = ItemList.Count
            });
            calculateTotalPrice();
        }

        /// <summary>
        /// Index keeps matching each line's position, so later lines move down by one.
        /// </summary>
        public void RemoveItem(int index)
        {
            if (index >= 0 && index < ItemList.Count)
            {
                ItemList.RemoveAt(index);
                for (var j = index; j < ItemList.Count; j++)
                {
                    ItemList[j].Index -= 1;
                }
            }
            calculateTotalPrice();
        }

        /// <summary>
        /// A line taken down to nothing is removed.
        /// </summary>
        public void DecreaseItemByIndex(int index)
        {
            if (index >= 0 && index < ItemList.Count)
            {
                ItemList[index].StockQty -= 1;
                if (ItemList[index].StockQty <= 0)
                {
                    RemoveItem(index);
                    return;
                }
            }
            calculateTotalPrice();
        }

        public void IncreaseItemByIndex(int index)
        {
            if (index >= 0 && index < ItemList.Count)
            {
                ItemList[index].StockQty += 1;
            }
            calculateTotalPrice();
        }

        /// <summary>
        /// Rounded to 2 places, so it can be compared with the total on the paper invoice.
        /// </summary>
        public void calculateTotalPrice()
        {
            var total = 0.0;
            foreach (var item in ItemList)
            {
                total += item.SubTotal;
            }
            TotalPrice = Math.Round(total, 2);
        }
    }
}
