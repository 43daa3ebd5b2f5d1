using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.ViewModels;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace BraneTro.Views
{
    /// <summary>
    /// One recipe in three tabs: its details, its ingredients and its costing. The recipe is read
    /// on the first appearance only, so coming back from the stock or recipe pickers keeps the
    /// edits and the added and removed lines the ingredient tab tracks until they are saved.
    /// </summary>
    public partial class RecipeBook : BaseView
    {
        public RecipeBookViewModel VM
        {
            get { return BindingContext as RecipeBookViewModel; }
        }

        public RecipeBook()
        {
            InitializeComponent();

            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "save.png",
                Text = "Save",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(obj => Save())
            });

            // The costing's total cost follows the ingredient lines as they are added and removed;
            // the ingredient tab calls UpdateTotalCost after a line is edited.
            IngredientTab.VM.Ingredients.CollectionChanged += (sender, args) => UpdateTotalCost();
            IngredientTab.VM.IngredientsFromRecipe.CollectionChanged += (sender, args) => UpdateTotalCost();
        }

        /// <summary>
        /// Sets the costing's total cost to the sum of the ingredient lines' costs, as the server
        /// works it out when the recipe is read.
        /// </summary>
        public void UpdateTotalCost()
        {
            CostingTab.VM.TotalCost = IngredientTab.VM.Ingredients.Sum(i => i.CostPerQty)
                + IngredientTab.VM.IngredientsFromRecipe.Sum(i => i.CostPerQty);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!VM.IsFirstAppearance)
                return;

            if (VM.RecipeId == 0)
            {
                // Opened from the menu with no recipe: RecipeBrowsing takes this page's place, and
                // its Open button pushes a book for the recipe chosen there.
                VM.IsFirstAppearance = false;
                Navigation.InsertPageBefore(new RecipeBrowsing(), this);
                await Navigation.PopAsync(false);
                return;
            }

            await LoadRecipe();
        }

        /// <summary>
        /// Opens the recipe that another recipe uses as an ingredient. Loading starts at once, so
        /// the first appearance does not load it again.
        /// </summary>
        public async Task LoadSubRecipe(int recipeId)
        {
            VM.Init(recipeId);
            await LoadRecipe();
        }

        public void ShowPopup(View popup)
        {
            PopupController.ShowPopup(popup);
        }

        public void DismissPopup()
        {
            PopupController.HidePopup();
        }

        protected async Task LoadRecipe()
        {
            VM.IsFirstAppearance = false;

            PopupController.ShowIndicator(true);
            await VM.FetchData();
            if (VM.RecipeDetail != null)
            {
                ShowRecipe();
            }
            PopupController.ShowIndicator(false);
        }

        /// <summary>
        /// Fills the three tabs' view models from the recipe as read.
        /// </summary>
        protected void ShowRecipe()
        {
            RecipeDetailResponse detail = VM.RecipeDetail;
            Title = detail.RecipeName;

            var detailVM = DetailTab.BindingContext as RecipeDetailViewModel;
            detailVM.RecipeName = detail.RecipeName;
            detailVM.Description = detail.MenuDescription;
            // Date throws on a missing recipeDate, so a recipe without one keeps no date.
            if (!string.IsNullOrEmpty(detail.DateString))
            {
                detailVM.Date = detail.Date;
            }
            detailVM.DifficultyLevel = detail.DifficultyRating;
            detailVM.Methods = detail.RecipeDesc;
            detailVM.Hints = detail.RecipeHandyHints;
            detailVM.MediaId = detail.RecipeMediaId;

            var ingredients = IngredientTab.VM;
            ingredients.Clear();
            foreach (var item in VM.Ingredients)
            {
                ingredients.Ingredients.Add(item);
            }
            foreach (var item in VM.IngredientsFromRecipe)
            {
                ingredients.IngredientsFromRecipe.Add(item);
            }

            // Reset restores the default desired-price targets first; the recipe's own limits
            // then replace the last two columns.
            var costing = CostingTab.VM;
            costing.Reset();
            costing.SellingPrice = detail.MenuSellingPrice;
            costing.TimeTaken = detail.TimeTaken;
            costing.LabourPerHour = detail.CostChefPerHour;
            costing.NoOfPortion = detail.NoOfPortion;
            costing.TotalCost = detail.TotalCost;
            costing.IndividualLimit = detail.CustomFoodCostPercentageLimit;
            costing.IndividualLimitWithLabour = detail.CustomFoodCostPercentageLimitWithLabour;
            costing.GlobalLimit = detail.GlobalFoodCostLimit;
        }

        protected async void Save()
        {
            // A recipe that could not be read is not saved, or its header would be overwritten
            // with empty values.
            if (VM.RecipeDetail == null)
                return;

            PopupController.ShowIndicator(true);
            bool saved = await SaveChanges();
            PopupController.ShowIndicator(false);

            if (saved)
            {
                Toaster.Toast("Recipe saved successfully", ToastType.Success);
                // Read again for the server's recalculated costs.
                await LoadRecipe();
            }
            else
            {
                Toaster.Toast("The recipe could not be saved. Please try again.", ToastType.Error);
            }
        }

        /// <summary>
        /// Sends the header and costing inputs, then the removed and the added ingredient lines,
        /// and last every line's portion, unit, cost and description. Stops at the first call the
        /// server does not accept; lines already removed or added leave the tracking lists, so a
        /// second save does not send them again.
        /// </summary>
        protected async Task<bool> SaveChanges()
        {
            var ingredients = IngredientTab.VM;
            var costing = CostingTab.VM;

            var details = new RecipeDetailSaveRequest
            {
                RecipeId = VM.RecipeId,
                RecipeName = VM.RecipeDetail.RecipeName,
                NoOfPortion = costing.NoOfPortion,
                CostChefPerHour = costing.LabourPerHour,
                MenuSellingPrice = costing.SellingPrice,
                TimeTaken = costing.TimeTaken,
                CustomFoodCostPercentageLimit = costing.IndividualLimit,
                CustomFoodCostPercentageLimitWithLabour = costing.IndividualLimitWithLabour,
                IsUpdateCosting = true
            };
            if (!await Send(done => RecipeRepository.SaveRecipeDetails(details, done)))
                return false;

            if (ingredients.RemovedIngredients.Count > 0)
            {
                var stockIds = ingredients.RemovedIngredients.Select(i => i.StockSupplierId).ToArray();
                if (!await Send(done => RecipeRepository.RemoveStocks(VM.RecipeId, stockIds, done)))
                    return false;
                ingredients.RemovedIngredients.Clear();
            }

            if (ingredients.AddedIngredients.Count > 0)
            {
                var stockIds = ingredients.AddedIngredients.Select(i => i.StockSupplierId).ToArray();
                if (!await Send(done => RecipeRepository.AddStocks(VM.RecipeId, stockIds, done)))
                    return false;

                // The server gives new lines their ids; they are read back so the edits made to
                // the new lines go out with the update below.
                var savedLines = await RecipeRepository.GetRecipeIngredient<RecipeIngredientFromStockViewModel>(VM.RecipeId);
                foreach (var line in savedLines)
                {
                    var added = ingredients.AddedIngredients.FirstOrDefault(i => i.StockSupplierId == line.StockSupplierId);
                    if (added != null)
                    {
                        added.RecipeDetailId = line.RecipeDetailId;
                    }
                }
                ingredients.AddedIngredients.Clear();
            }

            if (ingredients.RemovedIngredientsFromRecipe.Count > 0)
            {
                var recipeIds = ingredients.RemovedIngredientsFromRecipe.Select(i => i.RecipeUsedId).ToArray();
                if (!await Send(done => RecipeRepository.RemoveRecipes(VM.RecipeId, recipeIds, done)))
                    return false;
                ingredients.RemovedIngredientsFromRecipe.Clear();
            }

            if (ingredients.AddedIngredientsFromRecipe.Count > 0)
            {
                var recipeIds = ingredients.AddedIngredientsFromRecipe.Select(i => i.RecipeUsedId).ToArray();
                if (!await Send(done => RecipeRepository.AddRecipes(VM.RecipeId, recipeIds, done)))
                    return false;

                var savedLines = await RecipeRepository.GetRecipeIngredientFromRecipe(VM.RecipeId);
                foreach (var line in savedLines)
                {
                    var added = ingredients.AddedIngredientsFromRecipe.FirstOrDefault(i => i.RecipeUsedId == line.RecipeUsedId);
                    if (added != null)
                    {
                        added.RecipeAsIngredientId = line.RecipeAsIngredientId;
                    }
                }
                ingredients.AddedIngredientsFromRecipe.Clear();
            }

            if (ingredients.Ingredients.Count > 0
                && !await Send(done => RecipeRepository.UpdateStocks(VM.RecipeId, ingredients.Ingredients, done)))
                return false;

            return ingredients.IngredientsFromRecipe.Count == 0
                || await Send(done => RecipeRepository.UpdateRecipes(VM.RecipeId, ingredients.IngredientsFromRecipe, done));
        }

        /// <summary>
        /// Runs one repository save call and tells whether the server accepted it. The repository
        /// calls its success callback before the returned task completes.
        /// </summary>
        protected async Task<bool> Send(Func<Action, Task> request)
        {
            bool accepted = false;
            await request(() => accepted = true);
            return accepted;
        }

        protected void ShowDetailTab(object sender, EventArgs args)
        {
            TabContainer.RaiseChild(DetailTab);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }

        protected void ShowIngredientTab(object sender, EventArgs args)
        {
            TabContainer.RaiseChild(IngredientTab);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }

        protected void ShowCostingTab(object sender, EventArgs args)
        {
            TabContainer.RaiseChild(CostingTab);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
        }

        protected void UpdateTopMenuButton(Button clickedButton, IList<View> buttons)
        {
            foreach (var child in buttons)
            {
                var button = child as Button;
                if (button != null)
                {
                    button.TextColor = (clickedButton == button) ? Color.FromHex("333") : Color.FromHex("D4D1D6");
                }
            }
        }
    }
}
