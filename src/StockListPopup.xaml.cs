/*
 * Lets the user pick a stock item for a pending entry, searching by text that starts as the
 * pending description. The constructor binds the view model and starts a load that attaches its
 * Stocks collection to the list, and later searches clear and refill that collection. Linking a
 * selection or closing calls the caller's dismiss callback.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using BraneTro.Forms;
using BraneTro.ViewModels;

namespace BraneTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockListPopup : ContentView
    {
        Action Dismiss;
        UnallocatedItemsViewModel ParentVM;
        public int StockPendingId { get; private set; }

        StockListPopupViewModel ViewModel
        {
            get { return BindingContext as StockListPopupViewModel; }
        }

        public StockListPopup()
        {
            InitializeComponent();
        }

        public StockListPopup(StockListPopupViewModel vm, UnallocatedItemsViewModel parentVm, Action dismiss)
        {
            Dismiss = dismiss;
            BindingContext = vm;
            ParentVM = parentVm;

            InitializeComponent();
            // Init is async void, so the constructor returns before stocks load, and the list gets
            // its ItemsSource only after the first fetch finishes.
            Init();
            SearchBar.Text = vm.PendingDescription;
        }

        async void Init()
        {
            await ViewModel.GetStocks(ViewModel.PendingDescription, false);
            TheList.ItemsSource = ViewModel.Stocks;
        }


        async void SearchClicked(object sender, EventArgs e)
        {
            string filter = SearchBar.Text;
            ViewModel.Stocks.Clear();
            await ViewModel.GetStocks(filter, false);
        }

        void Reset_Clicked(object sender, EventArgs e)
        {
            SearchBar.Text = ViewModel.PendingDescription;
            SearchClicked(null, null);
        }


        void ShowAll_Clicked(object sender, EventArgs e)
        {
            // An empty filter is the show-all case, passed to GetStocks like any other text.
            SearchBar.Text = "";
            SearchClicked(null, null);
        }

        async void Link_Clicked(object sender, EventArgs e)
        {
            var stock = TheList.SelectedItem as StockListItemViewModel;
            if (stock == null)
            {
                Toaster.Toast("Please select a stock item", ToastType.Warning);
                return;
            }
            // The popup is dismissed only after Link completes. Without a selection, nothing is
            // linked and the popup stays open.
            await ViewModel.Link(stock.StockSupplierId);
            Dismiss();
        }

        void Close_Clicked(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}
