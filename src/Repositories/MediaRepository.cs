/*
 * Fetches one media item by id from the media endpoint, sending the stored access token as a
 * Bearer credential, and returns the response body as a stream. Every failure path ends in a null
 * result, so callers must check for null before reading.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Service;
using static BraneTro.Service.LocalData;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net;
using System.IO;

namespace BraneTro.Repositories
{
    public static class MediaRepository
    {
        
        public static async Task<Stream> GetImageAsStream(int id = -1)
        {
            Toaster.Log("Stream point 1");
            try
            {
                // The id goes in the mediaId query parameter exactly as given, so the default
                // sends mediaId=-1.
                var restUrl = string.Format("{0}?mediaId={1}", WebEndpoint.MediaManagerGet, id.ToString());
                var request = new HttpRequestMessage(HttpMethod.Get, restUrl);
                var httpClient = new HttpClient();

                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", await Settings.Get("access_token"));
                Toaster.Log("Stream point 3");
                Stream stream = null;
                try
                {
                    HttpResponseMessage response = await httpClient.SendAsync(request);
                    // A non-success status leaves stream null and reports nothing.
                    if (response.IsSuccessStatusCode)
                    {
                        Toaster.Log("Stream point 4");
                        stream = await response.Content.ReadAsStreamAsync(); ;
                    }
                }
                catch (System.Net.WebException ex)
                {
                    SendEmailRepository.SendError(905, "Media Stream exception: " + ex, "GetImageAsStream"); 
                }
                Toaster.Log("Stream point 5");
                return stream;
            }
            catch (Exception ex)
            {
                // Errors outside the send, such as reading the token, are reported under a
                // separate code and also yield null.
                SendEmailRepository.SendError(602, "Stream exception: " + ex, "GetImageAsStream");
                return null;
            }
        }
    }
}
