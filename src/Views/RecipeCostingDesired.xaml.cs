/*
 * Grid view code-behind that loads its XAML layout and hands binding-context changes to the base
 * class.
 */
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views
{
    public partial class RecipeCostingDesired: Grid
    {
        public RecipeCostingDesired()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
    }
}
