using BraneTro.Models.Response;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using BraneTro.Repositories;
using BraneTro.Service;

namespace BraneTro.ViewModels
{
	public class RecipeBookViewModel : ViewModel
	{
		public int RecipeId { get; private set; }
		public RecipeDetailResponse RecipeDetail { get ; set ;  } 

        public ObservableCollection<RecipeIngredientFromStockViewModel> Ingredients { get; set; }
		public ObservableCollection<RecipeIngredientFromRecipeViewModel> IngredientsFromRecipe { get; set; }

		/// <summary>
		/// True from construction. Nothing in this class clears it.
		/// </summary>
		public bool IsFirstAppearance { get; set; }

		public RecipeBookViewModel()
		{
			Toaster.Log("VM construct");
			IsFirstAppearance = true;
		}

		/// <summary>
		/// Only stores the id. With no awaits it completes synchronously. The ingredient
		/// collections stay null until FetchData reads them.
		/// </summary>
		public async void Init(int recipeId)
		{
            Toaster.Log("VMinit");
			RecipeId = recipeId;

        }

		/// <summary>
		/// Reads the recipe's header and both ingredient lists afresh. RecipeDetail is null when
		/// the header could not be read.
		/// </summary>
		public async Task FetchData()
		{
			RecipeDetail = await RecipeRepository.GetRecipeDetail(RecipeId);
			Ingredients = new ObservableCollection<RecipeIngredientFromStockViewModel>(
				await RecipeRepository.GetRecipeIngredient<RecipeIngredientFromStockViewModel>(RecipeId));
			IngredientsFromRecipe = new ObservableCollection<RecipeIngredientFromRecipeViewModel>(
				await RecipeRepository.GetRecipeIngredientFromRecipe(RecipeId));
		}
    }

}
