/*
 * A list row that shows one stock receive entry. It sets the type, date, supplier, total and
 * status labels from a StockReceiveResponse, and it colours the labels according to the receiving
 * order type.
 */
using System;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using BraneTro.Service;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public partial class StockReceiveItem : ViewCell
    {
        public StockReceiveItem()
        {
            InitializeComponent();
            // Setting BindingContext here runs OnBindingContextChanged straight away, so the
            // labels show these fixed values until another context is assigned.
            BindingContext = new StockReceiveResponse()
            {
                ReceivingOrderType = StockReceiveType.PDF_INVOICE,
                StockOrderDate = DateTime.Now,
                SupplierName = "Long supplier name",
                Status = StockReceiveStatus.WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED,
                StockOrderTotal = 20000.56
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var item = BindingContext as StockReceiveResponse;
            if (item != null)
            {
                OrderType.Text = item.Type;
                DateLabel.Text = item.StockOrderDate.ToString("dd/MM/yy");
                SupplierLabel.Text = item.SupplierName;
                PriceLabel.Text = item.StockOrderTotal.ToString("C");
                StatusLabel.Text = item.Status.ToString();

                // Normal orders get dark grey labels with a red price, because the price colour is
                // set after SetLabelColor; the other listed types get black labels.
                switch (item.ReceivingOrderType)
                {
                    case StockReceiveType.NORMAL_ORDER:
                    {
                        SetLabelColor(Color.FromHex("444"));
                        PriceLabel.TextColor = Color.FromHex("ec1c24");
                        break;
                    }
                    case StockReceiveType.INCOMPLETE_INVOICE:
                    {
                        SetLabelColor(Color.Black);
                        break;
                    }
                    case StockReceiveType.ORDER_RECEIVED:
                    {
                        SetLabelColor(Color.Black);
                        break;
                    }
                    case StockReceiveType.UNKNOWN:
                    {
                        SetLabelColor(Color.Black);
                        break;
                    }
                }

                // This check catches every type outside normal orders and incomplete invoices,
                // including types the switch does not list, such as PDF_INVOICE, and sets their
                // labels to black.
                if (item.ReceivingOrderType != StockReceiveType.NORMAL_ORDER
                    && item.ReceivingOrderType != StockReceiveType.INCOMPLETE_INVOICE)
                {
                    SetLabelColor(Color.Black);
                }
            }
        }

        /// <summary>
        /// Only direct children of Layout whose exact type is Label are recoloured; nested labels
        /// and Label subclasses are skipped.
        /// </summary>
        protected void SetLabelColor(Color color)
        {
            foreach (var view in Layout.Children)
            {
                if (view.GetType() == typeof(Label))
                {
                    (view as Label).TextColor = color;
                }
            }
        }
    }
}
