/*
 * Drives a stock-quantity popup that either adds new order lines from a stock record or edits the
 * quantity of an existing order line. A caller loads the target with one of the SetStock overloads
 * and then calls SetOrderItems to share the order list and compute the running total. Keypad
 * events go to StockCalculatorViewModel, which supplies the Quantity and Price read back here.
 * Saving without closing parks add-mode entries in _tempItems, and closing in add mode moves
 * pending lines with a positive quantity into the shared order list and drops those stocks from
 * the listing page. Navigation and closing are reported through the Action callbacks.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using BraneTro.ViewModels;
using BraneTro.ViewModels.Components;
using Acr.UserDialogs;
using BraneTro.Models.Response;
using static BraneTro.Service.Routing;
using BraneTro.Service;

using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views.Components {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class StockCalculator : Grid {
        /// <summary>
        /// Host-supplied callbacks; when one is null, the matching action does nothing.
        /// </summary>
        public Action Dismiss { get; set; }
        public Action OnNextItem { get; set; }
        public Action OnPreviousItem { get; set; }
        public Action OnFinishEditing { get; set; }
         
        protected StockCalculatorViewModel _viewModel = null;
        public StockCalculatorViewModel ViewModel
        {
            get { return _viewModel; }
            set { _viewModel = value; }
        }


        /// <summary>
        /// _stock and _orderItem are exclusive: each SetStock overload sets one and nulls the
        /// other, and SetOrderItems uses whichever is set to pick the pending entry to leave out.
        /// </summary>
        protected StockResponse _stock = null;
        protected StockOrderDetailItemViewModel _orderItem = null;
        protected ObservableCollection<StockOrderDetailItemViewModel> _orderItems;
        /// <summary>
        /// Entries saved without closing the popup, matched by StockSupplierId; they stay out of
        /// _orderItems until AddItem runs with dismissPopup true.
        /// </summary>
        protected List<StockOrderDetailItemViewModel> _tempItems;
        public int CurrentStockIndex { get; private set; }
        public bool IsEditAction { get; set; }
        public StockCalculator ()	{
            IsEditAction = false;
            InitializeComponent ();

            ViewModel = new StockCalculatorViewModel ();
            _tempItems = new List<StockOrderDetailItemViewModel>();
            this.BindingContext = ViewModel;
        }

        public void SetStock(StockResponse stock) {
            _stock = stock;
            _orderItem = null;
            _viewModel.Price = _stock.SupplierCost;
            _viewModel.Description = _stock.StockDesc;
            _viewModel.ParLevel = _stock.StockParLevel.ToString();
            _viewModel.Expression = "0";
            _viewModel.Unit = _stock.SupplierSellingUnit.ToString () + " " + _stock.SupplierUnitMeasurement;
            _viewModel.OriginalSubTotal = 0;

            // A pending entry for the same supplier restores its saved quantity into the
            // expression; with none the keypad starts at "0", and if several match, the last one
            // wins.
            foreach (var item in _tempItems) {
                if (item.StockSupplierId == _stock.StockSupplierId) {
                    _viewModel.Expression = item.StockQty.ToString();
                }
            }
        }

        /// <summary>
        /// Edit mode keeps a reference to the caller's order line, so EditItem later changes that
        /// line in place.
        /// </summary>
        public void SetStock(ref StockOrderDetailItemViewModel stock) {
            _orderItem = stock;
            _stock = null;
            _viewModel.Price = _orderItem.StockOrderCost;
            _viewModel.Description = _orderItem.StockDesc;
            _viewModel.ParLevel = _orderItem.StockParLevel.ToString();
            _viewModel.Unit = _orderItem.SupplierSellingUnit.ToString () + " " + _orderItem.SupplierUnitMeasurement;
            _viewModel.Expression = _orderItem.StockQty.ToString();
            _viewModel.IsNavigationButtonVisible = true;
            CurrentStockIndex = stock.Index;
        }

        public void SetOrderItems(ref ObservableCollection<StockOrderDetailItemViewModel> items) {
            _orderItems = items;
            double total = 0;
            foreach (StockOrderDetailItemViewModel item in _orderItems) {
                total += item.StockQty * item.StockOrderCost;
            }

            // The pending entry for the stock on screen is skipped, so call this after SetStock or
            // that entry is counted along with the rest.
            if (_tempItems.Count > 0) {
                foreach (var item in _tempItems) {
                    if (_stock != null) {
                        if (_stock.StockSupplierId == item.StockSupplierId) {
                            continue;
                        }
                    }
                    else if (_orderItem != null) {
                        if (_orderItem.StockSupplierId == item.StockSupplierId) {
                            continue;
                        }
                    }
                    total += item.StockQty * item.StockOrderCost; 
                }
            }

            _viewModel.OrderTotal = total;
        }


        public void OnButtonClicked(object obj, EventArgs e)
        {
            try
            {
                // Any exception from the view model is caught and discarded, so the handler always
                // returns normally.
                _viewModel.OnButtonClicked(obj, e);
            }
            catch (Exception ex)
            {
                
            }
        }

        protected void OnFinish(object obj, EventArgs e)
        {
            if (OnFinishEditing != null)
                OnFinishEditing.Invoke();
        }

        protected void OnNext (object obj, EventArgs e) {
            if (OnNextItem != null)
                OnNextItem.Invoke();
        }

        protected void OnPrevious(object obj, EventArgs e)
        {
            if (OnPreviousItem != null)
                OnPreviousItem.Invoke();
        }

        /// <summary>
        /// Saves the current entry without closing: add mode parks it in _tempItems, edit mode
        /// writes the quantity onto the order line; it returns true in either case.
        /// </summary>
        protected bool OnNavigateStock ()
        {
            if (!IsEditAction)
                AddItem (false);
            else
                EditItem (false);
            
            return true;
        }

        /// <summary>
        /// Needs _stock from SetStock(StockResponse) and _orderItems from SetOrderItems, since both
        /// are read while building the line; Index is provisional and reassigned on commit.
        /// </summary>
        protected void AddItem (bool dismissPopup = true) {
            var order = new StockOrderDetailItemViewModel () {
                CheckingStatus = false,
                Notes = "",
                StockCategoryName = _stock.StockCategoryName,
                StockCode = _stock.StockCode,
                StockDesc = _stock.StockDesc,
                StockQty = _viewModel.Quantity,
                StockOrderCost = _viewModel.Price,
                StockParLevel = _stock.StockParLevel,
                StockSupplierId = _stock.StockSupplierId,
                StockUnit = _stock.StockUnit,
                StockUnitOfMeasurementId = _stock.UnitOfMeasurementId,
                StockUnitOfMeasurementName = _stock.UnitOfMeasurementName,
                SupplierSellingUnit = _stock.SupplierSellingUnit,
                SupplierUnitMeasurement = _stock.SupplierUnitMeasurement,
                Index = _orderItems.Count
            };
            if (dismissPopup) {
                var listingPage = NavPage.CurrentPage as StockList;
                // With pending temp items, the current entry joins them (a pending entry for the
                // same stock takes its quantity instead) and every pending item with a positive
                // quantity becomes an order line, numbered on from the current order count.
                if (_tempItems.Count > 0) {
                    var pending = _tempItems.FirstOrDefault (x => x.StockSupplierId == order.StockSupplierId);
                    if (pending != null) {
                        pending.StockQty = order.StockQty;
                    } else if (order.StockQty > 0) {
                        _tempItems.Add (order);
                    }

                    var ordersCount = _orderItems.Count;
                    var removeItemIds = new List<int>();
                    foreach (var item in _tempItems) {
                        // Lines already in the order and zero-quantity entries are skipped; e.g.
                        // with 3 lines, pending A (qty 2) and B (qty 0) plus new C (qty 5), A gets
                        // Index 3, C gets 4 and B is left out.
                        if (!_orderItems.Contains (item)) {
                            if (item.StockQty > 0) {
                                item.Index = ordersCount++;    
                                _orderItems.Add (item);
                                removeItemIds.Add (item.StockSupplierId);
                            }
                        }
                    }

                    if (listingPage != null) {
                        var stocks = listingPage.ViewModel.Stocks;
                        for (int i = 0; i < stocks.Count; i++) {
                            foreach (var id in removeItemIds) {
                                if (id == stocks.ElementAt (i).StockSupplierId) {
                                    // Stepping i back after RemoveAt re-tests the element that
                                    // shifted into this slot, and break stops checking ids for the
                                    // removed one.
                                    stocks.RemoveAt (i);
                                    i--;
                                    break;
                                }
                            }
                        }
                    }
                    // Clearing also drops zero-quantity entries that were never committed.
                    _tempItems.Clear();
                } else {
                    // With nothing pending, only a positive quantity adds the line and removes its
                    // stock from the listing page.
                    if (order.StockQty > 0) {
                        _orderItems.Add(order);
                        if (listingPage != null) {
                            listingPage.GetItems().Remove(_stock as StockListItemViewModel);
                        }
                    }
                }
                
                // The popup closes whether or not any line was added.
                if (Dismiss != null) {
                    Dismiss.Invoke();
                }
            } else {
                // A pending entry for the same supplier takes the new quantity even when it is
                // zero; the commit step filters zeros later.
                foreach (var od in _tempItems) {
                    if (od.StockSupplierId == order.StockSupplierId) {
                        od.StockQty = order.StockQty;
                        return;
                    }
                }
                if (order.StockQty > 0)
                    _tempItems.Add (order);
            }
        }

        /// <summary>
        /// The quantity goes straight onto the shared order line, so no list update is needed.
        /// </summary>
        protected void EditItem (bool dismissPopup = true)
        {
            _orderItem.StockQty = _viewModel.Quantity;
           
            // The direct cast requires the current page to be a StockOrderDetail, even when
            // dismissPopup is false and the page is not used.
            var detailPage = (StockOrderDetail)NavPage.CurrentPage;

            if (dismissPopup)
                detailPage.DismissPopup();     
        }
    }
}
