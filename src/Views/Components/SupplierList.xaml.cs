/*
 * Shows suppliers grouped for display, with a search bar that reloads the list filtered by a name,
 * and passes the chosen supplier to a callback. A supplier id kept on the view model lets
 * SelectItem pick a supplier before the data arrives. GetSuppliers selects that supplier again
 * after every load. While the list is turned off through IsEnabled, taps are undone in
 * OnSelectedItemChanged. The _forceItemSelect flag lets selections made in code through anyway.
 * Most handlers catch and drop exceptions, so a failed load or selection leaves the list as it
 * was.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.ViewModels.Components;
using Xamarin.Forms;

namespace BraneTro.Views.Components
{
	public partial class SupplierList : StackLayout
	{
        protected SupplierListViewModel _viewModel;
        protected Action<SupplierResponse> _itemChanged;
        /// <summary>
        /// Set just before a selection made in code so that OnSelectedItemChanged accepts it while
        /// the list is off; that handler clears it again.
        /// </summary>
        protected bool _forceItemSelect;

        public Action<SupplierResponse> ItemChanged
        {
            get => _itemChanged;
            set => _itemChanged = value;
        }

        /// <summary>
        /// Remove selected item from list
        /// </summary>
        public void RemoveSelection()
        {
            try
            {
                TheSupplierList.SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Force select on the item
        /// </summary>
        /// <param name="id"></param>
        public void SelectItem(int id)
        {
            // Stored first, so if the items are not loaded yet, GetSuppliers selects the matching
            // supplier once they arrive.
            _viewModel.selectedId = id;
            if (TheSupplierList?.ItemsSource != null)
            {
                // Items are grouped, and each group is walked as a list of suppliers; if the id
                // matches in more than one group, the last match stays selected.
                foreach (SupplierGroupResponse group in TheSupplierList.ItemsSource)
                {
                    foreach (SupplierResponse item in group)
                    {
                        if (item.SupId == id)
                        {
                            _forceItemSelect = true;
                            TheSupplierList.SelectedItem = item;
                            TheSupplierList.ScrollTo(item, ScrollToPosition.MakeVisible, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enable or disable supplier selection
        /// </summary>
        public bool IsEnabled
        {
            // This member hides the base IsEnabled and stores a flag on the view model; the list
            // still takes taps, and OnSelectedItemChanged undoes them while the flag is false.
            get => _viewModel.IsListEnabled;
            set => _viewModel.IsListEnabled = value;
        }

        /// <summary>
        /// Supplier List Package
        /// </summary>
        /// <param name="itemChanged">Selected item handler method</param>
        public SupplierList(Action<SupplierResponse> itemChanged)
        {
            // Unlike the parameterless constructor, this one does not call SetRowHeight, so the
            // row height stays as the XAML sets it.
            InitializeComponent();

            _viewModel = new SupplierListViewModel();

            _itemChanged = itemChanged;
            BindingContext = _viewModel;
        }

        private void SetRowHeight()
        {
            try
            {
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        Toaster.Log("phone", "SetRowHeight");
                        // Phone rows are 30 high; any other idiom gets 50.
                        TheSupplierList.RowHeight = 30;
                        break;
                    default:
                        Toaster.Log("table","SetRowHeight");
                        TheSupplierList.RowHeight = 50;
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Supplier List Package
        /// </summary>
        public SupplierList()
        {
            InitializeComponent();

            SetRowHeight();
            _viewModel = new SupplierListViewModel();

            BindingContext = _viewModel;
        }

        [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        protected override async void OnParentSet()
        {
            try
            {
                base.OnParentSet();
                // Loads with an empty name; a thrown exception is caught here and the list stays
                // as it was.
                await GetSuppliers();

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get suppliers by input
        /// </summary>
        private async Task GetSuppliers(string name = "")
        {
            await _viewModel.GetSuppliers(name);
            if (_viewModel.SupplierGroups != null && _viewModel.SupplierGroups.Count > 0)
            {
                // selectedId is kept across searches, so each new result that contains that
                // supplier selects and scrolls to it again.
                if (_viewModel.selectedId.HasValue)
                {
                    foreach (SupplierGroupResponse group in TheSupplierList.ItemsSource)
                    {
                        foreach (SupplierResponse item in group)
                        {
                            if (item.SupId == _viewModel.selectedId.GetValueOrDefault())
                            {
                                _forceItemSelect = true;
                                TheSupplierList.SelectedItem = item;
                                TheSupplierList.ScrollTo(item, ScrollToPosition.MakeVisible, true);
                            }
                        }
                    }
                }
            }
        }

        public void OnSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                ListView view = (ListView) sender;
                // A user selection on a turned-off list is set back to null; the event raised by
                // that reset takes the same branch and returns.
                if (!_viewModel.IsListEnabled && !_forceItemSelect)
                {
                    view.SelectedItem = null;
                    return;
                }

                // The flag is used up by this one change, so the next tap on a turned-off list is
                // undone again.
                if (_forceItemSelect)
                {
                    _forceItemSelect = false;
                }

                // A cleared selection reaches the callback as null.
                _itemChanged((SupplierResponse) e.SelectedItem);
            }
            catch (Exception)
            {
            }
        }

        public async void OnSearch(object sender, EventArgs args)
        {
            try
            {
                var searchBar = (SearchBar) sender;
                await GetSuppliers(searchBar.Text);
            }
            catch (Exception)
            {
            }
        }

        public async void OnTextChanged(object sender, TextChangedEventArgs args)
        {
            try
            {
                // Reloads only when the text turns empty, for example when the bar is cleared;
                // other typing waits for OnSearch.
                if (args.NewTextValue == "")
                    await GetSuppliers("");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clear the supplier list selection
        /// </summary>
        public void ClearSelection()
        {
            try
            {
                TheSupplierList.SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hide the search bar
        /// </summary>
        public void HideSearchBar()
        {
            try
            {
                SearchBar.IsVisible = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Display the search bar
        /// </summary>
        public void DisplaySearchBar()
        {
            try
            {
                SearchBar.IsVisible = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
