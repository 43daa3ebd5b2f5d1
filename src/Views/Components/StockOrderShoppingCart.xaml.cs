/*
 * Shows the lines of a stock order as a cart, lets the user change quantities and notes, and sends
 * the order to the repository or web service in one of several modes. The constructor flags choose
 * one toolbar set (whiteboard, advertisement, requisition, category or supplier), and its commands
 * call Save, AddToWhiteboard or SendAdvertisementOrder. Tapping a row gives the shared
 * StockCalculator that item and the whole list. The calculator then calls back MoveToNextItem,
 * MoveToPreviousItem or FinishEditingItem, and each of these first writes its quantity back into
 * Items. Picking stock from the stock list adds a line or raises the quantity of a matching line.
 * Save blocks re-entry with saveInProgress and needs Order to be set.
 */
using BraneTro.Forms;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using BraneTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BraneTro.Models.UI;
using BraneTro.Models.Request;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using Routing = BraneTro.Service.Routing;

namespace BraneTro.Views.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StockOrderShoppingCart : BraneTro.Forms.LORRIRIAShoppingCart, INotifyPropertyChanged
    {
		
        /// <summary>
        /// Host callbacks: the popup callback receives the shared calculator when a row is tapped,
        /// and the dismiss callback runs after editing ends. The proforma constructor passes null
        /// for both, so each is checked before it is called.
        /// </summary>
        private Action<StockCalculator> _popupCalculatorAction;
        private Action _dismissCalculatorAction;

        private StockOrderResponse _order;
		/// <summary>
		/// When true, Save sends -1 as the order id and as every detail id, so the lines are saved
		/// under a new order instead of updating existing records.
		/// </summary>
		private bool _isCreatingOrder;
        private bool _isRequisitionOrder;
        private bool _isCategoryOrder;
        private bool _isAdvertisementOrder;

        /// <summary>
        /// Only SendAdvertisementOrder reads this, and it dereferences orderWrapper and
        /// adsOrderWrapper without checks, so advertisement mode needs a filled request here.
        /// </summary>
        private AdOrderRequest AdOrder;

        /// <summary>
        /// -1 means no proforma invoice. The Save toolbar command pops to root only in that case,
        /// and the credit-note callback runs after a save only when this holds another value.
        /// </summary>
        private int _proformaInvoiceId = -1;

        /// <summary>
        /// Passed on to the send-email page and called after a save when a proforma invoice is set
        /// and transferInvoice is true.
        /// </summary>
        private Action _requestedCreditNote;

        private ObservableCollection<StockOrderDetailItemViewModel> _items;

        /// <summary>
        /// One calculator per cart. The main constructor wires its callbacks once, and
        /// SetCalculatorItem points it at a new item on each tap.
        /// </summary>
        private StockCalculator _calculator = new StockCalculator();
        /// <summary>
        /// Set for the whole of Save. A second call made while it is set shows a toast and returns
        /// without saving anything.
        /// </summary>
        public bool saveInProgress = false;
        /// <summary>
        /// False until the first stock selection. OnStockListItemSelected then reveals and sizes
        /// the cart once and sets it to true.
        /// </summary>
        private bool CartVisible = false;

        /// <summary>
        /// Refers to the same collection as _items. Save reads the field, and the other members
        /// read this property.
        /// </summary>
        public ObservableCollection<StockOrderDetailItemViewModel> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The properties here do not raise notifications themselves. TotalPrice is computed, so
        /// code that changes a quantity raises "TotalPrice" here by hand.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public StockOrderResponse Order
        {
            get { return _order; }
            set { _order = value; }
        }

        /// <summary>
        /// Recomputed on every read as the sum of each line's StockOrderSubtotal. For example,
        /// lines of 12.50 and 7.50 give 20.00, and an empty list gives 0. Items must already be
        /// assigned, which only the main constructor does.
        /// </summary>
        public double TotalPrice {
			get {
				double orderPrice = 0;

                foreach (var item in Items)
                    orderPrice += item.StockOrderSubtotal;

				return orderPrice;
			}
		}

		private ViewSizes nextViewSize = ViewSizes.Large;

		public List<ToolbarItem> ToolbarButtons { get; private set; }
        /// <summary>
        /// Set only by the main constructor. When true, the whiteboard toolbar wins over all other
        /// modes.
        /// </summary>
        public bool _isAddingToWhiteboard { get; private set; }

        /// <summary>
        /// Builds the row template in code. Each row is a 45-unit-high RelativeLayout whose columns
        /// are fractions of the row width: description 0–0.30, quantity 0.29–0.38, cost 0.39–0.47,
        /// unit 0.50–0.65, par level 0.66–0.74, subtotal 0.75–0.84 and notes 0.85–1.00. Changing
        /// one fraction can make columns overlap.
        /// </summary>
        public StockOrderShoppingCart()
        {
            InitializeComponent();

            theList.ItemTemplate = new DataTemplate(() =>
            {
                var viewCell = new ViewCell();
                var contextActions = new MenuItem() { Text = "Delete", IsDestructive = true };
                // Binding "." makes the row's own item the CommandParameter, and OnDeleteItem
                // reads it back from the sender.
                contextActions.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                contextActions.Clicked += OnDeleteItem;
                viewCell.ContextActions.Add(contextActions);

                var grid = new RelativeLayout { HeightRequest = 45 };
                grid.SetBinding(RelativeLayout.BackgroundColorProperty, new Binding("RowColor"));

                // Stock Description
                var DescLBL = new Label();
                DescLBL.SetBinding(Label.TextProperty, new Binding("StockDesc"));
                DescLBL.TextColor = Color.Black;
                DescLBL.FontSize = (double)Application.Current.Resources["TableFont"];
                DescLBL.VerticalTextAlignment = TextAlignment.Center;
                // Only one description layout shows at a time. This full-height label is tied to
                // IsSupplierOrder, while the half-height description and the supplier name are
                // tied to IsByCategory.
                DescLBL.SetBinding(Label.IsVisibleProperty, new Binding("IsSupplierOrder"));
                DescLBL.Margin = new Thickness(10, 0, 0, 0);

                // No x constraint is given, so the label starts at the left edge. Its 10-unit left
                // margin keeps the text off the border.
                grid.Children.Add(DescLBL,
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 1;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.3;
                    }));

                // Stock Description by Category
                var CategoryDescLBL = new Label();
                // This label shows the description too, in the top half of the
                // row when grouped by category, with the supplier name in the bottom half.
                CategoryDescLBL.SetBinding(Label.TextProperty, new Binding("StockDesc"));
                CategoryDescLBL.TextColor = Color.Black;
                CategoryDescLBL.FontSize = (double)Application.Current.Resources["TableFont"];
                CategoryDescLBL.VerticalTextAlignment = TextAlignment.Center;
                CategoryDescLBL.SetBinding(Label.IsVisibleProperty, new Binding("IsByCategory"));
                CategoryDescLBL.Margin = new Thickness(10, 0, 0, 0);

                grid.Children.Add(CategoryDescLBL,
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.5;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.3;
                    }));
                
                // Supplier Name
                var SupplierNameLBL = new Label();
                SupplierNameLBL.SetBinding(Label.TextProperty, new Binding("SupplierName"));
                SupplierNameLBL.TextColor = Color.Green;
                SupplierNameLBL.FontSize = (double)Application.Current.Resources["TableFont"];
                SupplierNameLBL.VerticalTextAlignment = TextAlignment.Center;
                SupplierNameLBL.SetBinding(Label.IsVisibleProperty, new Binding("IsByCategory"));
                SupplierNameLBL.Margin = new Thickness(10, 0, 0, 0);

                // A y offset of half the row height places the supplier name under the category
                // description. In a 45-unit row it starts at 22.5.
                grid.Children.Add(SupplierNameLBL,
                    yConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.5;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.3;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.5;
                    }));

                // Quantity Container -> -Quantity+
                AbsoluteLayout quantitygrid = new AbsoluteLayout();
                // The quantity block starts at 0.29 of the width, just inside the description
                // column's 0.30 end, and spans 0.09 of the width.
                grid.Children.Add(quantitygrid,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.29;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.09;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                    // Text
                    Label quantity = new Label { TextColor = Color.Black, FontSize = (double)Application.Current.Resources["TableFont"], VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                quantity.SetBinding(Label.TextProperty, new Binding("StockQty"));
                    // With AbsoluteLayoutFlags.All the rectangle is proportional, so the quantity
                    // text fills the whole block and stays centred between the two buttons.
                    quantitygrid.Children.Add(quantity, new Rectangle(0.5, 0.5, 1, 1), AbsoluteLayoutFlags.All);

                    // Plus Minus Buttons
                    Button minusquantity = new Button
                    {
                        Text = "-",
                        FontSize = (double)Application.Current.Resources["Universal21"],
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Start
                    };
                    minusquantity.Clicked += MinusButtonClicked;
                    // The minus and plus handlers receive the row's Index, not the item. Index
                    // must match the item's position in Items, which UpdateItemIndex restores.
                    minusquantity.SetBinding(Button.CommandParameterProperty, new Binding("Index"));
                    Button addquantity = new Button
                    {
                        Text = "+",
                        FontSize = (double)Application.Current.Resources["Universal21"],
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = Color.Transparent,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    addquantity.Clicked += PlusButtonClicked;
                    addquantity.SetBinding(Button.CommandParameterProperty, new Binding("Index"));
                    // In proportional layout an x of 0 pins the minus button to the left edge and
                    // an x of 1 pins the plus button to the right edge. Each takes a quarter of
                    // the block's width.
                    quantitygrid.Children.Add(minusquantity, new Rectangle(0, 0.5, 0.25, 1), AbsoluteLayoutFlags.All);
                    quantitygrid.Children.Add(addquantity, new Rectangle(1, 0.5, 0.25, 1), AbsoluteLayoutFlags.All);

                // Order Line Cost
                var OrderCostLineLbl = new Label
                {
                    TextColor = Color.Black,
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The "{0:C}" format uses the current culture's currency, so the symbol and
                // decimals follow the device settings.
                OrderCostLineLbl.SetBinding(Label.TextProperty, new Binding("StockOrderCost", stringFormat: "{0:C}"));

                grid.Children.Add(OrderCostLineLbl,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.39;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.08;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                // Supplier Order Unit Measurement
                var su = new Label
                {
                    TextColor = Color.Black,
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                };
                su.SetBinding(Label.TextProperty, new Binding("SupplierUnitMeasurement"));

                grid.Children.Add(su,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.5;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.15;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                // Stock Par Level
                var sl = new Label
                {
                    TextColor = Color.Black,
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                sl.SetBinding(Label.TextProperty, new Binding("StockParLevel"));

                grid.Children.Add(sl,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.66;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.08;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                // Line subtotal shown in red. It reads the same StockOrderSubtotal values that
                // TotalPrice adds up.
                var ss = new Label
                {
                    TextColor = Color.FromRgb(236, 28, 36),
                    FontSize = (double)Application.Current.Resources["TableFont"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                ss.SetBinding(Label.TextProperty, new Binding("StockOrderSubtotal", stringFormat: "{0:C}"));

                grid.Children.Add(ss,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.75;
                    }),
                    widthConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.09;
                    }),
                    heightConstraint: Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height;
                    }));

                // Entry.Text binds two-way by default, so typed notes go straight into the item's
                // Notes, which Save and SendAdvertisementOrder read.
                var Notes = new ExtendedEntry
                {
                    Placeholder = "+ Notes",
                    Margin = new Thickness(0,0,5,0),
                    FontSize = (double)Application.Current.Resources["AddNotesFont"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    PlaceholderTextColor = Color.Gray
                };
                Notes.SetBinding(Entry.TextProperty, new Binding("Notes"));

                // The constraints here are x, y, width and height in that order. In a 45-unit row
                // the entry sits at y 4.5 with a height of 36, leaving a gap above and below.
                grid.Children.Add(Notes,
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.85;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.1;
                    }),
                    Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Width * 0.15;
                    }), Constraint.RelativeToParent((parent) =>
                    {
                        return parent.Height * 0.8;
                    }));


                viewCell.View = grid;
                return viewCell;
            });
        }

        /// <summary>
        /// Chains to the default constructor first so the row template exists before anything else
        /// runs. A null items argument becomes an empty collection, so Items is never null after
        /// this constructor.
        /// </summary>
        public StockOrderShoppingCart(ObservableCollection<StockOrderDetailItemViewModel> items, StockOrderResponse order, Action<StockCalculator> popupAction, Action dismissAction, bool creatingOrder = false, bool requisitionOrder = false, bool categoryOrder = false, bool isAddingToWhiteboard = false, bool isAdvertisementOrder = false, AdOrderRequest adOrder = null) : this()
        {

            _popupCalculatorAction = popupAction;
            _dismissCalculatorAction = dismissAction;

            if (items != null)
                _items = items;
            else
                _items = new ObservableCollection<StockOrderDetailItemViewModel>();
            _order = order;
            _isCreatingOrder = creatingOrder;
            _isRequisitionOrder = requisitionOrder;
            _isCategoryOrder = categoryOrder;
            _isAddingToWhiteboard = isAddingToWhiteboard;
            _isAdvertisementOrder = isAdvertisementOrder;
            AdOrder = adOrder;


            // These callbacks let the calculator step through the list and close itself. Each one
            // writes the edited quantity back before it moves or closes.
            _calculator.OnNextItem = MoveToNextItem;
			_calculator.OnPreviousItem = MoveToPreviousItem;
			_calculator.OnFinishEditing = FinishEditingItem;

            // The list is shown at once only when lines were passed in. An empty cart appears on
            // the first stock selection instead.
            if (Items.Count > 0)
                ShowListOnAppearing();

            AddToolbarButtons();
			addExpandListener();
		
			BindingContext = this;
            // Sets a static flag, so it affects every StockOrderDetailItemViewModel, not just this
            // cart's lines. The cart built most recently decides the value.
            CategoryOrderSetup();
        }

        void CategoryOrderSetup()
        {
            if (_isCategoryOrder)
            {
                StockOrderDetailItemViewModel.IsCategoryOrder = true;
            }
            else
            {
                StockOrderDetailItemViewModel.IsCategoryOrder = false;
            }
        }

        /// <summary>
        /// Builds exactly one toolbar set, checked in this order: whiteboard, advertisement,
        /// requisition, category, and supplier as the default. For example, if both the requisition
        /// and category flags are true, the cart gets the requisition toolbar.
        /// </summary>
        void AddToolbarButtons()
        {
            ToolbarButtons = new List<ToolbarItem>();

            if (_isAddingToWhiteboard)
            {
                AddWhiteboardButtons();
            }
            else if (_isAdvertisementOrder)
            {
                AddAvertisementButtons();
            }
            else if (_isRequisitionOrder)
            {
                AddRequisitionOrderToolbar();
            }
            else if (_isCategoryOrder)
            {
                AddCategoryOrderToolbar();
            }
            else
            {
                AddSupplierOrderButtons();
            }
        }

        private void AddAvertisementButtons()
        {
            // Single Send command for orders placed from an advertisement. It posts AdOrder
            // through SendAdvertisementOrder.
            ToolbarButtons.Add(new ToolbarItem { Text = "Send", Icon = "send.png", Order = ToolbarItemOrder.Secondary, Command = new Command(async (obj) => 
            {
                Toaster.Log("Placing order from ad");
                 await SendAdvertisementOrder();
            })});
        }

        private void AddWhiteboardButtons()
        {
            ToolbarButtons.Add(new ToolbarItem { Icon = "addtowhiteboard.png", Text = "Add To Whiteboard", Order = ToolbarItemOrder.Secondary, Command = new Command(async (obj) => 
            {

                Toaster.Log("AddToWhiteboard clicked line number 145");
                // Navigation comes after the repository call has finished. The request passes no
                // success or failure callbacks.
                await AddToWhiteboard();
                NavigateToWhiteBoard();
            }) });
        }

        /// <summary>
        /// Dates the whiteboard request with the order's date and adds one detail per cart line,
        /// carrying that line's supplier-stock id, quantity and unit cost.
        /// </summary>
        async Task AddToWhiteboard()
        {
            var request = new WhiteboardStockItemRequest
            {
                whiteboardDate = Order.StockOrderDate
            };

            request.whiteboardStockOrderDetails.AddRange(Items.Select((item) =>
            {
                return new WhiteboardStockItemDetailsRequest
                {
                    stockSupplierId = item.StockSupplierId,
                    stockQty = item.StockQty,
                    supplierCost = item.StockOrderCost,
                };
            }));

            await StockOrderRepository.AddItemsToWhiteBoard(request, null, null);

        }

        /// <summary>
        /// Matches each cart line to the first advertisement stock order with the same description.
        /// Lines with no match are skipped. A matched entry gets the cart's quantity, subtotal and
        /// notes, and a new OrderLine whose productId is that entry's stockGUID. Both wrapper
        /// totals are then set to TotalPrice, serialised together and posted.
        /// </summary>
        async Task SendAdvertisementOrder()
        {
            foreach (var item in Items)
            {
                var adOrderItem = AdOrder.orderWrapper.stockOrders.FirstOrDefault(x => x.stockDesc == item.StockDesc);
                if (adOrderItem == null)
                    continue;
                adOrderItem.stockQty = item.StockQty;
                adOrderItem.stockOrderSubtotal = item.StockOrderSubtotal;
                adOrderItem.notes = item.Notes;

                var adsOrderItem = new OrderLine
                {
                    orderLineQuantity = item.StockQty,
                    orderLineTotalPrice = item.StockOrderSubtotal,
                    orderLineUnitPrice = item.StockOrderCost,
                    productId = adOrderItem.stockGUID,
                };
                AdOrder.adsOrderWrapper.OrderLines.Add(adsOrderItem);
            }

            // TotalPrice covers every cart line, including any skipped above for having no
            // matching description.
            AdOrder.adsOrderWrapper.orderTotalPrice = TotalPrice;
            AdOrder.orderWrapper.stockOrderTotal = TotalPrice;

            var body = JsonConvert.SerializeObject(AdOrder);
           
            await WebClient.PostJSON(WebEndpoint.SendAdvertisementOrder, body, (responseBody) =>
            {
                // The success body must hold message.IsSuccess. The page moves to the whiteboard
                // only when that value is true.
                var token = JObject.Parse(responseBody)["message"]["IsSuccess"];
                var success = token.ToObject<bool>();

                if (success)
                {
                    NavigateToWhiteBoard();
                }

            }, async (response) =>
            {
                try
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    JToken message;
                    // TryGetValue leaves message null when there is no "Message" key, so no toast
                    // is shown. A body that is not JSON reaches the catch block and shows the
                    // generic error toast.
                    var success = JObject.Parse(responseBody).TryGetValue("Message", out message);
                    if (message != null)
                        Toaster.Toast(message.ToString(), type: ToastType.Error);
                }
                catch (Exception)
                {
                    Toaster.Toast("Adding to whiteboard failed", type: ToastType.Error);
                }
            });
        }

        /// <summary>
        /// Supplier orders get three commands: Add To Whiteboard, Save and Send.
        /// </summary>
        void AddSupplierOrderButtons()
        {
            ToolbarButtons.Add(new ToolbarItem { Icon = "addtowhiteboard.png", Text = "Add To Whiteboard", Order = ToolbarItemOrder.Secondary, Command = new Command(async (obj) =>
            {
                await SaveAndAddToWhiteboard();
            })});

            ToolbarButtons.Add(new ToolbarItem { Icon = "save.png", Text = "Save", Order = ToolbarItemOrder.Secondary, Command = new Command(async (obj) => 
            {
                // Returns to the root page only when there is no proforma invoice. The field is
                // read when the button is clicked, so a value set after construction still
                // applies.
                await Save(_proformaInvoiceId == -1, null, true);
            }) });

            ToolbarButtons.Add(new ToolbarItem { Icon = "send.png", Text = "Send", Order = ToolbarItemOrder.Secondary, Command = new Command(async (obj) => 
            {
                PopupController.ShowIndicator(true);
                // Before sending, the repository checks whether the supplier accepts delivery on
                // the order date for this total. If not, its Info text is toasted and the send
                // stops.
                var acceptedOrder = await StockOrderRepository.DoesSupplierAcceptDeliveryOnDate(Order.SupplierId, Order.StockOrderDate, TotalPrice);

                if (!acceptedOrder.IsSuccess)
                {
                    Toaster.Toast(acceptedOrder.Info);
                    PopupController.ShowIndicator(false);
                }

                else
                {

                // An order with an id below 1 has not been saved yet. It is saved without leaving
                // the page, and its new id is stored before the email page opens, because that
                // page is given StockOrderId.
                if (_order.StockOrderId < 1)
                {
                    await Save(false, (returnedStockorderid =>
                            {
                                try {
                                    _order.StockOrderId = returnedStockorderid;
                                    OpenSendEmailPage();
                                }
                                catch (Exception e) {
                                    Toaster.Log("Sending order exception " + e);
                                }
                }), false);

                }
                        else if(_order.IsTemplate)
                        {
                            // Resetting the id to -1 makes Save store a new order and leaves the
                            // template untouched. The new order's id then replaces the -1.
                            _order.StockOrderId = -1;
                            await Save(false, (returnedStockorderid =>
                            {
                                try {
                               _order.StockOrderId = returnedStockorderid;
                                OpenSendEmailPage();
                            }
                                catch (Exception e){ Toaster.Log("Exception in orders: " + e); }
                            }), false);
                        }
                else
                {
                    // The order is already saved, so the email page opens directly after hiding
                    // the busy indicator.
                    PopupController.ShowIndicator(false);
                    OpenSendEmailPage();
                }
                }
                
            })});
        }

        /// <summary>
        /// Saves without leaving the page, keeps the returned id, then updates the order's status
        /// through UpdateMultiSupplierOrderStatus. A positive id leads to the whiteboard. When
        /// running offline, an id below -1 leads back to the stock order page instead. An id of -1
        /// or 0 causes no navigation.
        /// </summary>
        private async Task SaveAndAddToWhiteboard()
        {
            _order.ReconnectAction = OrderReconnectAction.SaveAndAddToWhiteboard;
            await Save(false, (newId => {
                _order.StockOrderId = newId;
            }) , true, false);
            await AddExistingToWhiteBoard();

            if (Order.StockOrderId > 0)
                NavigateToWhiteBoard();

            else if (InternetManager.RunOffline && Order.StockOrderId < -1)
            {
                await Routing.NavPage.PopToRootAsync();
                Routing.OpenPage(LORRIRIAPage.StockOrder);
            }
        }

        private async Task AddExistingToWhiteBoard()
        {

            Toaster.Log("AddExisitingToWhiteBoardCalled line 281");
            // Called after Save, so it uses the id stored by the save callback when one was
            // returned.
            await StockOrderRepository.UpdateMultiSupplierOrderStatus(_order.StockOrderId, null, null);
        }

        /// <summary>
        /// Category orders get only the Add To Whiteboard command, which uses the same
        /// save-then-update path as supplier orders.
        /// </summary>
        void AddCategoryOrderToolbar()
        {
            ToolbarButtons.Add(new ToolbarItem { Icon = "addtowhiteboard.png", Text = "Add To Whiteboard", Order = ToolbarItemOrder.Secondary, Command = new Command(async (obj) =>
            {
                await SaveAndAddToWhiteboard();
            }) });
        }

        void NavigateToWhiteBoard()
        {
            // Can be reached from a web response callback in SendAdvertisementOrder, so the page
            // is opened on the main thread. Errors there are logged and not thrown.
            Device.BeginInvokeOnMainThread(() => 
            {
            try
            {
                Routing.OpenNavigationPage(new WhiteboardPage(Order.StockOrderDate));
            }
            catch (Exception e)
            {
                Toaster.Log("Why is there a navigation exception" + e);
            }
            });
            
        }


        void AddRequisitionOrderToolbar()
        {
			// Save(true) returns to the root page. Because this is a requisition order, its
			// success path then stores the returned id and calls SendRequisitionOrder.
			ToolbarButtons.Add(new ToolbarItem { Icon = "sendreq.png", Text = "Send requisition order", Order = ToolbarItemOrder.Secondary, Command = new Command(async (obj) => { await Save(true); }) });
        }
        
		/// <summary>
		/// Commits the current quantity, then loads the next line if there is one. With three lines
		/// and the calculator on index 2, the quantity is saved and the calculator stays on the
		/// last line.
		/// </summary>
		void MoveToNextItem()
		{
			UpdateItems();

            if (_calculator.CurrentStockIndex < Items.Count - 1)
            {
				var nextItem = Items[_calculator.CurrentStockIndex+1];
				_calculator.SetStock(ref nextItem);
            }
		}

		/// <summary>
		/// Mirror of MoveToNextItem: at index 0 the quantity is still saved, but there is no move.
		/// </summary>
		void MoveToPreviousItem()
		{
			UpdateItems();

			if (_calculator.CurrentStockIndex > 0)
			{
				var prevItem = Items[_calculator.CurrentStockIndex-1];
				_calculator.SetStock(ref prevItem);
			}
		}

		/// <summary>
		/// CurrentStockIndex must be a valid position in Items. Raising TotalPrice refreshes the
		/// total after the quantity changes.
		/// </summary>
		void UpdateItems()
		{
			Items[_calculator.CurrentStockIndex].StockQty = _calculator.ViewModel.Quantity;
			NotifyPropertyChanged("TotalPrice");
		}

		/// <summary>
		/// Saves the last edit before closing the calculator, so no change is lost when it is
		/// dismissed.
		/// </summary>
		void FinishEditingItem()
		{
			UpdateItems();

			if (_dismissCalculatorAction != null)
				_dismissCalculatorAction();
		}




		/// <summary>
		/// Proforma-invoice mode: an empty cart in order-creation mode with the supplier toolbar
		/// and no calculator callbacks. The two fields are set after the chained constructors have
		/// run, but the toolbar commands read them only when clicked.
		/// </summary>
		public StockOrderShoppingCart(StockOrderResponse order, int proformaInvoiceId, Action requestedCreditNote) : this(null, order, null, null, true, false, false, false, false)
        {
            _proformaInvoiceId = proformaInvoiceId;
            _requestedCreditNote = requestedCreditNote;
        }

        /// <summary>
        /// Fire-and-forget: the caller does not wait for it. The repository's success and error
        /// messages are shown as toasts.
        /// </summary>
        protected async void SendRequisitionOrder()
        {
			await StockOrderRepository.UpdateRequisitionOrderStatus(_order.StockOrderId, (obj) => { Toaster.Toast(obj, type: ToastType.Success); }, (obj) => { Toaster.Toast(obj, type: ToastType.Error); });
        }

        public void OpenSendEmailPage()
        {
            // Opens the send page through the ViewFactory and initialises its view model with the
            // supplier id, the order id and the credit-note callback. StockOrderId must already
            // hold the saved order's id.
            Navigation.PushAsync((Page)ViewFactory.CreatePage(typeof(StockOrderSendViewModel), (vm, page) => ((StockOrderSendViewModel)vm).Init(_order.SupplierId, _order.StockOrderId, true, _requestedCreditNote)));
        }
        

        /// <summary>
        /// Turns each cart line into a save request and sends them all in one repository call.
        /// Requisition orders first map their supplier-stock ids. The server callback decides what
        /// follows: return to root, credit note, requisition send, or the success callback.
        /// Requisition orders never reach the success callback. The flag and the busy indicator are
        /// reset once the repository call returns.
        /// </summary>
        public async Task Save(bool popToRoot = true, Action<int> success = null, bool transferInvoice = true, bool addToWhiteBoard = false)
        {
            if (saveInProgress == true)
            {
                Toaster.Toast("Save in progress, please wait");
                return;
            }
            saveInProgress = true;
            PopupController.ShowIndicator(true);
            var suppIds = new List<int>();
            var items = new List<StockOrderSaveItemRequest>();
            // A cart with no lines, or whose lines all have a quantity of 0, is refused. One line
            // with a quantity of 1 is enough to continue.
            if (_items.Count == 0 || _items.All(x => x.StockQty == 0))
            {
                Toaster.Toast("You can not save an empty order.");
                PopupController.ShowIndicator(false);
                saveInProgress = false;
                return;
            }
            foreach (StockOrderDetailItemViewModel item in _items)
            {
                var saveItem = new StockOrderSaveItemRequest
                {
                    Notes = item.Notes,
                    StockDesc = item.StockDesc,
                    StockOrderCost = item.StockOrderCost,
                    StockOrderSubtotal = item.StockOrderSubtotal,
                    StockQty = item.StockQty,
                    StockOrderDetailId =  item.StockOrderDetailId,
                };
                if (item.StockOrderDetailId == 0)
                {
                    // A new line (detail id 0) without a supplier-stock id is sent with -1. For
                    // example, detail 0 with supplier 0 becomes -1, while detail 0 with supplier
                    // 57 keeps 57.
                    saveItem.StockSupplierId = item.StockSupplierId != 0 ? item.StockSupplierId : -1;
                }
                else
                {
                    saveItem.StockSupplierId = item.StockSupplierId;
                }
                // In order-creation mode every detail id becomes -1, after the supplier check
                // above has used the original detail id.
                if (_isCreatingOrder)
                {
                    saveItem.StockOrderDetailId = -1;
                }
                items.Add(saveItem);
                // The unmapped ids are collected so requisition orders can look up replacements
                // for them in a single call.
                suppIds.Add(item.StockSupplierId);

            }
            if (_isRequisitionOrder)
            {
                // Ids found in the returned map are replaced, and ids not in it are kept. A null
                // map leaves every id unchanged.
                var dict =
                    await
                        BraneTro.Repositories.StockOrderRepository.GetRealStockSupplierIds(suppIds, Order.SupplierId);

                if (dict != null)
                {
                    foreach (var item in items)
                    {
                        if (dict.ContainsKey(item.StockSupplierId))
                        {
                            var newId = -1;
                            dict.TryGetValue(item.StockSupplierId, out newId);
                            item.StockSupplierId = newId;
                        }
                    }
                }
            }
            // Creation mode always saves under -1, even if Order held an id before.
            Order.StockOrderId = _isCreatingOrder ? -1 : Order.StockOrderId;

            await StockOrderRepository.SaveStockOrderAsync(Order.StockOrderDate, items, Order.StockOrderId, Order.StockOrderNo, _proformaInvoiceId, false,
                _order.TemplateName, Order.SupplierId, Order.Status, async (int returnedStockOrderId) =>
                {
                    if (popToRoot == true)
                    {
                        await Routing.NavPage.PopToRootAsync();
                        Routing.OpenPage(LORRIRIAPage.StockOrder);
                    }
                    // The credit-note callback runs only for a proforma invoice, when a callback
                    // was supplied and transferInvoice is true.
                    if ((_proformaInvoiceId != -1) && (_requestedCreditNote != null) && transferInvoice == true)
                        _requestedCreditNote();

                        if (_isRequisitionOrder)
                        {
                            try
                            {
                                // The returned id is stored before SendRequisitionOrder, which
                                // reads _order.StockOrderId.
                                _order.StockOrderId = returnedStockOrderId;
           }
           catch (Exception e)
                            {
                                Toaster.Log("ShoppingCartFooter cart error: " + e);
                            }
                            SendRequisitionOrder();
                        }
                    else if (success != null)
                        success.Invoke(returnedStockOrderId);
                }, null);

            saveInProgress = false;
            PopupController.ShowIndicator(false);
        }

        /// <summary>
        /// A line matches only when both the supplier-stock id and the description are equal. The
        /// method returns the item's Index field, which the caller uses as a list position, so
        /// Index must match the position. -1 means there is no match.
        /// </summary>
        int FindItemByStockSupplierId(StockResponse stock)
        {
            foreach (var item in Items)
            {
                if (item.StockSupplierId == stock.StockSupplierId && item.StockDesc == stock.StockDesc)
                    return item.Index;
            }
            return -1;
        }

        /// <summary>
        /// The first selection reveals the cart at medium size and marks it visible. After that, a
        /// new stock item is added with a quantity of 1, and a stock item already in the cart gets
        /// its quantity raised by one.
        /// </summary>
        public void OnStockListItemSelected(StockResponse stock)
        {
            if (CartVisible == false)
            {
                StockList.ShowCart();
                ExpandOrShrink(ViewSizes.MediumPrevSmall);
                ShowSelectedList();
                CartVisible = true;
            }

            var index = FindItemByStockSupplierId(stock);

            if (index == -1)
            {

                var item = new StockOrderDetailItemViewModel
                {
                    CheckingStatus = false,
                    Notes = "",
                    StockCategoryName = stock.StockCategoryName,
                    StockCode = stock.StockCode,
                    StockDesc = stock.StockDesc,
                    StockQty = 1,
                    StockOrderCost = stock.SupplierCost,
                    StockParLevel = stock.StockParLevel,
                    StockSupplierId = stock.StockSupplierId,
                    StockUnit = stock.StockUnit,
                    StockUnitOfMeasurementId = stock.UnitOfMeasurementId,
                    StockUnitOfMeasurementName = stock.UnitOfMeasurementName,
                    SupplierSellingUnit = stock.SupplierSellingUnit,
                    SupplierUnitMeasurement = stock.SupplierUnitMeasurement,
                    Index = Items.Count,
                    SupplierName = stock.SupplierName
                };

                Items.Add(item);
            }
            else
            {
                Items[index].StockQty++;
            }
            NotifyPropertyChanged("TotalPrice");
        }


        /// <summary>
        /// Opens the calculator before loading the tapped item into it. Clearing SelectedItem
        /// removes the row highlight so tapping the same row again works the same way.
        /// </summary>
        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_popupCalculatorAction != null)
                _popupCalculatorAction(_calculator);

            var item = (StockOrderDetailItemViewModel)e.Item;
            SetCalculatorItem(ref item);

            ((ListView)sender).SelectedItem = null;
        }

        protected void SetCalculatorItem(ref StockOrderDetailItemViewModel item)
        {
            _calculator.SetStock(ref item);
            // The calculator also gets the whole list by reference, so its next and previous steps
            // work on the same collection the cart shows.
            _calculator.SetOrderItems(ref _items);
        }

        protected void UpdateItemIndex()
        {
            var index = 0;

            foreach (var item in Items)
            {
				item.Index = index++;
            }
        }

		/// <summary>
		/// Does not set the item's Index, so callers set it themselves, for example to Items.Count,
		/// before adding the item.
		/// </summary>
		public void AddItem(StockOrderDetailItemViewModel item)
		{
            Items.Add(item);
			NotifyPropertyChanged("TotalPrice");
		}

        public async void OnDeleteItem(object sender, EventArgs e)
        {
            // The menu item's CommandParameter is bound to the row's own item. IndexOf returns its
            // current position, or -1 if it is no longer in Items.
            var toDelete = (sender as MenuItem).CommandParameter as StockOrderDetailItemViewModel;
            var itemIndex = Items.IndexOf(toDelete);
            await DeleteStockOrderDetailItemByIndex(itemIndex);
        }
    }
}
