/*
 * Page for matching a proforma invoice to a stock order. Its toolbar items and event handlers
 * forward to the bound LinkPDFInvoiceViewModel, and the page title shows the invoice's supplier
 * name once that view model is bound.
 */
using System;
using BraneTro.Forms;
using BraneTro.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;

namespace BraneTro.Views
{
	public partial class LinkPDFInvoice : BaseView
	{
		public LinkPDFInvoice ()
		{
			InitializeComponent();

			ToolbarItems.Add (new ToolbarItem {
				Icon = "nomatchorder.png",
				Text = "No match order",
				Order = ToolbarItemOrder.Primary,
				Command = new Command (obj => ViewModel.NoMatchOrder())
			});

			ToolbarItems.Add (new ToolbarItem {
				Icon = "linkorder.png",
				Text = "Link order",
				Order = ToolbarItemOrder.Primary,
				Command = new Command (obj => ViewModel.LinkOrder())
			});
		}
		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			// BindingContext can be null or an object of another type, so the title is set only
			// when it is this view model.
			if (ViewModel != null)
				Title = ViewModel.ProformaInvoice.SupplierName;
		}

		public LinkPDFInvoiceViewModel ViewModel {
			get {
				return BindingContext as LinkPDFInvoiceViewModel;
			}
		}

		public async void SearchOrder(object sender, EventArgs args)
		{
			await ViewModel.SearchOrder ();
		}
		protected void OnItemTapped (object sender, ItemTappedEventArgs args)
		{
			// Tapping a row leaves it selected, so a tap on the already selected row clears the
			// selection instead.
			if ((sender as ListView).SelectedItem == args.Item) {
				(sender as ListView).SelectedItem = null;
			}
		}
		public void OnOrderSelected(object sender, LinkPDFOrderItemViewModel order)
		{
			ViewModel.SelectOrder (order);
		}
	}
}
