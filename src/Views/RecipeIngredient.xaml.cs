/*
 * Edits a recipe's ingredient lines of two kinds, stock items and other recipes used as
 * ingredients, each held in a list on the view model bound as BindingContext. Tapping a line hands
 * it to one shared calculator popup, whose edit, next and previous callbacks are rewired on every
 * tap to step through the tapped list and refresh the total cost on the RecipeBook page. Adding
 * goes through a pushed picker page that calls back here, and deleting comes from the list
 * controls' delete callbacks. Both paths keep the view model's Added and Removed lists in step
 * with the visible lists, so a line with a positive id is recorded as removed and restored if it
 * is picked again.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;

using XLabs.Forms.Mvvm;

using static BraneTro.Service.Routing;

using BraneTro.ViewModels;
using BraneTro.Repositories;
using BraneTro.Models.Request;
using BraneTro.Models.Response;

namespace BraneTro.Views
{
	public partial class RecipeIngredient : ContentView 
    {
        /// <summary>
        /// One calculator is created in the constructor and reused for every popup; each tap
        /// overwrites its callbacks, so only the handlers from the most recent tap are live.
        /// </summary>
        protected BraneTro.Views.Components.StockIngredientCalculator _ingredientCalc;

        /// <summary>
        /// VM is null when BindingContext is not a RecipeIngredientViewModel, and every handler
        /// below dereferences it, so they all need the context set to that type.
        /// </summary>
        public RecipeIngredientViewModel VM
        {
            get { return BindingContext as RecipeIngredientViewModel; }
        }

        public RecipeIngredient() 
        {
            InitializeComponent();

            _ingredientCalc = new BraneTro.Views.Components.StockIngredientCalculator();

            // The list controls report deletions through these delegate fields, so assigning here
            // replaces any handler set earlier.
            IngredientList.StockDeleted = this.OnStockDeleted;
            RecipeList.RecipeDeleted = this.OnRecipeDeleted;
        }

        /// <summary>
        /// On stock item tapped open the ingredient calculator.
        /// </summary>
        protected void OnIngredientTapped(object sender, ItemTappedEventArgs e)
        {
            // rootView is null if the current page is not a RecipeBook; the popup, cost update and
            // dismissal all go through it.
            RecipeBook rootView = NavPage.CurrentPage as RecipeBook;

            // IndexOf gives -1 when the tapped item is not in Ingredients, and the indexer on the
            // next line would then throw, so the tapped row must come from this collection.
            int selectedItemIndex = VM.Ingredients.IndexOf(e.Item as RecipeIngredientFromStockViewModel);

            RecipeIngredientFromStockViewModel ingredient = VM.Ingredients[selectedItemIndex];

            _ingredientCalc.SetIngredient(ref ingredient);

            // Called by the calculator after an edit: the total cost is recomputed every time, and
            // the popup closes only when the calculator passes true.
            _ingredientCalc.OnItemEdited = delegate(bool dismissPopup)
            {
                rootView.UpdateTotalCost();
                if (dismissPopup)
                {
                    rootView.DismissPopup();
                }
            };

            // selectedItemIndex is captured by both this closure and the previous-item closure, so
            // they share and move one index. At the last item it stays put and the same line is
            // reloaded: with 3 items at index 2, the test 2 < 2 fails and item 2 is set again.
            _ingredientCalc.OnNextItem = delegate
            {
                if (selectedItemIndex < VM.Ingredients.Count - 1)
                {
                    selectedItemIndex++;
                }

                // ElementAtOrDefault returns null when the index is past the end, which can happen
                // if the list has shrunk since the tap; then the calculator keeps its current
                // line.
                if (VM.Ingredients.ElementAtOrDefault(selectedItemIndex) != null)
                {
                    RecipeIngredientFromStockViewModel newIngredient = VM.Ingredients.ElementAt(selectedItemIndex);
                    _ingredientCalc.SetIngredient(ref newIngredient);
                }
            };

            _ingredientCalc.OnPreviousItem = delegate
            {
                // At index 0 the index does not move, so Previous reloads the first line.
                if (selectedItemIndex > 0)
                {
                    selectedItemIndex--;
                }

                if (VM.Ingredients.ElementAtOrDefault(selectedItemIndex) != null)
                {
                    RecipeIngredientFromStockViewModel newIngredient = VM.Ingredients.ElementAt(selectedItemIndex);
                    _ingredientCalc.SetIngredient(ref newIngredient);
                }
            };

            // Callbacks are wired before the popup is shown; clearing SelectedItem afterwards
            // removes the row highlight left by the tap.
            rootView.ShowPopup(_ingredientCalc);
            IngredientList.SelectedItem = null;
        }

        /// <summary>
        /// On recipe item tapped open the ingredient calculator.
        /// </summary>
        protected void OnRecipeTapped(object sender, ItemTappedEventArgs e)
        {
            RecipeBook rootView = NavPage.CurrentPage as RecipeBook;

            // Same flow as the stock handler, but over IngredientsFromRecipe and through
            // SetRecipe; an item not in that list gives -1 and the indexer throws.
            int selectedItemIndex = VM.IngredientsFromRecipe.IndexOf(e.Item as RecipeIngredientFromRecipeViewModel);

            RecipeIngredientFromRecipeViewModel ingredient = VM.IngredientsFromRecipe[selectedItemIndex];

            _ingredientCalc.SetRecipe(ref ingredient);

            _ingredientCalc.OnItemEdited = delegate(bool dismissPopup)
            {
                rootView.UpdateTotalCost();
                if (dismissPopup)
                {
                    rootView.DismissPopup();
                }
            };

            // Shares selectedItemIndex with the previous-item closure; the index stops at the last
            // line, which is then reloaded.
            _ingredientCalc.OnNextItem = delegate
            {
                if (selectedItemIndex < VM.IngredientsFromRecipe.Count - 1)
                {
                    selectedItemIndex++;
                }

                if (VM.IngredientsFromRecipe.ElementAtOrDefault(selectedItemIndex) != null)
                {
                    RecipeIngredientFromRecipeViewModel newIngredient = VM.IngredientsFromRecipe.ElementAt(selectedItemIndex);
                    _ingredientCalc.SetRecipe(ref newIngredient);
                }
            };

            // At index 0 the index stays and the first recipe line is set again.
            _ingredientCalc.OnPreviousItem = delegate
            {
                if (selectedItemIndex > 0)
                {
                    selectedItemIndex--;
                }

                if (VM.IngredientsFromRecipe.ElementAtOrDefault(selectedItemIndex) != null)
                {
                    RecipeIngredientFromRecipeViewModel newIngredient = VM.IngredientsFromRecipe.ElementAt(selectedItemIndex);
                    _ingredientCalc.SetRecipe(ref newIngredient);
                }
            };

            rootView.ShowPopup(_ingredientCalc);
            RecipeList.SelectedItem = null;
        }

        /// <summary>
        /// Show the ingredients from stock.
        /// </summary>
        protected void ShowIngredientList(object sender, EventArgs args)
        {
            // Both lists stay in ListContainer; RaiseChild puts this one on top so it covers the
            // other.
            ListContainer.RaiseChild(IngredientList);
            // If sender is not a Button the cast gives null, no button matches, and every tab gets
            // the second color.
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
            // Only the add button that fits the shown list is visible.
            BtnAddRecipe.IsVisible = false;
            BtnAddStock.IsVisible = true;
        }

        /// <summary>
        /// Show the ingredients from recipes.
        /// </summary>
        protected void ShowRecipeList(object sender, EventArgs args)
        {
            ListContainer.RaiseChild(RecipeList);
            UpdateTopMenuButton(sender as Button, TabButtonContainer.Children);
            BtnAddRecipe.IsVisible = true;
            BtnAddStock.IsVisible = false;
        }

        /// <summary>
        /// Highlight the clicked top menu button.
        /// </summary>
        /// <param name="clickedButton">Clicked button.</param>
        /// <param name="buttons">Buttons.</param>
        protected void UpdateTopMenuButton(Button clickedButton, IList<View> buttons)
        {
            foreach(View destButton in buttons)
            {
                // The exact type test skips subclasses of Button and any other child view, leaving
                // their colors as they are.
                if (destButton.GetType() == typeof(Button))
                {
                    Button button = destButton as Button;

                    // The clicked button gets the first color and every other Button the second.
                    button.TextColor = (clickedButton == button) ? Color.FromHex("333") : Color.FromHex("D4D1D6");
                }
            }
        }

        /// <summary>
        /// Show the stock list to select.
        /// </summary>
        protected void AddStock(object sender, EventArgs args)
        {
            // The picker page is built through the XLabs ViewFactory for StockListViewModel, and
            // Init hands it OnStockSelected as the selection callback.
            NavPage.PushAsync(
                XLabs.Forms.Mvvm.ViewFactory.CreatePage(typeof(StockListViewModel), (vm, page) => 
                    {
                        (page as StockList).Init(-1, this.OnStockSelected, false, false);
                    }
                ) as StockList
            );
        }

        /// <summary>
        /// Triggered when a stock is selected.
        /// </summary>
        /// <param name="stock">Stock.</param>
        protected void OnStockSelected(StockResponse stock, StockList view)
        {
            // A new line gets RecipeDetailId -1, which fails the > 0 test in OnStockDeleted, so
            // deleting it before it has an id only drops it from the added list. Both unit fields
            // start as the stock's unit, and CostPerUnit comes from the supplier cost.
            RecipeIngredientFromStockViewModel ingredient = new RecipeIngredientFromStockViewModel()
            {
                RecipeDetailId = -1,
                StockSupplierId = stock.StockSupplierId,
                StockId = stock.StockId,
                StockDesc = stock.StockDesc,

                StockUnitOfMeasurementId = stock.UnitOfMeasurementId,
                StockUnitOfMeasurementName = stock.UnitOfMeasurementName,

                UnitOfMeasurementId = stock.UnitOfMeasurementId,
                UnitOfMeasurementName = stock.UnitOfMeasurementName,
                IngredientDescription = stock.StockDesc,
                StockUnit = stock.StockUnit,
                CostPerUnit = stock.SupplierCost
            };

            // Duplicates are detected by StockSupplierId alone; a match adds nothing and just
            // closes the picker.
            foreach (RecipeIngredientFromStockViewModel item in VM.Ingredients)
            {
                if (item.StockSupplierId == ingredient.StockSupplierId)
                {
                    // If ingredient already added then skip it.
                    NavPage.PopAsync();
                    return;
                }
            }

            // A line removed earlier is restored as its stored object instead of the fresh one, so
            // it keeps its own id and values; it leaves the removed list and is not put on the
            // added list.
            for (int i = 0; i < VM.RemovedIngredients.Count; i++)
            {
                // Iterating by index and returning right after Remove means the collection is
                // never changed mid-loop.
                RecipeIngredientFromStockViewModel item = VM.RemovedIngredients.ElementAt(i);

                if (item.StockSupplierId == ingredient.StockSupplierId)
                {
                    // If ingredient added previously then re-add it.
                    VM.Ingredients.Add(item);
                    VM.RemovedIngredients.Remove(item);
                    NavPage.PopAsync();
                    return;
                }
            }

            // A brand new line goes on both the visible list and the added list.
            VM.Ingredients.Add(ingredient);
            VM.AddedIngredients.Add(ingredient);
            // Every path through this method pops the picker page exactly once.
            NavPage.PopAsync();
        }

        /// <summary>
        /// Only lines with a positive RecipeDetailId are recorded as removed; List.Remove on a
        /// missing item just returns false, so both removals run for either kind of line.
        /// </summary>
        protected void OnStockDeleted(object sender, IngredientFromStockDeletedEventArgs args)
        {
            if (args.Ingredient.RecipeDetailId > 0)
            {
                VM.RemovedIngredients.Add(args.Ingredient);
            }

            VM.AddedIngredients.Remove(args.Ingredient);
            VM.Ingredients.Remove(args.Ingredient);
        }

        /// <summary>
        /// Init is awaited before the push, so the tree is set up before it is shown.
        /// </summary>
        protected async void AddRecipe(object sender, EventArgs args)
        {
            NativeRecipeTree recipeTree = new NativeRecipeTree();
            await recipeTree.Init(this.OnRecipesSelected);
            await NavPage.PushAsync(recipeTree);
        }

        /// <summary>
        /// Recipes are fetched one at a time, each awaiting its detail before the next starts.
        /// </summary>
        protected async void OnRecipesSelected(List<RecipeFolderResponse> recipes)
        {
            foreach (RecipeFolderResponse recipe in recipes)
            {
                RecipeDetailResponse recipeFull = await RecipeRepository.GetRecipeDetail(recipe.RecipeId);
                // A recipe that could not be read is left out; the repository has told the user.
                if (recipeFull == null)
                    continue;

                // The line starts at the recipe's own portion size and unit, with the original and
                // stock unit fields set to that same unit.
                RecipeIngredientFromRecipeViewModel ingredient = new RecipeIngredientFromRecipeViewModel()
                {
                    RecipeUsedId = recipeFull.RecipeId,
                    CostPerPortion = recipeFull.CostPerPortion,
                    CostPerPortionIncludingLabour = recipeFull.PortionIncludingLabour,
                    IngredientDescription = recipeFull.RecipeName,
                    RecipeName = recipeFull.RecipeName,
                    OriginalPortionSize = recipeFull.PortionSize,
                    PortionWeight = recipeFull.PortionSize,

                    UnitOfMeasurementId = recipeFull.RecipeUnitOfMeasurementId,
                    UnitOfMeasurementName = recipeFull.RecipeUnitOfMeasurementName,

                    StockUnitOfMeasurementId = recipeFull.RecipeUnitOfMeasurementId,
                    StockUnitOfMeasurementName = recipeFull.RecipeUnitOfMeasurementName,

                    OriginalUnitOfMeasurementId = recipeFull.RecipeUnitOfMeasurementId,
                    OriginalUnitOfMeasurementName = recipeFull.RecipeUnitOfMeasurementName,

                    NoOfPortion = recipeFull.NoOfPortion,
                    LabourCost = recipeFull.LabourCost,
                    // The line starts at one portion of the recipe, so it costs one portion.
                    CostPerQty = recipeFull.CostPerPortion,
                    CostPerQtyIncludingLabour = recipeFull.PortionIncludingLabour
                };

                // addRecipe ends false when the recipe is already listed or was restored from the
                // removed list.
                bool addRecipe = true;

                // Duplicates are matched by RecipeUsedId, so a recipe already in the list is
                // skipped.
                foreach(RecipeIngredientFromRecipeViewModel item in VM.IngredientsFromRecipe)
                {
                    if (item.RecipeUsedId == ingredient.RecipeUsedId)
                    {
                        // If ingredient already added then skip it.
                        addRecipe = false;
                        break;
                    }
                }

                if (addRecipe == true)
                {
                    // Indexed loop with break right after Remove, so the collection is not changed
                    // while still being walked.
                    for (int i = 0; i < VM.RemovedIngredientsFromRecipe.Count; i++)
                    {
                        RecipeIngredientFromRecipeViewModel item = VM.RemovedIngredientsFromRecipe.ElementAt(i);

                        if (item.RecipeUsedId == ingredient.RecipeUsedId)
                        {
                            // If ingredient added previously then re-add it.
                            VM.IngredientsFromRecipe.Add(item);
                            VM.RemovedIngredientsFromRecipe.Remove(item);
                            addRecipe = false;
                            break;
                        }
                    }

                    if (addRecipe == true)
                    {
                        // Only recipes neither listed nor restored are added, and also recorded on
                        // the added list.
                        VM.IngredientsFromRecipe.Add(ingredient);
                        VM.AddedIngredientsFromRecipe.Add(ingredient);
                    }
                }
            }

            // The picker is popped once after the whole selection is processed, even when every
            // recipe was skipped.
            await NavPage.PopAsync();
        }

        protected void OnRecipeDeleted(object sender, IngredientFromRecipeDeletedEventArgs args)
        {
            // Only lines with a positive RecipeAsIngredientId are recorded as removed; others just
            // leave the added and visible lists.
            if (args.Ingredient.RecipeAsIngredientId > 0)
            {
                VM.RemovedIngredientsFromRecipe.Add(args.Ingredient);
            }

            VM.AddedIngredientsFromRecipe.Remove(args.Ingredient);
            VM.IngredientsFromRecipe.Remove(args.Ingredient);
        }
	}
}
