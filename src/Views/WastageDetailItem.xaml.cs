using System;
using BraneTro.Models.Response;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WastageDetailItem
    {
        public WastageDetailItem()
        {
            InitializeComponent();
            BindingContext = new WastageItemResponse
            {
                RecordDate = DateTime.Now,
                Description = "A new item with a long name",
                Quantity = 33.0,
                Cost = 55
            };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var context = BindingContext as WastageItemResponse;
            // Both controls start hidden in XAML and each context shows one and hides the other,
            // so a recycled cell never keeps what the previous row made visible.
            if (context == null || string.IsNullOrWhiteSpace(context.Reason))
            {
                AddReasonButton.IsVisible = true;
                Reason.IsVisible = false;
            }
            else
            {
                AddReasonButton.IsVisible = false;
                Reason.IsVisible = true;
            }
        }

        protected void OnAddReason(object sender, EventArgs args)
        {
            // The editor shares grid column 2 with the button. Hiding the button first stops both
            // controls being visible in that cell.
            AddReasonButton.IsVisible = false;
            Reason.IsVisible = true;
            Reason.Focus();
        }
    }
}
