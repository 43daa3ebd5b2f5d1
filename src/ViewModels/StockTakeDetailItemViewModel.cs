/*
 * Adds editable count, subtotal and detail-visibility state to a stock take detail row. Each
 * setter stores its value and raises a change notice under the property's own name. Row colour
 * alternates by Index, but Index raises no notice, so a bound colour only updates when the binding
 * is read again.
 */
using System.ComponentModel;
using BraneTro.Models.Response;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class StockTakeDetailItemViewModel : StockTakeDetailResponse, INotifyPropertyChanged
    {
        public int Index { get; set; }

        public Color RowColor
        {
            // Odd indexes are white and even ones light grey, so index 0 is grey and index 1 is
            // white.
            get { return this.Index % 2 != 0 ? Color.FromHex("fff") : Color.FromHex("f1f1f1"); }
        }

        protected double _qtyCount;
        protected double _qtyCountByMeasurement;
        protected double _subTotal;
        protected bool _showDetails;

        /// <summary>
        /// Held as a plain value; nothing here recomputes it when QtyCount or QtyCountByMeasurement
        /// changes.
        /// </summary>
        public double SubTotal
        {
            get
            {
                return _subTotal;
            }

            set
            {
                _subTotal = value;
                OnPropertyChanged("SubTotal");
            }
        }

        public double QtyCount
        {
            get
            {
                return _qtyCount;
            }
            set
            {
                _qtyCount = value;
                OnPropertyChanged(nameof(QtyCount));
            }
        }

        public double QtyCountByMeasurement
        {
            get
            {
                return _qtyCountByMeasurement;
            }
            set
            {
                _qtyCountByMeasurement = value;
                OnPropertyChanged(nameof(QtyCountByMeasurement));
            }
        }

        public bool ShowDetails
        {
            get
            {
                return _showDetails;
            }
            set
            {
                _showDetails = value;
                OnPropertyChanged(nameof(ShowDetails));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
