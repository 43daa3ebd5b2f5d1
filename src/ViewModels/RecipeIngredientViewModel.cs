/*
 * Keeps a recipe's stock-item and sub-recipe ingredients, each as a current list plus lists of
 * added and removed entries.
 */
using XLabs.Forms.Mvvm;
using System.Collections.ObjectModel;

namespace BraneTro.ViewModels
{
	public class RecipeIngredientViewModel : ViewModel
	{
		public ObservableCollection<RecipeIngredientFromStockViewModel> Ingredients { get; set; }
		public ObservableCollection<RecipeIngredientFromStockViewModel> AddedIngredients { get; set; }
		public ObservableCollection<RecipeIngredientFromStockViewModel> RemovedIngredients { get; set; }

		public ObservableCollection<RecipeIngredientFromRecipeViewModel> IngredientsFromRecipe { get; set; }
		public ObservableCollection<RecipeIngredientFromRecipeViewModel> AddedIngredientsFromRecipe { get; set; }
		public ObservableCollection<RecipeIngredientFromRecipeViewModel> RemovedIngredientsFromRecipe { get; set; }

        /// <summary>
        /// All six collections are created here, so none is null and Clear needs no checks.
        /// </summary>
        public RecipeIngredientViewModel()
		{
			Ingredients = new ObservableCollection<RecipeIngredientFromStockViewModel>();
            AddedIngredients = new ObservableCollection<RecipeIngredientFromStockViewModel>();
			RemovedIngredients = new ObservableCollection<RecipeIngredientFromStockViewModel>();

			IngredientsFromRecipe = new ObservableCollection<RecipeIngredientFromRecipeViewModel>();
            AddedIngredientsFromRecipe = new ObservableCollection<RecipeIngredientFromRecipeViewModel>();
			RemovedIngredientsFromRecipe = new ObservableCollection<RecipeIngredientFromRecipeViewModel>();
        }

		/// <summary>
		/// Empties the collections in place and keeps the same instances, so anything holding a
		/// reference sees them emptied rather than replaced.
		/// </summary>
		public void Clear()
		{
			Ingredients.Clear();
            RemovedIngredients.Clear();
            AddedIngredients.Clear();

			IngredientsFromRecipe.Clear();
			RemovedIngredientsFromRecipe.Clear();
            AddedIngredientsFromRecipe.Clear();
		}
	}
}
