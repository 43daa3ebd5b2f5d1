/*
 * Edits one wastage record: it lists the record's lines, lets the user add stock or recipe lines,
 * change quantities in a calculator popup, delete lines, and post the whole record. Binding a
 * WastageDetailViewModel clears its data and sets a reload flag, and the next OnAppearing fetches
 * the data once. Quantity edits go through the single _calc instance, whose callbacks are
 * reassigned each time it opens. Edits change VM.Items, VM.DeletedItems and VM.TotalValue, which
 * Save turns into one request that sends deleted lines as inactive. saveInProgress blocks repeat
 * saves until the server refuses or the request fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using static BraneTro.Service.Routing;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using XLabs.Forms.Mvvm;
using ZXing.QrCode.Internal;
using Rectangle = Xamarin.Forms.Rectangle;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WastageDetail : ContentPage
    {
	    /// <summary>
	    /// Null whenever BindingContext is not a WastageDetailViewModel, so the lifecycle handlers
	    /// and Save check it before use.
	    /// </summary>
	    protected WastageDetailViewModel VM { get { return BindingContext as WastageDetailViewModel; } }
		
        /// <summary>
        /// One calculator serves every popup, and each opener overwrites its callbacks, so only the
        /// most recent assignment runs.
        /// </summary>
        protected Components.WastageCalculator _calc;
        /// <summary>
        /// Copied from the bound record and stamped on every new line built by the Convert methods.
        /// </summary>
        protected int          _wastageId; // this will never change
		/// <summary>
		/// Set on binding and cleared by the next OnAppearing, so coming back from a pushed page
		/// such as the stock list or recipe tree does not fetch again.
		/// </summary>
		protected bool _needReload;
        private ToolbarItem SaveButton;
        /// <summary>
        /// Becomes true only after Save's null checks pass. A refusal or a failed request resets
        /// it, but a successful save leaves it true.
        /// </summary>
        public bool saveInProgress;

		public WastageDetail()
        {
            _calc = new Components.WastageCalculator();
            InitializeComponent();

            // Setup toolbar
            ToolbarItems.Add(new ToolbarItem {
                Icon  = "add.png",
                Text  = "Add",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async (obj) => {
                    // The answer is compared with these entries, so Cancel or dismissing the sheet
                    // matches neither branch and does nothing.
                    var options = new string[] { "Stock", "Recipe" };
                    string action = await DisplayActionSheet("Select type", "Cancel", null, options);
                    if (action == options[1])
                    {
	                    var newRecipeTree = new NativeRecipeTree();
	                    // OnRecipesSelected is handed over as the callback; it adds the chosen
	                    // recipes and then pops the tree page.
	                    await newRecipeTree.Init(OnRecipesSelected);
	                    await NavPage.PushAsync(newRecipeTree);
                    }
                    else if (action == options[0])
                    {
                        // The stock list reports the picked stock through OnStockListItemSelected,
                        // which opens the calculator on top of that list.
                        await NavPage.PushAsync(ViewFactory.CreatePage(typeof(ViewModels.StockListViewModel), (vm, page) => {
                            (page as StockList).Init(-1, OnStockListItemSelected, false, false);
                        }) as StockList);
                    }
                })
            });
            
            SaveButton = new ToolbarItem
            {
	            Icon = "save.png",
	            Text = "Save",
	            Order = ToolbarItemOrder.Primary,
	            Command = new Command((obj) => {
		            Save();
	            })
            };
            ToolbarItems.Add(SaveButton);
        }

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// Other binding contexts are ignored, and the page keeps its previous state.
			if ( VM == null )
				return;
			
			_needReload = true;
			// The data is cleared now, but the reload happens on the next OnAppearing.
			VM.ClearData();

            // Without a record, _wastageId keeps its earlier value, which is 0 on a fresh page.
            if (VM.WastageRecord != null)
                _wastageId = VM.WastageRecord.Id;
        }

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if ( _needReload == false )
				return;
			
			_needReload = false;

			// The busy indicator covers only the fetch that the reload flag allows.
			PopupController.ShowIndicator(true);
			await VM.FetchData();
			PopupController.ShowIndicator(false);
		}
		
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

        protected void OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            // The tapped object is cast with as, so a row of another type yields null.
            var item = args.Item as WastageDetailItemViewModel;

            _calc.ShowNavButtons = true;
            _calc.SetWastageItem(ref item);

            // index is captured by both navigation closures, so Next and Previous step from
            // wherever the other left off. With three items and a tap on the last, Next keeps
            // index at 2 and shows the same item again. If the item is not found, index is -1 and
            // Next moves to 0, the first item.
            var index = VM.Items.IndexOf(item);

            _calc.OnNextItem = () =>
            {
                if(index < VM.Items.Count-1)
                    index++;
                if (VM.Items.ElementAtOrDefault(index) != null)
                {
                    var nextItem = VM.Items.ElementAt(index);
                    _calc.SetWastageItem(ref nextItem);
                }
            };
            _calc.OnPreviousItem = () =>
            {
                if(index > 0)
                    index--;
                if (VM.Items.ElementAtOrDefault(index) != null)
                {
                    var nextItem = VM.Items.ElementAt(index);
                    _calc.SetWastageItem(ref nextItem);
                }
            };

            // changedTotal is a difference, so it is added to the running total rather than
            // replacing it.
            _calc.OnItemEdited = (dismiss, changedTotal) =>
            {
                if (dismiss)
                    PopupController.HidePopup(null);
                VM.UpdateTotal(VM.TotalValue + changedTotal);
            };

			PopupController.ShowPopup(_calc);
			// Clearing the selection lets the same row be tapped again.
			TheList.SelectedItem = null;
        }

        public void OnStockListItemSelected(StockResponse stock, StockList list)
        {
           	// The new line starts with quantity 0 and is not yet in VM.Items.
           	var wastageItem = ConvertStockToWastage(stock);
           
            // Navigation buttons are hidden because this line has no position in VM.Items to step
            // from.
            _calc.ShowNavButtons = false;
            _calc.SetWastageItem(ref wastageItem);
            _calc.OnItemEdited = (dismiss, changedTotal) =>
            {
                if (dismiss)
                    list.DismissPopup();   
                
                // A stock line deleted earlier in this session is restored from DeletedItems
                // instead of adding a duplicate: the new line takes its id, reason and people
                // involved, with the quantity just entered, and is added and totalled below.
                foreach (var item in VM.DeletedItems)
                {
                    if (item.StockSupplierId == stock.StockSupplierId)
                    {
                        wastageItem.Id = item.Id;
                        wastageItem.Reason = item.Reason;
                        wastageItem.PeopleInvolved = item.PeopleInvolved;
                        // Changing DeletedItems while the foreach walks it only works because the
                        // loop stops right after. Continuing the loop would throw.
                        VM.DeletedItems.Remove(item);
                        break;
                    }
                }
                
                // The line joins VM.Items only once the calculator reports an edit, and the stock
                // is then dropped from the picker list so it cannot be added twice in this
                // session.
                VM.Items.Add(wastageItem);
                list.ViewModel.Stocks.Remove(stock as StockListItemViewModel);
                VM.UpdateTotal(VM.TotalValue + changedTotal);
                
            };
	        
            // The popup is shown on the stock list page, which is still on top of the navigation
            // stack.
            list.ShowPopup(_calc);
        }
        
       

        /// <summary>
        /// Each recipe's detail is fetched in turn, and its line is added at quantity 0 without
        /// opening the calculator, so it adds nothing to the total until edited.
        /// </summary>
        protected async void OnRecipesSelected(List<RecipeFolderResponse> recipes)
        {
            foreach (var recipe in recipes)
            {
                var recipeDetail = await RecipeRepository.GetRecipeDetail(recipe.RecipeId);
                VM.Items.Add(ConvertRecipeToWastage(recipeDetail));
            }
            
            await NavPage.PopAsync();
	    }
        
        /*
         **************************
         *
         * CONVERTING FROM STOCK TO WASTAGE
         * CONVERTING FROM RECIPE TO WASTAGE
         *
         **************************
         */
        
        // This function creates a dummy item for the wastage and populates
        // it with basic recipe info;
        protected WastageDetailItemViewModel ConvertRecipeToWastage(RecipeDetailResponse recipe)
        {
            // StockSupplierId -1 marks the line as a recipe. Its cost is the portion cost
            // including labour, and the portion size fills stockUnit.
            return new WastageDetailItemViewModel {
                WastageId               = _wastageId,
                RecordDate              = DateTime.Today,
                Cost                    = recipe.PortionIncludingLabour,
                Quantity                = 0,
                StockSupplierId         = -1,
                RecipeId                = recipe.RecipeId,
                Description             = recipe.RecipeName,
                unitOfMeasurementName   = recipe.RecipeUnitOfMeasurementName,
                stockUnit               = recipe.PortionSize
            };
        }

        // This function creates a dummy item for the wastage and populates
        // it with basic stock info;
        protected WastageDetailItemViewModel ConvertStockToWastage(StockResponse stock)
        {
            // RecipeId is left at its default, and ConverItemToSaveRequest later sends a 0 there
            // as -1.
            return new WastageDetailItemViewModel {
                WastageId               = _wastageId,   
                RecordDate              = DateTime.Today,
                Cost                    = stock.SupplierCost,
                Quantity                = 0,
                StockSupplierId         = stock.StockSupplierId,
                SupplierName            = stock.SupplierName,
                Description             = stock.StockDesc,
                stockUnit               = stock.StockUnit,
                unitOfMeasurementName   = stock.UnitOfMeasurementName,
            };
        }

        /*
         **************************
         *
         * DELETING ITEM FROM LIST
         *
         **************************
         */

	    // Routing delete events properly
        protected void OnDeleteItem(object sender, EventArgs e) {
	        // The context menu item carries the row's line as CommandParameter.
	        var mi = (MenuItem)sender;
	        var item = mi.CommandParameter as WastageDetailItemViewModel;
	        if (item != null && VM != null)
	        {
		        // Deleted lines are kept so Save can send them as inactive, and so re-adding the
		        // same stock reuses their id.
		        VM.DeletedItems.Add(item);
		        VM.Items.Remove(item);
		        // The line's subtotal leaves the running total together with the line.
		        VM.UpdateTotal(VM.TotalValue - item.Subtotal);
	        }
        }
        
        /*
         **************************
         *
         * SAVING FOR POST REQUEST
         *
         **************************
         */
        protected WastageSaveItemRequest ConverItemToSaveRequest(WastageDetailItemViewModel item)
        {
	        var request = new WastageSaveItemRequest
	        {
		        WastageRecordDetailId   = item.Id,
		        Cost                    = item.Cost,
		        Quantity                = item.Quantity,
		        RecipeId                = item.RecipeId,
		        StockSupplierId         = item.StockSupplierId,
		        PeopleInvolved          = item.PeopleInvolved,
		        Reason                  = item.Reason,
		        RecordDate              = item.RecordDate
	        };
            
	        // Ids never set are 0 and are sent as -1. A new stock line, for example, has Id 0 and
	        // RecipeId 0, and both go out as -1.
	        if (request.RecipeId == 0)
		        request.RecipeId = -1; 
	        if (request.WastageRecordDetailId == 0)
		        request.WastageRecordDetailId = -1;
	        if (request.StockSupplierId == 0)
		        request.StockSupplierId = -1;
            
	        return request;
        }
        

        // saving is done in a list that consists of a single request
        // for wastage save, while stock order save has orders as elements
	    protected async void Save()
	    {
		    // A tap while a save is pending is logged and ignored.
		    if (saveInProgress)
		    {
                Toaster.Log("========Not saving");
                return;
            }
		    Toaster.Log("========Saving");
                                                       
		    // sanity
		    if ( VM == null )
			    return;

		    if ( VM.WastageRecord == null )
			    return;
		    // The flag is set only after the null checks, so those early returns do not block
		    // later saves.
		    saveInProgress = true;
		    
		    // Create request
	        var request = new WastageSaveRequest {
                Id             = VM.WastageRecord.Id,
		        Description = VM.WastageRecord.Description,
		        Total          = VM.TotalValue
	        };

		    // adding current items
		    foreach (var item in VM.Items)
			    request.Items.Add(ConverItemToSaveRequest(item));
		    // concatenating deleted (updated) items
		    foreach (var item in VM.DeletedItems)
		    {
			    // A deleted line is sent with its ids and IsActive false, after all current lines.
			    var itemRequest = ConverItemToSaveRequest(item);
			    itemRequest.IsActive = false;
			    request.Items.Add(itemRequest);
		    }
	        
	
		    // web request requires a list
		    var requestList = new List<WastageSaveRequest> {
                request
            };
	        
            // Make request
            await WebClient.PostJSON(WebEndpoint.WastageSave, 
                JsonConvert.SerializeObject(requestList),
                async responseBody => {
	                // A success response holds a "message" object whose IsSuccess decides the
	                // branch and whose Info holds the refusal text.
	                var message = JObject.Parse(responseBody)
		                .GetValue("message");
	                if (message["IsSuccess"].ToObject<bool>())
	                {
		                try
		                {
			                // The page pops back and refreshes the list beneath it. The cast
			                // expects a WastageList there; any exception is only logged, and the
			                // success toast still shows.
			                await NavPage.PopAsync();
			                (NavPage.CurrentPage as WastageList).RefreshData();
		                }
		                catch (Exception e) {
			                Toaster.Log("Wastageposting exception: " + e);
		                }

		                Toaster.Toast("Wastage saved successfully", ToastType.Success);
	                }
	                else
	                {
		                // A refused save says why and can be tried again.
		                saveInProgress = false;
		                Toaster.Toast(message["Info"].ToString(), ToastType.Error);
	                }
                },
                async response =>
                {
                    try
                    {
                        // The flag is reset first, so a retry is possible even if the body cannot
                        // be read or parsed.
                        saveInProgress = false;
                        var jObject = JObject.Parse(await response.Content.ReadAsStringAsync());
                        JToken jValue;
                        // The error body's Message is shown only when that key exists; otherwise
                        // the failure passes silently.
                        jObject.TryGetValue("Message", out jValue);
                        if(jValue != null)
                            Toaster.Toast(jValue.ToString(), ToastType.Error);
                    }
                    catch (Exception e)
                    {
                        // A body that cannot be read or parsed is treated as a lost connection and
                        // reported under error code 13303.
                        Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                        SendEmailRepository.SendError(13303, "Internet exception: "+e, "Save");
                    }
                }
                        );
	    }
    }
}
