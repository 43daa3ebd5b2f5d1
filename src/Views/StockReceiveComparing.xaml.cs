/*
 * A page for comparing received stock that adds a Finish toolbar command and connects its view
 * model to the page's dialogs. Item rows call ShowSelectActionDialog with a callback, and that
 * callback later calls DismissPopup. Both methods work on the same reusable action picker popup.
 */
using System;
using BraneTro.Forms;
using BraneTro.ViewModels;
using XLabs.Ioc;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using BraneTro.Repositories;

namespace BraneTro.Views
{
    public partial class StockReceiveComparing : BaseView
    {
        /// <summary>
        /// A single popup instance is created once and reused, so each call to
        /// ShowSelectActionDialog replaces its Selected callback.
        /// </summary>
        private InvoiceItemSelectAction selectDialog;
		
        protected StockReceiveComparingViewModel ViewModel => BindingContext as StockReceiveComparingViewModel;

		public StockReceiveComparing ()
		{
		    selectDialog = new InvoiceItemSelectAction();
            InitializeComponent ();
            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "finished.png",
                Text = "Finish",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async (obj) =>
                {
                    await ViewModel.Finish();
                })
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel != null)
            {
                // Gives the view model a way to ask the user about credit notes; the returned task
                // is true when the user taps "Yes".
                ViewModel.CheckProceedCreditNote = async () =>
                {
                    return await DisplayAlert("Credit Note", "You have marked some item(s) with credit note required. Do you want to request credit note now?", "Yes", "No");
                };
            }
        }

        /// <summary>
        /// Stores the caller's callback on the shared dialog before showing it, so the last caller
        /// decides what happens when an action is chosen.
        /// </summary>
        public void ShowSelectActionDialog(Action<StockReceiveItemRequiredAction> actionSelected)
        {
            selectDialog.Selected = actionSelected;
            PopupControlller.ShowPopup(selectDialog);
        }

        public void DismissPopup()
        {
            PopupControlller.HidePopup(selectDialog);
        }
    }
}
