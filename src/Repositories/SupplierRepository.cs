/*
 * Reads supplier and contact data from the web service and saves contacts. Several reads switch to
 * OfflineSupplierRepository when InternetManager reports that the app is running offline. The
 * reads share one pattern: build key/value parameters, call WebClient.Get with a success callback
 * that parses the body's "data" token and a failure callback that shows a toast, then return what
 * the success callback collected. GroupSuppliers works only on a list already in memory, bucketing
 * suppliers by the first letter of their name for display. AddContact reports its result through
 * optional callbacks instead of a return value.
 */
using BraneTro.Models.Response;
using BraneTro.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BraneTro.Repositories
{
	public static class SupplierRepository
	{
		/// <summary>
		/// Returns the contacts of one supplier, paged by start and limit; this overload may itself
		/// move the app offline before deciding where to read from.
		/// </summary>
		public static async Task<List<SupplierContactResponse>> GetContacts(int supplierId, int start = 0, int limit = 20, int timeOut = 15)
		{
			var contacts = new List<SupplierContactResponse>();
            // Runs before the RunOffline test below, so a switch made while offline mode is
            // enabled and the device has no connection can take effect within this same call.
            if (InternetManager.OfflineModeEnabled && !InternetManager.RunOffline && !Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                InternetManager.GoOffline(false);
                Toaster.Log("Now Offline and should continue");
            }
            if (InternetManager.RunOffline)
            {
                contacts = await OfflineSupplierRepository.Instance.GetContacts(supplierId, start, limit);
                return contacts;
            }
            var dataKeys = new List<KeyValuePair>();
			dataKeys.Add(new KeyValuePair("start", start.ToString()));
			dataKeys.Add(new KeyValuePair("limit", limit.ToString()));
			dataKeys.Add(new KeyValuePair("supplierId", supplierId.ToString()));
            // keyword is always sent empty and searchType is fixed at -1, so no filtering beyond
            // the supplier is requested.
            dataKeys.Add(new KeyValuePair("keyword", ""));
			dataKeys.Add(new KeyValuePair("searchType", "-1"));
			await WebClient.Get(WebEndpoint.ContactsBySupplier, dataKeys,
				(responseBody) =>
				{
					var responseData = JObject.Parse(responseBody);
					foreach (var value in responseData["data"].Children().ToList())
					{
						var contact = JsonConvert.DeserializeObject<SupplierContactResponse>(value.ToString());
						contacts.Add(contact);
					}
				},
				(response) =>
				{
					Toaster.Toast(response.ReasonPhrase);
				}, timeOut
				);
			return contacts;
		}

		/// <summary>
		/// Returns contacts across all suppliers, paged by start and limit; unlike the overload
		/// above, it has no offline branch and passes no timeout to WebClient.Get.
		/// </summary>
		public static async Task<List<SupplierContactResponse>> GetContacts(int start, int limit)
		{
			var contacts = new List<SupplierContactResponse>();
			var dataKeys = new List<KeyValuePair>();
			dataKeys.Add(new KeyValuePair("start", start.ToString()));
			dataKeys.Add(new KeyValuePair("limit", limit.ToString()));
			contacts = new List<SupplierContactResponse>();
			await WebClient.Get(WebEndpoint.AllContacts, dataKeys,
				(responseBody) =>
				{
					var responseData = JObject.Parse(responseBody);
					foreach (var value in responseData["data"].Children().ToList())
					{
						var contact = JsonConvert.DeserializeObject<SupplierContactResponse>(value.ToString());
						contacts.Add(contact);
					}
				},
				(response) =>
				{
					Toaster.Toast(response.ReasonPhrase);
				}
				);
			return contacts;
		}

		/// <summary>
		/// Buckets suppliers by the upper-cased first letter of their trimmed name, keeping input
		/// order within each bucket, then sorts the buckets by initial. Example: " acme", "Alpha"
		/// and a blank name give a group "" holding the blank one and a group "A" holding the other
		/// two, with "" sorted first.
		/// </summary>
		public static List<SupplierGroupResponse> GroupSuppliers(List<SupplierResponse> suppliers)
		{
			var result = new List<SupplierGroupResponse>();
			foreach (var supplier in suppliers)
			{
				var initial = "";
				if (!string.IsNullOrWhiteSpace(supplier.SupName))
					initial = supplier.SupName.Trim().Substring(0, 1).ToUpper();
				
				var groupResponse = result.ToList().Find((i) => i.Initial.ToUpper() ==  initial.ToUpper());
				if (groupResponse != null)
					groupResponse.Add(supplier);
				else
					result.Add(new SupplierGroupResponse(initial) { supplier });
			}
			result = result.OrderBy(g => g.Initial).ToList();
			return result;
		}

		/// <summary>
		/// Posts the contact wrapped in a one-element list. Success is read from message.IsSuccess
		/// in the response body, so a call that completes normally can still run failAction; either
		/// action may be null.
		/// </summary>
		public async static Task AddContact(ContactRequest contact, Action successAction = null, Action failAction = null)
		{
			var items = new List<ContactRequest>() { contact };
			await WebClient.PostJSON(WebEndpoint.UpdateContact,
				JsonConvert.SerializeObject(items),
				(responseBody) =>
				{
					JObject response = JObject.Parse(responseBody);
					if (response["message"]["IsSuccess"].ToObject<bool>())
						successAction?.Invoke();
					else
						failAction?.Invoke();
				},
				(responseBody) =>
				{
					// The failure callback runs failAction only for a non-success status code.
					if (!responseBody.IsSuccessStatusCode)
						failAction?.Invoke();
				});
		}

		/// <summary>
		/// name is sent as supplierName even when empty, and this read passes 60 as the timeout
		/// instead of the 15 that the other reads default to.
		/// </summary>
		public async static Task<List<SupplierResponse>> GetSuppliers(string name = "")
		{
			// Offline, the suppliers of the last full sync.
			if (InternetManager.RunOffline)
				return await OfflineSupplierRepository.Instance.GetSuppliers(name);
			var dataKeys = new List<KeyValuePair>();
			dataKeys.Add(new KeyValuePair("supplierName", name));

			List<SupplierResponse> suppliers = new List<SupplierResponse>();
			await WebClient.Get(WebEndpoint.SupplierGetAll, dataKeys,
				(responseBody) =>
				{
					var responseData = JObject.Parse(responseBody);
					foreach (var value in responseData["data"].Children().ToList())
					{
						var supplier = JsonConvert.DeserializeObject<SupplierResponse>(value.ToString());
						suppliers.Add(supplier);
					}
				},
				async (response) =>
				{
					try
					{
						JToken err;
						// Shows the server's Message field when the error body is JSON that holds
						// one; a body that fails to parse is only logged, with no toast.
						var errResponse = JObject.Parse(await response.Content.ReadAsStringAsync());
						errResponse.TryGetValue("Message", out err);
						if (err != null)
							Toaster.Toast(err.ToString());
					}
					catch (Exception e)
					{
						Toaster.Log(string.Format("Internet Connection Interrupted. Please try again\n{0}\n{1}", e, e.StackTrace));
					}
				}, 60);
			return suppliers;
		}

		/// <summary>
		/// Returns null when the request fails, or when parsing throws before a supplier is built;
		/// the default id -1 is sent as is.
		/// </summary>
		public async static Task<SupplierResponse> GetSupplierById(int id = -1)
		{
			if (InternetManager.RunOffline)
				return await OfflineSupplierRepository.Instance.GetSupplierById(id);
			var dataKeys = new List<KeyValuePair>();
			dataKeys.Add(new KeyValuePair("supplierId", id.ToString()));
			SupplierResponse supplier = null;
			await WebClient.Get(WebEndpoint.SupplierGetById, dataKeys,
				(responseBody) =>
				{
					JObject responseData = JObject.Parse(responseBody);
					try
					{
						var data = responseData["data"].ToString();
						supplier = JsonConvert.DeserializeObject<SupplierResponse>(data);
						// metaData is parsed a second time from its text, which works whether it
						// arrives as a nested object or as a JSON string, and it supplies
						// DefaultDiscountPercentage. double.Parse reads that value with the
						// current culture's number format.
						if (responseData["data"]["metaData"] != null)
						{
							var metaData = JObject.Parse(responseData["data"]["metaData"].ToString());
							supplier.DefaultDiscountPercentage = double.Parse(metaData["defaultDiscountPercentage"].ToString());
						}
					}
					catch (Exception e)
					{
						// A parse failure here is only logged: supplier stays null, or keeps its
						// deserialized fields without the discount if the metadata step threw.
						Toaster.Log("getting suppliers error" + e);
					}
				},
				async (response) =>
				{
					try
					{
						JToken err;
						var errResponse = JObject.Parse(await response.Content.ReadAsStringAsync());
						errResponse.TryGetValue("Message", out err);
						if (err != null)
							Toaster.Toast(err.ToString());
					}
					catch (Exception e)
					{
						// Unlike GetSuppliers, an unreadable error body here is both shown as a
						// toast and reported through SendEmailRepository.SendError.
						Toaster.Toast("Internet Connection Interrupted. Please try again");
						SendEmailRepository.SendError(3032222, "Internet exception: " + e, "GetSupplierById");
					}
				}
				);
			return supplier;
		}
	}
}
