/*
 * Page that puts a single "Report this issue" toolbar item above the content loaded from its XAML.
 */
using XLabs.Forms.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BraneTro.ViewModels;
using BraneTro.Forms;

namespace BraneTro.Views
{
	public partial class InvoicePDF : BaseView
	{
		public InvoicePDF ()
		{
			InitializeComponent ();

			ToolbarItem item = new ToolbarItem {
				Icon = "reportthisissue.png",
				Text = "Report this issue",
				Order = ToolbarItemOrder.Default,
				Command = new Command (obj => {

				})
			};

			ToolbarItems.Add (item);
		}
	}
}
