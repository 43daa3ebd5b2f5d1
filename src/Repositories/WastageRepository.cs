/*
 * Loads wastage records from the server in pages, and loads the detail lines of one record. Each
 * method sends its query as key-value pairs and fills a list from the "data" array inside the
 * success callback. It returns that list after the request finishes, and on an error it shows a
 * toast instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BraneTro.Models.Response;
using BraneTro.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneTro.Repositories
{
    public static class WastageRepository
    {
        /// <summary>
        /// start and limit go out as string query values to page through the records.
        /// </summary>
        public async static Task<List<WastageResponse>> GetAll(int start, int limit)
        {
            var list = new List<KeyValuePair>
            {
                new KeyValuePair("start", start.ToString()),
                new KeyValuePair("limit", limit.ToString()),
            };

            // The success callback fills this list, so on an HTTP error the caller gets an empty
            // list.
            List<WastageResponse> wastages = new List<WastageResponse>();

            await WebClient.Get(WebEndpoint.WastageGetAll, list,
                (responseBody) =>
                {
                    var json = JObject.Parse(responseBody);
                    // Each child of "data" is turned back into a string and deserialized on its
                    // own, one WastageResponse per element.
                    var data = json["data"].Children().ToList();
                    foreach (JToken token in data)
                    {
                        var wastage = JsonConvert.DeserializeObject<WastageResponse>(token.ToString());
                        wastages.Add(wastage);
                    }
                },
                async (response) =>
                {
                    // A parse failure on the error body is caught and turned into a generic toast.
                    try
                    {
                        JToken Message;
                        // The server's "Message" field, if there is one, becomes the error toast;
                        // if it is missing, nothing is shown.
                        JObject.Parse(await response.Content.ReadAsStringAsync()).TryGetValue("Message", out Message);
                        if(Message != null)
                        {
                            Toaster.Toast(Message.ToString(), ToastType.Error);
                        }
                    }
                    catch(Exception)
                    {
                        Toaster.Toast("Could not load Wastage records", ToastType.Error);
                    }
                }
            );

            return wastages;
        }

        /// <summary>
        /// The caller picks the item type, and each element of "data" is deserialized as TResult.
        /// </summary>
        public async static Task<List<TResult>> GetDetail<TResult>(int id)
        {
            // The record is selected by the wastageRecordId query value.
            var list = new List<KeyValuePair>
            {
                new KeyValuePair("wastageRecordId", id.ToString()),
            };

            // The list stays empty if the request fails or "data" has no elements.
            List<TResult> wastageDetails = new List<TResult>();

            await WebClient.Get(WebEndpoint.WastageGetById, list,
                (responseBody) =>
                {
                    var json = JObject.Parse(responseBody);
                    var data = json["data"].Children().ToList();
                    foreach(JToken token in data)
                    {
                        var wastage = JsonConvert.DeserializeObject<TResult>(token.ToString());
                        wastageDetails.Add(wastage);
                    }
                },
                async (response) =>
                {
                    // As in GetAll, a parse failure on the error body is caught and turned into a
                    // generic toast.
                    try
                    {
                        JToken Message;
                        JObject.Parse(await response.Content.ReadAsStringAsync()).TryGetValue("Message", out Message);
                        if (Message != null)
                        {
                            Toaster.Toast(Message.ToString(), ToastType.Error);
                        }
                    }
                    catch(Exception)
                    {
                        // The fallback toast uses ToastType.Email, unlike the Error type used in
                        // GetAll.
                        Toaster.Toast("Could not load Wastage Details", ToastType.Email);
                    }
                }
            );

            return wastageDetails;
        }
    }
}
