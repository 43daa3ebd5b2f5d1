/*
 * List of recipe ingredients that come from other recipes, with a delete action and a button that
 * opens the sub-recipe. Deleting raises RecipeDeleted with the row's view model so that a
 * subscriber can remove it.
 */
using System;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public class IngredientFromRecipeDeletedEventArgs : EventArgs
    {
        public RecipeIngredientFromRecipeViewModel Ingredient { get; set; }
    }

    public partial class RecipeIngredientFromRecipe: ListView
    {
        public EventHandler<IngredientFromRecipeDeletedEventArgs> RecipeDeleted;

        public RecipeIngredientFromRecipe()
        {
            InitializeComponent();
        }

        public void OnDelete(object sender, EventArgs args)
        {
            // The menu item's CommandParameter carries the row. If it is not a
            // RecipeIngredientFromRecipeViewModel, Ingredient is null.
            var toDelete = (sender as MenuItem).CommandParameter;

            if (RecipeDeleted != null)
            {
                RecipeDeleted(this, new IngredientFromRecipeDeletedEventArgs
                {
                    Ingredient = (toDelete as RecipeIngredientFromRecipeViewModel)
                });
            }
        }

        async private void OpenSubRecipe(object sender, EventArgs e)
        {
            // Any failure while building or pushing the sub-recipe page is swallowed, and the
            // current page stays shown.
            try
            {
                var ingredient = (sender as Button).BindingContext as RecipeIngredientFromRecipeViewModel;
                var recipeBookViewModel = new RecipeBookViewModel();
                var recipeBook = new RecipeBook { BindingContext = recipeBookViewModel };
                recipeBook.LoadSubRecipe(ingredient.RecipeUsedId);

                await Navigation.PushAsync(recipeBook);
            }
            catch (Exception)
            {
            }
        }
    }
}
