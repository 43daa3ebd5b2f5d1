/*
 * Wraps a stock take template so that a list can show which templates are selected. Changing
 * IsSelected raises a notice only for CellColor, which switches between white and light grey; no
 * notice is raised for IsSelected itself.
 */
using System.ComponentModel;
using BraneTro.Models.Response;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class StockTakeAddTemplateItemViewModel : StockTakeTemplateResponse, INotifyPropertyChanged
    {

        protected bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("CellColor");
            }
        }

        public Color CellColor
        {
            get
            {
                if (!_isSelected)
                    return Color.White;

                return Color.FromHex("ccc");
            }
        }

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
