/*
 * A Xamarin.Forms page that lists stock items so the user can pick them, and passes each pick to a
 * callback. One of the Init variants sets up the page before it is shown: it stores the supplier
 * and order context, and usually adds a shopping cart to TheGrid, wired so that tapped stock goes
 * into that cart. OnAppearing loads suppliers into the picker and the id-to-name map, copies the
 * page's flags into StockListViewModel and fetches stocks. OnDisappearing clears that state again.
 * Changing the supplier, searching or toggling recipes resets the view model and fetches again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.Views.Components;
using BraneTro.ViewModels;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using static BraneTro.Service.Routing;
using BraneTro.Models.UI;
using System.Collections.ObjectModel;

namespace BraneTro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StockList : ContentPage
	{
		public const int ITEMS_PER_PAGE = 20;

		/// <summary>
		/// -1 means no supplier was given, so OnAppearing picks the first real supplier; -2 is the
		/// id of the "All stocks" entry that OnAppearing inserts.
		/// </summary>
		public int _supplierId = -1;
		/// <summary>
		/// Entries are added in the same order as SupplierPicker items, and OnAppearing pairs
		/// dictionary positions with picker indices (ElementAt(1), and the index walk).
		/// </summary>
		private Dictionary<int, string> _supplierDict = new Dictionary<int, string>();
        public int _requisitionOutletId;

        /// <summary>
        /// Static, so all instances share it; RenameColumnsForCategoryOrder sets it from
        /// IsCategoryOrder.
        /// </summary>
        public static bool IsCategoryList;
		public StockCategoryResponse Category;

		private IEnumerable _items;
		/// <summary>
		/// Called with each tapped stock and with each stock resolved from chosen recipes; the
		/// cart-based Init variants point it at their cart.
		/// </summary>
		private Action<StockResponse, StockList> _onStockSelected;

		/// <summary>
		/// The include and exclude buttons are swapped by IncludeRecipe, so only one of the pair
		/// shows at a time.
		/// </summary>
		private ToolbarItem _btnIncludeRecipes;
		private ToolbarItem _btnExcludeRecipes;
		/// <summary>
		/// Runs on every OnDisappearing when set by InitOrder.
		/// </summary>
		private Action _onDismissPage;

		public bool IsAddingToWhiteboard;
		public bool IsCategoryOrder;
		public bool IsAdvertisementOrder;
		public AdOrderRequest AdOrder;

		/// <summary>
		/// Null whenever BindingContext holds something other than a StockListViewModel.
		/// </summary>
		public StockListViewModel ViewModel { get { return this.BindingContext as StockListViewModel; } }

		public StockList()
		{
			// The view model is set before InitializeComponent, so the XAML bindings resolve
			// against it.
			if (this.BindingContext == null)
			{
				BindingContext = new StockListViewModel();
			}

			InitializeComponent();
		}

		/// <summary>
		/// Stores the supplier and the selection callback, and builds both recipe toggle buttons;
		/// only the include button is shown at first, and only when allowRecipe is true. The "Add
		/// Recipe" button opens the recipe tree.
		/// </summary>
		public void Init(int supplierId = -1, Action<StockResponse, StockList> action = null, bool allowRecipe = false, bool allowAddingRecipes = false)
		{
			_supplierId = supplierId;
			_onStockSelected = action;
			_btnIncludeRecipes = new ToolbarItem()
			{
				Icon = "includerecipes.png",
				Text = "Include recipes",
				Command = new Command((obj) =>
				{
					IncludeRecipe(true);
				})
			};
			_btnExcludeRecipes = new ToolbarItem()
			{
				Icon = "excluderecipes.png",
				Text = "Exclude recipes",
				Command = new Command((obj) =>
				{
					IncludeRecipe(false);
				})
			};
			if (allowRecipe)
			{
				ToolbarItems.Add(_btnIncludeRecipes);
			}

			if (allowAddingRecipes)
			{
				ToolbarItems.Add(new ToolbarItem()
				{
					Icon = "addrecipes.png",
					Text = "Add Recipe",
					Command = new Command(async (obj) =>
					{
						await AddRecipe();
					})
				});
			}
		}

		private async Task AddRecipe()
		{
			// The tree calls OnRecipesSelected with the chosen recipes once the user confirms.
			NativeRecipeTree recipeTree = new NativeRecipeTree();
			await recipeTree.Init(OnRecipesSelected);
			await NavPage.PushAsync(recipeTree);
		}

		/// <summary>
		/// Converts the chosen recipe ids into stocks for the current supplier and requisition
		/// outlet, hands each stock to the callback, then pops the recipe tree page.
		/// </summary>
		protected async void OnRecipesSelected(List<RecipeFolderResponse> recipes)
		{
			List<StockResponse> stocks = await StockRepository.GetStockResponsesFromRecipeIds(recipes.Select(x => x.RecipeId).ToList(), _supplierId, _requisitionOutletId);
			foreach(StockResponse stock in stocks)
			{
				if (_onStockSelected != null)
                {
					_onStockSelected(stock, this);
				}
			}
			await NavPage.PopAsync();
		}


        /// <summary>
        /// Advertisement-order variant: only the callback is stored, and _supplierId keeps its
        /// current value, so OnAppearing's -1 handling still applies.
        /// </summary>
        public void Init(AdOrderRequest adorder, Action<StockResponse, StockList> action = null, bool allowRecipe = false)
        {
            _onStockSelected = action;
        }

        /// <summary>
        /// The receive-order items are kept in _items, and OnAppearing later gives them to the view
        /// model. The cart opens its calculator popups through this page.
        /// </summary>
        public void InitReceiveOrder(ProformaInvoiceResponse proformaInvoice, StockReceiveDetailViewModel viewModel)
		{
			_items = viewModel.Items;
			StockReceiveShoppingCart ShoppingCart = new StockReceiveShoppingCart(viewModel, (calculator) =>
			{
				ShowPopup(calculator);
			}, () =>
			{
				DismissPopup();
			});

			Init(proformaInvoice.SupplierId, (item, _) =>
			{
				ShoppingCart.OnStockListItemSelected(item);
			});

			// Clearing runs after Init, so the receive-order page ends with no toolbar buttons.
			ToolbarItems.Clear();
			ShoppingCart.StockList = this;
			TheGrid.Children.Add(ShoppingCart);
			Grid.SetColumnSpan(ShoppingCart, 11);
			Grid.SetRowSpan(ShoppingCart, 3);
			// Resizes the grid rows so the cart gets room.
			ShowCart();
		}

		public void InitOrder(ObservableCollection<StockOrderDetailItemViewModel> items,
			StockOrderResponse order,
			bool isCreatingOrder = false,
			bool requisitionOrder = false,
			bool categoryOrder = false, bool addingToWhiteboardOrder = false,
			StockCategoryResponse category = null, AdOrderRequest AdOrder = null,
			Action onDismissPage = null)
		{
			// Stored for OnRecipesSelected, which resolves recipes to stocks for this outlet.
			_requisitionOutletId = order.RequisitionSupplierOutletId;
			Category = category;
			IsAddingToWhiteboard = addingToWhiteboardOrder;
			IsCategoryOrder = categoryOrder;
			IsAdvertisementOrder = AdOrder != null;
			this.AdOrder = AdOrder;

			StockOrderShoppingCart ShoppingCart = new StockOrderShoppingCart(items, order, (calculator) =>
			{
				ShowPopup(calculator);
			}, () =>
			{
				DismissPopup();
			}, isCreatingOrder, requisitionOrder, categoryOrder, IsAddingToWhiteboard, IsAdvertisementOrder, AdOrder);


			// The page's toolbar is replaced by the cart's buttons. Init runs afterwards, so an
			// "Add Recipe" button (added only for requisition orders) comes after them.
			ToolbarItems.Clear();
			foreach (ToolbarItem v in ShoppingCart.ToolbarButtons)
			{
				ToolbarItems.Add(v);
			}

            if (!IsAdvertisementOrder)
            {
                Init(order.SupplierId, (item, _) =>
                {
                    ShoppingCart.OnStockListItemSelected(item);
                }, false, requisitionOrder);
            }
            else
            {
                Init(AdOrder, (item, _) =>
                {
                    ShoppingCart.OnStockListItemSelected(item);
                });
            }
			
			TheGrid.Children.Add(ShoppingCart);
			Grid.SetColumnSpan(ShoppingCart, 11);
			Grid.SetRowSpan(ShoppingCart, 3);

			ShoppingCart.StockList = this;
			_onDismissPage = onDismissPage;

			// The cart is expanded only when it already holds items. With ResizeCart(2000), row 1
			// gets 2000 of the 2040 star units shared with row 2.
			if (ShoppingCart != null && ShoppingCart.Items != null && ShoppingCart.Items.Count > 0)
			{
				ShowCart();
				ResizeCart(2000);
			}

			IsAddingToWhiteboard = addingToWhiteboardOrder;
			RenameColumnsForCategoryOrder();
		}

		/// <summary>
		/// Swaps the supplier controls for the category controls in category mode. Both sort
		/// buttons and labels follow IsCategoryOrder, and the picker ends up hidden in either mode.
		/// </summary>
		void RenameColumnsForCategoryOrder()
		{
			SupplierPicker.IsVisible = !IsCategoryOrder;
			CategoryLabel.IsVisible = IsCategoryOrder;
			IsCategoryList = IsCategoryOrder;
			CategoryLabel.Text = Category != null ? Category.StockCategoryName : "";
			OrderStyleLabel.Text = IsCategoryOrder ? "Category" : "Supplier";
			CategoryButton.IsVisible = !IsCategoryOrder;
			SupplierButton.IsVisible = IsCategoryOrder;
			SupplierPicker.IsVisible = false;
		}

		/// <summary>
		/// Async void: the cart and toolbar are built only after the supplier lookup returns. Its
		/// default discount is applied to every item added from the list.
		/// </summary>
		public async void InitPurchaseInvoice(PurchaseInvoiceViewModel vm)
		{
			SupplierResponse supplier = await SupplierRepository.GetSupplierById(vm.SupplierId);
			double defaultDiscountPercentage = supplier.DefaultDiscountPercentage;

			var ShoppingCart = new StockItemShoppingCart(vm.TotalAmount, (obj) =>
			{
				ShowPopup(obj);
			}, () =>
			{
				DismissPopup();
			});

			Init(vm.SupplierId, (item, stockList) =>
			{
				ShoppingCart.AddItemFromStockItem(item, defaultDiscountPercentage);
			});

			ToolbarItems.Clear();

			var ToolPartiallyFinishInvoice = new ToolbarItem()
			{
				Text = "Finish partially",
				Command = new Command((obj) =>
				{
					UploadInvoiceImageWithStockItems(vm, ShoppingCart.GetAllItems());

				})
			};

			var ToolCompleteInvoice = new ToolbarItem()
			{
				Text = "Complete invoice",
				Command = new Command(async (obj) =>
				{
					// Completion is blocked unless the cart total matches the invoice total;
					// "Finish partially" has no such check.
					if (ShoppingCart.TotalPricesMatch())
					{
						await CompleteInvoice(vm, ShoppingCart.GetAllItems());
					}
					else
					{
						Toaster.Toast("Total price must match invoice total price", type: ToastType.Error);
					}
				})
			};

			ToolbarItems.Add(ToolPartiallyFinishInvoice);
			ToolbarItems.Add(ToolCompleteInvoice);

			TheGrid.Children.Add(ShoppingCart);
			Grid.SetRowSpan(ShoppingCart, 3);
			Grid.SetColumnSpan(ShoppingCart, 11);
			ShowCart();
		}
		
		#region GUI

		public static Color GetRowColor(int index)
		{
			// Odd rows are light grey and even rows white; for example, index 3 gives f1f1f1 and
			// index 0 gives #fff.
			return index % 2 != 0 ? Color.FromHex("f1f1f1") : Color.FromHex("#fff");
		}

		public void ShowPopup(View popup)
		{
			PopupController.ShowPopup(popup);
		}

		public void DismissPopup()
		{
			PopupController.HidePopup();
		}

		/// <summary>
		/// Tracks the indicator state so that each ToggleIndicator call flips it.
		/// </summary>
		private bool loading;
		void ToggleIndicator()
		{
			PopupController.ShowIndicator(!loading);
			loading = !loading;
		}
		Task StocksReceived;
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			PopupController.ShowIndicator(true);
			List<SupplierResponse> suppliers = await SupplierRepository.GetSuppliers();
			// The pseudo-supplier id -2 goes in at index 0, so picker index 0 is always "All
			// stocks".
			SupplierResponse all = new SupplierResponse
			{
				SupName = "All stocks",
				SupId = -2
			};
			suppliers.Insert(0, all);
			foreach (SupplierResponse supplier in suppliers)
			{
				// Suppliers already in the map are skipped, so ids and picker items stay in step.
				if (!_supplierDict.ContainsKey(supplier.SupId))
				{
					_supplierDict.Add(supplier.SupId, supplier.SupName);
					SupplierPicker.Items.Add(supplier.SupName);
				}
			}
			if (_supplierId == -1)
			{
				// Auto-selects picker index 1, the first real supplier. For example, [All(-2),
				// A(5), B(7)] sets _supplierId to 5. This is skipped for category and
				// advertisement orders.
				if (SupplierPicker.Items.Count > 1 && _supplierDict.Count > 1 && !IsCategoryOrder && !IsAdvertisementOrder)
				{
					_supplierId = _supplierDict.ElementAt(1).Key;
					SupplierPicker.SelectedIndex = 1;
					CategoryLabel.Text = SupplierPicker.SelectedItem.ToString();
					CategoryLabel.IsVisible = true;
				}
				SupplierPicker.IsEnabled = true;
			}
			else
			{
				SupplierPicker.IsEnabled = false;
				// i counts dictionary positions, which line up with picker indices, to find the
				// given supplier's index.
				int i = 0;
				foreach (KeyValuePair<int, string> supplier in _supplierDict)
				{
					if (supplier.Key == _supplierId)
					{
						SupplierPicker.SelectedIndex = i;
						var supplierName = SupplierPicker.Items[SupplierPicker.SelectedIndex];
						CategoryLabel.Text = supplierName;
						break;
					}
					i++;
				}
				SupplierPicker.IsVisible = true;
			}
			// Page state is copied into the view model before any fetch, because GetStocks reads
			// these fields.
			ViewModel.Category = Category;
			ViewModel.IsCategoryOrder = IsCategoryOrder;
			ViewModel.IsAdvertisementOrder = IsAdvertisementOrder;
			ViewModel.Items = _items;
			ViewModel.ShowIndicatorAction = (showOrHide) =>
			{
				PopupController.ShowIndicator(showOrHide);
			};
			if (ViewModel.IsCategoryOrder)
			{
				// The category branch needs Category to be non-null, since it reads
				// StockCategoryName.
				ViewModel._supplierID = _supplierId;
				ViewModel._categoryName = ViewModel.Category.StockCategoryName;
				await ViewModel.GetStocks();
			}
            else if (IsAdvertisementOrder)
            {
                ViewModel.GetStocks(AdOrder);
            }
            else
			{
				ViewModel._supplierID = _supplierId;
				await ViewModel.GetStocks();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// The view model, supplier map and picker are reset on every disappearance, so
			// OnAppearing rebuilds them.
			ViewModel.Reset();
			_supplierDict.Clear();
			SupplierPicker.Items.Clear();
			if (_onDismissPage != null)
			{
				_onDismissPage();
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			
			// Only a StockListViewModel context is touched; recipes start excluded each time one
			// is bound.
			if (ViewModel == null)
			{
				return;
			}
			ViewModel.IncludeRecipes = false;
		}

		/// <summary>
		/// On success it pops to root, opens the stock receive page and hides the indicator. If
		/// showing the error toast throws, a generic connection message is shown instead and the
		/// exception is reported.
		/// </summary>
		protected async void UploadInvoiceImageWithStockItems(PurchaseInvoiceViewModel vm, List<InvoiceItemViewModel> items)
		{
			PopupController.ShowIndicator(true);
			await vm.CreatePartialInvoiceWithItems(items, async (response) =>
			{
				Toaster.Toast(response, type: ToastType.Success);
				await NavPage.PopToRootAsync();
                OpenPage(LORRIRIAPage.StockReceive);
				PopupController.ShowIndicator(false);
			}, (response) =>
			 {
                 try
                 {
                     Toaster.Toast(response, type: ToastType.Error);
                     PopupController.ShowIndicator(false);
                 }
                 catch (Exception ex)
                 {
                     Toaster.Toast("Internet Connection Interrupted. Please try again", type: ToastType.Error);
                     SendEmailRepository.SendError(3103, "Internet exception: " + ex,"UploadInvoiceImageWithStockItems");
                 }
			 });
		}

		/// <summary>
		/// Both callbacks hide the indicator. When the view model reports success, the stack pops
		/// to root and that root page is treated as a PurchaseInvoiceList to refresh it.
		/// </summary>
		protected async Task CompleteInvoice(PurchaseInvoiceViewModel vm, List<InvoiceItemViewModel> items)
		{
			PopupController.ShowIndicator(true);
			bool success = await vm.CompleteInvoice(items, (response) =>
			{
				PopupController.ShowIndicator(false);
				Toaster.Toast(response, type: ToastType.Success);
			}, (response) =>
			{
                try
                {
                    PopupController.ShowIndicator(false);
                    Toaster.Toast(response, type: ToastType.Error);
                }
                catch (Exception ex)
                {
                    Toaster.Toast("Internet Connection Interrupted. Please try again", type: ToastType.Error);
                    SendEmailRepository.SendError(30123, "Internet exception: " + ex,"CompleteInvoice");
                }
			});

			if (success)
			{
				await NavPage.PopToRootAsync();
				(NavPage.CurrentPage as PurchaseInvoiceList).RefreshData();
			}
		}


		/// <summary>
		/// Swaps the toolbar toggle, then searches again with a null sender, so IsSearching is not
		/// set.
		/// </summary>
		protected void IncludeRecipe(bool value)
		{
			if(value)
			{
				ToolbarItems.Add(_btnExcludeRecipes);
				ToolbarItems.Remove(_btnIncludeRecipes);
			}
			else
			{
				ToolbarItems.Add(_btnIncludeRecipes);
				ToolbarItems.Remove(_btnExcludeRecipes);
			}
			ViewModel.IncludeRecipes = value;
			OnSearch(null, null);
		}

		/// <summary>
		/// The arrow in each button's text holds its sort state. For example, "Category ⇅" or
		/// "Category ↑" becomes "Category ↓" (CATEGORY_ASCENDING), and the next tap gives "Category
		/// ↑" (CATEGORY_DESCENDING). Description resets both other buttons; Category and Supplier
		/// reset only Description. Any other text returns without changing the order.
		/// </summary>
		public void ToggleSort(object sender, EventArgs e)
		{
			var button = sender as Button;
			StockListViewModel.SortOrder so = StockListViewModel.SortOrder.CATEGORY_ASCENDING;
			if (button.Text.Contains("Description"))
			{
				CategoryButton.Text = "Category ⇅";
				SupplierButton.Text = "Supplier ⇅";
                if (DescriptionButton.Text.Contains("↓"))
				{
					DescriptionButton.Text = "Description ↑";
					so = StockListViewModel.SortOrder.DESC_DESCENDING;
				}
				else
				{
					DescriptionButton.Text = "Description ↓";
					so = StockListViewModel.SortOrder.DESC_ASCENDING;
				}
			}
			else if (button.Text.Contains("Category"))
			{
				DescriptionButton.Text = "Description ⇅";
				if (CategoryButton.Text.Contains("↓"))
				{
					CategoryButton.Text = "Category ↑";
					so = StockListViewModel.SortOrder.CATEGORY_DESCENDING;
				}
				else
				{
					CategoryButton.Text = "Category ↓";
					so = StockListViewModel.SortOrder.CATEGORY_ASCENDING;
				}
			}
			else if (button.Text.Contains("Supplier"))
			{
				DescriptionButton.Text = "Description ⇅";
				if (SupplierButton.Text.Contains("↓"))
				{
					SupplierButton.Text = "Supplier ↑";
					so = StockListViewModel.SortOrder.SUPP_DESCENDING;
				}
				else
				{
					SupplierButton.Text = "Supplier ↓";
					so = StockListViewModel.SortOrder.SUPP_ASCENDING;
				}
			}
			else
			{
				return;
			}
			ViewModel.SetOrder(so);
		}
		#endregion

		#region Actions

		/// <summary>
		/// Row 0 is fixed at 40 units. The remaining height is split 100:40 between rows 1 and 2,
		/// so 1400 spare units give 1000 and 400.
		/// </summary>
		public void ShowCart()
		{
			int cartTop = 40;
			int cartMiddle = 100;
			int cartBottom = 40;
			TheGrid.RowDefinitions[0] = new RowDefinition()
			{
				Height = new GridLength(cartTop, GridUnitType.Absolute)
			};
			TheGrid.RowDefinitions[1] = new RowDefinition()
			{
				Height = new GridLength(cartMiddle, GridUnitType.Star)
			};
			TheGrid.RowDefinitions[2] = new RowDefinition()
			{
				Height = new GridLength(cartBottom, GridUnitType.Star)
			};
		}

		/// <summary>
		/// Only row 1's weight changes; the default of 100 restores ShowCart's ratio.
		/// </summary>
		public void ResizeCart(int size = 100)
		{
			TheGrid.RowDefinitions[1] = new RowDefinition()
			{
				Height = new GridLength(size, GridUnitType.Star)
			};
		}

		public void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The list's items must be StockResponse, or this cast throws.
			StockResponse stock = (StockResponse)e.Item;
			if (_onStockSelected != null)
			{
				_onStockSelected(stock, this);
			}
		}

		public List<TResult> GetItems<TResult>()
		{
			// Cast throws if any element is not a TResult.
			return TheList.ItemsSource.Cast<TResult>().ToList();
		}

		public ObservableCollection<StockListItemViewModel> GetItems()
		{
			// Returns null when ItemsSource is not this collection type.
			return this.TheList.ItemsSource as ObservableCollection<StockListItemViewModel>;
		}

		#endregion

		#region Events

		public void OnSupplierChanged(object sender, EventArgs args)
		{
			ViewModel.allStocksReady = false;
			// Category mode ignores supplier changes and keeps the picker hidden.
			if(IsCategoryOrder)
			{
				SupplierPicker.IsVisible = false;
				return;
			}
			// Recipes are switched off and both toggle buttons removed. Only "All stocks" adds the
			// include button back.
			ViewModel.IncludeRecipes = false;
			if(ToolbarItems.Contains(_btnExcludeRecipes))
			{
				ToolbarItems.Remove(_btnExcludeRecipes);
			}
			if (ToolbarItems.Contains(_btnIncludeRecipes))
			{
				ToolbarItems.Remove(_btnIncludeRecipes);
			}

			var supplierName = SupplierPicker.Items[SupplierPicker.SelectedIndex];
			CategoryLabel.Text = supplierName;
			// Maps the selected name back to an id. With duplicate names the first entry wins, and
			// an unknown name yields key 0.
			int supplierId = _supplierDict.FirstOrDefault(x => { return x.Value == supplierName; }).Key;
			_supplierId = supplierId;

			ViewModel._supplierID = supplierId;
			if (supplierId == -2)
			{
				ViewModel.SearchingAllStocks = true;
				ToolbarItems.Add(_btnIncludeRecipes);
			}
			else
			{
				ViewModel.SearchingAllStocks = false;
			}

			OnSearch(null, null);
		}

		bool isBusy = false;
		public async void OnSearch(object sender, EventArgs args)
		{
			// A search started while another is running is dropped.
			if (isBusy)
			{
				return;
			}
			isBusy = true;
			// The list is detached before Reset, so it does not show the view model's collection
			// while that collection is being cleared.
			TheList.BindingContext = null;
			TheList.ItemsSource = null;
			PopupController.ShowIndicator(true);
			ViewModel.Reset();

			Toaster.Log($"#about to set IsSearching");
			// A non-null sender marks a search started by the user; internal calls pass null.
			if (sender != null)
			{
				ViewModel.IsSearching = true;
			}
			Toaster.Log($"#About to about to get stocks");
			ViewModel._supplierID = _supplierId;
			if (_supplierId == -2)
			{
				ViewModel.SearchingAllStocks = true;
			}
			else
			{
				ViewModel.SearchingAllStocks = false;
			}
			
			ViewModel._description = SearchDescription.Text;
			await ViewModel.GetStocks();
            // The list is rebound only after the fetch completes.
            TheList.ItemsSource = ViewModel.Stocks;
			Toaster.Log($"#got stocks");
			PopupController.ShowIndicator(false);
			isBusy = false;
        }

		public async void OnClear(object sender, EventArgs args)
		{
			// The filter text is cleared and stocks are fetched again; unlike OnSearch, this
			// neither touches isBusy nor rebinds TheList.
			SearchDescription.Text = "";
			ViewModel._description = "";
			ViewModel.IsSearching = false;
			ViewModel.Reset();

			if (ViewModel.IsCategoryOrder)
			{
				ViewModel._supplierID = _supplierId;
				ViewModel._categoryName = ViewModel.Category.StockCategoryName;
				await ViewModel.GetStocks();
			}
			else
			{
				ViewModel._supplierID = _supplierId;
				await ViewModel.GetStocks();
			}
		}

		#endregion


	}
}
