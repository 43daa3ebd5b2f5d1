/*
 * Wraps an order line for display and editing by copying the runtime properties of a
 * StockOrderItemResponse into itself, then keeping a clamped, rounded stock quantity with a
 * derived subtotal and quantity text. Setting StockQty raises change notices for the values built
 * on it, and setting Index refreshes the row colour. The category/supplier flag is static, so it
 * is shared by every line.
 */
using System.ComponentModel;
using System.Reflection;
using BraneTro.Models.Response;
using BraneTro.Views;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class StockOrderDetailItemViewModel : StockOrderItemResponse, INotifyPropertyChanged
    {
        protected double _stockQuantity;
        private int _index;

        public StockOrderDetailItemViewModel(StockOrderItemResponse item)
        {

            // Reads the properties of the source's runtime type, so properties of a derived source
            // are read as well.
            foreach (PropertyInfo propertyInfo in item.GetType().GetRuntimeProperties())
            {
                // Get the properties target value on the specified object
                var value = propertyInfo.GetValue(item);
                propertyInfo.SetValue(this, value);
            }

            // Sends the copied quantity through this class's setter so that clamping, rounding and
            // notifications apply to it.
            StockQty = item.StockQty;
        }

        public StockOrderDetailItemViewModel() { }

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
                OnPropertyChanged("RowColor");
            }
        }

        public Color RowColor
        {
            get
            {
                return StockOrderDetailItem.GetRowColor(_index);
            }
        }

        public string Unit
        {
            get
            {
                return $"{StockUnit} {StockUnitOfMeasurementName}";
            }
        }

        public double StockQty
        {
            get
            {
                return _stockQuantity;
            }

            set
            {
                _stockQuantity = value;
                // Negative values become 0 and others are rounded to two places, so 3.456 becomes
                // 3.46 and -1 becomes 0.
                if (value < 0)
                    _stockQuantity = 0;
                else
                    _stockQuantity = System.Math.Round(value, 2);

                OnPropertyChanged("Quantity");
                OnPropertyChanged("StockOrderSubtotal");
                OnPropertyChanged("StockQty");
            }
        }

        public double StockOrderSubtotal
        {
            get
            {
                // Uses the clamped, rounded quantity; for example, 2.5 at a cost of 4.0 gives 10.
                return StockQty * this.StockOrderCost;
            }
        }

        public string Quantity
        {
            get
            {
                return $"{StockQty} ({SupplierUnitMeasurement})";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public string SupplierName { get; set; }
        /// <summary>
        /// Static, so setting it flips IsSupplierOrder and IsByCategory for every line at once, and
        /// no change notice is raised.
        /// </summary>
        public static bool IsCategoryOrder { get; set; }
        public bool IsSupplierOrder { get { return !IsCategoryOrder; } }
        public bool IsByCategory { get { return IsCategoryOrder; } }
    }
}
