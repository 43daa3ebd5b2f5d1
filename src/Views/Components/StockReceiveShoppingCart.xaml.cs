using System;
using BraneTro.Forms;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views.Components
{ 
    public partial class StockReceiveShoppingCart : LORRIRIAShoppingCart
    {
        #region Calculator and Column View

        StockReceiveCalculator _calculator = new StockReceiveCalculator();

		Action<StockReceiveCalculator> _popupCalculatorAction;
		Action _dismissCalculatorAction;

		public StockReceiveDetailViewModel ViewModel;

        internal StockList StockList;

        #endregion

        #region ListView Row Sizing

        ViewSizes nextViewSize = ViewSizes.Large;

        /// <summary>
        /// With no StockList attached a fixed height of 288 is reported; otherwise the list's
        /// current height.
        /// </summary>
        internal double ParentTotalHeight => StockList == null ? 288 : StockList.Height;
        double StockListHeaderHeight => 80;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BraneTro.Views.Components.StockReceiveShoppingCart"/> class.
        /// </summary>
        public StockReceiveShoppingCart()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model must not be null: its Items are read below. The cart opens at once only
        /// when it already holds items.
        /// </summary>
        public StockReceiveShoppingCart(StockReceiveDetailViewModel viewModel, Action<StockReceiveCalculator> popupAction, Action dismissAction)
        {
            ViewModel = viewModel;
            BindingContext = ViewModel;

            InitializeComponent();

            if (ViewModel.Items.Count > 0)
            {
                ShowListOnAppearing();
            }
                
			_popupCalculatorAction = popupAction;
			_dismissCalculatorAction = dismissAction;

            // One calculator instance serves every tapped row, so this edit callback is wired once
            // here.
            _calculator.OnItemEdited = OnItemEdited;
        }

        #region When Stock List item is Tapped

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The popup is shown first and the tapped item loaded into it afterwards.
			if (_popupCalculatorAction != null) _popupCalculatorAction(_calculator);

			var item = (InvoiceItemViewModel)e.Item;
			SetCalculatorItem(ref item);

			// Manually deselect item to prevent blue highlight
			((ListView)sender).SelectedItem = null;

			// Bind Next/Previous Buttons on Calculator Modal to Edit ViewModel
			var currentIndex = item.Index;
			// currentIndex is shared by both closures, so Next and Previous step from the same
			// position. Each tap replaces both handlers, and stepping stops at either end without
			// wrapping.
			_calculator.OnNextItem = () =>
			{
				if (currentIndex < ViewModel.Items.Count - 1)
				{
					currentIndex++;
					var nextItem = ViewModel.Items[currentIndex];
					SetCalculatorItem(ref nextItem);
				}
			};
			_calculator.OnPreviousItem = () =>
			{
				if (currentIndex > 0)
				{
					currentIndex--;

					var previousItem = ViewModel.Items[currentIndex];
					SetCalculatorItem(ref previousItem);
				}
			};
        }

        /// <summary>
        /// Called when Calculator has finished editing a record
        /// </summary>
        /// <param name="item">Item.</param>
        protected void OnItemEdited(InvoiceItemViewModel item, bool dismissPopup = true)
        {
            // Passing false keeps the calculator open, but totals are recomputed either way.
            if (dismissPopup )
            {
                if(_dismissCalculatorAction != null) _dismissCalculatorAction();
            }
                
			ViewModel.UpdateTotalPriceAndTotalTax();
        }

		#endregion

		#region Methods for adding Stocks

        /// <summary>
        /// Called when a stock has been selected within the Available Stock list.
        /// It will be added into ViewModel.Items and stock quantity is increased
        /// </summary>
        /// <param name="stock">Stock.</param>
		public void OnStockListItemSelected(StockResponse stock)
		{
			// The cart is made visible before the stock is added to it.
			ShowSelectedList(); // Show the Cart

			ViewModel.OnStockAdded(stock);
		}

        protected void SetCalculatorItem(ref InvoiceItemViewModel item)
        {
            _calculator.SetInvoice(ref item);
        }

		#endregion

        #region Called when user clicks on Add/Minus quantity

        public void MinusButtonClicked(object sender, EventArgs e)
		{
            // The Calling Object will pass its RowIndex in CommandParameter
            // Hence using it for looking up the required Stock in the ViewModel.Item collection
            var indexString = (sender as Button).CommandParameter;
            // A null, non-numeric or negative row index is ignored.
            if (indexString != null)
            {
				var parameterString = indexString.ToString();
				int index = -1;
				if (Int32.TryParse(parameterString, out index) && index >= 0)
				{
					ViewModel.DecreaseStockQuantityByIndex(index, null);
				}
            }
		}


		public void PlusButtonClicked(object sender, EventArgs e)
		{
			//Get details of the pressed button
			var button = (Button)sender;

			//Figure out which row it was pressed in based on the command parameter
			var indexString = button.CommandParameter;
			int index = Int32.Parse(indexString.ToString());

			ViewModel.IncreaseStockQuantityByIndex(index);
		}

		#endregion

        public void ExpandOrShrinkClicked(object sender, EventArgs e)
        {
            ExpandOrShrink();
        }

        /// <summary>
        /// Default means take the next size in the cycle Large, MediumPrevLarge, Small,
        /// MediumPrevSmall, then Large again. The up icon shows while the next step shrinks the
        /// cart.
        /// </summary>
        public void ExpandOrShrink(ViewSizes viewSizeRequest = ViewSizes.Default)
        {
            viewSizeRequest = viewSizeRequest == ViewSizes.Default ? nextViewSize : viewSizeRequest;

            // 50 is kept only for a request outside the four named sizes.
            var heightRequest = 50;

            switch (viewSizeRequest)
            {
                case ViewSizes.Small:
                    heightRequest = 5;
                    nextViewSize = ViewSizes.MediumPrevSmall;

                    ExpandButtonImage.Source = "Icons/ic_down";
                    break;
                case ViewSizes.MediumPrevSmall:
                    heightRequest = 100;
                    nextViewSize = ViewSizes.Large;

                    ExpandButtonImage.Source = "Icons/ic_down";
                    break;
                case ViewSizes.MediumPrevLarge:
                    heightRequest = 100;
                    nextViewSize = ViewSizes.Small;

                    ExpandButtonImage.Source = "Icons/ic_up";
                    break;
                case ViewSizes.Large:
                    heightRequest = 2000;
                    nextViewSize = ViewSizes.MediumPrevLarge;

                    ExpandButtonImage.Source = "Icons/ic_up";
                    break;
            }

            // StockList must be attached before the cart is resized.
            StockList.ResizeCart(heightRequest);
        }
    }
}
