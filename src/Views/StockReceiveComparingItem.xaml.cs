/*
 * A row in the stock receive comparison list whose button shows the chosen action for its item.
 * Tapping the button opens the hosting page's action picker, then stores the choice on the row's
 * view model and updates the button text.
 */
using BraneTro.ViewModels;
using Xamarin.Forms;
using System;
using BraneTro.Repositories;
using static BraneTro.Service.Routing;

namespace BraneTro.Views
{
	public partial class StockReceiveComparingItem : ViewCell
    {
        protected StockReceiveComparingItemViewModel ViewModel => BindingContext as StockReceiveComparingItemViewModel;
		public StockReceiveComparingItem ()
		{
			InitializeComponent ();
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (ViewModel == null)
            {
                return;
            }
            // If the action name cannot be produced, the error and its stack trace are reported
            // through SendEmailRepository and the button keeps its previous text.
            try
            {
                ActionButton.Text = ViewModel.GetActionName();
            }
            catch (Exception e)
            {
                SendEmailRepository.SendError(235642, "Stockreceive exception: \n" + e.StackTrace, "OnBindingContextChanged");
            }
        }

        public void SelectAction(object sender, EventArgs arg)
        {
            // The picker is opened only when the current navigation page is exactly
            // StockReceiveComparing; taps from any other page do nothing.
            if (NavPage.CurrentPage.GetType() == typeof(StockReceiveComparing))
            {
                var thePage = NavPage.CurrentPage as StockReceiveComparing;
                // The callback reads ViewModel when the action is chosen, so it updates whatever
                // item is bound to this cell at that moment.
                thePage.ShowSelectActionDialog((action) =>
                {
                    ViewModel.Action = action;
                    ActionButton.Text = ViewModel.GetActionName();
                    thePage.DismissPopup();
                });
            }
        }
	}
}
