/*
 * Presents one wastage item as a list row with an alternating background and a computed subtotal.
 * Callers set Index for the striping and call UpdateView after changing values so that bindings
 * refresh.
 */
using BraneTro.Models.Response;
using System.ComponentModel;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class WastageDetailItemViewModel : WastageItemResponse, INotifyPropertyChanged
    {
        #region properties
        public int Index { get; set; }

        public Color RowColor
        {
            get
            {
                // Odd indexes get light grey f1f1f1 and even ones white, so rows 0, 1, 2 show
                // white, grey, white.
                if (Index % 2 != 0)
                    return Color.FromHex("f1f1f1");
                else
                    return Color.FromHex("fff");
            }
        }

        public double Subtotal
        {
            get
            {
                // For example, Cost 2.5 and Quantity 4 give 10.
                return Cost * Quantity;
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdateView()
        {
            OnPropertyChanged("Cost");
            OnPropertyChanged("Quantity");
            OnPropertyChanged("RecordDate");
            OnPropertyChanged("Subtotal");
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
