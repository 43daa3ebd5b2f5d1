/*
 * Lets the user send a message to an advertisement's supplier. The constructor that takes an
 * advertisement shows the supplier's company name and adds a Send toolbar button. Send reads the
 * subject and message, loads the stored user profile and full name, serializes a contact request
 * and posts it as JSON; the outcome is only logged. Focusing the editor collapses the first two
 * grid rows and shrinks the third row to 200 so the editor has room, and unfocusing restores 50,
 * 50 and 300.
 */
using System;
using Xamarin.Forms;
using System.Linq;
using BraneTro.Service;
using Newtonsoft.Json;
using System.Net.Http;
namespace BraneTro
{
	public partial class AdvertiserContact : ContentPage
	{
		private Advertisement Advertisement;
		/// <summary>
		/// Adds no toolbar button, so a page built this way has no Send action.
		/// </summary>
		public AdvertiserContact()
		{
			InitializeComponent();

			Advertisement = new Advertisement();
		}

		public AdvertiserContact(Advertisement ad)
		{
			InitializeComponent();

			Advertisement = ad;

			Advertiser.Text = ad.AdvSupplierCompany;

			AddToolbarButtons();
		}

		void AddToolbarButtons()
		{
			ToolbarItems.Add(new ToolbarItem
			{
				Icon = "send.png",
				Text = "Send",
				Order = ToolbarItemOrder.Primary,
				Command = new Command(async (obj) =>
				{
					var message = MessageEditor.Text;
					var subject = SubjectEntry.Text;
					var adId = Advertisement.AdvId;

                    UserInfo userInfo = await LocalData.GetUserInfo();
                    await LocalData.GetUsername();

					string fullName = await LocalData.GetFullname();
                   // The contact name comes from the stored full name rather than the profile;
                   // ContactPhone is not set.
                   var contactRequest = JsonConvert.SerializeObject(new AdvertiserContactRequest{ 
						AdvertisementId = Advertisement.AdvId,
						ContactAddress = userInfo.Address,
						ContactCompany = userInfo.CompanyName,
						ContactContents = message,
						ContactEmail = userInfo.Email,
						ContactName = fullName,
						ContactSubject = subject
					});
					await WebClient.PostJSON(WebEndpoint.SendAdvertisementMessage,  contactRequest,
					(String responseBody) =>
					{
						Toaster.Log("Success");

					},
					(HttpResponseMessage responseBody) =>
					{
						Toaster.Log("Failure");
					});
				})
			});
		}

		void EditorFocused(object sender, FocusEventArgs e)
		{
			TheGrid.RowDefinitions.ElementAt(0).Height = new GridLength(0.0);
			TheGrid.RowDefinitions.ElementAt(1).Height = new GridLength(0.0);
			TheGrid.RowDefinitions.ElementAt(2).Height = new GridLength(200.0);
		}

		void EditorUnfocused(object sender, FocusEventArgs e)
		{
			TheGrid.RowDefinitions.ElementAt(0).Height = new GridLength(50.0);
			TheGrid.RowDefinitions.ElementAt(1).Height = new GridLength(50.0);
			TheGrid.RowDefinitions.ElementAt(2).Height = new GridLength(300.0);
		}
	}

	public class AdvertiserContactRequest
	{
		public string ContactSubject { get; set; }
		public string ContactContents { get; set; }
		public string ContactEmail { get; set; }
		public string ContactName { get; set; }
		public string ContactPhone { get; set; }
		public string ContactCompany { get; set; }
		public string AdvertisementId { get; set; }
		public string ContactAddress { get; set; }
	}
}
