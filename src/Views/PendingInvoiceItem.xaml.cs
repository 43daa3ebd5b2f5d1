using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingInvoiceItem : ViewCell
    {
        PendingStockItem ViewModel => BindingContext as PendingStockItem;

        public PendingInvoiceItem()
        {
            InitializeComponent();
            // Cells are recycled, so this runs on every rebind; the item's hook moves to the cell
            // now showing it.
            BindingContextChanged += (object sender, EventArgs e) =>
            {
                if (ViewModel != null)
                {
                    ViewModel.Selected = this.DisplayPicker;
                }
            };
        }

        /// <summary>
        /// Wired to Unfocused, so an action runs only once the picker closes; closing with nothing
        /// chosen does nothing, since the choice is cleared once taken.
        /// </summary>
        void ActionSelected(object sender, FocusEventArgs e)
        {
            object selectedItem = ActionPicker.SelectedItem;
            if (selectedItem != null)
            {
                string action = selectedItem.ToString();
                ActionPicker.SelectedIndex = -1;
                UnallocatedItemsPage.ProcessAction(BindingContext as PendingStockItem, action);
            }
        }

        /// <summary>
        /// Focusing the picker opens its list, letting code outside the cell prompt for an action.
        /// </summary>
        void DisplayPicker()
        {
            ActionPicker.Focus();
        }
    }
}
