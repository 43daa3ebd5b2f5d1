/*
 * Collects recipient addresses and a message, checks the addresses, and passes them to the bound
 * view model to send. The view model comes from the binding context, which receives the page's
 * busy-indicator callback. Appearing loads the view model's contacts into a tappable suggestion
 * list that appends addresses to the entry, and disappearing clears all inputs.
 */
using System;
using System.Collections.Generic;
using BraneTro.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using System.Collections.ObjectModel;

namespace BraneTro.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StockOrderSend : ContentPage
	{
		public StockOrderSend()
		{
			InitializeComponent();

			ToolbarItems.Add(new ToolbarItem()
			{
				Icon = "send.png",
				Text = "Send",
				Order = ToolbarItemOrder.Primary,
				Command = new Command((object obj) =>
				{
					var emailText = ContactEntry.Text;
					// Stops here on empty or whitespace-only input; input made only of separators,
					// such as ";", passes this check and is caught by the count check below.
					if (string.IsNullOrWhiteSpace(emailText))
					{
						Toaster.Toast("Please select or enter an email address", ToastType.Warning);
						return;
					}
					var emails = emailText.Split(';');
					List<string> emailList = new List<string>();
					Regex regex = new Regex(@"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$", RegexOptions.IgnoreCase);
					foreach (string e in emails)
					{
						var newEmail = e.Trim();
						if (newEmail.Length > 0)
						{
							// A single invalid address cancels the whole send rather than dropping
							// that address.
							if (!regex.IsMatch(newEmail))
							{
								Toaster.Toast("Email address is invalid", ToastType.Error);
								return;
							}
							emailList.Add(newEmail);
						}
					}
					if (emailList.Count == 0)
					{
						Toaster.Toast("Email address is invalid", ToastType.Error);
						return;
					}
					string joinedEmails = string.Join(";", emailList);

					ViewModel.SendEmail(joinedEmails, MessageEditor.Text);
				})
			});
		}

		public StockOrderSendViewModel ViewModel
		{
			// Null when the binding context is missing or of another type.
			get { return BindingContext as StockOrderSendViewModel; }
		}

		public void ShowIndicator(bool value)
		{
			PopupController.ShowIndicator(value);
		}

		void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// Turning the placeholder transparent hides it once the editor holds text.
			MessagePlaceholder.TextColor = (string.IsNullOrWhiteSpace(MessageEditor.Text)) ? Color.Gray : Color.Transparent;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (ViewModel != null)
			{
				ViewModel.ShowIndicator = ShowIndicator;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The load is not awaited.
			AsyncLoadWrapper();
		}

		private async Task AsyncLoadWrapper()
		{
			var contacts = await ViewModel.GetContacts();
			// An empty result leaves any earlier contact list in place.
			if (contacts.Count > 0)
			{
				ViewModel.Contacts = new ObservableCollection<SupplierContactResponse>(contacts);
				SuggestedEmailList.ItemsSource = ViewModel.Contacts;
			}
		}

		protected override void OnDisappearing()
		{
			SuggestedEmailList.ItemsSource = null;
			MessageEditor.Text = "";
			ContactEntry.Text = "";
		}

		void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
		{
			var email = (e.Item as SupplierContactResponse);
			// Adds a separator only when the entry already holds text, matching the split in the
			// send command.
			if (!string.IsNullOrWhiteSpace(ContactEntry.Text))
			{
				ContactEntry.Text += ";";
			}
			ContactEntry.Text += email.Email;
		}

		void EditorFocused(object sender, Xamarin.Forms.FocusEventArgs e) { }

		void EditorUnfocused(object sender, Xamarin.Forms.FocusEventArgs e) { }
	}
}
