/*
 * Shows the offline-ordering prompts through Acr.UserDialogs and marshals each dialog onto the UI
 * thread with Device.BeginInvokeOnMainThread. Both save-result notices end by sending the
 * InternetMessageManager Refresh message through MessagingCenter, so subscribers reload after a
 * bulk save whether it failed or succeeded. The working-offline action sheet passes a reconnect
 * choice to InternetManager.GoOnline.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace BraneTro
{
	public class OfflineOrderingDialogs
	{

		#region Constants

		private const string OKAY = "Okay";
		private const string TITLE = "Offline Ordering";
		private const string TITLE_WORKING_OFFLINE = "Working Offline";
		private const string YES = "Yes";
		private const string NO = "No";
		/// <summary>
		/// The action sheet returns the text of the tapped button, so this constant is both the
		/// button label and the value OfflineClicked matches against.
		/// </summary>
		private const string GO_ONLINE = "Try to Reconnect";
		private const string SAVE_ALL = "Save/Send All Now";
		private const string DISMISS = "Cancel";

		#endregion

		#region Notices
		public static void OfflineClicked(){
			Device.BeginInvokeOnMainThread(async() =>
			{
				// GO_ONLINE is the only option button; tapping DISMISS returns that text, which
				// matches nothing below, so nothing further happens.
				string choice = await UserDialogs.Instance.ActionSheetAsync(
					TITLE_WORKING_OFFLINE,
					DISMISS,
					null,
					null,
					GO_ONLINE);
				if(choice == GO_ONLINE){
					await InternetManager.GoOnline(true, true);
				}
			});
		}

		#endregion

		#region Settings

		public static void SettingsClicked(){
		}

		#endregion

		#region Orders

		internal static async void DisplayStoredOrdersChoicesDisabled(){
		}
	
		#endregion

		#region Synced Messaging

		private static bool IsActionSheetVisible { get; set; }

		private static async Task DisplaySettings(){

		}

		public static void DisplaySaveFail()
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(
			async () => 
				{
					// The await finishes only when the alert is dismissed, so the Refresh message
					// goes out after the user has read the failure notice.
					await UserDialogs.Instance.AlertAsync(
						"Please try again later. If you continue to see this message please open and then save each order individually.",
						"Some Offline Orders Could Not Be Saved",
						OKAY);

					MessagingCenter.Send<InternetMessageManager>(new InternetMessageManager(), InternetMessageManager.Refresh);
				});
		}

		public static void DisplaySaveSuccess()
		{
			// Unlike the failure path, the Refresh message is sent at once on the calling thread,
			// while Toaster queues the toast itself.
			Toaster.Toast(Toaster.ALLSAVED, ToastType.Success);

			MessagingCenter.Send<InternetMessageManager>(new InternetMessageManager(), InternetMessageManager.Refresh);
		}

		#endregion

		#region Offline Ordering

		private static async Task<bool> AskToEnable(){
			// Returns true when the user taps YES and false for NO.
			return await UserDialogs.Instance.ConfirmAsync("Offline ordering is a new feature that allows you to continue to place orders with limited or no internet connection.\n\nWould you like to enable offline ordering now?", TITLE, YES, NO);
		}

		private static void DisplayBusyAlert(){
			Xamarin.Forms.Device.BeginInvokeOnMainThread(
				async () =>
			{
				await UserDialogs.Instance.AlertAsync("Loading offline data in progress, please try again later.", "Currently Loading", OKAY);
			});	
		}

		#endregion
	}
}
