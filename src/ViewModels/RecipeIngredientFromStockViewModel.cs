/*
 * Binds a stock-based recipe ingredient response to the UI. It adds no notifying setters, so
 * UpdateView must be called after values change to refresh the portion, wastage and cost bindings.
 */
using System.ComponentModel;
using BraneTro.Models.Response;

namespace BraneTro.ViewModels
{
    public class RecipeIngredientFromStockViewModel : RecipeIngredientResponse, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RecipeIngredientFromStockViewModel()
        {

        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The event is null while nothing is subscribed, so this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void UpdateView()
        {
            this.OnPropertyChanged("PortionUnit");
            this.OnPropertyChanged("StockWastage");
            this.OnPropertyChanged("CostPerUnit");
            this.OnPropertyChanged("CostPerQty");
        }
    }
}
