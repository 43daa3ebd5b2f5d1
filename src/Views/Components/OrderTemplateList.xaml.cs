/*
 * Shows a list of order templates and reports the chosen template through a callback. Each
 * constructor builds the XAML, sets the row height for the device idiom and uses a new view model
 * as the binding context. Templates load once the control gets a parent, and any failure while
 * loading is caught there. Rows get alternating backgrounds as their cells appear. On Android,
 * Handle_Tapped and ClearSelection also colour the tapped row by hand, keeping the previous row
 * and its colour so they can be restored.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BraneTro.Models.Response;
using BraneTro.ViewModels.Components;
using Xamarin.Forms;

namespace BraneTro.Views.Components
{
    public partial class OrderTemplateList : StackLayout
	{
        /// <summary>
        /// Created in each constructor and used as the binding context; OnParentSet asks it to load
        /// the templates.
        /// </summary>
        protected OrderTemplateListViewModel _viewModel;
        /// <summary>
        /// Is null after the parameterless constructor unless the ItemChanged property is set.
        /// </summary>
        protected Action<OrderTemplateResponse>_itemChanged;

        /// <summary>
        /// Flips on every cell Appearing event, so the shading follows the order in which cells
        /// appear rather than the item's index.
        /// </summary>
        bool isRowEven;

        /// <summary>
        /// The row Handle_Tapped last painted orange, with its earlier colour in LastColor; the
        /// next tap or ClearSelection restores that colour.
        /// </summary>
        ViewCell LastSelected;
        Color LastColor;

        public Action<OrderTemplateResponse> ItemChanged
        {
            get => _itemChanged;
            set => _itemChanged = value;
        }

        #region Constructor

        /// <summary>
        /// XAML initializing
        /// </summary>
        /// <param name="itemChanged"></param>
        public OrderTemplateList(Action<OrderTemplateResponse> itemChanged)
        {
            InitializeComponent();

            // Must follow InitializeComponent, because it sets the height on the list the XAML
            // creates.
            SetRowHeight();

            _viewModel = new OrderTemplateListViewModel();

            _itemChanged = itemChanged;
            BindingContext = _viewModel;
        }

        /// <inheritdoc />
        /// <summary>
        /// Order Template List Package
        /// </summary>
        public OrderTemplateList()
        {
            InitializeComponent();
            SetRowHeight();
            _viewModel = new OrderTemplateListViewModel();

            BindingContext = _viewModel;
        }


        [SuppressMessage("ReSharper", "VirtualMemberCallInConstructor")]
        protected override async void OnParentSet()
        {
            try
            {
                base.OnParentSet();
                // Awaited after the base call; an exception from loading is caught and the list
                // keeps its current items.
                await _viewModel.GetTemplates();
            }
            catch (Exception)
            {

            }
        }

        #endregion Constructor

        #region Actions

        /// <summary>
        /// Selected template changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
          // Casts the new selection and passes it on; the callback gets null when the selection is
          // cleared, as ClearSelection does.
          _itemChanged((OrderTemplateResponse)e.SelectedItem);
        }

        /// <summary>
        /// Clear the selection from list
        /// </summary>
        public void ClearSelection()
        {
            TheTemplateList.SelectedItem = null;
            // Only Android has the manual highlight, so only there is the tapped row's colour put
            // back.
            if ((Device.RuntimePlatform) == "Android")
            {
                if (LastSelected != null)
                {
                    LastSelected.View.BackgroundColor = LastColor;
                }
            }
        }

        #endregion Actions


        void SetRowHeight()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    Toaster.Log("phone", "SetRowHeight");
                    // Phone rows are 20 high; any other idiom, such as a tablet, gets 40.
                    TheTemplateList.RowHeight = 20;
                    break;
                default:
                    Toaster.Log("table","SetRowHeight");
                    TheTemplateList.RowHeight = 40;
                    break;
            }
        }

        void Handle_Appearing(object sender, System.EventArgs e)
        {
            // isRowEven starts false, so the first cell to appear is white, the second #F6F6F6 and
            // the third white again.
            if(isRowEven) // even
            {
                ViewCell vc = (ViewCell)sender;
                if (vc.View != null)
                {
                    vc.View.BackgroundColor = Color.FromHex("#F6F6F6");
                }
            }
            else
            {
                ViewCell vc = (ViewCell)sender;
                if (vc.View != null)
                {
                    vc.View.BackgroundColor = Color.White;
                }
            }
            isRowEven = !isRowEven;
        }

        void Handle_Tapped(object sender, System.EventArgs e)
        {
            if ((Device.RuntimePlatform) == "Android")
            {
                // change color
                var selected = sender as ViewCell;
                if (LastSelected != null)
                {
                    LastSelected.View.BackgroundColor = LastColor;
                }
                // Saves the row's alternating shade before it turns orange, so the next tap or
                // ClearSelection can put it back.
                LastColor = selected.View.BackgroundColor;
                LastSelected = selected;
                selected.View.BackgroundColor = Color.Orange;
            }
        }
    }
}
