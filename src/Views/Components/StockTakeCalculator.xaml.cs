/*
 * Edits the count of one stock-take item in a grid that creates its own calculator view model and
 * uses it as binding context. SetStockTakeDetail loads an item, and keypad and unit-selection taps
 * go to the view model. Next, Previous, Finish, Scan Another and Reallocate each call
 * ApplyItemChanges, which writes the counts and subtotal back to the item and reports the subtotal
 * change through OnItemEdited. SetStockTakeDetail must run before those handlers, which read the
 * stored item.
 */
using System;
using BraneTro.ViewModels;
using BraneTro.ViewModels.Components;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Ioc;

namespace BraneTro.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockTakeCalculator : Grid
    {
        /// <summary>
        /// Invoked only after the current item's changes were applied successfully.
        /// </summary>
        public Action OnNextItem { get; set; }
        public Action OnPreviousItem { get; set; }
        /// <summary>
        /// Receives the edited item, the subtotal change, and the dismiss-popup, scan-another and
        /// reallocate-barcode flags.
        /// </summary>
        public Action<StockTakeDetailItemViewModel, double, bool, bool, bool> OnItemEdited { get; set; }

        protected StockTakeCalculatorViewModel _viewModel;
        /// <summary>
        /// Item under edit, whose count and subtotal fields ApplyItemChanges overwrites.
        /// </summary>
        protected StockTakeDetailItemViewModel _stock;

        public StockTakeCalculatorViewModel ViewModel
        {
            get { return _viewModel; }
        }


        public StockTakeCalculator()
        {
            InitializeComponent();

            _viewModel = new StockTakeCalculatorViewModel();
            BindingContext = _viewModel;
        }

        public void SetStockTakeDetail(ref StockTakeDetailItemViewModel stockTake, double totalValue)
        {
            _stock = stockTake;

            _viewModel.Price = _stock.StocktakeDetailCost;
            _viewModel.Description = _stock.StockDesc;
            _viewModel.StockUnit = _stock.StockUnit;
            _viewModel.Description = _stock.StockDesc;
            // For example, 6, "Box" and "kg" give "6 - Box kg".
            _viewModel.Packaging = string.Format("{0} - {1} {2}", _stock.SupplierUnitMeasurement, _stock.StockUnit, _stock.UOMShortName);
            // Keeps the subtotal from before editing, next to the whole stock take's value.
            _viewModel.OriginalSubTotal = _stock.SubTotal;
            _viewModel.StockTakeTotalValue = totalValue;

            // Counts go in as text, which ApplyItemChanges parses back.
            _viewModel.CountMeasurementString = _stock.QtyCountByMeasurement.ToString();
            _viewModel.CountUnitString = _stock.QtyCount.ToString();
            _viewModel.CalExpression = "";
        }

        public void OnButtonClicked(object obj, EventArgs e)
        {
            _viewModel.OnButtonClicked(obj, e);
        }

        public void OnSelectCountUnit(object obj, EventArgs e)
        {
            _viewModel.SelectCountByUnit(true);
        }

        public void OnSelectCountMeasurement(object obj, EventArgs e)
        {
            _viewModel.SelectCountByUnit(false);
        }

        protected void OnNext(object obj, EventArgs e)
        {
            // With dismissPopup false, the host is told to keep the popup open while moving on.
            if (ApplyItemChanges(false) && OnNextItem != null)
                OnNextItem();
        }

        protected void OnPrevious(object obj, EventArgs e)
        {
            if (ApplyItemChanges(false) && OnPreviousItem != null)
                OnPreviousItem();
        }

        protected bool ApplyItemChanges(bool dismissPopup = true, bool scanAnother = false, bool reallocateBarcode = false)
        {
            try
            {
                // double.Parse throws on text that is not a plain number, such as an empty string.
                // Both counts are parsed before either is written, so the catch leaves the item as
                // it was, warns and returns false, and OnItemEdited is not raised.
                var qtyCount = double.Parse(_viewModel.CountUnitString);
                var qtyCountByMeasurement = double.Parse(_viewModel.CountMeasurementString);
                _stock.QtyCount = qtyCount;
                _stock.QtyCountByMeasurement = qtyCountByMeasurement;
                // The change must be taken before SubTotal is overwritten. A view-model subtotal
                // of 25 over a stored 20 gives 5.
                var delta = _viewModel.SubTotal - _stock.SubTotal;
                _stock.SubTotal = _viewModel.SubTotal;

                if (OnItemEdited != null)
                    OnItemEdited(_stock, delta, dismissPopup, scanAnother, reallocateBarcode);
                return true;
            }
            catch (Exception ex)
            {
                Toaster.Log("Stocktake exception" + ex,"ApplyItemChanges");
                Toaster.Toast("Count is invalid", ToastType.Warning);
                return false;
            }

        }

        public void OnFinish(object obj, EventArgs e)
        {
            // Applies and asks the host to dismiss the popup.
            ApplyItemChanges(true);
        }

        public void OnScanAnother(object obj, EventArgs e)
        {
            // Also asks the host to scan another item.
            ApplyItemChanges(true, true);
        }

        public void ReallocateClicked(object obj, EventArgs e)
        {
            // Also asks the host to reallocate the barcode.
            ApplyItemChanges(true, false, true);
        }

    }
}
