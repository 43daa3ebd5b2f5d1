/*
 * Code-behind for a page that shows the line items of a stock receipt (a proforma invoice) and
 * lets the user edit them one at a time in a popup calculator. The page reads its view model from
 * BindingContext and wires it to toolbar commands that open other pages or save. Each time the
 * page appears it requests a PDF link and then rebuilds one toolbar button from the result. A
 * tapped row loads into the shared calculator, which can step forward and backward through the
 * list. After each edit the page asks the view model to recompute the total price and tax.
 */
using System;
using System.Linq;

using BraneTro.ViewModels;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BraneTro.Service;
using System.Collections.Generic;
using Routing = BraneTro.Service.Routing;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockReceiveDetail : BaseView
    {
        protected bool _totalBarExpanded = false;
        /// <summary>
        /// A single calculator instance is reused for every tapped item, so its callbacks are
        /// reassigned on each tap.
        /// </summary>
        BraneTro.Views.Components.StockReceiveCalculator _calculator = new BraneTro.Views.Components.StockReceiveCalculator();
        public enum Visibilty
        {
            yes,
            no,
            maybe
        }
        /// <summary>
        /// Yields null when BindingContext is missing or of another type; OnAppearing checks for
        /// this before using it.
        /// </summary>
        public StockReceiveDetailViewModel ViewModel
        {
            get
            {
                return BindingContext as StockReceiveDetailViewModel;
            }
        }

        public StockReceiveDetail()
        {
            // Set before any tap can show the calculator, so every edit reaches OnItemEdited.
            _calculator.OnItemEdited = OnItemEdited;

            InitializeComponent();

            this.ToolbarItems.Add(new ToolbarItem
            {
                Icon = "details.png",
                Text = "Details",
                Order = ToolbarItemOrder.Primary,
                Command = new Command((obj) =>
            {
                Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockReceiveDetailMetaViewModel),
                    (vm, page) =>
                    {
                        var stockReceiveMetaViewModel = vm as StockReceiveDetailMetaViewModel;
                        stockReceiveMetaViewModel.Init(this.ViewModel);
                    }) as StockReceiveDetailMeta);
            })
            });

            this.ToolbarItems.Add(new ToolbarItem
            {
                Icon = "add.png",
                Text = "Add",
                Order = ToolbarItemOrder.Primary,
                Command = new Command((obj) =>
            {
                Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(StockListViewModel),
                    (vm, page) =>
                    {
                        (page as StockList).InitReceiveOrder(this.ViewModel.ProformaInvoice, this.ViewModel);
                    }) as StockList);
            })
            });

            this.ToolbarItems.Add(new ToolbarItem
            {
                Icon = "save.png",
                Text = "Save",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async (obj) =>
            {
                // The Save callback's message is handed to ShowTotalBar.
                await this.ViewModel.Save((message) =>
                {
                    ShowTotalBar(message);
                });
            })
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.ViewModel != null)
            {
                // For example, supplier "Supplier X" and invoice 1042 give the title "Supplier X -
                // Invoice #1042".
                Title = string.Format("{0} - Invoice #{1}", this.ViewModel.ProformaInvoice.SupplierName, this.ViewModel.ProformaInvoice.InvoiceNumber);

                // Lets the view model toggle the busy indicator through the popup controller.
                this.ViewModel.ShowIndicator = ShowIndicator;

                //Get the supplier invoice PDF link
                this.ViewModel.GetPDFLink((pdfLink) =>
                {
                    UpdateToolbar(pdfLink);
                });
            }
        }

        /// <summary>
        /// Rebuilds the first toolbar button each time a PDF link arrives: items present give
        /// "Report this issue" (which carries the link), and no items give "Request Data Entry".
        /// </summary>
        private void UpdateToolbar(string pdfLink)
        {
            //Add report issue button
            try
            {
                // Removes any button left from an earlier appearance so repeated OnAppearing calls
                // do not stack duplicates.
                var reportIssue = this.ToolbarItems.FirstOrDefault(x => x.Text == "Report this issue" || x.Text == "Request Data Entry");

                if (reportIssue != null)
                {
                    this.ToolbarItems.Remove(reportIssue);
                }
            }
            catch (Exception ex)
            {
                Toaster.Log("Report issue button error." + ex);
            }

            if (this.ViewModel.Items != null && this.ViewModel.Items.Count > 0)
            {
                // Inserting at position 0 places this button ahead of Details, Add and Save.
                this.ToolbarItems.Insert(0, new ToolbarItem
                {
                    Icon = "reportthisissue.png",
                    Text = "Report this issue",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command((obj) =>
                    {
                        Routing.NavPage.PushAsync(ViewFactory.CreatePage(typeof(ReportErrorViewModel),
                            (vm, page) =>
                            {
                                var reportErrorViewModel = vm as ReportErrorViewModel;
                                reportErrorViewModel.Init(this.ViewModel.ProformaInvoice, this.ViewModel.StockOrder.StockOrderId, pdfLink);
                            }) as ReportError);
                    })
                });
            }
            else
            {
                this.ToolbarItems.Insert(0, new ToolbarItem
                {
                    Icon = "requestdata.png",
                    Text = "Request Data Entry",
                    Order = ToolbarItemOrder.Primary,
                    Command = new Command(async () =>
                    {
                        await this.ViewModel.RequestDataEntry();
                    })
                });
            }
        }

        /// <summary>
        /// Forces the total bar open and highlights the invoice number label and entry in
        /// orange-red with a dark-red placeholder.
        /// </summary>
        private void ShowTotalBar(string message)
        {
            TotalBar.IsVisible = true;
            ToggleTotalBarButton.Text = "▲";

            InvoicNumberLabel.FontAttributes = FontAttributes.Bold;
            InvoicNumberLabel.BackgroundColor = Color.OrangeRed;
            InvoicNumberEntry.BackgroundColor = Color.OrangeRed;
            InvoicNumberEntry.Placeholder = "....";
            InvoicNumberEntry.PlaceholderColor = Color.DarkRed;
        }

        public void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (_totalBarExpanded)
            {
                ToggleTotalBar();
            }

            var val = e.Item as InvoiceItemViewModel;
            SetCalculatorItem(ref val);

            // Pops up the calculator, already loaded with the tapped item.
            PopupController.ShowPopup(_calculator);

            // The list position is captured by both closures below, so stepping moves from
            // wherever the previous step left off.
            int index = this.ViewModel.Items.IndexOf(val);

            // Stops at the last item: with 5 items and index 4, Next leaves index at 4 and reloads
            // that same item.
            _calculator.OnNextItem = () =>
            {
                if (index < this.ViewModel.Items.Count - 1)
                {
                    index++;
                }

                // If the tapped item was not in Items, IndexOf gives -1; Next then moves to 0 and
                // loads the first item, while Previous keeps -1 and ElementAtOrDefault returns
                // null, so nothing loads.
                if (this.ViewModel.Items.ElementAtOrDefault(index) != null)
                {
                    var nextValue = this.ViewModel.Items.ElementAt(index);
                    SetCalculatorItem(ref nextValue);
                }
            };

            // Stops at the first item, mirroring the bound on OnNextItem.
            _calculator.OnPreviousItem = () =>
            {
                if (index > 0)
                {
                    index--;
                }

                if (this.ViewModel.Items.ElementAtOrDefault(index) != null)
                {
                    var nextValue = this.ViewModel.Items.ElementAt(index);
                    SetCalculatorItem(ref nextValue);
                }
            };

            // Clears the list's selection highlight once the tap has been handled.
            InvoiceItemList.SelectedItem = null;
        }

        protected void SetCalculatorItem(ref InvoiceItemViewModel invoice)
        {
            _calculator.SetInvoice(ref invoice);
        }

        /// <summary>
        /// Called by the calculator after an edit; passing dismissPopup as false keeps the popup
        /// open while totals still refresh.
        /// </summary>
        protected void OnItemEdited(InvoiceItemViewModel item, bool dismissPopup = true)
        {
            if (dismissPopup)
            {
                PopupController.HidePopup(_calculator);
            }

            this.ViewModel.UpdateTotalPriceAndTotalTax();
        }

        /// <summary>
        /// Parameters are optional so the method works as a XAML event handler and as a direct
        /// call; the arrow shows ▲ when the bar is open and ▼ when it is closed.
        /// </summary>
        protected void ToggleTotalBar(object sender = null, EventArgs e = null)
        {
            var show = !TotalBar.IsVisible;
            TotalBar.IsVisible = show;
            ToggleTotalBarButton.Text = TotalBar.IsVisible ? "▲" : "▼";
        }

        public void ShowIndicator(bool value)
        {
            PopupController.ShowIndicator(value);
        }
    }
}
