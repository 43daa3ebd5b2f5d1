/*
 * Code-behind for a list cell that shows one invoice line and starts with a sample view model as
 * its binding context. Switch and label handlers all end in SwitchToggled, which writes the item's
 * checked or parked flag and logs any failure.
 */
using System;

using BraneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvoiceItem : ViewCell
    {
        public InvoiceItem()
        {
            BindingContext = new InvoiceItemViewModel() { StockDesc = "hello", SupplierCost = 5.5, StockQty = 7, DiscountPercentage = 5, TotalTax = .43, TotalAmount=9.30};
            InitializeComponent();

			// Replaces the context with a new instance holding the same sample values once the
			// XAML has loaded.
			BindingContext = new InvoiceItemViewModel() { StockDesc = "hello", SupplierCost = 5.5, StockQty = 7, DiscountPercentage = 5, TotalTax = .43, TotalAmount = 9.30 };
		}

		public void SwitchToggledCheck(object sender, ToggledEventArgs e)
		{
            var control = sender as Xamarin.Forms.Switch;
            // The switch's own BindingContext is used, which is the cell's view model unless the
            // XAML sets another.
            this.SwitchToggled(control.BindingContext as InvoiceItemViewModel, "check", e.Value);
		}

        public void SwitchCheckLabelClicked(object sender, System.EventArgs e)
        {
            // Changing IsToggled raises the switch's Toggled event, so a tap on the label acts
            // like a tap on the switch.
            SwitchCheck.IsToggled = !SwitchCheck.IsToggled;
        }

        public void SwitchToggledPark(object sender, ToggledEventArgs e)
        {
            var control = sender as Xamarin.Forms.Switch;
            this.SwitchToggled(control.BindingContext as InvoiceItemViewModel, "park", e.Value);
        }

        public void SwitchParkLabelClicked(object sender, System.EventArgs e)
        {
            SwitchPark.IsToggled = !SwitchPark.IsToggled;
        }

        protected void SwitchToggled(InvoiceItemViewModel invoice, string type, bool value)
        {
            try
            {
                // Any type other than "check" or "park" changes nothing.
                if (String.Equals("check", type))
                {
                    invoice.IsChecked = value;
                }
                else if (String.Equals("park", type))
                {
                    invoice.IsParked = value;
                }
            }
            catch (Exception exception)
            {
                // Errors such as a null invoice are logged here instead of propagating to the UI
                // event.
                Toaster.Log("Exception invoiceitem: " + exception.ToString());
            }
        }
    }
}
