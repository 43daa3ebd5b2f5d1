/*
 * A list row for a stock order line that shows either the saved note or an add-note button,
 * depending on whether the bound view model already has notes.
 */
using System;
using BraneTro.Models.Response;
using BraneTro.ViewModels;
using BraneTro.Service;
using Xamarin.Forms;
using BraneTro.Forms;
using static BraneTro.Service.Routing;

namespace BraneTro.Views
{
    public partial class StockOrderDetailItem : ViewCell
    {
        /// <summary>
        /// Alternates row backgrounds by index parity: even indexes get white, odd ones get light
        /// grey (for example, index 3 gives "f1f1f1").
        /// </summary>
        public static Color GetRowColor(int index)
        {
            return index % 2 == 0 ? Color.FromHex("fff") : Color.FromHex("f1f1f1");
        }

        public StockOrderDetailItem()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var item = BindingContext as StockOrderDetailItemViewModel;
            if (item == null)
            {
                return;
            }

            // Only one of the two controls is switched on here; a blank or whitespace-only note
            // counts as no note, so the add button is offered instead.
            if (String.IsNullOrWhiteSpace(item.Notes))
                AddNoteButton.IsVisible = true;
            else
                Notes.IsVisible = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Swapping the button for the notes field and focusing it lets the user start typing a
        /// note right away.
        /// </summary>
        protected void OnAddNote(object sender, EventArgs args)
        {
            AddNoteButton.IsVisible = false;
            Notes.IsVisible = true;
            Notes.Focus();
        }
    }
}
