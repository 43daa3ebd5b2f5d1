/*
 * Shows a paged list of wastage records and lets the user open, create or delete them. The page
 * binds to itself, so the XAML works against the Wastages collection and LoadWastagesCommand.
 * GetWastages fetches one page from WastageRepository and appends rows, giving each row a position
 * index and an alternating background colour. The first page loads on the first appearance, and
 * further pages append from the current row count. A delete posts an inactive save request and
 * removes the row only after the server reports success, then renumbers the rows that follow.
 */
#pragma warning disable 0618
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using BraneTro.Forms;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using static BraneTro.Service.Routing;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XLabs.Forms.Mvvm;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WebClient = BraneTro.Service.WebClient;

namespace BraneTro.Views
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WastageList : ContentPage
	{
		public WastageList ()
		{
            // The collection exists before BindingContext is set, so bindings never meet a null
            // list.
            Wastages = new ObservableCollection<WastageListItemViewModel>();
            InitializeComponent ();
            BindingContext = this;
            Action<string> PopModal = (description) =>
            {
                // A new record opens the detail page with Id -1 and the description the user
                // typed.
                NavPage.PushAsync(ViewFactory.CreatePage(typeof(WastageDetailViewModel), (vm, p) => (vm as WastageDetailViewModel).Init(new WastageResponse { Id= -1, Description = description})) as Page);
            };
            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "icnew.png",
                Text = "New",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(async obj =>
                {
                    var result = await UserDialogs.Instance.PromptAsync("Please Enter Wastage Description", "Wastage", "Okay", "Cancel");
                    // Cancel does nothing, and a blank or whitespace-only description is refused
                    // with a warning.
                    if (result.Ok)
                    {
                        if (string.IsNullOrWhiteSpace(result.Text))
                            Toaster.Toast("Wastage must have a description.", ToastType.Warning);
                        else
                            PopModal(result.Text);
                    }
                }),
            });
		}

        /// <summary>
        /// Makes the first page load only once, so coming back from a detail page keeps the rows
        /// already fetched.
        /// </summary>
        private bool _isFirstTimeAppear = true;
        const int ITEM_PER_PAGE = 20;

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Cleared on every appearance so a tap works again after returning from a detail page.
            detailsAreShowing = false;
            if (_isFirstTimeAppear) {
                await GetWastages(0 , ITEM_PER_PAGE);
                _isFirstTimeAppear = false;
            }
        }

        public ObservableCollection<WastageListItemViewModel> Wastages { get; set; }
        private bool detailsAreShowing = false;

        public ICommand LoadWastagesCommand
        {
            get {
                return new Command(async obj => {
                    // Pages on from the rows already held: with 40 rows loaded, this asks for
                    // start 40 and limit 20.
                    await GetWastages(Wastages.Count, ITEM_PER_PAGE);
                });
            }
        }
        /// <summary>
        /// Clearing first makes the reload start at row 0, so indexes and colours begin fresh.
        /// </summary>
        public async void RefreshData()
        {
            Wastages.Clear();
            await GetWastages(0 , ITEM_PER_PAGE);
        }

        protected async Task GetWastages( int start , int limit )
        {
            PopupController.ShowIndicator(true);
            var wastages = await WastageRepository.GetAll(start , limit);
            foreach (var wastage in wastages)
            {
                // The row count before the add becomes the new row's index, so indexes run on from
                // earlier pages.
                var i = Wastages.Count;
                Wastages.Add(new WastageListItemViewModel
                {
                    Id = wastage.Id,
                    OutletName = wastage.OutletName,
                    Description = wastage.Description,
                    Total = wastage.Total,
                    Index = i,
                    RowColor = i % 2 == 0 ? Color.FromHex("fff") : Color.FromHex("f1f1f1")
                });
            }
            // The indicator shown above is hidden only after every row of this page has been
            // added.
            PopupController.ShowIndicator(false);
        }

        protected void OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            try {
                // Stops a quick double tap from pushing two detail pages before this page
                // disappears.
                if (detailsAreShowing)
                    return;
                detailsAreShowing = true;
                var wastage = args.Item as WastageResponse;
                // The tapped item is handed to the detail view model's Init.
                NavPage.PushAsync(ViewFactory.CreatePage(typeof(WastageDetailViewModel), (vm, p) => (vm as WastageDetailViewModel).Init(wastage)) as Page);
                
            } catch(Exception ex) {
                Toaster.Log("Wastage error" + ex);
            }
        }

        protected async void OnDeleteItem(object sender, EventArgs e)
        {
            var menuItem = (MenuItem)sender;
            // A menu item without a row view model as its parameter is ignored.
            var wastage = menuItem.CommandParameter as WastageListItemViewModel;
            if( wastage == null )
            {
                return;
            }

            // The delete is sent as a save of the same Id with IsActive false, wrapped in a
            // one-item list.
            var data = new WastageSaveRequest {
                Id = wastage.Id,
                IsActive = false
            };

            var wastageList = new List<WastageSaveRequest> {
                data
            };

            PopupController.ShowIndicator(true);

            await WebClient.PostJSON(WebEndpoint.WastageSave, JsonConvert.SerializeObject(wastageList),
            responseBody => {

                // logic when success calling the server
                var jsonObject = JObject.Parse(responseBody);
                PopupController.ShowIndicator(false);
                // Success is read from message.IsSuccess in the response body, and the row is
                // removed only then.
                if (jsonObject["message"]["IsSuccess"].ToObject<bool>())
                {
                    int index = Wastages.IndexOf(wastage);
                    Wastages.RemoveAt(index);
                    // Removing a row shifts every later row up by one. For example, after deleting
                    // index 2 of 5, the old rows 3 and 4 become 2 and 3, and their colours swap to
                    // match.
                    RecalculateIndexFrom(index);
                    Toaster.Toast("Wastage record deleted successfully", ToastType.Success);
                }
                else
                    // A refused delete says why; the row stays.
                    Toaster.Toast(jsonObject["message"]["Info"].ToString(), ToastType.Error);
            }, 
            async response => {

                // logic when failed calling the server
                // The indicator goes first, so it also goes away when the body cannot be read.
                PopupController.ShowIndicator(false);
                try 
                {
                    // The failure body is read as JSON, and its "Message" text is shown when it is
                    // present.
                    var responseContent = JObject.Parse(await response.Content.ReadAsStringAsync());
                    JToken message;
                    responseContent.TryGetValue("Message", out message);
                    if (message != null) 
                        Toaster.Toast(message.ToString(), ToastType.Error);
                }
                catch (Exception ex) {
                    // Any exception while reading the failure body is shown as a connection
                    // problem and sent on through SendEmailRepository.
                    Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                    SendEmailRepository.SendError(14303, "Internet exception: " + ex, "OnDeleteItem");
                }
            });
        }

        /// <summary>
        /// Only rows from index onward have their index and colour rewritten, because earlier rows
        /// keep their positions.
        /// </summary>
        protected void RecalculateIndexFrom(int index)
        {
            for (int i = index ; i < Wastages.Count ; i++) {
                Wastages[i].Index = i;
                Wastages[i].RowColor = i % 2 == 0 ? Color.FromHex("fff") : Color.FromHex("f1f1f1");
            }
        }

        /// <summary>
        /// Builds a modal page with a text entry and OK and Cancel buttons, then hands the typed
        /// text to callback.
        /// </summary>
        private async Task Prompt(Action<string> callback) {
            // Follows the entry through TextChanged; it stays null if the user never types.
            string desc = null;
            Entry descEntry = new Entry {
                Placeholder = "Please enter wastage description"
            };
            descEntry.TextChanged += (sender , _) => {
                desc = (sender as Entry).Text;
            };
            Button cancel = new Button {
                Text = "Cancel",
            };
            cancel.Clicked += (o , _) => Navigation.PopModalAsync();
            Button okay = new Button {
                Text = "OK",
                TextColor = Color.Blue,
            };
            // The modal is dismissed first, and then callback receives the text, which may be
            // null.
            okay.Clicked += (o , _) => {
                Navigation.PopModalAsync();
                callback(desc);
            };
            await Navigation.PushModalAsync(new ContentPage()
                {
                    BackgroundColor = Color.FromRgba(0 , 0 , 0 , 0.6),
                    Content = new StackLayout()
                    {
                        BackgroundColor = Color.White,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Children = {
                            descEntry,
                            new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                Children =
                                {
                                    okay,
                                    cancel
                                }
                            }
                        }
                    }
                }
            );

        }
	}
}
#pragma warning restore 0618
