/*
 * Drives the screen for starting a stock order, where the user picks an order style, a supplier,
 * template or category, an order number and a delivery date. The style picker rebuilds the visible
 * section and the toolbar through UpdateView. The selection handlers keep the supplier and the
 * template mutually exclusive on the view model. The Next and par level toolbar buttons check that
 * the device is connected, validate the input and call GoToOrderPage. GoToOrderPage checks the
 * delivery date and requisition rules, builds a StockOrderResponse, loads its items and pushes a
 * StockList page seeded with them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Windows.Input;

using Xamarin.Forms;
using XLabs.Forms.Controls;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using MvvmHelpers;

using BraneTro;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using static BraneTro.Service.Routing;
using BraneTro.Views.Components;
using BraneTro.ViewModels;

using Microsoft.AppCenter.Analytics;

using Plugin.Permissions;
using Plugin.Connectivity;

namespace BraneTro.Views
{
    public partial class StockOrderAdd : ContentPage
    {
        /// <summary>
        /// Serves as the binding context, so the category list's "Categories" binding and every
        /// selection the page records go through this instance.
        /// </summary>
        protected StockOrderAddViewModel _viewModel;
        /// <summary>
        /// Holds the most recent list built by the SupplierSection getter, so it is replaced each
        /// time the view is rebuilt and stays null until a supplier section exists.
        /// </summary>
        private SupplierList SupplierList;
        private OrderTemplateList OrderTemplateList;
        private ListView CategoryList;
        private static bool isRowEven;
        /// <summary>
        /// Selects the validation in Next, the branch taken in GoToOrderPage, the section
        /// UpdateView shows and whether the par level button appears.
        /// </summary>
        public OrderStyle orderStyle;

        public StockOrderAdd()
        {
            // The view model must exist before InitializeComponent so that it can be set as the
            // binding context straight after.
            _viewModel = new StockOrderAddViewModel();

            // Defaults the delivery date to the same time tomorrow; GoToOrderPage later reads the
            // date from here, not from the picker.
            _viewModel.OrderDate = DateTime.Now.AddDays(1);
            InitializeComponent();
            BindingContext = _viewModel;

            // Runs after InitializeComponent because UpdateView fills TheLayout, which the XAML
            // creates, using whatever value orderStyle holds by default.
            UpdateView();
            AddToolbarButtons();
            SetStylePickerItems();
        }

        private void SetStylePickerItems()
        {
            OrderStylePicker.IsVisible = true;
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch, so UpdateView can call it after each style change
        /// without leaving duplicate buttons.
        /// </summary>
        private void AddToolbarButtons()
        {
            ToolbarItems.Clear();

            // The par level button is offered only for the Supplier and SupplierOrTemplate styles,
            // because a par level order needs a supplier.
            if (orderStyle == OrderStyle.Supplier || orderStyle == OrderStyle.SupplierOrTemplate)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Par level order",
                    Icon = "parlevelorder.png",
                    Order = ToolbarItemOrder.Primary,
					Command = new Command(async () =>
					{
						// Any exception thrown by the command is caught here and goes no further.
						try
						{
						    if (CrossConnectivity.Current.IsConnected)
						    {
						        await CreateParLevelOrder();
						    }
							else
							{
							    _viewModel.showToast("Cannot Create an order while offline", ViewModelBase.Toasts.Error);
							}
						}
						catch (Exception)
						{

						}
					})
                });
            }
			// The Next button is added for every style.
			ToolbarItems.Add(new ToolbarItem
			{
				Text = "Next",
				Icon = "next.png",
				Order = ToolbarItemOrder.Primary,
                Command = new Command(async () =>
                {
                    try
                    {
                        if (CrossConnectivity.Current.IsConnected)
                            await Next();
                        else
                            _viewModel.showToast("Cannot Create an order while offline", ViewModelBase.Toasts.Error);
                    }
                    catch (Exception)
                    {

                    }
                })
			});
        }

        public void OnSupplierSelect(SupplierResponse supplier)
        {
            // Clears the template so that at most one of Supplier and Template is set; a null
            // supplier leaves the template untouched.
            if (supplier != null && OrderTemplateList != null) // always deselect any others if necessary
            {
                OrderTemplateList.ClearSelection();
                _viewModel.Template = null;
            }

            _viewModel.Supplier = supplier;
            // Narrows the style so that Next validates only the supplier, even when both lists are
            // on screen.
            orderStyle = OrderStyle.Supplier;
        }

        public void OnOrderTemplateSelect(OrderTemplateResponse template)
        {
            // Mirrors OnSupplierSelect by clearing any supplier when a template is chosen.
            if (template != null && SupplierList != null) // always deselect any others if necessary
            {
                SupplierList.ClearSelection();
                _viewModel.Supplier = null;
            }

            _viewModel.Template = template;
            orderStyle = OrderStyle.Template;
        }

        protected async Task CreateParLevelOrder()
        {
            // Checks the order number before the supplier, so the order number warning is the one
            // shown when both are missing.
            if (string.IsNullOrEmpty(_viewModel.OrderNumber))
            {
                _viewModel.showToast("Order number cannot be empty", ViewModelBase.Toasts.Warning);
                return;
            }

            if (_viewModel.Supplier == null)
            {
                _viewModel.showToast("You must select a supplier for par level order", ViewModelBase.Toasts.Warning);
                return;
            }

            // Maps each par level category name to its level, and the names become the buttons of
            // the action sheet.
            Dictionary<string, int> parLevelDict = await StockOrderRepository.GetAvailableParLevels();
            string result = await DisplayActionSheet("Please select par level category", "Cancel", null, parLevelDict.Keys.ToArray());

            if (result == null) // cancelled
                return;

            int parLevel = -1;
            // When the chosen text is not a key, TryGetValue sets parLevel to 0, not -1, and the
            // check below then stops the order without a message.
            parLevelDict.TryGetValue(result, out parLevel);

            if(parLevel < 1)
            {
                return;
            }

            // A par level order is always built from a supplier, whatever style was showing.
            orderStyle = OrderStyle.Supplier;
            await GoToOrderPage(parLevel);
        }

        protected async Task Next()
        {

           // Each style demands its own selection. For example, with Template chosen and no
           // template picked, the template warning is shown and nothing is created.
           switch(orderStyle)
            {
                case OrderStyle.Category:
                    if (_viewModel.Category == null)
                    {
                        _viewModel.showToast("You must select a category to place an order", ViewModelBase.Toasts.Warning);
                        return;
                    }
                    break;
                case OrderStyle.Supplier:
                    if (_viewModel.Supplier == null)
                    {
                        _viewModel.showToast("You must select a supplier to place an order", ViewModelBase.Toasts.Warning);
                        return;
                    }
                    break;
                case OrderStyle.Template:
                    if (_viewModel.Template == null)
                    {
                        _viewModel.showToast("You must select a template to place an order", ViewModelBase.Toasts.Warning);
                        return;
                    }
                    break;
                case OrderStyle.SupplierOrTemplate:
                // In the combined style a supplier takes priority, so if both are somehow set,
                // orderStyle becomes Supplier.
                default:
                    if (_viewModel.Supplier == null && _viewModel.Template == null)
                    {
                        _viewModel.showToast("You must select a template or a supplier to place an order", ViewModelBase.Toasts.Warning);
                        return;
                    }
                    else if (_viewModel.Supplier != null)
                    {
                        orderStyle = OrderStyle.Supplier;
                    }
                    else if (_viewModel.Template != null)
                    {
                        orderStyle = OrderStyle.Template;
                    }
                    break;
            }

            // This runs after the switch, so orderStyle may already have been narrowed when the
            // order number check fails.
            if (string.IsNullOrEmpty(_viewModel.OrderNumber))
            {
                _viewModel.showToast("Order number cannot be empty", ViewModelBase.Toasts.Warning);
                return;
            }

			await GoToOrderPage();
        }

        /// <summary>
        /// Returns the delivery check's message when that check fails and an empty string
        /// otherwise, including after a caught exception. A parLevel of -1 means no par level, and
        /// a WhiteboardSupplierId of -1 means the order was not started from the whiteboard.
        /// </summary>
        public async Task<string> GoToOrderPage(int parLevel = -1, int WhiteboardSupplierId = -1)
        {
            try
            {
                // if from whiteboard, use whiteboard supplier and style
                if (WhiteboardSupplierId != -1)
                {
                    // Replaces any selection on the page with the whiteboard supplier and forces
                    // the supplier path.
                    _viewModel.Supplier = await SupplierRepository.GetSupplierById(WhiteboardSupplierId);
                    orderStyle = OrderStyle.Supplier;
                }

                // Every early return below must hide the indicator again, as the catch block does.
                PopupController.ShowIndicator(true);

				// determine the StockOrderResponse which we will pass to the Items page
				StockOrderResponse order;
				bool requisitionOrder = false;
                bool categoryOrder = false;

                if (orderStyle == OrderStyle.Supplier
                    || orderStyle == OrderStyle.Template
					|| orderStyle == OrderStyle.SupplierOrTemplate)
                {
                    // Uses the supplier's id when one is set and otherwise the template's supplier
                    // id. For example, with no supplier and a template whose SupplierId is 12, the
                    // check runs for supplier 12 on the chosen date.
                    message m = await StockOrderRepository.DoesSupplierAcceptDeliveryOnDate((_viewModel.Supplier != null ? _viewModel.Supplier.SupId : _viewModel.Template.SupplierId), _viewModel.OrderDate);
                    if (!m.IsSuccess)
                    {
                        _viewModel.showToast(m.Info, ViewModelBase.Toasts.Warning);
                        PopupController.ShowIndicator(false);
                        return m.Info;
                    }
                }

                // Builds the order that the items page receives and records whether it is a
                // requisition or category order for InitOrder.
                switch (orderStyle)
				{
					case OrderStyle.Category:
						// A category order has no supplier, so SupplierId is set to -1 and the
						// name is left blank.
						order = new StockOrderResponse {SupplierId = -1, SupplierName = ""};
                        categoryOrder = true;
						break;

					case OrderStyle.Supplier:
                        // Requisition suppliers cannot be ordered from while the current outlet is
                        // corporate.
                        if (_viewModel.Supplier.IsRequisitionSupplier)
                        {
                            bool corporateCheck = await OutletRepository.CheckIfCurrentOutletIsCorporate();
                            if (corporateCheck)
                            {
                                _viewModel.showToast("Cannot place requisition order from corporate", ViewModelBase.Toasts.Error);
                                PopupController.ShowIndicator(false);
                                return string.Empty;
                            }
                        }

                        order = new StockOrderResponse { SupplierId = _viewModel.Supplier.SupId, SupplierName = _viewModel.Supplier.SupName, RequisitionSupplierOutletId = _viewModel.Supplier.RequisitionSupplierOutletId };
						requisitionOrder = _viewModel.Supplier.IsRequisitionSupplier;
						break;

					case OrderStyle.Template:
						// Uses the selected template object itself, so the fields set below after
						// the switch are written onto that template.
						order = _viewModel.Template;
						var supplier = await SupplierRepository.GetSupplierById(order.SupplierId);
                        if (supplier.IsRequisitionSupplier)
                        {
                            bool corporateCheck = await OutletRepository.CheckIfCurrentOutletIsCorporate();
                            if (corporateCheck)
                            {
                                _viewModel.showToast("Cannot place requisition order from corporate", ViewModelBase.Toasts.Error);
                                PopupController.ShowIndicator(false);
                                return string.Empty;
                            }
                        }
						requisitionOrder = supplier.IsRequisitionSupplier;
						break;

					// Handles any style not matched above. It can build an order only from a
					// positive whiteboard supplier id and otherwise asks the user to reselect.
					default:
                        if (WhiteboardSupplierId > 0)
                        {
                            var s = await SupplierRepository.GetSupplierById(WhiteboardSupplierId);
                            order = new StockOrderResponse { SupplierId = s.SupId, SupplierName = s.SupName };
                            requisitionOrder = s.IsRequisitionSupplier;
                        }
                        else
                        {
                            Toaster.Toast("An error has occured. Please reselect a Supplier, Template or Category", ToastType.Email);
                            PopupController.ShowIndicator(false);
                            return string.Empty;
                        }
						break;
				}

				// All styles share these fields. ParLevel stays -1 unless the par level button
				// supplied one.
				order.StockOrderDate = _viewModel.OrderDate;
                order.StockOrderNo = _viewModel.OrderNumber;
                order.CreatedDate = DateTime.Now;
                order.ParLevel = parLevel;

                // Items are loaded before the indicator is hidden, so the indicator covers the
                // slowest request.
                var items = await GetOrderItems(order);

                PopupController.ShowIndicator(false);

                // ViewFactory creates the page for the StockListViewModel, and the callback seeds
                // it with the loaded items and flags before it is pushed.
                StockList stockPage = ViewFactory.CreatePage(typeof(StockListViewModel), (vm, page) =>
                {
                    (page as StockList).InitOrder(items, order, true, requisitionOrder, categoryOrder, IsWhiteBoardOrder, _viewModel.Category);
                }) as StockList;

                await NavPage.PushAsync(stockPage);
            }
            catch (Exception e)
            {
                // Hides the indicator first, so a failure anywhere above does not leave it
                // showing, and then reports the exception to App Center Analytics.
                PopupController.ShowIndicator(false);
                var properties = new Dictionary<string, string> { { "Message", "Crash when creating order" }, { "App", App.AppCode.ToString() }, { "User", await LocalData.GetUsername() }, { "Platform", Device.RuntimePlatform }, { "Idiom", Device.Idiom.ToString() }, { "Exception", e.ToString() }, { "Stack", e.StackTrace } };
                Analytics.TrackEvent("Error", properties);
            }
            return string.Empty;

        }

        /// <summary>
        /// Fetches stock for the selected category by its name, or an empty list when no category
        /// is set, and shows an alert before returning it.
        /// </summary>
        protected async Task<System.Collections.ObjectModel.ObservableCollection<StockOrderDetailItemViewModel>> GetCategoryItems()
        {
            var items = new List<StockOrderDetailItemViewModel>();

            if (_viewModel.Category != null)
            {
                items = await StockOrderRepository.GetStockByCategory<StockOrderDetailItemViewModel>(_viewModel.Category.StockCategoryName);
            }

            await DisplayAlert("no", "not implemented", "ok");
            return new System.Collections.ObjectModel.ObservableCollection<StockOrderDetailItemViewModel>(items);
        }

        /// <summary>
        /// A StockOrderId below 1 marks an order not yet saved. Such an order gets par level items
        /// for its supplier and date, or no items when ParLevel is below 1. A saved order or
        /// template has its items fetched by id.
        /// </summary>
        protected async Task<System.Collections.ObjectModel.ObservableCollection<StockOrderDetailItemViewModel>> GetOrderItems(StockOrderResponse order)
        {
            var items = new List<StockOrderDetailItemViewModel>();

            // For example, a fresh supplier order with ParLevel 3 fetches par level 3 items, while
            // a fresh order with ParLevel -1 returns an empty collection.
            if (order.StockOrderId < 1)
            {
                if (order.ParLevel < 1)
                {
                    return new System.Collections.ObjectModel.ObservableCollection<StockOrderDetailItemViewModel>();
                }

                items = await StockOrderRepository.GetParLevelOrderItems<StockOrderDetailItemViewModel>(order.SupplierId, order.ParLevel, date: order.StockOrderDate);
            }
            else
            {
                // a template order needs the par level setting sent, as it is not picked up on the server
                bool sendParLevel = order.GetType() == typeof(OrderTemplateResponse);
                // Keeps only the items that really are StockOrderDetailItemViewModel instances.
                foreach (var item in await StockOrderRepository.GetOrderItems<StockOrderDetailItemViewModel>(order.StockOrderId, 0, 1000, sendParLevel))
                {
                    if(item is StockOrderDetailItemViewModel)
                    {
                        items.Add(item as StockOrderDetailItemViewModel);
                    }
                }
            }

            // Numbers the items from 0 in list order, so three items get indexes 0, 1 and 2.
            int index = 0;
            foreach (StockOrderDetailItemViewModel item in items)
            {
                item.Index = index++;
            }

            return new System.Collections.ObjectModel.ObservableCollection<StockOrderDetailItemViewModel>(items);
        }

        void OrderStyleSelected(object sender, FocusEventArgs e)
        {
            var selection = "";
            try
            {
                // A picker with nothing selected yields null and leaves the style unchanged. The
                // cast or property access failing is logged instead.
                selection = (sender as Picker).SelectedItem as string;
                if (selection == null)
                    return;
            }
            catch (Exception)
            {
                Toaster.Log("Error: Nothing selected");
                return;
            }

            // Any item whose text contains "Category" selects the category style, while the
            // supplier and template items must match exactly and every other text falls back to
            // the combined style.
            if(selection.Contains("Category"))    
            {
                orderStyle = OrderStyle.Category;
            }            
            else if (selection == "By Supplier")
            {
                orderStyle = OrderStyle.Supplier;
            }
            else if (selection == "By Template")
            {
                orderStyle = OrderStyle.Template;
            }
            else
            {
                orderStyle = OrderStyle.SupplierOrTemplate;
            }

            UpdateView();
        }

        /// <summary>
        /// Each section getter builds new controls and replaces the matching list field, so
        /// selections in the replaced lists are lost. The toolbar is rebuilt because the par level
        /// button depends on the style.
        /// </summary>
        void UpdateView()
        {
            AbsoluteLayout layout;
            switch (orderStyle)
            {
                case OrderStyle.Category:
                    orderStyle = OrderStyle.Category;
                    layout = CategorySection;
                    break;
                case OrderStyle.Supplier:
                    layout = SupplierSection;
                    break;
                case OrderStyle.Template:
                    layout = OrderTemplateSection;
                    break;
                case OrderStyle.SupplierOrTemplate:
                default: 
                    // In the combined style, supplier and template sections are stacked in the top
                    // and bottom halves of a new layout, each taking half the height.
                    layout = new AbsoluteLayout();
                    layout.Children.Add(SupplierSection, new Rectangle(0, 0, 1, 0.5), AbsoluteLayoutFlags.All);
                    layout.Children.Add(OrderTemplateSection, new Rectangle(0, 1, 1, 0.5), AbsoluteLayoutFlags.All);
                    break;
            }

            TheLayout.Children.Clear();
            // The chosen section fills the whole of TheLayout.
            TheLayout.Children.Add(layout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            AddToolbarButtons();

        }

		/// <summary>
		/// Builds a fresh section on every read: a 140 unit label on the left and the supplier list
		/// offset by a 140 unit margin so the two sit side by side, with font size 17 on tablets
		/// and 12 elsewhere.
		/// </summary>
		AbsoluteLayout SupplierSection
		{
			get
			{
				AbsoluteLayout layout = new AbsoluteLayout();
				layout.Margin = 5;

				int fontSize = Device.Idiom == TargetIdiom.Tablet ? 17 : 12;
				var supplierLabel = new Label { Text = "Supplier", FontSize = fontSize };

				// Selections in the list are passed to OnSupplierSelect.
				SupplierList = new SupplierList { ItemChanged = OnSupplierSelect, Margin = new Thickness(140, 0, 0, 0) };

				layout.Children.Add(supplierLabel, new Rectangle(0, 0, 140, 1), AbsoluteLayoutFlags.HeightProportional);
				layout.Children.Add(SupplierList, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

				return layout;
			}
		}

		/// <summary>
		/// Built the same way as SupplierSection, with selections passed to OnOrderTemplateSelect.
		/// </summary>
		AbsoluteLayout OrderTemplateSection
		{
			get
			{
				AbsoluteLayout layout = new AbsoluteLayout();
				layout.Margin = 5;
				int fontSize = Device.Idiom == TargetIdiom.Tablet ? 17 : 12;
				var templateLabel = new Label { Text = "Template", FontSize = fontSize };

				OrderTemplateList = new OrderTemplateList { ItemChanged = OnOrderTemplateSelect, Margin = new Thickness(140, 0, 0, 0) };

				layout.Children.Add(templateLabel, new Rectangle(0, 0, 140, 1), AbsoluteLayoutFlags.HeightProportional);
				layout.Children.Add(OrderTemplateList, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

				return layout;
			}
		}

		/// <summary>
		/// The category list has no ItemChanged callback, so its selection is wired through the
		/// ItemSelected event below, and its items come from the inherited binding context's
		/// "Categories" property.
		/// </summary>
		AbsoluteLayout CategorySection
		{
			get
			{
				AbsoluteLayout layout = new AbsoluteLayout();
				layout.Margin = 5;

				int fontSize = Device.Idiom == TargetIdiom.Tablet ? 17 : 12;
				var categoryLabel = new Label { Text = "Category", FontSize = fontSize };
				CategoryList = new ListView { Margin = new Thickness(140, 0, 0, 0), SeparatorVisibility = SeparatorVisibility.None };

				CategoryList.SetBinding(ListView.ItemsSourceProperty, "Categories");
				CategoryList.ItemTemplate = new DataTemplate(typeof(CategoryCell));

				layout.Children.Add(CategoryList, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
				layout.Children.Add(categoryLabel, new Rectangle(0, 0, 140, 1), AbsoluteLayoutFlags.HeightProportional);

				CategoryList.ItemSelected += CategoryList_ItemSelected;

				return layout;
			}
		}

        /// <summary>
        /// Stores the selected row, which is null when the selection is cleared, and Next then
        /// reports that a category is needed.
        /// </summary>
        void CategoryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            _viewModel.Category = e.SelectedItem as StockCategoryResponse;
        }

		/// <summary>
		/// Reads and writes the picker directly, while GoToOrderPage takes the date from the view
		/// model's OrderDate.
		/// </summary>
		public DateTime Date
        {
            get
            {
                return OrderDatePicker.Date;
            }
            set
            {
                OrderDatePicker.Date = value;
            }
        }

        /// <summary>
        /// Passed to StockList.InitOrder to mark orders that were started from the whiteboard.
        /// </summary>
        public bool IsWhiteBoardOrder { get; set; }

        /// <summary>
        /// Shows one category name per row and shades every other row as rows appear.
        /// </summary>
        public class CategoryCell : ViewCell
        {

            public CategoryCell()
            {
                int fontSize = Device.Idiom == TargetIdiom.Tablet ? 17 : 12;
                var nameLabel = new Label{VerticalTextAlignment = TextAlignment.Center, FontSize = fontSize};
                nameLabel.SetBinding(Label.TextProperty, "StockCategoryName");
                View = nameLabel;
            }

            /// <summary>
            /// isRowEven is static, so the alternation is shared by every cell and follows the
            /// order in which rows appear, not their position in the list.
            /// </summary>
            protected override void OnAppearing()
            {
                if (isRowEven && View != null)
                {
                    View.BackgroundColor = Xamarin.Forms.Color.FromHex("#F6F6F6");
                }

                isRowEven = !isRowEven;
            }

        }
    }
}
