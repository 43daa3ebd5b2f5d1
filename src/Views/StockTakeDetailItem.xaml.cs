/*
 * Fills a stock-take detail list cell from its StockTakeDetailItemViewModel. Each time the binding
 * context changes, it sets the row background colour and the description and packaging labels.
 */
using BraneTro.Forms;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockTakeDetailItem : LORRIRIAViewCell
    {
        public StockTakeDetailItem()
        {
            ShowSelectionHighlight = false;
#pragma warning disable CS0612 // Type or member is obsolete
            
            InitializeComponent();

#pragma warning restore CS0612 // Type or member is obsolete

            
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var model = BindingContext as BraneTro.ViewModels.StockTakeDetailItemViewModel;
            // A context of any other type, or a null one, returns early and leaves the cell's
            // views as they were.
            if (model == null)
                return;




            
            TheLayout.BackgroundColor = model.RowColor;
            StockDesc.Text = model.StockDesc;
            PackagingLabel.Text = model.Packaging;

        }

    }
}
