/*
 * Code-behind for a StackLayout view that only loads its XAML layout.
 */
using BraneTro.ViewModels;
using XLabs.Ioc;

namespace BraneTro.Views
{
    public partial class RecipeCostingDefault: Xamarin.Forms.StackLayout
    {
        public RecipeCostingDefault()
        {
            InitializeComponent();
        }
    }
}
