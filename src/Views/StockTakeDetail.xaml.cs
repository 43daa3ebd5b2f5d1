/*
 * Shows the items of one stock take and lets the user browse them by category, search or filter
 * them, scan barcodes, and edit counts in a calculator popup. A scan looks the barcode up among
 * the loaded items, then on the server, and either opens the calculator for the match or switches
 * the page into a linking mode, where the next tapped item is given that barcode. The fields
 * State, barcode and previouslyEditedItem carry that flow from ScanBarcode and OnItemEdited into
 * OnItemTapped. The calculator reports edits through OnItemEdited, which merges them into
 * ViewModel.EditedItems. Autosave runs from OnAppearing until OnDisappearing.
 */
using BraneTro.Forms;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using BraneTro.Views.Components;

namespace BraneTro.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StockTakeDetail : BaseView
    {
        /// <summary>
        /// The highlighted category button, or null when no category filters the list; OnAppearing
        /// highlights it again when the page comes back.
        /// </summary>
        protected Button CurrentSelectedCategoryButton { get; set; }
        /// <summary>
        /// Set just before the scanner opens, so the next OnAppearing, when the page comes back
        /// into view, skips its refresh.
        /// </summary>
        bool returningFromScanner { get; set; }
        /// <summary>
        /// Decides how OnItemTapped treats a tap: allocatingBarcode asks to link the scanned
        /// barcode, and scanning puts the calculator into scan mode.
        /// </summary>
        public state State { get; set; }
        /// <summary>
        /// The last scanned text, kept after ScanBarcode returns so OnItemTapped can link it while
        /// allocating; it is an empty string when the scan result had no text.
        /// </summary>
        public string barcode { get; private set; }
        /// <summary>
        /// Kept as a field so ToggleSearch can remove this same item and put it back.
        /// </summary>
        private ToolbarItem _searchNavButton;
        /// <summary>
        /// Maps each picker label to the numeric Filter.SearchType; for example, choosing "Barcode"
        /// sets SearchType to 6.
        /// </summary>
        private Dictionary<string, int> searchTypeToInt = new Dictionary<string, int>()
        {
            { "Search by description", 2 },
            { "Search by stock code", 3 },
            { "Search by stock category", 4 },
            { "Barcode", 6 }
        };
        /// <summary>
        /// The item last edited with reallocate set; OnItemTapped removes the barcode from its
        /// local list before linking the barcode to another item.
        /// </summary>
        StockTakeDetailItemViewModel previouslyEditedItem { get; set; }

        /// <summary>
        /// One calculator popup is reused for every item; OnItemTapped replaces its next and
        /// previous callbacks on each tap.
        /// </summary>
        private readonly StockTakeCalculator _calculator;

        public StockTakeDetail()
        {
            _calculator = new StockTakeCalculator();

            InitializeComponent();

            AddToolBarItems();

            _calculator.OnItemEdited = OnItemEdited;
            foreach (var type in searchTypeToInt.Keys)
            {
                SearchTypePicker.Items.Add(type);
            }
            // Selecting the first entry keeps SelectedIndex from being -1 when SearchByDescription
            // uses it as an index.
            SearchTypePicker.SelectedIndex = 0;

            ReloadButton.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () =>
                {
                    // LoadCategories only appends buttons, so the old ones are cleared first, or
                    // every reload would add a second set.
                    CategoryButtonWrapper.Children.Clear();
                    await LoadCategories(ViewModel, true);
                }),
                NumberOfTapsRequired = 1
            });
        }

        /// <summary>
        /// StopAllocating also calls this, to rebuild the toolbar after AllocateBarcode has
        /// replaced it with a single Cancel item.
        /// </summary>
        public void AddToolBarItems()
        {
            ToolbarItems.Add(new ToolbarItem()
            {
                Icon = "scan.png",
                Text = "Scan",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(async (obj) =>
                {
                    await ScanBarcode();
                })
            });

            ToolbarItems.Add(_searchNavButton = new ToolbarItem()
            {
                Icon = "search.png",
                Text = "Search",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command((obj) =>
                {
                    ToggleSearch();
                })
            });

            ToolbarItems.Add(new ToolbarItem()
            {
                Icon = "filter.png",
                Text = "Filter",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command((obj) =>
                {
                    OnFilter();
                })
            });

            ToolbarItems.Add(new ToolbarItem()
            {
                Icon = "save.png",
                Text = "Save",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(async (obj) =>
                {
                    await ViewModel.SaveStockTake();
                })
            });
        }

        private async System.Threading.Tasks.Task ScanBarcode()
        {
            try
            {
                var isAndroid = Device.RuntimePlatform == Device.Android;

                Toaster.Log($"Start scanning");
                // OnItemTapped keeps this state for the match, so the calculator opens in scan
                // mode.
                State = state.scanning;

                var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                returningFromScanner = true;
                var result = await scanner.Scan();
                // A cancelled scan gives no result, and there is nothing to look up.
                if (result == null)
                    return;
                barcode = (result.Text != null) ? result.Text : "";
                Toaster.Log("Barcode read " + barcode);

                // Loaded items are checked first; the server is asked only when no loaded item
                // carries this barcode.
                var item = ViewModel.Items.FirstOrDefault(x => x.barcodes.Contains(barcode));

                if (item == null)
                {
                    Toaster.Log("Item not found locally, checking server");
                    item = await ViewModel.SearchByBarcode(barcode);

                    if (item != null)
                    {
                        Toaster.Log("Item found on server" + item.StockDesc);
                    }
                } else
                {
                    Toaster.Log("Item found locally" + item.StockDesc);
                }

                if (item == null)
                {
                    await DisplayAlert("No Stock Item found for barcode", "Please select an item to link to this barcode.", "Okay");
                    // The barcode stays in the field, so the item the user taps next in linking
                    // mode can receive it.
                    AllocateBarcode();

                } else 
                {
                    // A null sender tells OnItemTapped that this call comes from a scan, so it
                    // keeps State as scanning instead of resetting it to browsing.
                    OnItemTapped(null, new ItemTappedEventArgs(null, item));

                    Toaster.Log("Opening item " + item.StockDesc);
                }

                Toaster.Log(barcode);
            }
            catch(Exception e)
            {
                // Failures are reported here and not rethrown, so callers that await a scan never
                // see an exception from it.
                SendEmailRepository.SendError(1111111, "Barcode fail" + e, "ScanBarcode");
            }
        }

        /// <summary>
        /// Called by the calculator after an edit. It updates the totals, then merges the item into
        /// EditedItems by StockSupplierId, so editing supplier 5 twice leaves one entry with the
        /// latest quantities and subtotal. Afterwards it either starts another scan or, with
        /// reallocate, records the item and enters linking mode; scanAnother is checked first.
        /// </summary>
        protected async void OnItemEdited(StockTakeDetailItemViewModel item, double changedValue, bool dismissPopup = true, bool scanAnother = false, bool reallocate = false)
        {
            if (dismissPopup)
            {
                DismissPopup();
            }
            ViewModel.UpdateStockTakeValues(item, changedValue);

            var found = false;
            foreach (var editedItem in ViewModel.EditedItems)
            {
                if (item.StockSupplierId == editedItem.StockSupplierId)
                {
                    editedItem.QtyCount = item.QtyCount;
                    editedItem.QtyCountByMeasurement = item.QtyCountByMeasurement;
                    editedItem.SubTotal = item.SubTotal;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                ViewModel.EditedItems.Add(item);
            }

            if (scanAnother)
            {
                Toaster.Log("Scan another");
                await ScanBarcode();
            }
            else if (reallocate)
            {
                previouslyEditedItem = item;
                AllocateBarcode();
            }
        }

        /// <summary>
        /// Enters linking mode: the toolbar shrinks to a Cancel item, categories are hidden, and
        /// the instruction and search box are shown until StopAllocating or a confirmed link ends
        /// it.
        /// </summary>
        private async void AllocateBarcode()
        {
            State = state.allocatingBarcode;
            ToolbarItems.Clear();
            ToolbarItems.Add(new ToolbarItem()
            {
                Text = "Cancel",
                Command = new Command(() =>
                {
                    // The returned task is not awaited, so the command returns before the mode is
                    // fully restored.
                    StopAllocating();
                })
            });

            await ViewModel.SearchStockTakeForAllocating();
            CategoryContainer.IsVisible = false;
            AllocationInstruction.IsVisible = true;
            SearchContainer.IsVisible = true;
        }

        /// <summary>
        /// Undoes AllocateBarcode in the view model, the panels and the toolbar, and returns State
        /// to browsing.
        /// </summary>
        private async System.Threading.Tasks.Task StopAllocating()
        {
            await ViewModel.StopAllocating();
            SearchContainer.IsVisible = false;
            ToolbarItems.Clear();
            AddToolBarItems();
            CategoryContainer.IsVisible = true;
            AllocationInstruction.IsVisible = false;
            State = state.browsing;
        }

        /// <summary>
        /// A tap from the list arrives with a sender and resets State to browsing unless the page
        /// is linking; ScanBarcode passes a null sender so the scanning state survives.
        /// </summary>
        protected async void OnItemTapped(object sender, ItemTappedEventArgs arg)
        {
            if (sender != null && State != state.allocatingBarcode)
            {
                State = state.browsing;
            }

            var item = arg.Item as StockTakeDetailItemViewModel;

            if (State == state.allocatingBarcode)
            {
                var answer = await DisplayAlert("Linking barcode", "Would you like to link this item to this barcode?", "yes", "no");
                if (answer)
                {
                    // Drops the barcode from the item that last held it, so the local lists do not
                    // show the same barcode on two items.
                    if (previouslyEditedItem != null && previouslyEditedItem.barcodes.FirstOrDefault(x => x == barcode) != null)
                    {
                        previouslyEditedItem.barcodes.Remove(barcode);
                    }

                    Toaster.Log("adding barcode");
                    // The link is stored on the server first, then added to the item's local
                    // barcode list.
                    await StockRepository.AddBarcode(item.StockSupplierId, barcode, ViewModel.Filter.StockTakeId);
                    item.barcodes.Add(barcode);
                    Toaster.Log("adding finished");
                    await StopAllocating();
                    // StopAllocating may rebuild Items, so the matching instance is looked up
                    // again by StockSupplierId, keeping the old one if none is found.
                    item = ViewModel.Items.FirstOrDefault(x => x.StockSupplierId == item.StockSupplierId) ?? item;
                }
                else
                {
                    Toaster.Log("Not adding");
                    return;
                }
                // After a link, the calculator opens in scan mode, as it does for a direct scan
                // match.
                State = state.scanning;
            }

            // The scan flag is set before the popup is shown, so the calculator knows its mode
            // when it opens.
            Action<StockTakeDetailItemViewModel> showCalculator = _item =>
            {
                _calculator.ViewModel.IsScanning = (State == state.scanning);
                PopupController.ShowPopup(_calculator);
                SetCalculatorItem(ref _item);
            };

            showCalculator(item);

            // Shared by the closures below as the current position. It is -1 for an item that is
            // not in Items, such as one found only on the server, so the first Next goes to item
            // 0.
            var index = ViewModel.Items.IndexOf(item);

            Action onListUpdated = () =>
            {
                try
                {
                    // after calculator updates the list, the `item` variable is no longer referencing an object in the list
                    // so we need to grab the object for the current index, and update the calculator
                    item = ViewModel.Items.ElementAt(index);
                }
                catch (Exception e)
                {
                    // If the rebuilt list is shorter than the old index, the calculator falls back
                    // to the last item.
                    item = ViewModel.Items.Last();
                    Toaster.Log(e);
                }

                showCalculator(item);
            };

            // Moving past the last loaded item runs LoadStockTakesCommand with onListUpdated as
            // its argument; for example, with 20 items and index 19, the step to 20 reaches the
            // command instead of reading ElementAt(20).
            _calculator.OnNextItem = () =>
            {
                try
                {
                    if (++index >= ViewModel.Items.Count)
                    {
                        ViewModel.LoadStockTakesCommand.Execute(onListUpdated);
                    }
                    else
                    {
                        var _item = ViewModel.Items.ElementAt(index);
                        SetCalculatorItem(ref _item);
                    }
                }
                catch (Exception e)
                {
                    Toaster.Log(e);
                }
            };

            // Previous stops at index 0, and ElementAtOrDefault keeps an empty list from throwing.
            _calculator.OnPreviousItem = () =>
            {
                if (index > 0 ) --index;
                if (ViewModel.Items.ElementAtOrDefault(index) != null)
                {
                    var _item = ViewModel.Items.ElementAt(index);
                    SetCalculatorItem(ref _item);
                }
            };
        }

        /// <summary>
        /// Passes the item on by reference to the calculator along with the stock take's current
        /// total value.
        /// </summary>
        protected void SetCalculatorItem(ref StockTakeDetailItemViewModel item)
        {
            _calculator.SetStockTakeDetail(ref item, ViewModel.TotalValue);
        }

        /// <summary>
        /// Runs in this order: hook up the activity indicator, settle any autosaved data, start
        /// autosave, rebuild or restore the categories, then load items when needed. Any exception
        /// is logged and the page stays as it is.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                // Skips the whole refresh once, just for the return from the scanner page; autosave,
                // stopped when the page disappeared, starts again.
                if (returningFromScanner == true)
                {
                    returningFromScanner = false;
                    ViewModel.StartAutoSave();
                    return;
                }

                if (ViewModel.ShowActivityIndicatorAction == null)
                {
                    ViewModel.ShowActivityIndicatorAction = PopupController.ShowIndicator;
                }

                base.OnAppearing();

                if (await ViewModel.SavedDataExist() == true)
                { 
                    // A negative StockTakeId reloads the cached data without asking the user.
                    if (ViewModel.Filter.StockTakeId < 0)
                    {
                        ViewModel.ReloadCachedData();
                    }
                    else if (await DisplayAlert("Auto save data exists", "Do you want to reload saved data?", "Yes", "No"))
                    {
                        ViewModel.ReloadCachedData();
                    }
                    else
                    {
                        await ViewModel.ClearCachedData();
                    }
                }

                ViewModel.StartAutoSave();

                // Categories and totals are fetched again only when the view model sets this flag;
                // otherwise the previous category is highlighted again.
                if (ViewModel.NeedReloadCategory)
                {
                    CategoryButtonWrapper.Children.Clear();
                    await LoadCategories(ViewModel);
                    await ViewModel.GetStockTakeTotalValues();
                    ViewModel.NeedReloadCategory = false;

                }
                else if (CurrentSelectedCategoryButton != null)
                {
                    SelectCategory(CurrentSelectedCategoryButton);
                    ShowCategoryBar();
                }

                // Items are fetched when none are loaded or when the filter has changed, for
                // example after returning from the filter page.
                if (ViewModel.Items.Count == 0 || ViewModel.Filter.IsChanged)
                {
                    ViewModel.ClearData(true);
                    await ViewModel.GetStockTakeDetails();
                }
            }
            catch(System.Exception e)
            {
                Toaster.Log("Refresh failed" + e.StackTrace);
            }
        }

        /// <summary>
        /// Autosave pauses while the page is hidden; OnAppearing starts it again, including on the
        /// early return after a scan.
        /// </summary>
        protected override void OnDisappearing()
        {
            ViewModel.StopAutoSave();
        }

        protected void OnFilter(object sender = null, EventArgs args = null)
        {
           // The filter view model gets the same Filter object, so its edits apply to this page's
           // filter; the snapshot lets a cancel undo them.
           var page = (StockTakeFilter) ViewFactory.CreatePage(typeof(StockTakeFilterViewModel));
           var pageViewModel = new StockTakeFilterViewModel()
           {
               Filter = ViewModel.Filter
           };
            pageViewModel.CopyData();
            pageViewModel.Filter.TakeSnapshot(); // capture snapshot for undo on cancel

            page.BindingContext = pageViewModel;
            page.ReselectListItem(pageViewModel.Filter);

            Navigation.PushAsync(page);
        }

        /// <summary>
        /// Adds one button per category, then a blank spacer. Clicking a button selects its
        /// category, and clicking the selected button again clears the category. Each click clears
        /// the list and fetches the items again.
        /// </summary>
        protected async System.Threading.Tasks.Task LoadCategories(StockTakeDetailViewModel vm, bool ignoreCache = false)
        {
            var categories = await vm.GetCategories(ignoreCache);

            foreach (var category in categories)
            {
                var button = new Button
                {
                    Text = category.StockCategoryName,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 55
                };
                button.Clicked += async (sender, e) =>
                {
                    // The button is compared with the current selection, so a second click on it
                    // counts as unselecting.
                    bool needSelectCategory = (CurrentSelectedCategoryButton != button);
                    if (needSelectCategory)
                    {
                        ViewModel.Filter.CategoryId = category.StockCategoryId;
                        ViewModel.CurrentCategory = category.StockCategoryName;
                        SelectCategory(button, true);
                        CurrentSelectedCategoryButton = button;
                        ShowCategoryBar();
                    }
                    else
                    {
                        // -1 is the CategoryId that means no category.
                        ViewModel.Filter.CategoryId = -1;
                        UnselectCategory(button);
                        CurrentSelectedCategoryButton = null;
                    }

                    ViewModel.ClearData(true);
                    await ViewModel.GetStockTakeDetails(
                        () => {
                            if (needSelectCategory)
                            {
                                ShowCategoryBar();
                            }
                        });
                };

                CategoryButtonWrapper.Children.Add(button);
            }

            //extra space at the end
            CategoryButtonWrapper.Children.Add(new Button()
            {
                WidthRequest = 130
            });
        }

        public void ShowCategoryBar()
        {
        }



        /// <summary>
        /// The toolbar search button is hidden while the search box shows; it comes back at
        /// position 0, ahead of the other items.
        /// </summary>
        protected void ToggleSearch(object sender = null, EventArgs args = null)
        {
            SearchContainer.IsVisible = !SearchContainer.IsVisible;
            if (SearchContainer.IsVisible == true)
            {
                ToolbarItems.Remove(_searchNavButton);
            } else
            {
                ToolbarItems.Insert(0, _searchNavButton);
            }
        }

        /// <summary>
        /// Clears the keyword in the entry and in the filter, then reloads the full list.
        /// </summary>
        protected async void ClearSearch(object sender = null, EventArgs args = null)
        {
            SearchEntry.Text = "";
            ViewModel.Filter.Keyword = "";
            ViewModel.ClearData(true);
            await ViewModel.GetStockTakeDetails(); 
        }

        protected async void SearchByDescription(object sender = null, EventArgs args = null)
        {
            // The keyword is read from the sender, so this handler expects an Entry as the sender.
            ViewModel.Filter.Keyword = (sender as Entry).Text;
            // The picker's selected label is turned into the search type through searchTypeToInt.
            ViewModel.Filter.SearchType = searchTypeToInt[SearchTypePicker.Items[SearchTypePicker.SelectedIndex]];
            ViewModel.ClearData(true);
            await ViewModel.GetStockTakeDetails(); 
        }

        /// <summary>
        /// With resetColor, every child of the wrapper, the spacer button included, is turned black
        /// before the chosen button turns green. The scroll call is not awaited, and the wrapper's
        /// parent is cast to a ScrollView; exceptions are logged.
        /// </summary>
        protected void SelectCategory(Button button, bool resetColor = false)
        {
            try
            {
                if (resetColor)
                {
                    foreach (var child in CategoryButtonWrapper.Children)
                    {
                        ((Button)child).TextColor = Color.Black;
                    }
                }
                button.TextColor = Color.Green;
                (CategoryButtonWrapper.Parent as ScrollView).ScrollToAsync(button, ScrollToPosition.Center, true);
            }
            catch (ArgumentException e)
            {
                Toaster.Log("Category Exception:\n" + e);
            }
            catch (Exception e)
            {
                Toaster.Log("Category Exception:\n" + e);
            }
        }

        protected void UnselectCategory(Button button)
        {
            button.TextColor = Color.Black;
        }

        /// <summary>
        /// Null whenever BindingContext is not a StockTakeDetailViewModel.
        /// </summary>
        protected StockTakeDetailViewModel ViewModel
        {
            get
            {
                return this.BindingContext as StockTakeDetailViewModel;
            }
        }

        public enum state { browsing, allocatingBarcode, scanning };

        /// <summary>
        /// Hides the popup that ShowPopup opened, such as the calculator.
        /// </summary>
        public void DismissPopup()
        {
            PopupController.HidePopup(null);
        }
    }
}
