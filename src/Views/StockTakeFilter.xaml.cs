/*
 * Filter page for stock-take details, with two selectable lists: one for stock takes and one for
 * suppliers. Each choice in a list is pushed into the bound StockTakeFilterViewModel. The
 * toolbar's Apply command runs the view model's filter and then pops the page. Switches enable or
 * disable each list and dim its label, and ReselectListItem restores saved choices from a
 * StockTakeDetailFilter.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.Models.Filters;

namespace BraneTro.Views
{
	public partial class StockTakeFilter : ContentPage
	{
		public StockTakeFilter()
		{
			InitializeComponent();

            // Both lists start disabled, and only their toggle handlers enable them.
            SupplierList.IsEnabled = false;
            StockTakeList.IsEnabled = false;

            StockTakeList.ItemChanged = (stockTake) =>
            {
                try
                {
                    GetViewModel().StockTake = stockTake;
                }
                catch (Exception ex)
                {
                    Toaster.Log(ex.StackTrace);
                }
            };

            SupplierList.ItemChanged = (supplier) =>
            {
                GetViewModel().Supplier = supplier;
            };

            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "apply.png",
                Text = "Apply",
                Order = ToolbarItemOrder.Primary,
                Command = new Command((obj) =>
                {
                    GetViewModel().ApplyFilter();
                    // The filter is applied first, and then the page leaves the navigation stack.
                    BraneTro.Service.Routing.NavPage.PopAsync();       
                })
            });

        }

        public void ReselectListItem(StockTakeDetailFilter filter)
        {
            // -1 marks an unset id, so only saved choices are reselected.
            if(filter.LastStockTakeId != -1)
            {
                 StockTakeList.SelectItem(filter.LastStockTakeId);
            }

            if (filter.SupplierId != -1)
            {
                SupplierList.SelectItem(filter.SupplierId);
            }
        }

        public void OnDateSelected(object sender, EventArgs args)
        {

        }

        public void OnFilterBySupplierToggled(object sender, ToggledEventArgs args)
        {
            SupplierList.IsEnabled = args.Value;
            if (!args.Value)
            {
                // Turning the switch off clears the supplier choice as well as locking the list.
                SupplierList.RemoveSelection();
            }
            ToggleLabel(FilterSupplierLabel, args.Value);
        }

        public void OnFilterByStockTakeToggled(object sender, ToggledEventArgs args)
        {
            StockTakeList.IsEnabled = args.Value;
            if (!args.Value)
            {
                StockTakeList.SelectedItem = null;
            }
            ToggleLabel(FilterStockTakeLabel, args.Value);
        }

        public void OnFilterByDateToggled(object sender, ToggledEventArgs args)
        {            
            ToggleLabel(FilterDateLabel, args.Value);
        }

        protected void ToggleLabel(Label label, bool value)
        {
            // Fades the label to full opacity when on and half opacity when off, over 250 ms.
            if (value)
                label.FadeTo(1, 250);
            else
                label.FadeTo(.5, 250);
        }

        protected BraneTro.ViewModels.StockTakeFilterViewModel GetViewModel()
        {
            // Uses as, so a binding context of another type yields null here instead of throwing.
            return this.BindingContext as BraneTro.ViewModels.StockTakeFilterViewModel;
        }

    }
}
