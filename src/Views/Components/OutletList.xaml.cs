/*
 * Hosts a list of outlets: it binds its own view model, loads the outlets each time it is given a
 * parent, and passes any row the user selects to the caller's OutletSelected callback.
 */
using BraneTro.ViewModels.Components;
using BraneTro.Models.Response;
using BraneTro.Models.Request;
using Xamarin.Forms;
using System;


namespace BraneTro.Views.Components
{
	public partial class OutletList : ContentView
	{
        protected OutletListViewModel _viewModel;
        Action<OutletResponse> _outletSelected;

        public Action<OutletResponse> OutletSelected
        {
            get { return _outletSelected; }
            set { _outletSelected = value; }
        }

        public OutletList()
		{
            InitializeComponent();
            _viewModel = new OutletListViewModel();
            BindingContext = _viewModel;
		}

        protected void OnOutletSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // OutletSelected must be assigned before a row is selected, because it is invoked here
            // without a null check.
            _outletSelected.Invoke((OutletResponse)e.SelectedItem);
        }

        protected override async void OnParentSet()
        {
            base.OnParentSet();
            await _viewModel.GetOutlets();
            // ItemsSource is assigned only after the load finishes, so the list fills once the
            // outlets have arrived.
            OutletListView.ItemsSource = _viewModel.Outlets;
        }
    }
}
