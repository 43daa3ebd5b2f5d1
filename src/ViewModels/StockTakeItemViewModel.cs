/*
 * Adapts a stock take record for a list row, choosing from its template list whether the
 * view-template or add-template button shows, and picking colours from Index. Both button flags
 * are read-only and derive from StocktakeTemplates, so a null or empty list shows the add button.
 */
using System.ComponentModel;
using BraneTro.Models.Response;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class StockTakeItemViewModel : StockTakeResponse, INotifyPropertyChanged
    {
        public int Index { get; set; }

        public bool IsViewTemplateButtonVisible
        {
            get
            {
                // A null list yields null, and null > 0 is false, so the add button shows in that
                // case.
                return this.StocktakeTemplates?.Count > 0;
            }
        }

        public bool IsAddTemplateButtonVisible
        {
            get { return !IsViewTemplateButtonVisible; }
        }

        public Color TemplateButtonColor
        {
            // Uses the opposite parity to RowColor: odd indexes are white here but light grey
            // there.
            get { return this.Index % 2 != 0 ? Color.FromHex("fff") : Color.FromHex("f1f1f1"); }
        }

        public Color RowColor
        {
            get
            {
                // Index -1 gets a distinct colour in place of the alternating pair.
                if (this.Index == -1)
                    return Color.FromHex("1abc9c");
                else
                    return this.Index % 2 != 0 ? Color.FromHex("f1f1f1") : Color.FromHex("fff");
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
