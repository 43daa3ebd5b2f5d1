/*
 * Lists purchase invoices on a page where the toolbar, row buttons and list taps open a detail
 * page for a new or existing invoice. Every load goes through LoadInvoices. It builds a search
 * string from the chosen search type, shows a busy indicator and hands the view model's load
 * action to ThreadManager under one fixed id. isFirstLaunch makes OnAppearing load only once.
 * openingDetailsInProgress blocks repeated navigation until the page appears again, and
 * searchInProgress drops loads requested while one is running.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.ViewModels;
using BraneTro.Forms;

using System.Threading;
using BraneTro.Service;

namespace BraneTro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PurchaseInvoiceList : ContentPage
	{
		#region PROPERTIES
		/// <summary>
		/// Key shared by Run in LoadInvoices and by the TaskExist/Stop check in OnNewButtonClicked,
		/// so a running load can be found and stopped.
		/// </summary>
		const string ASYNC_ID = "purchase_invoice_list";
		public PurchaseInvoiceListViewModel ViewModel;
		ToolbarItem createInvoiceButton;

		bool isFirstLaunch = true;
		/// <summary>
		/// Set by each navigation handler and cleared only in OnAppearing, so taps are ignored
		/// until the pushed page is popped.
		/// </summary>
		bool openingDetailsInProgress = false;
		bool searchInProgress = false;
		#endregion

		#region CONSTRUCTED DESTRUCTED CLASSES
		public PurchaseInvoiceList()
		{
			InitializeComponent();

			//Create viewmodel
			ViewModel = new PurchaseInvoiceListViewModel();
			createInvoiceButton = new ToolbarItem()
			{ 
				Icon="icnew.png",
				Text = "New"
			};

			createInvoiceButton.Command = new Command(async obj =>
			{
					await OnNewButtonClicked();
			});

			ToolbarItems.Add(createInvoiceButton);

			ViewModel.LoadInvoices = new Command(() => {
				LoadInvoices();
			});

			//Set binding context
			BindingContext = ViewModel;
		}

		public async void OnAttachImageButtonClicked(object sender, EventArgs EventArgs){
			if(openingDetailsInProgress){return;}
			openingDetailsInProgress = true;
			// The button's CommandParameter holds the row index as text, which is parsed and used
			// to index InvoiceList.
			var listId = int.Parse(((Button)sender).CommandParameter.ToString());
			PurchaseInvoiceViewModel vm = ViewModel.InvoiceList[listId];
			vm.ShouldUpdateData = false;
			if(vm != null){
				await PushInvoiceDetailPage(vm);
			}
		}

		public async void OnDetailButtonClicked(object sender, EventArgs EventArgs){
			if(openingDetailsInProgress){return;}
			openingDetailsInProgress = true;
			var listId = int.Parse(((Button)sender).CommandParameter.ToString());
			PurchaseInvoiceViewModel vm = ViewModel.InvoiceList[listId];
			vm.ShouldUpdateData = false;
			if(vm != null){
				await PushInvoiceDetailPage(vm);
			}
		}

		#endregion

		#region METHODS
		public static Color GetRowColor(int index){
			// Odd indexes get grey and even ones white, so index 3 gives f1f1f1 and index 4 gives
			// fff.
			return index % 2 != 0 ? Color.FromHex("f1f1f1") : Color.FromHex("fff");
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (isFirstLaunch)
			{
				LoadInvoices();
				isFirstLaunch = false;
			}

			// Reached when returning from the detail page, which re-enables navigation.
			openingDetailsInProgress = false;
		}


		protected override void OnDisappearing(){
			base.OnDisappearing();
		}

		async System.Threading.Tasks.Task PushInvoiceDetailPage(PurchaseInvoiceViewModel vm){
			var detailVC = new PurchaseInvoiceDetail(vm);     
			await Navigation.PushAsync(detailVC);
		}

		async System.Threading.Tasks.Task OnNewButtonClicked(){
			if(openingDetailsInProgress){return;}
			openingDetailsInProgress = true;

			if(ThreadManager.Instance.TaskExist(ASYNC_ID))
			{
				ThreadManager.Instance.Stop(ASYNC_ID);
				// Because the stopped load never finished, this makes the list load again when the
				// page reappears.
				isFirstLaunch = true;
			}

			// A new invoice uses id -1 and today's date, and unlike existing rows it has
			// ShouldUpdateData set to true.
			var vm = new PurchaseInvoiceViewModel
			{
				ShouldUpdateData = true,
				InvoiceId = -1,
				InvoiceDate = DateTime.Today
			};

			await PushInvoiceDetailPage(vm);
		}

		public void RefreshData(){
			if(ViewModel != null){
				ViewModel.ClearInvoices();
				LoadInvoices();
			}
		}

		void Handle_SearchButtonPressed(object sender, EventArgs e)
		{
			LoadInvoices(true);
		}

		private void LoadInvoices (bool shouldClear = false)
		{
			string search = "";
			if (ViewModel.SearchType == 1 || ViewModel.SearchType == 3)
			{
				search = string.IsNullOrWhiteSpace(this.search.Text) ? "" : this.search.Text;
			}
			else
			{
				// Types other than 1 and 3 send both dates in the sortable "s" pattern joined by a
				// semicolon, for example yyyy-MM-ddT00:00:00;yyyy-MM-ddT00:00:00, since Date drops
				// the time.
				var start = StartDate.Date.ToString("s");
				var end = EndDate.Date.ToString("s");
				search = $"{start};{end}";
			}

			// A call made while a load is running is dropped, including its shouldClear request.
			if(searchInProgress){return;}
			searchInProgress = true;
			PopupController.ShowIndicator(true);

			CancellationTokenSource cts = new CancellationTokenSource();
			// Both callbacks hide the indicator and release searchInProgress, so either outcome
			// allows the next load.
			var action = ViewModel.GetInvoices(search, shouldClear, () =>
			{   
				PopupController.ShowIndicator(false);
				searchInProgress = false;
			}, () => {
				PopupController.ShowIndicator(false);
				searchInProgress = false;
			}, cts.Token);
			ThreadManager.Instance.Run(ASYNC_ID, action, cts);
		}

		void SearchStyleSelected (object sender, FocusEventArgs e)
		{
			// Picker text that matches no case leaves SearchType and the search box visibility
			// unchanged.
			switch ((sender as Picker).SelectedItem.ToString())
			{
				case "By Invoice Number":
					search.IsVisible = true;
					ViewModel.SearchType = 1;
					break;
				case "By Date Range":
					search.IsVisible = false;
					ViewModel.SearchType = 2;
					break;
				case "By Supplier Name":
					search.IsVisible = true;
					ViewModel.SearchType = 3;
					break;
			}
		}

		void OnSearch (object sender, System.EventArgs e)
		{
			LoadInvoices(true);
		}

		// Event fired when user selects invoice for detail page
		async void Handle_ItemTapped (object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			var item = e.Item as PurchaseInvoiceViewModel;
			if(openingDetailsInProgress){return;}
			openingDetailsInProgress = true;

			// The view model is fetched again from InvoiceList by the tapped item's Index instead
			// of using the tapped object directly.
			PurchaseInvoiceViewModel vm = ViewModel.InvoiceList[item.Index];
			vm.ShouldUpdateData = false;
			if(vm != null){
				await PushInvoiceDetailPage(vm);
			}
		}
		#endregion
	}
}
