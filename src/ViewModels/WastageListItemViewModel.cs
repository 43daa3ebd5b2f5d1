/*
 * Wraps a wastage response as a list row whose background colour is assigned from outside, unlike
 * the detail row, which derives its colour from Index. Assigning RowColor raises PropertyChanged
 * so that a bound row repaints.
 */
using BraneTro.Models.Response;
using System.ComponentModel;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class WastageListItemViewModel : WastageResponse, INotifyPropertyChanged
    {
        #region properties
        /// <summary>
        /// Index raises no change event and has no effect on RowColor in this class.
        /// </summary>
        public int Index { get; set; }

        protected Color _rowColor;
        public Color RowColor
        {
            get
            {
                return _rowColor;
            }
            set
            {
                _rowColor = value;
                this.OnPropertyChanged("RowColor");
            }

        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
