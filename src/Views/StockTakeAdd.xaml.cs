/*
 * A page for starting a new stock take, either blank or from a template chosen in a list. The Next
 * command validates the date, clears the cached draft for id 0, and sets up a
 * StockTakeDetailViewModel from the description, date and any selected template. It then replaces
 * the navigation stack above the root with the detail page. Appearing and disappearing turn date
 * checking on and off and load or clear the templates.
 */
using BraneTro.Service.Storage;
using System;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using BraneTro.Service;
using static BraneTro.Service.Routing;
using Xamarin.Forms;
using XLabs.Ioc;
using BraneTro.Forms;

namespace BraneTro.Views
{
    public partial class StockTakeAdd : ContentPage
    {
        protected StockTakeTemplateResponse _selectedTemplate;
        protected bool _needDeselectTemplate = true;

        public StockTakeAdd()
        {
            InitializeComponent();

            var nextToolbar = new ToolbarItem
            {
                Icon = "next.png",
                Text = "Next",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async (obj) =>
                {
                    // The id from ValidateDate becomes the new stock take's StockTakeId.
                    var id = -1;
                    id = await ViewModel.ValidateDate();
                    // Removing both cache entries for id 0 keeps data from an earlier unsaved
                    // stock take out of the new detail page.
                    await Caching.Instance.Remove("stocktake_detail_0");
                    await Caching.Instance.Remove(StockTakeDetailViewModel.GetCachedDataId(0));
                    var detailViewModel = new StockTakeDetailViewModel();

                    var stockTakeResponse = new StockTakeResponse()
                    {
                        StockTakeId = id,
                        StocktakeDesc = ViewModel.Description,
                        StocktakeDate = ViewModel.Date
                    };

                    // Without a selected template, the detail view model starts blank; otherwise
                    // it is given the template's id to start from.
                    if (_selectedTemplate == null)
                    { // Blank
                        detailViewModel.Init(stockTakeResponse);
                    }
                    else // Templates
                    {
                        detailViewModel.Init(stockTakeResponse, _selectedTemplate.StocktakeTemplateId);
                    }
                    // Clearing the selection here means a later visit to this page does not reuse
                    // the old template.
                    _selectedTemplate = null;
                    var page = new StockTakeDetail
                    {
                        BindingContext = detailViewModel
                    };

                    // Popping to the root without animation before pushing means Back from the
                    // detail page goes to the root, not to this page.
                    await NavPage.PopToRootAsync(false);
                    await NavPage.PushAsync(page);
                    return;
                })
            };

            ToolbarItems.Add(nextToolbar);
        }

        /// <summary>
        /// Turning date checks off and clearing templates on leaving pairs with OnAppearing, which
        /// turns them back on and reloads the templates.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.ShouldCheckDate = false;
            ViewModel.ClearTemplates();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.ShouldCheckDate = true;
            ViewModel.GetTemplates();
        }

        protected void OnTemplateTapped(object sender, ItemTappedEventArgs args)
        {
            // This block is if the user taps on the currently selected item again
            var item = (args.Item as StockTakeAddTemplateItemViewModel);
            // Tapping the selected template again clears the selection and unsets the first item
            // flagged as selected, then stops.
            if (item == _selectedTemplate)
            {
                _selectedTemplate = null;
                foreach (var t in (sender as ListView).ItemsSource)
                {
                    var template = t as StockTakeAddTemplateItemViewModel;
                    if (template.IsSelected == true)
                    {
                        template.IsSelected = false;
                        return;
                    }
                }
            }
            else
            {
                // Any other tap selects the tapped template and clears the flag on every other
                // item, so at most one stays selected.
                item.IsSelected = true;
                _selectedTemplate = item;
                foreach (var t in (sender as ListView).ItemsSource)
                {
                    var template = t as StockTakeAddTemplateItemViewModel;
                    if (item != template)
                    {
                        template.IsSelected = false;
                    }
                    else
                    {
                        template.IsSelected = true;
                    }
                }
            }
        }

        protected StockTakeAddViewModel ViewModel => BindingContext as StockTakeAddViewModel;
    }
}
