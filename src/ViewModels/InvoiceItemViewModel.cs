using System;
using System.ComponentModel;
using BraneTro.Models.Response;

namespace BraneTro.ViewModels
{
    /// <summary>
    /// A receipt line. It adds change notification to the response fields the rows and the
    /// calculator edit, and a sub total worked out from them.
    /// </summary>
    public class InvoiceItemViewModel : InvoiceDetailResponse, INotifyPropertyChanged
    {
        private int _index;

        public InvoiceItemViewModel() { }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                OnPropertyChanged("Index");
            }
        }

        public override double StockQty
        {
            get
            {
                return base.StockQty;
            }
            set
            {
                base.StockQty = value;
                OnPropertyChanged("StockQty");
                OnPropertyChanged("SubTotal");
            }
        }

        /// <summary>
        /// Reads and writes the backing field the base MetaData setter fills.
        /// </summary>
        public new bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public new bool IsParked
        {
            get
            {
                return _isParked;
            }
            set
            {
                _isParked = value;
                OnPropertyChanged("IsParked");
            }
        }

        public new double SupplierCost
        {
            get
            {
                return base.SupplierCost;
            }
            set
            {
                base.SupplierCost = value;
                OnPropertyChanged("SupplierCost");
                OnPropertyChanged("SubTotal");
            }
        }

        public new double DiscountPercentage
        {
            get
            {
                return base.DiscountPercentage;
            }
            set
            {
                base.DiscountPercentage = value;
                OnPropertyChanged("DiscountPercentage");
                OnPropertyChanged("SubTotal");
            }
        }

        public new double InvoiceDetailTax
        {
            get
            {
                return base.InvoiceDetailTax;
            }
            set
            {
                base.InvoiceDetailTax = value;
                OnPropertyChanged("InvoiceDetailTax");
                OnPropertyChanged("SubTotal");
            }
        }

        /// <summary>
        /// The tax amount keyed into the calculator; it is the line's InvoiceDetailTax.
        /// </summary>
        public double InputedTax
        {
            get
            {
                return InvoiceDetailTax;
            }
            set
            {
                InvoiceDetailTax = value;
            }
        }

        /// <summary>
        /// Worked out as the receiving calculator does: the discount is a percentage of quantity
        /// times cost, tax is added as an amount, and the sum is rounded to 2 places.
        /// </summary>
        public double SubTotal
        {
            get
            {
                return Math.Round(StockQty * SupplierCost * (1 - (DiscountPercentage / 100)) + InvoiceDetailTax, 2);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
