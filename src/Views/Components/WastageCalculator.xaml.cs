/*
 * A Xamarin.Forms grid for editing the quantity and per-unit cost of one wastage item, backed by a
 * calculator view model bound as its context. SetWastageItem keeps the item and copies its fields
 * into the view model. Button handlers either forward to the view model or switch which input is
 * active. Next, previous and finish all run ApplyItemChanges, which reports the total-cost change
 * through OnItemEdited and then writes the edited values back to the item.
 */
using System;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BraneTro.ViewModels;
using BraneTro.ViewModels.Components;

namespace BraneTro.Views.Components
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class WastageCalculator : Grid
	{
		public Action OnNextItem { get; set; }
		public Action OnPreviousItem { get; set; }
		public Action<bool, double> OnItemEdited { get; set; }

		protected BraneTro.ViewModels.Components.WastageCalculatorViewModel _viewModel;

		protected bool _showNavBtns = true;
		public bool ShowNavButtons
		{
			get
			{
				return _showNavBtns;
			}

			set
			{
				_showNavBtns = value;
				PrevBtn.IsVisible = value;
				NextBtn.IsVisible = value;
			}
		}

		/// <summary>
		/// Must be set through SetWastageItem before UpdateViewModel runs, since that method reads
		/// it directly.
		/// </summary>
		protected WastageDetailItemViewModel _wastageItem;
		protected bool _resizing;

		public WastageCalculator()
		{
			InitializeComponent();
			_viewModel = new WastageCalculatorViewModel();
			BindingContext = _viewModel;
		}

		public void SetWastageItem(ref WastageDetailItemViewModel item) {
			_wastageItem = item;
			UpdateViewModel();
		}

		public void UpdateViewModel()
		{
			_viewModel.CurrentInput = WastageCalculatorInput.Quantity;
			_viewModel.unitOfMeasurementName = _wastageItem.unitOfMeasurementName;
			_viewModel.stockUnit = _wastageItem.stockUnit;
			// Invariant culture keeps '.' as the decimal separator whatever the device locale.
			_viewModel.CostPerUnitString = _wastageItem.Cost.ToString(CultureInfo.InvariantCulture);
			_viewModel.QuantityString = _wastageItem.Quantity.ToString(CultureInfo.InvariantCulture);
			// This is the baseline for the reported change. For example, a cost of 2.5 and a
			// quantity of 4 give 10.
			_viewModel.OriginalCost = _wastageItem.Cost * _wastageItem.Quantity;
			_viewModel.Description = _wastageItem.Description;
			_viewModel.RecordDate = _wastageItem.RecordDate;
			_viewModel.RefreshView();
		}

		public void OnButtonClicked (Object obj, System.EventArgs e) 
		{
			_viewModel.OnButtonClicked(obj, e);
		}

		public void SelectQuantity (Object obj, System.EventArgs e)
		{
			_viewModel.CurrentInput = WastageCalculatorInput.Quantity;
		}

		public void SelectQbm (Object obj, System.EventArgs e) {
			_viewModel.CurrentInput = WastageCalculatorInput.Qbm;
		}

		protected void OnNext (Object obj, System.EventArgs e)
		{
			// Passing false tells the OnItemEdited handler not to dismiss the popup while moving
			// between items.
			ApplyItemChanges(false);
			if (OnNextItem != null)
				OnNextItem();
		}

		protected void OnPrevious (Object obj, System.EventArgs e)
		{
			ApplyItemChanges(false);
			if (OnPreviousItem != null)
				OnPreviousItem();
		}

		protected void ApplyItemChanges(bool dismissPopup = true)
		{
			try
			{
				if (OnItemEdited != null) {
					// The handler runs before the item is overwritten. If the new total is 12
					// against an original of 10, it receives 2.
					OnItemEdited (dismissPopup, _viewModel.Cost - _viewModel.OriginalCost);
				}
				_wastageItem.Cost = _viewModel.CostPerUnit;
				_wastageItem.Quantity = _viewModel.Quantity;
				_wastageItem.RecordDate = _viewModel.RecordDate;
				_wastageItem.UpdateView();
			}
			catch(Exception ex)
			{
				// The exception is logged and not rethrown, so OnNext and OnPrevious still invoke
				// their navigation callbacks.
				Toaster.Log("Wastage Calculator Exception:\n" + ex, "ApplyItemChanges");
			}
		}

		public void OnFinish (Object obj, System.EventArgs e)
		{
			ApplyItemChanges();
		}
	}
}
