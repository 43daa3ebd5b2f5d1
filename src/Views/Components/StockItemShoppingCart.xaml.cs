/*
 * Shows a cart of received stock items and checks its total against an expected total given when
 * the cart is built. Tapping a row makes it the current item, loads it into one shared calculator
 * and hands that calculator to the caller's popup callback. The calculator's callbacks recompute
 * the total, close the popup on request, or step to the next or previous item. The plus, minus and
 * delete buttons find their row by the index held in the button's CommandParameter.
 */
using BraneTro.Forms;
using BraneTro.ViewModels;
using BraneTro.ViewModels.Components;
using Xamarin.Forms;
using System;
using BraneTro.Models.Response;
using System.Collections.Generic;

namespace BraneTro.Views.Components
{
    public partial class StockItemShoppingCart : LORRIRIAShoppingCart
    {
        public InvoiceItemListViewModel ViewModel;
        StockReceiveCalculator _calculator = new StockReceiveCalculator();
        double _totalPrice = 0;
        Action<StockReceiveCalculator> _popupCalculator;

        public StockItemShoppingCart(double totalPrice, Action<StockReceiveCalculator> popupAction, Action dismissPopupAction)
        {
            if (ViewModel == null)
            {
                ViewModel = new InvoiceItemListViewModel();
            }

            InitializeComponent();
            BindingContext = ViewModel;

            SelectedList.ItemsSource = ViewModel.ItemList;

            _popupCalculator = popupAction;

            // Every edit recomputes the cart total, but the popup closes only when the calculator
            // passes true.
            _calculator.OnItemEdited = (InvoiceItemViewModel itemToEdit, bool shouldDismissCalculator) => {
                UpdateTotalPrice();
                if (shouldDismissCalculator)
                {
                    dismissPopupAction.Invoke();
                }
            };
            // Next and previous reuse the same calculator and load the neighbouring item from the
            // view model into it.
            _calculator.OnNextItem = () => {
                var itemToEdit = ViewModel.NextItem;
                _calculator.SetInvoice(ref itemToEdit);
            };
            _calculator.OnPreviousItem = () => {
                var itemToEdit = ViewModel.PreviousItem;
                _calculator.SetInvoice(ref itemToEdit);
            };

            TotalPriceInvoiceLabel.Text = totalPrice.ToString();
            // The expected total is kept so TotalPricesMatch can compare it with the cart's
            // computed total.
            _totalPrice = totalPrice;
        }

        public void AddItemFromStockItem(StockResponse item, double defaultDiscountPercentage = 0)
        {
            // Only StockListItemViewModel instances are added. Any other StockResponse adds
            // nothing, but the list is still shown.
            if (item is StockListItemViewModel)
            {
                ViewModel.AddItemFromStockItem((StockListItemViewModel)item, defaultDiscountPercentage);
            }

            ShowSelectedList();
        }

        public List<InvoiceItemViewModel> GetAllItems()
        {
            // The list is copied, so callers can add or remove entries without changing the cart's
            // own list.
            return new List<InvoiceItemViewModel>(ViewModel.ItemList);
        }

        public void DeleteSelectedItem(object sender, EventArgs e)
        {
            // The CommandParameter holds the row index as text, and int.Parse throws if it is not
            // numeric.
            int itemIndex = int.Parse(((MenuItem)sender).CommandParameter.ToString());
            ViewModel.RemoveItem(itemIndex);

            // Removing the last item collapses the list.
            if (ViewModel.ItemList.Count == 0)
            {
                CollapseSelectedList();
            }
        }

        protected void OnItemTapped(object sender, ItemTappedEventArgs arg)
        {
            var item = (InvoiceItemViewModel)arg.Item;
            if (item != null)
            {
                ViewModel.CurrentItem = item;
                _calculator.SetInvoice(ref item);
                // The popup callback is optional; without it the item is loaded into the
                // calculator but nothing is shown.
                if (_popupCalculator != null)
                {
                    _popupCalculator(_calculator);
                }
            }
        }

        public void MinusButtonClicked(object sender, EventArgs e)
        {
            int itemIndex = int.Parse(((Button)sender).CommandParameter.ToString());
            if (itemIndex < ViewModel.ItemList.Count)
            {
                ViewModel.DecreaseItemByIndex(itemIndex);
                if (ViewModel.ItemList.Count == 0)
                {
                    CollapseSelectedList();
                }
            }
        }

        public void PlusButtnClicked(object sender, EventArgs e)
        {
            int itemIndex = int.Parse(((Button)sender).CommandParameter.ToString());
            ViewModel.IncreaseItemByIndex(itemIndex);
        }

        public void UpdateTotalPrice()
        {
            ViewModel.calculateTotalPrice();
        }

        public bool TotalPricesMatch()
        {
            // The totals must be exactly equal with no tolerance: 10.0 and 10.0 match, but 10.0
            // and 10.000001 do not.
            if (Math.Abs(_totalPrice - ViewModel.TotalPrice) == 0)
            {
                return true;
            }
            return false;
        }
    }
}
