/*
 * A list row for a stock order that fills its labels in code from a StockOrderItemViewModel each
 * time the row's binding context changes. Offline orders get a highlighted background; other rows
 * alternate colours by their index.
 */
using System;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using static BraneTro.Service.Routing;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public partial class StockOrderItemTemplate : ViewCell
    {
        public static Color GetRowColor(int index)
        {
            return index % 2 == 0 ? Color.FromHex("fff") : Color.FromHex("f1f1f1");
        }

        public StockOrderItemTemplate()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = BindingContext as StockOrderItemViewModel;
            if (item == null)
            {
                return;
            }

            // The status text "OFFLINE_ORDER" takes priority over the alternating colour, so
            // offline rows stand out whatever their position.
            TheLayout.BackgroundColor = item.Status == "OFFLINE_ORDER" ? Color.DarkMagenta : GetRowColor(item.Index);
            // The "C" format uses the current culture's currency, and the date is
            // day/month/two-digit year.
            TotalLabel.Text = item.StockOrderTotal.ToString("C");
            DateLabel.Text = item.StockOrderDate.ToString("dd/MM/yy");
            NameLabel.Text = item.TrimmedSupName;
            StatusLabel.Text = item.Status;
        }
    }
}
