/*
 * Shows a popup for editing a pending stock item's unit of measurement, packaging and category,
 * then saves it through a repository. The full constructor stores the dismiss callback, the item
 * as binding context, the pending id and the parent view model before the UI is built. Init fills
 * three pickers from the parent's lists and preselects the item's current values. Save writes the
 * picker choices back onto the item, sends it with the pending id and dismisses; Close only
 * dismisses.
 */
using BraneTro.ViewModels;
using System.Linq;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditNewStockItemPopup : ContentView
    {
        private UnallocatedItemsViewModel ParentVM;
        System.Action Dismiss;
        private int StockPendingId;

        /// <summary>
        /// Reads BindingContext on each access and is null when it is not a StockSupplierWrapper.
        /// </summary>
        private StockSupplierWrapper Item { get { return BindingContext as StockSupplierWrapper; } }

        /// <summary>
        /// Leaves ParentVM unset and skips Init, so the pickers stay empty.
        /// </summary>
        public EditNewStockItemPopup()
        {
            InitializeComponent();
        }


        public EditNewStockItemPopup(StockSupplierWrapper item, int stockPendingId, UnallocatedItemsViewModel parentVm, System.Action dismiss)
        {
            Dismiss = dismiss;
            BindingContext = item;
            this.StockPendingId = stockPendingId;
            this.ParentVM = parentVm;
            InitializeComponent();
            // Must follow InitializeComponent, which creates the pickers Init fills.
            Init();
        }

        private void Init()
        {
            this.measurementPicker.ItemsSource = this.ParentVM.Measurements;
            this.measurementPicker.SelectedItem = this.ParentVM.Measurements.Where(x => x.Id == this.Item.unitOfMeasurementId).FirstOrDefault();
            this.packagingPicker.ItemsSource = this.ParentVM.Packs;
            // Packaging is matched by name. An unknown name such as "crate" is added to the
            // parent's shared Packs list, so later popups of the same parent offer it too.
            var fd = this.ParentVM.Packs.Where(x => x.Name == this.Item.supplierUnitMeasurement).FirstOrDefault();
            if (fd == null)
            {
                fd = new MeasurementResponse()
                {
                    Name = this.Item.supplierUnitMeasurement
                };
                this.ParentVM.Packs.Add(fd);
            }
            this.packagingPicker.SelectedItem = fd;
            this.CategoryPicker.ItemsSource = this.ParentVM.Categories;
            // With no matching category, the picker is left unselected.
            var category = this.ParentVM.Categories.FirstOrDefault(x => x.StockCategoryId == this.Item.stockCategoryId);
            this.CategoryPicker.SelectedItem = category;
        }
        async void Save_Clicked(object sender, System.EventArgs e)
        {
            var measurement = this.measurementPicker.SelectedItem as MeasurementResponse;
            var cat = this.CategoryPicker.SelectedItem as StockCategoryResponse;
            var pack = this.packagingPicker.SelectedItem as MeasurementResponse;
            // Item is the caller's wrapper, so these writes change it directly before it is sent. A
            // unit or category left unselected keeps the item's own.
            Item.unitOfMeasurementId = measurement?.Id ?? Item.unitOfMeasurementId;
            Item.stockCategoryId = cat?.StockCategoryId ?? Item.stockCategoryId;
            Item.supplierUnitMeasurement = pack.Name;
            Toaster.Log(Item);
            await StockPendingRepository.EditTheNewStockItem(Item, StockPendingId);
            // Dismisses only after the save completes.
            Dismiss();
        }

        void Close_Clicked(object sender, System.EventArgs e)
        {
            // Dismisses without writing any picker choice to the item.
            Dismiss();
        }
    }
}
