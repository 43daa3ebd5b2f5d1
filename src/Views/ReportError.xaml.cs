/*
 * Builds an error report for an invoice that cannot be linked. The title comes from the bound view
 * model's proforma invoice. A Send Email toolbar button copies the user's message into the view
 * model and asks it to send the report. A busy indicator is shown while sending. Success hides the
 * indicator and returns to the first page of the navigation stack, while failure only hides it.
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
    public partial class ReportError : ContentPage
    {
        private ReportErrorViewModel ViewModel => BindingContext as ReportErrorViewModel;

        public ReportError()
        {
            InitializeComponent();
            ToolbarItem item = new ToolbarItem() {
                Icon = "send.png",
                Text = "Send Email",
                Order = ToolbarItemOrder.Default
            };

            item.Clicked += (object sender, EventArgs e) => {
                // The editor text is read when the button is clicked, so the view model gets the
                // message as it stood at that moment.
                ViewModel.UserNotify = MessageEditor.Text;
                PopupController.ShowIndicator(true);
                Action success = () => {
                    PopupController.ShowIndicator(false);
                    Routing.NavPage.PopToRootAsync();
                };

                Action fail = () => {
                    PopupController.ShowIndicator(false);
                };
                ViewModel.SendErrorMessage(success, fail);
            };
            ToolbarItems.Add(item);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast gives null when the binding context is missing or of another type, and
            // in that case the title is left unset.
            if (ViewModel != null)
            {
                // For example, supplier name X and invoice number 42 give the title "X - Invoice
                // #42 cannot be linked".
                EmailTitleLabel.Text = $"{ViewModel.ProformaInvoice.SupplierName} - Invoice #{ViewModel.ProformaInvoice.InvoiceNumber} cannot be linked";
            }
        }
    }
}
