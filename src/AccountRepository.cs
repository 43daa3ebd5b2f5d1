/*
 * Handles sign-in and the user's stored session. Login posts the credentials and, on success,
 * saves the token, password, username, full name and user id through LocalData. It then loads the
 * registration profile and current outlet, calls the caller's success callback and sends push
 * tags. ShowLogin opens a credentials dialog that calls Login; a failed attempt reopens the dialog
 * with the error text, and cancelling clears the stored access token before routing. Failures
 * reach callers only through the failureAction callback or as toasts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Com.OneSignal;
using BraneTro.Models.Response;
using BraneTro.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using BraneTro.Repositories;
using Routing = BraneTro.Service.Routing;
using WebClient = BraneTro.Service.WebClient;

namespace BraneTro
{
    public class UserInfo
    {
        public int RegistrationId { get; set; }
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }

	public static class AccountRepository
	{
		/// <summary>
		/// Starts from an empty UserInfo that only the success callback replaces, so after an error
		/// response the caller gets that empty object, not null.
		/// </summary>
		public static async Task<UserInfo> GetRegistrationInfo()
		{
            UserInfo result = new UserInfo();

			await WebClient.Get(WebEndpoint.GetRegistrationInfo, new List<KeyValuePair>(),
				(string responseBody) =>
			{
                JToken res;
                var responseObj = JObject.Parse(responseBody);
                // The profile sits under the "data" key of the response envelope.
                responseObj.TryGetValue("data", out res);
                result = JsonConvert.DeserializeObject<UserInfo>(res.ToString());

                Toaster.Log(result);
			},
			async (HttpResponseMessage response) =>
			{
                try
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    JToken message;
    				var responseObj = JObject.Parse(responseStr);
                    responseObj.TryGetValue("Message", out message);

                    if(message != null)
        				Toaster.Toast(message.ToString(), ToastType.Error);
                }
                catch (System.Exception e)
                {
                    // Any exception while reading or parsing the error body is shown as a
                    // connection problem and reported with the operation name.
                    Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
					Repositories.SendEmailRepository.SendError(1303, "Internet exception: " + e, "GetRegistrationInfo");
                }
			}, timeOut: 15);

			return result;
		}


		public static async Task Login(string email, string password,
									   Action<string> successAction = null,
									   Action<string> failureAction = null)
		{
			var values = new List<KeyValuePair>();
			values.Add(new KeyValuePair("username", email));
			values.Add(new KeyValuePair("password", password));
			values.Add(new KeyValuePair("grant_type", "password"));

			var result = new LoginResult();
			await WebClient.Post(WebEndpoint.Login, values,
			async (string responseBody) =>
			{
				LoginResponse loginResponse = JsonConvert.DeserializeObject<LoginResponse>(responseBody);

				// The token and identity are saved before the registration and outlet lookups
				// below run.
				await LocalData.SetToken(loginResponse.AccessToken);
				await LocalData.SetPassword(password);
				await LocalData.SetUsername(loginResponse.UserName);
				var fullName = $"{loginResponse.FirstName} {loginResponse.LastName}";
				await LocalData.SetFullname(fullName);
				await LocalData.SetUserId(loginResponse.UserId);
				var userInfo = await GetRegistrationInfo();
				userInfo.Email = email;
				userInfo.FullName = fullName;
				await LocalData.SetUserInfo(userInfo);
				// Replaces the user id saved a few steps above with the registration id from the
				// profile.
				await LocalData.SetUserId(userInfo.RegistrationId.ToString());

                await LocalData.SetOutletId(await OutletRepository.GetCurrentOutletId(true));

				// The success callback always receives an empty string; push tags are sent only
				// after it returns.
				if (successAction != null)
					successAction("");

				SendPushNotificationTags(loginResponse, userInfo);
			},
			async (HttpResponseMessage response) =>
			{
                // With no response body, the HTTP reason phrase becomes the failure message.
                if (response.Content == null)
                {
                    result = new LoginResult
                    {
                        Ok = false,
                        Message = response.ReasonPhrase
                    };

                    failureAction?.Invoke(result.Message);
                    return;
                }

                try
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    var responseObj = JObject.Parse(responseStr);

                    // A server-supplied "Message" takes precedence over the default result
                    // message.
                    if (responseObj["Message"] != null && failureAction != null)
                    {
                        failureAction(responseObj["Message"].ToString());
                        return;
                    }

                    failureAction?.Invoke(result.Message);
                }
                catch (Exception e)
                {
                    // A body that is not valid JSON is reported to the caller as "Could not
                    // connect".
                    failureAction?.Invoke("Could not connect");
                }
			});
		}

		/// <summary>
		/// Tags the push registration with the database name, user id and username, but only when
		/// the app runs under one particular app code.
		/// </summary>
		private static void SendPushNotificationTags(LoginResponse loginResponse, UserInfo userInfo)
		{
            if(App.AppCode != AppCodes.LORRIRIA)
            {
                return;
            }

			string databaseName = loginResponse.DataBaseName;

			string userId = loginResponse.UserId;
			string email = loginResponse.UserName;

			OneSignal.Current.SendTags(new Dictionary<string, string> {
				{ "databaseName", databaseName },
				{
			"userId", userId
		},
		{
			"email", email
		}
		});
	}


		public static void ShowLogin()
		{
			// Default prompt used when a session needs renewing.
			ShowLogin("Your session has expired");
		}
        /// <summary>
        /// Shows the dialog with the given message. Confirming calls Login, which toasts on
        /// success; on failure it toasts the error and reopens this dialog with that error as its
        /// message, looping until the user succeeds or cancels.
        /// </summary>
        public static void ShowLogin(string message)
		{
			UserDialogs.Instance.Login(new LoginConfig
			{
				Title = "Login",
				Message = message,
				OnAction = async (Acr.UserDialogs.LoginResult obj) =>
				{
					if (obj.Ok)
					{

						await Login(obj.LoginText, obj.Password,
						   (x) => 
						   {
								Toaster.Toast("Login successful",ToastType.Success);
						   },
						   (x) => 
						   {
								// The failure callback may not run on the UI thread, so the toast
								// and the new dialog are marshalled to it.
								Device.BeginInvokeOnMainThread(() =>
								{
									Toaster.Toast(x, ToastType.Error);
									ShowLogin(x);
								});
						   });
					}
					else
					{
						// Cancelling drops the stored token before routing, so the app is no
						// longer treated as signed in.
						await LocalData.Settings.Remove("access_token");
						await Routing.OpenPageOrLogin();
					}
				}
			});
		}
	}
	public class LoginResonse
	{
	}

	/// <summary>
	/// Outcome of a login attempt; the failure path fills it with Ok false and the message to pass
	/// on.
	/// </summary>
	public class LoginResult
	{
		public LoginResult()
		{
		}

		public bool Ok { get; set; }
		public string Message { get; set; }
	}
}
