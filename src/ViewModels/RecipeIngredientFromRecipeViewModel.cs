/*
 * Wraps a recipe ingredient response for data binding, adding original-unit fields, labour cost
 * and two display strings that join a quantity with its unit name. None of these setters raise
 * change events, so after editing values the caller must invoke UpdateView to make bound views
 * re-read the portion text and cost properties.
 */
using System.ComponentModel;
using BraneTro.Models.Response;
using System;

namespace BraneTro.ViewModels
{
    public class RecipeIngredientFromRecipeViewModel : RecipeIngredientFromRecipeResponse, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int OriginalUnitOfMeasurementId { get; set; }

        public string OriginalUnitOfMeasurementName { get; set; }

        public double LabourCost { get; set; }

        public string PortionUnit
        {
            get
            {
                // With PortionWeight 250 and unit name "g" this gives "250 g"; a null unit name
                // leaves "250 " with a trailing space.
                return String.Format("{0} {1}", PortionWeight, UnitOfMeasurementName);
            }

        }
        public string OriginalPortionUnit
        {
            get
            {
                return String.Format("{0} {1}", OriginalPortionSize, OriginalUnitOfMeasurementName);
            }

        }

        public RecipeIngredientFromRecipeViewModel()
        {

        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void UpdateView()
        {
            this.OnPropertyChanged("PortionUnit");
            this.OnPropertyChanged("CostPerQty");
            this.OnPropertyChanged("CostPerQtyIncludingLabour");
        }
    }
}
