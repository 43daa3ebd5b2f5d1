/*
 * List of a recipe's stock ingredients with a delete action that raises StockDeleted, carrying the
 * row's view model.
 */
using System;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public class IngredientFromStockDeletedEventArgs : EventArgs
    {
        public RecipeIngredientFromStockViewModel Ingredient { get; set; }
    }

    public partial class RecipeIngredientFromStock: ListView
    {
        public EventHandler<IngredientFromStockDeletedEventArgs> StockDeleted;

        public RecipeIngredientFromStock()
        {
            InitializeComponent();
        }

        public void OnDelete(object sender, EventArgs args)
        {
            var toDelete = (sender as MenuItem).CommandParameter;

            if (StockDeleted != null)
            {
                // Handlers get a null Ingredient when the CommandParameter is not a
                // RecipeIngredientFromStockViewModel. With no subscribers, nothing happens.
                StockDeleted(this, new IngredientFromStockDeletedEventArgs
                {
                    Ingredient = (toDelete as RecipeIngredientFromStockViewModel)
                });
            }
        }
    }
}
