/*
 * Lets the user pick a supplier from a list and then either link the current invoice to that
 * supplier or delete the invoice, using two toolbar buttons. The list's ItemChanged callback
 * stores each choice in selectedSupplier, and LinkSupplier checks that value before it calls the
 * view model. Both actions show a busy indicator and pass a success and a failure callback to the
 * view model. On success they pop back to the previous page and refresh it as a StockReceiveList.
 * On failure they only hide the indicator.
 */
using BraneTro.Service;
using BraneTro.Models;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;
using Routing = BraneTro.Service.Routing;

namespace BraneTro.Views
{
    public partial class LinkPDFInvoiceToSupplier : BaseView
    {
        public LinkPDFInvoiceToSupplierViewModel ViewModel => BindingContext as LinkPDFInvoiceToSupplierViewModel;
        /// <summary>
        /// Holds the last supplier picked in the list. It stays null until the user picks one, and
        /// linking is refused while it is null.
        /// </summary>
        protected SupplierResponse selectedSupplier { get; private set; }

        public LinkPDFInvoiceToSupplier()
		{
            InitializeComponent();

            // Primary order puts linking in the main toolbar, while the delete action below uses
            // Default order.
            ToolbarItems.Add(
                new ToolbarItem()
                {
                    Icon = "linksupplier.png",
                    Text = "Link supplier",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command<object>((obj) =>
                    {
                        LinkSupplier();
                    })
                }
            );

            ToolbarItems.Add(
                new ToolbarItem()
                {
                    Icon = "deleteinvoice.png",
                    Text = "Delete invoice",
                    Order = ToolbarItemOrder.Default,
                    Command = new Command<object>((obj) =>
                    {
                        HideInvoice();
                    })
                }
            );
            SupplierList.HideSearchBar();
            // Each selection in the list is routed into SelectSupplier, so the toolbar command
            // always sees the latest choice.
            SupplierList.ItemChanged = SelectSupplier;

        }

        protected async void LinkSupplier()
        {
            // A null value here means no supplier has been picked yet, so only the toast below is
            // shown.
            if (selectedSupplier != null)
            {
                PopupController.ShowIndicator(true);
                ViewModel.LinkSupplier(selectedSupplier, () => {
                    // The view model's callbacks may arrive off the UI thread, so navigation and
                    // indicator updates are marshalled to the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Popping first makes the page underneath current, so the cast on the next
                        // line targets the list page being returned to, which is then refreshed.
                        await Routing.NavPage.PopAsync();
                        (Routing.NavPage.CurrentPage as StockReceiveList).Refresh();
                        // The indicator is hidden only after both the navigation and the refresh
                        // have finished.
                        PopupController.ShowIndicator(false);
                    });
                }, () => {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        PopupController.ShowIndicator(false);
                    });
                });
            }
            else
            {
                Toaster.Toast("Please select a supplier", ToastType.Error);
            }
        }

        protected void HideInvoice() {
            PopupController.ShowIndicator(true);
            // Here the callbacks go to the view model directly, without being marshalled to the
            // main thread as in LinkSupplier.
            ViewModel.HideInvoice(async () => {
                await Routing.NavPage.PopAsync();
                (Routing.NavPage.CurrentPage as StockReceiveList).Refresh();
                PopupController.ShowIndicator(false);
            } , () => {
                PopupController.ShowIndicator(false);
            });
        }

        /// <summary>
        /// Receives each ItemChanged notification from SupplierList, and a later selection
        /// overwrites the earlier one.
        /// </summary>
        protected void SelectSupplier(SupplierResponse supplier)
        {
            selectedSupplier = supplier;
        }

	}
}
