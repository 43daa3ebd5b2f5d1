/*
 * Wraps a stock response as a bindable list row, copying its values into a new instance through
 * ClassConverter. Its row colour and both order-mode flags are read from static members of the
 * StockList view, so every row reflects that view's current state rather than its own data.
 */
using System.ComponentModel;
using BraneTro.Models.Response;
using BraneTro.Views;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class StockListItemViewModel : StockResponse, INotifyPropertyChanged
    {
        public int Index { get; set; }

        /// <summary>
        /// Builds a fresh row from a response; Index stays 0 until the caller sets it.
        /// </summary>
        public static StockListItemViewModel GetVM(StockResponse stock)
        {
            StockListItemViewModel view = new StockListItemViewModel();
            ClassConverter.ConvertObject(stock, ref view);
            return view;
        }

        public Color RowColor
        {
            get
            {
                return StockList.GetRowColor(Index);
            }
        }

        private static bool IsEven;

        public Color NewRowColor
        {
            get
            {
                // The toggle is static and shared by all rows, so each read flips it: the first
                // read returns white, the next light grey, and so on, whichever row asks.
                IsEven = !IsEven;
                return IsEven ? Color.FromHex("fff") : Color.FromHex("f1f1f1");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool IsCategoryOrder
        {
            get
            {
                return StockList.IsCategoryList;
            }
        }

        public bool IsSupplierOrder
        {
            get
            {
                return !StockList.IsCategoryList;
            }
        }
    }
}
