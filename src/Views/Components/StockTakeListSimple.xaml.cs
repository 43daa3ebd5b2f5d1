/*
 * Shows stock takes grouped in a list, loading them through its view model each time the control
 * gets a parent and then selecting again any id chosen earlier through SelectItem. A user's
 * selection reaches the ItemChanged callback only while the view model marks the list enabled. A
 * selection made in code sets a one-shot flag so that it gets through even while the list is
 * disabled.
 */
using BraneTro.Models.Response;
using BraneTro.ViewModels.Components;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views.Components
{
    public partial class StockTakeListSimple : ListView
    {
        /// <summary>
        /// Serves as the binding context and holds the enabled flag that gates selection.
        /// </summary>
        protected StockTakeListSimpleViewModel _viewModel;

        protected Action<StockTakeResponse> _itemChanged;

        public Action<StockTakeResponse> ItemChanged
        {
            get { return _itemChanged; }
            set { _itemChanged = value; }
        }

        /// <summary>
        /// Set only by SelectItem and cleared by the next selection change, so exactly one
        /// selection bypasses the enabled check.
        /// </summary>
        protected bool _forceItemSelect;
        protected int? _selectedId;

        public void SelectItem(int id)
        {
            // The id is kept so OnParentSet can select it again once the list has loaded.
            _selectedId = id;
            foreach(StockTakeGroupResponse group in ItemsSource)
            {
                foreach(StockTakeResponse stockTake in group)
                {
                    if (stockTake.StockTakeId == id)
                    {
                        // Set before SelectedItem changes, so the change handler sees it even when
                        // the list is disabled; if several items match, the last one stays
                        // selected.
                        _forceItemSelect = true;
                        this.SelectedItem = stockTake;
                        this.ScrollTo(stockTake, ScrollToPosition.MakeVisible, true);
                    }
                }
            }
        }

        /// <summary>
        /// Hides ListView.IsEnabled, so the control still takes taps; while the flag is false,
        /// OnSelectedItemChanged clears the selection instead.
        /// </summary>
        public new bool IsEnabled
        {
            get
            {
                return _viewModel.IsListEnabled;
            }
            set
            {
                _viewModel.IsListEnabled = value;
            }
        }

        public void OnSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = (ListView)sender;

            if(!_viewModel.IsListEnabled && !_forceItemSelect)
            {
                this.SelectedItem = null;
                return;
            }
            else if(_forceItemSelect)
            {
                _forceItemSelect = false;
            }

            _itemChanged.Invoke(e.SelectedItem as StockTakeResponse);
        }

        public StockTakeListSimple(Action<StockTakeResponse> itemChanged) : base()
        {
            InitializeComponent();
            _itemChanged = itemChanged;
            _viewModel = new StockTakeListSimpleViewModel();
            BindingContext = _viewModel;
        }

        public StockTakeListSimple() : base()
        {
            InitializeComponent();
            _viewModel = new StockTakeListSimpleViewModel();
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Stock counts reload each time the list is given a parent, and not when it is taken off
        /// one.
        /// </summary>
        protected override async void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
                return;
            // Awaited first because SelectItem searches the ItemsSource this load fills.
            await _viewModel.GetStockTakes();
            if (_selectedId.HasValue)
                SelectItem(_selectedId.Value);
        }
    }
}
