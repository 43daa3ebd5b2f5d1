/*
 * A NavigationPage that keeps the page it was built with as RootPage and gives every instance a
 * fixed tint and bar text color.
 */
using Xamarin.Forms;

namespace BraneTro.Forms
{
    public class LORRIRIANavigationPage : NavigationPage
    {
        protected Page _rootPage;
        public Page RootPage
        {
            get { return _rootPage; }
        }

        public LORRIRIANavigationPage(Page root) : base(root)
        {
            _rootPage = root;
            //Set styles for all LORRIRIANavigationPages
            Tint = Color.BlueViolet;
            BarTextColor = Color.Lime;
        }
    }
}
