/*
 * Shows a list of stock-take templates fetched from the repository when the dialog is built.
 * Tapping a template hands it, together with the StockTake item, to TemplateSelectedAction.
 */
using System;
using Xamarin.Forms;
using BraneTro.Repositories;
using BraneTro.Models.Response;
using BraneTro.ViewModels;

namespace BraneTro.Views.Components
{
	public partial class StockTakeTemplateDialog : StackLayout
	{
	    public StockTakeItemViewModel StockTake { get; set; }
	    public Action<StockTakeItemViewModel, StockTakeTemplateResponse> TemplateSelectedAction;

	    public StockTakeTemplateDialog()
		{
            InitializeComponent();
	        BindingContext = this;
		    
		    // GetData is async void, so the constructor returns before the list is filled.
		    GetData();
		}

	    protected async void GetData()
	    {
	        var data =
	            await StockTakeRepository.GetTemplates<StockTakeTemplateResponse>(0, 100, "", -1);
            TheList.ItemsSource = data;
	    }

	    protected void OnItemTapped(object sender, ItemTappedEventArgs args)
	    {
	        var item = args.Item as StockTakeTemplateResponse;

	        if (TemplateSelectedAction != null)
	        {
	            TemplateSelectedAction.Invoke(StockTake, item);
	        }

	        // Clearing the selection lets the same template be tapped again.
	        TheList.SelectedItem = null;
	    }
	}
}
