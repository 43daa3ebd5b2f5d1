/*
 * Shows a panel for editing one recipe line, which is either a stock ingredient or a sub-recipe,
 * and writes the edited values back onto that line object. The caller passes the line in with
 * SetIngredient or SetRecipe, and UpdateViewModel copies its values into the view model as text.
 * The user then picks which field the view model edits and chooses a unit from a list that slides
 * out. ApplyItemChanges writes the values back and calls OnItemEdited. Next and Previous apply the
 * changes without dismissing the popup and then ask the host to move to the adjacent line. Finish
 * applies the changes and passes true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using BraneTro.ViewModels;
using BraneTro.Service;
using Xamarin.Forms;
using BraneTro.ViewModels.Components;
using BraneTro.Models.Response;

namespace BraneTro.Views.Components
{
	public partial class StockIngredientCalculator : StackLayout
    {
        protected StockIngredientCalculatorViewModel _viewModel;
        public StockIngredientCalculatorViewModel ViewModel { get { return _viewModel; } }

        /// <summary>
        /// Only one of these is read at a time, chosen by IsEditingIngredient. The other may still
        /// hold an earlier line.
        /// </summary>
        protected RecipeIngredientFromStockViewModel _ingredient;
        protected RecipeIngredientFromRecipeViewModel _recipe;

        public Action OnNextItem { get; set; }
        public Action OnPreviousItem { get; set; }
        /// <summary>
        /// Receives whether the popup should close: false from Next and Previous, true from Finish.
        /// </summary>
        public Action<bool> OnItemEdited { get; set; }

        /// <summary>
        /// True while the width animation runs, so SelectMeasurement ignores taps during it.
        /// </summary>
        protected bool _resizing = false;

        public StockIngredientCalculator()
        {
            InitializeComponent();
            
            _viewModel = new StockIngredientCalculatorViewModel();
            BindingContext = _viewModel;
        }

        protected override async void OnParentSet()
        {
            base.OnParentSet();

            // The units are loaded only while the collection is empty, so running this again when
            // the parent changes adds no duplicates.
            if (_viewModel.MeasurementCollection.Count == 0)
            {
                var measurements = await MeasurementManager.Instance.GetAsList();
                foreach (var m in measurements)
                {
                    _viewModel.MeasurementCollection.Add(m);
                }
            }

            // Clears any selection left over from earlier use of the list.
            MeasurementList.SelectedItem = null;
        }

        public void SetIngredient(ref RecipeIngredientFromStockViewModel ingredient)
        {
            _ingredient = ingredient;

            // UpdateViewModel is queued on the main thread, so this method returns before the
            // fields are filled, and they are filled after the popup has been shown.
            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateViewModel();
            });
        }

        public void SetRecipe(ref RecipeIngredientFromRecipeViewModel recipe)
        {
            _recipe = recipe;

            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateViewModel(false);
            });
        }

        /// <summary>
        /// Sets IsEditingIngredient, which ApplyItemChanges later reads to decide which line
        /// receives the edits.
        /// </summary>
        public async void UpdateViewModel(bool isEditingIngredient = true)
        {
            _viewModel.IsEditingIngredient = isEditingIngredient;

            if (isEditingIngredient)
            {
                // Invariant culture keeps the decimal point a dot on every device locale, so 1.5
                // becomes "1.5" and not "1,5".
                _viewModel.PortionUnitString = _ingredient.PortionWeight.ToString(CultureInfo.InvariantCulture);
                _viewModel.CostPerUnitString = _ingredient.CostPerUnit.ToString(CultureInfo.InvariantCulture);
                _viewModel.WastageString = _ingredient.StockWastage.ToString(CultureInfo.InvariantCulture);
                _viewModel.Description = _ingredient.StockDesc;
                _viewModel.Packaging = _ingredient.UnitSize;
                _viewModel.OriginalPortionSize = _ingredient.StockUnit;
                _viewModel.StockMeasurementId = _ingredient.StockUnitOfMeasurementId;
                _viewModel.MeasurementId = _ingredient.UnitOfMeasurementId;
            }
            else
            {
                _viewModel.PortionUnitString = _recipe.PortionWeight.ToString(CultureInfo.InvariantCulture);
                _viewModel.CostPerUnitString = _recipe.CostPerPortion.ToString(CultureInfo.InvariantCulture);
                // A sub-recipe line carries no wastage value, so the field always starts at zero.
                _viewModel.WastageString = "0";
                _viewModel.Description = _recipe.RecipeName;
                _viewModel.Packaging = _recipe.OriginalPortionUnit;
                _viewModel.OriginalPortionSize = _recipe.OriginalPortionSize;
                _viewModel.StockMeasurementId = _recipe.StockUnitOfMeasurementId;
                _viewModel.MeasurementId = _recipe.UnitOfMeasurementId;
            }
            
            // Starts editing on the portion field whatever input was active for the previous line.
            _viewModel.CurrentInput = StockIngredientCalculatorInput.PortionUnit;
        }

        public void OnButtonClicked(object obj, EventArgs e)
        {
            _viewModel.OnButtonClicked(obj, e);
        }

        public void SelectPortionUnit(object obj, EventArgs e)
        {
            ToggleMeasurementList(false);
            _viewModel.CurrentInput = StockIngredientCalculatorInput.PortionUnit;
        }

        public void SelectMeasurement(object obj, EventArgs e)
        {
            if (_resizing) return;

            // Works as a toggle. If unit selection is active the list closes, otherwise it opens.
            ToggleMeasurementList(
                !(_viewModel.CurrentInput == StockIngredientCalculatorInput.Measurement)
            );
        }

        public void SelectCostPerUnit(object obj, EventArgs e)
        {
            ToggleMeasurementList(false);
            _viewModel.CurrentInput = StockIngredientCalculatorInput.CostPerUnit;
        }

        public void SelectWastage(object obj, EventArgs e)
        {
            ToggleMeasurementList(false);
            _viewModel.CurrentInput = StockIngredientCalculatorInput.Wastage;
        }

        protected void OnMeasurementSelected(object obj, SelectedItemChangedEventArgs args)
        {
            ToggleMeasurementList(false);
            _viewModel.Measurement = args.SelectedItem as MeasurementResponse;
            // Cleared so the same unit can be chosen again on the next item. The null selection
            // this raises runs this handler again: the list, already closing, is closed again, and
            // the Measurement setter drops the null.
            MeasurementList.SelectedItem = null;
        }

        /// <summary>
        /// Animates the component to 800 wide with a 100-wide list, or to 700 wide with the list at
        /// 0 and faded out. CurrentInput is set before the first await, so it changes before this
        /// returns to its caller. Callers such as SelectCostPerUnit therefore assign their own
        /// input after the call, which overrides the None set here.
        /// </summary>
        protected async void ToggleMeasurementList(bool value)
        {
            var mainBounds = Bounds;

            var listBounds = MeasurementList.Bounds;

            double opacity;
            if (value)
            {
                opacity = 1.0;
                mainBounds.Width = 800;
                listBounds.Width = 100;
                _viewModel.CurrentInput = StockIngredientCalculatorInput.Measurement;
            }
            else
            {
                opacity = 0.0;
                mainBounds.Width = 700;
                listBounds.Width = 0;
                _viewModel.CurrentInput = StockIngredientCalculatorInput.None;
            }

            _resizing = true;
            // Waits for all three animations so that _resizing is cleared only when the last one
            // ends.
            await Task.WhenAll(new List<Task>()
            {
                this.LayoutTo(mainBounds),
                MeasurementList.LayoutTo(listBounds),
                MeasurementList.FadeTo(opacity)
            });
            _resizing = false;
        }
         
        /// <summary>
        /// Moves the host to the next item only if the changes were written. The popup stays open
        /// because false is passed.
        /// </summary>
        protected void OnNext(object obj, EventArgs e)
        {
            if (ApplyItemChanges(false) && OnNextItem != null)
            {
                OnNextItem();
            }
        }

        protected void OnPrevious(object obj, EventArgs e)
        {
            if (ApplyItemChanges(false) && OnPreviousItem != null)
            {
                OnPreviousItem();
            }
        }

        /// <summary>
        /// Returns false without calling OnItemEdited when no unit is chosen or when any write
        /// throws. Returns true after the writes and the callback.
        /// </summary>
        protected bool ApplyItemChanges(bool dismissPopup = true)
        {
            // The line's unit and its cost both come from the chosen measurement, so nothing is
            // written until one is chosen.
            if (_viewModel.Measurement == null)
            {
                Toaster.Toast("Please select a unit", ToastType.Warning);
                return false;
            }
            try
            {
                if (ViewModel.IsEditingIngredient)
                {
                    _ingredient.PortionWeight = _viewModel.PortionUnit;
                    _ingredient.StockWastage = _viewModel.Wastage;
                    _ingredient.CostPerUnit = _viewModel.CostPerUnit;
                    _ingredient.CostPerQty = _viewModel.IngredientCost;
                    _ingredient.UnitOfMeasurementId = _viewModel.Measurement.Id;
                    _ingredient.UnitOfMeasurementName = _viewModel.Measurement.Shortname;
                    _ingredient.UpdateView();
                }
                else
                {
                    _recipe.PortionWeight = _viewModel.PortionUnit;
                    _recipe.CostPerQty = ViewModel.IngredientCost;

                    // Spreads the recipe's labour over the share of a portion this line uses. For
                    // example, PortionWeight 250, OriginalPortionSize 500 and multiplicator 1 give
                    // 0.5. LabourCost 40 over 4 portions gives 10 per portion, so the line adds 5
                    // to CostPerQty.
                    double measurementMultiplicator = (_recipe.PortionWeight / _recipe.OriginalPortionSize) * _viewModel.MeasurementMultiplicator;
                    double costForPortion = _recipe.LabourCost / _recipe.NoOfPortion;
                    double labourAddition = costForPortion * measurementMultiplicator;
                    _recipe.CostPerQtyIncludingLabour = _recipe.CostPerQty + labourAddition;

                    _recipe.UnitOfMeasurementId = _viewModel.Measurement.Id;
                    _recipe.UnitOfMeasurementName = _viewModel.Measurement.Shortname;
                    _recipe.UpdateView();
                }

                // The host is told only after every write on the line has succeeded.
                if (OnItemEdited != null)
                {
                    OnItemEdited(dismissPopup);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The result is ignored here. When it fails, OnItemEdited is not called, so the host is
        /// not asked to dismiss the popup.
        /// </summary>
        public void OnFinish(object obj, EventArgs e)
        {
            ApplyItemChanges(true);
        }
	}
}
