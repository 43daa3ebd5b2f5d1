/*
 * Sends email reports through the server, first checking connectivity and offline mode. SendEmail
 * decides whether to go offline or back online, then posts the request and calls the success or
 * fail handler. SendError and SendAnalytics build a plain-text report with user, platform and
 * version details and hand it to SendEmail without a toast.
 */
using System;
using System.Net.Http;
using BraneTro.Models.Request;
using BraneTro.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using BraneTro.Service.Interface;

namespace BraneTro.Repositories
{
	public class SendEmailRepository
    {
		/// <summary>
		/// Both handlers are optional; failHandler runs when the device stays offline, when the
		/// body reports failure, or on an HTTP error.
		/// </summary>
		public async static Task SendEmail(
			SendEmailRequest email,
			Action successHandler = null,
			Action failHandler = null,
			bool showToast = true)
		{
			// The reachability probe runs only when offline mode is allowed and the app is not
			// already running offline.
			bool internetCheck = InternetManager.OfflineModeEnabled && !InternetManager.RunOffline;
			if (internetCheck)
			{
				// The server is probed with a 5000 ms timeout, and internetCheck becomes true only
				// if the server cannot be reached.
				internetCheck = !await Plugin.Connectivity.CrossConnectivity.Current.IsReachable(WebEndpoint.Server, 5000);
			}

			if (internetCheck)
			{
				// The app is switched to offline mode when the server could not be reached.
				InternetManager.GoOffline(false);
				Toaster.Log("Now Offline and should continue");
			}

			// In offline mode, one attempt is made to go back online. If RunOffline is still true
			// afterwards, failHandler runs and nothing is posted.
			if(InternetManager.RunOffline)
			{
				await InternetManager.GoOnline(false, false);
				if (InternetManager.RunOffline)
				{
                    failHandler?.Invoke();
                    return;
				}
			}

			// The post happens only once the app is known not to be running offline.
			await WebClient.PostJSON(WebEndpoint.SendEmailReport,
				JsonConvert.SerializeObject(email),
				(string responseBody) =>
				{
					// Success requires message.IsSuccess in the body; a false value runs the fail
					// handler.
					if(JObject.Parse(responseBody)["message"]["IsSuccess"].ToObject<bool>())
					{
						if (showToast)
							Toaster.Toast("Email sent successfully", ToastType.Success);
                        successHandler?.Invoke();
					}
					else
						failHandler?.Invoke();
				},
				(HttpResponseMessage response) =>
				{//This is only executed if the email could not be sent
					// The try guards the error toast, and its catch shows a connection message in
					// place of the status code.
					try
					{
						Toaster.Toast(response.StatusCode.ToString(), ToastType.Error);
                        failHandler?.Invoke();
					}
					catch(Exception)
					{
						Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
					}
				});
		}

        /// <summary>
        /// This is async void, so callers cannot await it, and any exception thrown after the first
        /// await is not returned to them.
        /// </summary>
        public async static void SendError(int errorCode, string details, [CallerMemberName] string memberName = "")
        {
            // Error code 8101 returns early and sends no report.
            if (errorCode == 8101)
            {
                return;
            }

            System.Action success = ()=>
            {
                Toaster.Log("EmailSent");
            };

            System.Action failure = ()=>
            {
                Toaster.Log("EmailNotSet");
            };

            // The report has one field per line: code, app code, calling method (filled by
            // CallerMemberName), details, username, full name, platform, version and device idiom.
            string report = "New App Error \n\nError Code: " + errorCode + "\nApp:" + App.AppCode + "\nMethod: " + memberName + "\nDetails: " + details
                            + "\nuser: " + await LocalData.GetUsername() + "\nFullname: " + await LocalData.GetFullname()
                            + "\nPlatform: " + Xamarin.Forms.Device.RuntimePlatform + "\nVersion: "
                            + Xamarin.Forms.DependencyService.Get<IVersionNumber>().GetVersionNumber() + "\nIdiom: " + Xamarin.Forms.Device.Idiom;
            Toaster.Log(report);

            // The recipient, subject and report code are fixed, so each error report goes to the
            // same address.
            SendEmailRequest r = new SendEmailRequest
            {
                    Recipients = "reports@mailhost.example",
                    Subject = "BraneTro Error on Tablet",
                    Body = report,
                    ReportCode = "100",
            };
            // The toast is turned off, so the only sign of the result is the log line from the
            // handlers.
            await SendEmail(r, success, failure, false);
        }

        /// <summary>
        /// This builds the same report as SendError with the analytics subject and heading, and has
        /// no code it skips.
        /// </summary>
        public async static void SendAnalytics(int errorCode, string details, [CallerMemberName] string memberName = "")
        {
            System.Action success = () =>
            {
                Toaster.Log("EmailSent");
            };

            System.Action failure = () =>
            {
                Toaster.Log("EmailNotSet");
            };

            string report = "New App Analytics \n\n Analytics Code: " + errorCode + "\nApp:" + App.AppCode + "\nMethod: " + memberName + "\nDetails: " + details
                            + "\nuser: " + await LocalData.GetUsername() + "\nFullname: " + await LocalData.GetFullname()
                            + "\nPlatform: " + Xamarin.Forms.Device.RuntimePlatform + "\nVersion: "
                            + Xamarin.Forms.DependencyService.Get<IVersionNumber>().GetVersionNumber() + "\nIdiom: " + Xamarin.Forms.Device.Idiom;
            Toaster.Log(report);

            SendEmailRequest r = new SendEmailRequest
            {
                Recipients = "reports@mailhost.example",
                Subject = "BraneTro Analytics Data",
                Body = report,
                ReportCode = "100",
            };
            // The report is sent quietly with no toast, and its result is only logged.
            await SendEmail(r, success, failure, false);
        }
    }
}
