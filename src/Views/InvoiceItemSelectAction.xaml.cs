/*
 * A layout that binds to itself and passes each button command's parameter, as a required action,
 * to the Selected callback when one is set.
 */
using System;
using System.Windows.Input;
using BraneTro.ViewModels;
using Xamarin.Forms;

namespace BraneTro.Views
{
	public partial class InvoiceItemSelectAction : StackLayout
	{
		public ICommand ButtonClickCommand { get; private set; }
		public Action<StockReceiveItemRequiredAction> Selected;

		public InvoiceItemSelectAction()
		{
			ButtonClickCommand = new Command((parameter) =>
			{
				if (Selected != null)
				{
					Selected((StockReceiveItemRequiredAction)parameter);
				}
			});

			InitializeComponent();
			// Binding to itself lets the XAML reach ButtonClickCommand.
			BindingContext = this;
		}
	}
}
