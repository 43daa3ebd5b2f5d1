/*
 * Drives a calculator panel that edits one invoice line. SetInvoice copies the line's cost,
 * quantity, tax and discount into the view model as invariant-culture strings and starts entry on
 * quantity. Key and field-select handlers only change view model state. Next, Previous and Finish
 * all go through ApplyItemChanges, which writes the values back and calls the host's callbacks
 * only when that succeeds. Until SetInvoice runs, _invoice is null, so any apply ends in the
 * warning path.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.ViewModels;
using BraneTro.ViewModels.Components;

namespace BraneTro.Views.Components
{

    public partial class StockReceiveCalculator : Grid
    {

        /// <summary>
        /// Created once in the constructor as the binding context and reused for every line passed
        /// to SetInvoice.
        /// </summary>
        protected StockReceiveCalculatorViewModel _viewModel;

        /// <summary>
        /// The line's properties are overwritten in place, so the host holding the same object sees
        /// the edits.
        /// </summary>
        protected InvoiceItemViewModel _invoice;

        public Action OnNextItem { get; set; }
        public Action OnPreviousItem { get; set; }
        /// <summary>
        /// Receives the edited line and whether to close the popup; only OnFinish passes true.
        /// </summary>
        public Action<InvoiceItemViewModel, bool> OnItemEdited { get; set; }

        public StockReceiveCalculatorViewModel ViewModel { get { return _viewModel; } }

        public StockReceiveCalculator()
        {
            InitializeComponent();

            _viewModel = new StockReceiveCalculatorViewModel();
            this.BindingContext = _viewModel;
        }

        public void SetInvoice(ref InvoiceItemViewModel invoice)
        {
            _invoice = invoice;
            // Invariant culture keeps a point as the decimal separator, so 2.5 shows as "2.5" on
            // any device culture.
            _viewModel.PriceString = _invoice.SupplierCost.ToString(CultureInfo.InvariantCulture);
            _viewModel.QuantityString = _invoice.StockQty.ToString(CultureInfo.InvariantCulture);
            _viewModel.TaxString = _invoice.InvoiceDetailTax.ToString(CultureInfo.InvariantCulture);
            _viewModel.DiscountString = _invoice.DiscountPercentage.ToString(CultureInfo.InvariantCulture);
            _viewModel.Description = _invoice.StockDesc;
            // A StockUnit of 12 with unit name "pcs" gives "(12 pcs)".
            _viewModel.Packaging = string.Format("({0} {1})", _invoice.StockUnit, _invoice.StockUnitOfMeasurementName);
            // Each newly loaded line starts with quantity as the active field.
            _viewModel.CurrentInput = StockReceiveCalculatorInput.Quantity;
        }

        public void OnButtonClicked(object obj, EventArgs e)
        {
            _viewModel.OnButtonClicked(obj, e);
        }

        public void SelectQuantity(object obj, EventArgs e)
        {
            _viewModel.CurrentInput = StockReceiveCalculatorInput.Quantity;
        }

        public void SelectPrice(object obj, EventArgs e)
        {
            _viewModel.CurrentInput = StockReceiveCalculatorInput.Price;
        }

        public void SelectTax(object obj, EventArgs e)
        {
            _viewModel.CurrentInput = StockReceiveCalculatorInput.Tax;
        }

        public void SelectDiscount(object obj, EventArgs e)
        {
            _viewModel.CurrentInput = StockReceiveCalculatorInput.Discount;
        }

        protected void OnNext(object obj, EventArgs e)
        {
            // Passes false so the popup stays open while moving; invalid values block the move.
            if (ApplyItemChanges(false))
                OnNextItem?.Invoke();
        }

        protected void OnPrevious(object obj, EventArgs e)
        {
            if (ApplyItemChanges(false))
                OnPreviousItem?.Invoke();
        }

        /// <summary>
        /// Copies the edited values onto the invoice line, then raises OnItemEdited with the flag
        /// telling the host whether to close the popup. Every value is read before any is written,
        /// so a value that will not parse leaves the line as it was; a warning is shown and false
        /// is returned, so the calculator stays on the line.
        /// </summary>
        protected bool ApplyItemChanges(bool dismissPopup = true)
        {
            try
            {
                var quantity = _viewModel.Quantity;
                var price = _viewModel.Price;
                var discount = _viewModel.Discount;
                var tax = _viewModel.Tax;
                _invoice.StockQty = quantity;
                _invoice.SupplierCost = price;
                _invoice.DiscountPercentage = discount;
                _invoice.InputedTax = tax;
                OnItemEdited?.Invoke(_invoice, dismissPopup);
                return true;
            }
            catch (Exception)
            {
                // Any exception in the try lands here, including one thrown by the OnItemEdited
                // handler.
                Toaster.Toast("Count is invalid", ToastType.Warning);
                return false;
            }
        }

        public void OnFinish(object obj, EventArgs e)
        {
            // The result is ignored; on failure the toast is the only feedback and the popup is
            // not closed.
            ApplyItemChanges(true);
        }
    }
}
