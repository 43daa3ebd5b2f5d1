/*
 * Wraps the outlet web endpoints as static async calls. Each call builds a parameter list, issues
 * a GET through WebClient and fills a local variable from its success or failure callback before
 * returning it. Responses are parsed as JSON with a message block carrying IsSuccess, Info and
 * ReturnId, plus a data field. The current-outlet endpoint serves the name in data and the numeric
 * id in ReturnId. SwitchOutlet stores the new id locally, then reads the name back and stores it
 * too, while the corporate check combines the full outlet list with the current id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using BraneTro.Models;
using BraneTro.Models.Response;
using BraneTro.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneTro.Repositories
{
    public static class OutletRepository
    {
        /// <summary>
        /// Each element of the response's data array is deserialized on its own into an
        /// OutletResponse; when the failure callback runs instead, an error toast is shown and the
        /// returned list is empty.
        /// </summary>
        public static async Task<List<OutletResponse>> GetOutlets()
        {
            var parameters = new List<KeyValuePair>() { };
            var outlets = new List<OutletResponse>();
            await WebClient.Get(WebEndpoint.OutletGetAll, parameters, responseBody =>
            {
                var jsonparsedresponse = JObject.Parse(responseBody);
                foreach (var item in jsonparsedresponse["data"].Children().ToList())
                {
                    var output = JsonConvert.DeserializeObject<OutletResponse>(item.ToString());
                    outlets.Add(output);
                }
            },
            response =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            }
           );
            return outlets;
        }
        public static async Task SwitchOutlet(string id)
        {
            // The id is saved locally before the request is made, so it stays saved even when the
            // server refuses the switch or the request fails.
            await LocalData.SetOutletId(id);
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("outletId", id));
            await WebClient.Get(WebEndpoint.OutletSwitch, parameters, async responseBody =>
            {
                var responseData = JObject.Parse(responseBody);
                if (responseData["message"]["IsSuccess"].ToObject<bool>())
                {
                    Toaster.Toast("Switched successfully", ToastType.Success);
                    // On success the name is fetched with a second request to the current-outlet
                    // endpoint and stored, so the local name follows the server's view after the
                    // switch.
                    await LocalData.SetOutletName(await GetCurrentOutletName());
                }
                else
                {
                    // A refused switch shows the server's Info text as a warning rather than an
                    // error.
                    Toaster.Toast(responseData["message"]["Info"].ToString(), ToastType.Warning);
                }
            },
           response =>
           {
               Toaster.Toast(response.ReasonPhrase, ToastType.Error);
           }
          );
        }
        public static async Task<string> GetCurrentOutletName()
        {
            var parameters = new List<KeyValuePair>() { };
            // Stays null unless the success callback sees IsSuccess true; a refusal is only
            // logged, while an HTTP failure also toasts.
            string outletName = null;
            await WebClient.Get(WebEndpoint.OutletGetCurrent, parameters, responseBody =>
            {
                var jsonparsedresponse = JObject.Parse(responseBody);
                if (jsonparsedresponse["message"]["IsSuccess"].ToObject<bool>())
                {
                    outletName = jsonparsedresponse["data"].ToString();
                    return;
                }
                Toaster.Log("Couldn't get outlet name");
            },
            response =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            }
           );
            return outletName;
        }
        public static async Task<string> GetCurrentOutletId(bool showToastOnFailure = true)
        {
            var parameters = new List<KeyValuePair>() { };
            string outletId = null;
            await WebClient.Get(WebEndpoint.OutletGetCurrent, parameters, responseBody =>
            {
                var jsonparsedresponse = JObject.Parse(responseBody);
                if (jsonparsedresponse["message"]["IsSuccess"].ToObject<bool>())
                {
                    // The id comes from message.ReturnId as text, not from data;
                    // showToastOnFailure set to false silences only the HTTP-failure toast.
                    outletId = jsonparsedresponse["message"]["ReturnId"].ToString();
                    return;
                }
                Toaster.Log("Couldn't get outlet id");
            },
            response =>
            {
                if (showToastOnFailure)
                {
                    Toaster.Toast(response.ReasonPhrase, ToastType.Error);
                }
            }
           );
            return outletId;
        }

        public static async Task<OutletResponse> GetCurrentOutletResponse()
        {
            var parameters = new List<KeyValuePair>() { };
            // When IsSuccess is false or the request fails, this freshly constructed object is
            // returned with its fields untouched.
            var outlet = new OutletResponse();
            await WebClient.Get(WebEndpoint.OutletGetCurrent, parameters, responseBody =>
            {
                var jsonparsedresponse = JObject.Parse(responseBody);
                if (jsonparsedresponse["message"]["IsSuccess"].ToObject<bool>())
                {
                    outlet.OutletName = jsonparsedresponse["data"].ToString();
                    // ReturnId must parse as an int here, so a ReturnId of "42" gives OutletId 42.
                    outlet.OutletId = int.Parse(jsonparsedresponse["message"]["ReturnId"].ToString());
                }
            },
            response =>
            {
                Toaster.Toast(response.ReasonPhrase, ToastType.Error);
            }
           );
            return outlet;
        }

        public static async Task<bool> CheckIfCurrentOutletIsCorporate()
        {
            int id;
            // The whole list is fetched first, then the current id, as two requests in sequence.
            var heirarchy = await GetOutlets();
            // If the id is null or not numeric, TryParse leaves id at 0 and the lookup matches
            // only an outlet whose OutletId is 0.
            Int32.TryParse(await GetCurrentOutletId(), out id);
            var outlet = heirarchy.FirstOrDefault(x => x.OutletId == id);
            // A venue counts as a head office exactly when its ParentOutletName is null, so any
            // venue with a parent name set, or not in the hierarchy, is treated as a branch.
            var isCorporate = outlet != null && outlet.ParentOutletName == null;
            return isCorporate;
        }
    }
}
