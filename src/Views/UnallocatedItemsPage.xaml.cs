/*
 * Shows the pending stock items that must each be handled before an invoice can be received. The
 * Finished toolbar button keeps the user on the page while any item remains; otherwise it pops the
 * page and resumes the previous view model. Static members act on the page stored in Current by
 * OnAppearing, so a page must have appeared before ShowLoadingIndicator or ProcessAction is
 * called. ProcessAction turns an action string into a popup, a Yes/No confirmation followed by a
 * view-model call, or an alert.
 */
using BraneTro.ViewModels;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using BraneTro.Models.Request;

namespace BraneTro.Views
{    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UnallocatedItemsPage : ContentPage
    {
        /// <summary>
        /// Holds the page that appeared most recently; the static members read it, so they always
        /// act on that page.
        /// </summary>
        static UnallocatedItemsPage Current;

        #region Constants
        /// <summary>
        /// ProcessAction compares its action argument with these strings; Select has no case there,
        /// so passing it does nothing.
        /// </summary>
        public const string Select = "Please select an action";
        public const string Link = "Link";
        public const string Add = "Add";
        public const string Edit = "Edit";
        public const string Delete = "Delete";
        public const string Allocate = "Allocate";
        public const string CannotLink = "Can't Link";
        public const string CannotAdd = "Can't Add";
        public const string CannotEdit = "Can't Edit";
        public const string CannotAllocate = "Can't Allocate";
        public const string ExistsError = "This item exists in the coporate database. \n Please contact your administrator to add/allocate to your database.";
        #endregion

        UnallocatedItemsViewModel ViewModel
        {
            // Returns null if the binding context is not an UnallocatedItemsViewModel; the
            // constructor sets one.
            get { return BindingContext as UnallocatedItemsViewModel; }
        }

        public UnallocatedItemsPage()
        {
            BindingContext = new UnallocatedItemsViewModel();
            ToolbarItems.Add(new ToolbarItem
            {
                Icon = "finished.png",
                Text = "Finished",
                Command = new Command(async (obj) =>
                {
                    // Any remaining item blocks finishing: with one or more left, a warning toast
                    // shows and the page stays open.
                    if(ViewModel.Items.Count > 0)
                    {
                        Toaster.Toast("You need to process all new stock items before receiving the invoice.", ToastType.Warning);
                    }       
                    else
                    {
                        // The page is popped before Resume runs, so the previous view model
                        // resumes once its page is back on top.
                        await Navigation.PopAsync();  
                        ViewModel.PreviousVM.Resume();
                    }         
                })
            });
            
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Current = this;
        }

        /// <summary>
        /// Clearing SelectedItem removes the row highlight; the tapped item then handles the tap
        /// through Selected.
        /// </summary>
        private void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            (sender as ListView).SelectedItem = null;
            (e.Item as PendingStockItem).Selected();
        }

        public static void ShowLoadingIndicator(bool shouldShow)
        {
            // Current is null until a page has appeared, so calling this earlier throws.
            Current.PopupControlller.ShowIndicator(shouldShow);
        }

        public static async void ProcessAction(PendingStockItem item, string action)
        {            
            switch(action)
            {
                // The Link and Edit popups get a callback that hides the popup and then reloads
                // the list through Refresh.
                case Link:
                StockListPopup stockListPopup = new StockListPopup(new StockListPopupViewModel
                {
                    SupplierId = Current.ViewModel.SupplierId,
                    SupplierName = Current.ViewModel.SupplierName,
                    PendingStockId = item.stockPendingId,
                    PendingDescription = item.stockDesc
                }, Current.ViewModel, async () =>
                {
                    Current.PopupControlller.HidePopup(null);
                    await Current.ViewModel.Refresh();
                });
                Current.PopupControlller.ShowPopup(stockListPopup, new Rectangle(0.5, 0.5, 0.95, 0.95));
                break;

                case Add:
                // Add and Delete call the view model only when the user answers Yes; No leaves the
                // item untouched.
                bool add = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to add this new stock item to your database?", "Add Stock Item", "Yes", "No");

                if (add)
                {
                    await Current.ViewModel.AddStockItem(item);
                }
                break;

                case Edit:
                EditNewStockItemPopup popup = new EditNewStockItemPopup(new StockSupplierWrapper(item), item.stockPendingId, Current.ViewModel, async () =>
                {
                    Current.PopupControlller.HidePopup(null);
                    await Current.ViewModel.Refresh();
                });
                Current.PopupControlller.ShowPopup(popup, new Rectangle(0.5, 0.5, 0.95, 0.95));
                break;

                case Delete:
                bool del = await UserDialogs.Instance.ConfirmAsync("Are you sure you want to delete this new stock item? \n If you delete this wihout linking to an existing stock item, this stock item will only be used one-time only.", "Delete Stock Item", "Yes", "No");

                if (del)
                {
                    await Current.ViewModel.DeleteStockItem(item);
                }
                break;

                case Allocate:
                // Only this item's stockSupplierId goes in the list, with isDeallocate false; the
                // callback hides the popup without calling Refresh.
                var allocateStock = new AllocateStockToOutletPopup(new AllocateStocksToOutletsWrapper
                {
                    supplierId = Current.ViewModel.SupplierId,
                    isDeallocate = false,
                    stockSupplierIds = new List<int> { item.stockSupplierId}
                }, () =>
                {
                    Current.PopupControlller.HidePopup(null);
                });
                Current.PopupControlller.ShowPopup(allocateStock);
                break;

                // Every Can't action shows the same ExistsError text, titled with the action
                // itself, for example "Can't Add".
                case CannotAdd:
                case CannotEdit:
                case CannotLink:
                case CannotAllocate:
                    UserDialogs.Instance.Alert(ExistsError, action, "Okay");
                break;
            }
        }
    }
}
