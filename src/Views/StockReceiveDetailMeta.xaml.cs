/*
 * An edit page for stock receive details. It fills a picker with the received items so the user
 * can pick the one whose temperature was checked, and it keeps a switch in step with the proforma
 * invoice's returned flag. The picker's first entry is a prompt, and choices map back to items
 * through a dictionary keyed by the picker's display text.
 */
using System;
using System.Collections.Generic;
using BraneTro.Forms;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public partial class StockReceiveDetailMeta : ContentPage
    {
        /// <summary>
        /// Maps each picker text to the first item that produced it, so items with identical text
        /// share one entry.
        /// </summary>
        protected Dictionary<string, InvoiceItemViewModel> pickerDictionary;
        /// <summary>
        /// Holds the last picker index that was applied (not a stock id); -1 means nothing has been
        /// applied yet.
        /// </summary>
        protected int previouslySelectedId;

        public StockReceiveDetailMeta()
        {
            InitializeComponent();

            SetKeyboardStyle();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = BindingContext as StockReceiveDetailMetaViewModel;
            if (viewModel != null)
            {
                // The picker is rebuilt from scratch each time the context changes, and the prompt
                // always sits at index 0.
                previouslySelectedId = -1;
                pickerDictionary = new Dictionary<string, InvoiceItemViewModel>();
                TemperaturePicker.Items.Clear();
                TemperaturePicker.Items.Add("Please select an item");
                foreach (var item in viewModel.StockReceiveDetail.Items)
                {
                    // A key such as "Milk (2 L)" combines description, unit and unit-of-measure
                    // name; a repeated key is not added a second time.
                    var key = $"{item.StockDesc} ({item.StockUnit} {item.StockUnitOfMeasurementName})";
                    if (!pickerDictionary.ContainsKey(key))
                    {
                        pickerDictionary.Add(key, item);
                        TemperaturePicker.Items.Add(key);
                    }

                    // If several items match the stored id, the last match sets the selection; a
                    // match whose key was a duplicate selects the first entry with that text.
                    if (viewModel.StockReceiveDetail.CheckedTemperatureStockId == item.StockSupplierId)
                    {
                        TemperaturePicker.SelectedIndex = TemperaturePicker.Items.IndexOf(key);
                    }
                }

                if (viewModel.StockReceiveDetail.ProformaInvoice != null)
                {
                    TypeSwitch.IsToggled = viewModel.StockReceiveDetail.ProformaInvoice.IsReturned;
                }

                // When no item matched the stored id, the prompt entry is selected.
                if (TemperaturePicker.SelectedIndex == -1)
                {
                    TemperaturePicker.SelectedIndex = 0;
                }
            }
        }

        protected void TemperatureStockPicked(object sender, EventArgs args)
        {
            var selectedIndex = TemperaturePicker.SelectedIndex;
            var viewModel = BindingContext as StockReceiveDetailMetaViewModel;
            // Picking the prompt clears the stored stock id to -1, but only if an earlier pick had
            // been applied; previouslySelectedId is left unchanged on this path.
            if (selectedIndex == 0 || selectedIndex == -1)
            {
                if (viewModel != null)
                {
                    if (previouslySelectedId != -1)
                    {
                        viewModel.StockReceiveDetail.CheckedTemperatureStockId = -1;
                    }
                    return;
                }
            }

            var key = TemperaturePicker.Items[selectedIndex];
            var selectedItem = pickerDictionary[key];
            if (selectedItem != null)
            {
                if (viewModel != null)
                {
                    viewModel.StockReceiveDetail.CheckedTemperatureStockId = selectedItem.StockSupplierId;
                }
            }

            // For example, picking the third entry stores that item's StockSupplierId and records
            // 2 here.
            previouslySelectedId = selectedIndex;
        }

        private void SetKeyboardStyle()
        {
            // Device.OnPlatform runs the first action on iOS and the second on Android, so the
            // discount field gets a numeric keyboard on iOS and a URL keyboard on Android.
            Device.OnPlatform(() =>
            {
                DiscountEntry.Keyboard = Keyboard.Numeric;
            }, () =>
            {
                DiscountEntry.Keyboard = Keyboard.Url;
            });
        }

        public void TypeSwitchToggled(object sender, ToggledEventArgs e)
        {
            var viewModel = BindingContext as StockReceiveDetailMetaViewModel;
            // The returned flag is copied from the switch before the invoice type is updated.
            if (viewModel.StockReceiveDetail != null && viewModel.StockReceiveDetail.ProformaInvoice != null)
            {
                viewModel.StockReceiveDetail.ProformaInvoice.IsReturned = TypeSwitch.IsToggled;
            }
            // The invoice type is updated even when there is no proforma invoice to copy the flag
            // into.
            viewModel.StockReceiveDetail.UpdateInvoiceType();
        }
    }
}
