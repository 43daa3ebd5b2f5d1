/*
 * Shows a paged list of stock takes from the server, with a cached draft stock take, stored under
 * "stocktake_detail_0", kept as the first row. GetStockTakes fills the shared StockTakes
 * collection and puts the draft first when it loads from start 0 into an empty list. OnAppearing
 * later swaps, inserts or drops that first row to match the cache. A row with a negative
 * StockTakeId is the draft, which OnDeleteItem removes from the cache rather than the server.
 */
using BraneTro.Service.Storage;
using BraneTro.Forms;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using static BraneTro.Service.Routing;
using BraneTro.ViewModels;
using BraneTro.Views.Components;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;

namespace BraneTro.Views
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StockTakeList : ContentPage, System.ComponentModel.INotifyPropertyChanged
	{
        /// <summary>
        /// Turns the cached JSON into a draft row marked by Index -1, with an empty template list.
        /// Any deserialization error is logged and null is returned, which callers treat as no
        /// draft.
        /// </summary>
        protected StockTakeItemViewModel GetCachedItem(string cachedItem)
        {
            try
            {
                StockTakeItemViewModel vm = JsonConvert.DeserializeObject<StockTakeItemViewModel>(cachedItem);
                vm.Index = -1;
                vm.StocktakeTemplates = new List<StockTakeCount>();
                return vm;
            }
            catch (Exception ex)
            {
                Toaster.Log("StockTakeException: " + ex);
            }
            return null;
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var list = (ListView)sender;
            // Clearing the selection keeps the tapped row from staying highlighted.
            list.SelectedItem = null;
            NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockTakeDetailViewModel), (viewModel, view) =>
            {
                var vm = viewModel as StockTakeDetailViewModel;
                vm.Init(e.Item as StockTakeResponse);
            }) as Page);
        }

        async public void OnDeleteItem(object sender, EventArgs e)
        {
            var mi = ((MenuItem)sender);
            // CommandParameter must be an int stock take id; a negative id marks the draft.
            int id = (int)mi.CommandParameter;
            if (id < 0)
            {
                // The draft exists only in the cache and is kept at row 0, so it is removed there
                // without a server call.
                await Caching.Instance.Remove("stocktake_detail_0");
                StockTakes.RemoveAt(0);
                return;
            }
            await StockTakeRepository.DeleteStockTake(id,
                () =>
                {
                    // The row is looked up only after the server delete succeeds; with duplicate
                    // ids the last match is removed.
                    StockTakeItemViewModel todelete = null;
                    foreach (var item in StockTakes)
                    {
                        if (item.StockTakeId == id)
                            todelete = item;
                    }
                    if (todelete != null)
                        StockTakes.Remove(todelete);
                    Toaster.Toast("Item deleted successfully", ToastType.Success);
                },
                null
            );
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // An empty list means a full load from start 0, which also adds the draft.
            if (StockTakes.Count == 0)
            {
                await GetStockTakes();
                return;
            }
            string cachedItem = null;
            try
            {
                // Reading the cache again picks up a draft saved or discarded while another page
                // was shown. A cache failure is reported with code 910 and then treated as no
                // draft.
                cachedItem = await Caching.Instance.Get("stocktake_detail_0");
            }
            catch (Exception ex)
            {
                SendEmailRepository.SendError(910, "Caching exception: " + ex, "OnAppearing");
            }
            // Rechecked because the list may have changed while the cache read was awaited.
            if (StockTakes.Count < 1)
                return;
            var item = StockTakes.ElementAt(0);
            if (cachedItem != null)
            {
                StockTakeItemViewModel deserialized = GetCachedItem(cachedItem);
                if (deserialized == null) return;
                // Example: rows [draft, 5, 7] with a cached draft become [new draft, 5, 7], and
                // rows [5, 7] become [draft, 5, 7]. A draft that fails to deserialize leaves the
                // rows unchanged.
                if (item.StockTakeId < 0)
                    StockTakes.RemoveAt(0);
                StockTakes.Insert(0, deserialized);
            }
            else if (item.StockTakeId < 0)
                StockTakes.RemoveAt(0);
        }

        public ObservableCollection<StockTakeItemViewModel> StockTakes { get; set; }


        public async System.Threading.Tasks.Task GetStockTakes(int start = -1, int limit = -1, string name = "")
        {
            // -1 selects the defaults, start 0 and a page of 22 rows.
            start = start == -1 ? 0 : start;
            limit = limit == -1 ? 22 : limit;
            PopupController.ShowIndicator(true);
            var serverItems = await StockTakeRepository.GetStockTakes<StockTakeItemViewModel>(start, limit, "", -1);

            int index = 0;
            if (start == 0)
            {
                // Only the first page adds the draft. It lands at row 0 because callers pass start
                // 0 with an empty list.
                string cachedItem = await Caching.Instance.Get("stocktake_detail_0");
                if (cachedItem != null)
                {
                    StockTakeItemViewModel deserialized = GetCachedItem(cachedItem);
                    if (deserialized != null)
                        StockTakes.Add(deserialized);
                }
            }
            foreach (StockTakeItemViewModel item in serverItems)
            {
                // Index counts from 0 within this page, so a later page is numbered from 0 again.
                item.Index = index++;
                StockTakes.Add(item);
            }
            PopupController.ShowIndicator(false);
        }

        /// <summary>
        /// One dialog instance is reused, and the constructor hooks its TemplateSelectedAction to
        /// TemplateAdded.
        /// </summary>
        protected BraneTro.Views.Components.StockTakeTemplateDialog SelectTemplateDialog = new BraneTro.Views.Components.StockTakeTemplateDialog();

        public void SelectTemplateForStockTake(object sender, StockTakeItemViewModel item)
        {

            SelectTemplateDialog.StockTake = item;
            PopupController.ShowPopup(SelectTemplateDialog);
        }

        /// <summary>
        /// Opens the detail page for the stock take with the chosen template id, then closes the
        /// dialog.
        /// </summary>
        protected void TemplateAdded(StockTakeItemViewModel stockTake, StockTakeTemplateResponse template)
        {
            BraneTro.Service.Routing.NavPage.PushAsync(
                               ViewFactory.CreatePage(typeof(StockTakeDetailViewModel), (vm, view) =>
                               {
                                   (vm as StockTakeDetailViewModel).Init(
                                       stockTake,
                                       template.StocktakeTemplateId
                                       );
                               }) as Page);
            PopupController.HidePopup(null);
        }

        public StockTakeList()
        {
            InitializeComponent();
            // The collection is created before BindingContext is set, so the page's bindings find
            // it.
            this.StockTakes = new ObservableCollection<StockTakeItemViewModel>();
            BindingContext = this;
            this.ToolbarItems.Add(new ToolbarItem()
            {
                Icon = "icnew.png",
                Text = "New",
                Order = ToolbarItemOrder.Primary,
                Command = new Command((obj) =>
                {
                   
                    this.Navigation.PushAsync((Page)ViewFactory.CreatePage(typeof(StockTakeAddViewModel), (vm, page) =>
                    {
                    }));
                })
            });
            this.SelectTemplateDialog.TemplateSelectedAction = this.TemplateAdded;
        }

        public ICommand LoadStockTakesCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The next page starts at the number of server rows shown; the draft row is
                    // not one of them. With no server row there is no next page (start 0 would
                    // add the draft again).
                    var start = this.StockTakes.Count(s => s.StockTakeId >= 0);
                    // Example: a draft plus 22 server rows gives start 22, so the next call asks
                    // for rows 22 to 43 with the default limit.
                    if (start > 0)
                        await GetStockTakes(start);
                });
            }
        }
        public async void RefreshData()
        {
            // Clearing first lets the start-0 load add the draft back as row 0, ahead of the
            // server rows.
            StockTakes.Clear();
            await GetStockTakes();
        }
    }

}
