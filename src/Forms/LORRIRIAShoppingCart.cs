using System.Linq;
using Xamarin.Forms;

namespace BraneTro.Forms
{
    /// <summary>
    /// The base of the cart views, whose XAML holds one Grid with the list of chosen items.
    /// </summary>
    public class LORRIRIAShoppingCart : ContentView
    {
        private ListView SelectedList
        {
            get { return (Content as Grid)?.Children.OfType<ListView>().FirstOrDefault(); }
        }

        /// <summary>
        /// Opens the list for a cart that already holds items when it is built.
        /// </summary>
        public void ShowListOnAppearing()
        {
            ShowSelectedList();
        }

        public void ShowSelectedList()
        {
            if (SelectedList != null)
                SelectedList.IsVisible = true;
        }

        public void CollapseSelectedList()
        {
            if (SelectedList != null)
                SelectedList.IsVisible = false;
        }
    }
}
