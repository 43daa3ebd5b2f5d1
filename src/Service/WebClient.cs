/*
 * Sends HTTP requests through one shared HttpClient and reports each outcome to the caller's
 * callbacks: the response body as a string on success, or an HttpResponseMessage on failure. Post,
 * PostJSON, PostQueryString, PostJSONWithQueryString and Get build a request message and hand it
 * to SendRequest, which applies a per-call timeout and converts exceptions into synthetic failure
 * responses with numeric codes. It also handles authorization denials by either suppressing them
 * or showing the login screen. PostBytes posts directly on the same client, and GetAction returns
 * a delegate that sends only when it is invoked. The bearer token is copied from LocalData when
 * the client is created and again whenever UpdateToken runs.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BraneTro.Repositories;
using Xamarin.Forms;
using System.Net.Http.Headers;
using System.Collections.Generic;
using BraneTro.Models.Response;
using BraneTro.Views;
using Newtonsoft.Json;
using Xam.Plugin.WebView.Abstractions;

namespace BraneTro.Service
{
    public class WebClient
    {
        public static FormsWebView PersistentWebView { get; set; }

        /// <summary>
        /// Backing field for the lazily created client that every static method in this class
        /// shares, so default headers set on it apply to all requests.
        /// </summary>
        private static HttpClient _client;
        private static HttpClient client
        {
            get
            {
                // On first use, the token held in LocalData at that moment becomes the
                // Authorization header for every request until UpdateToken is called.
                if (_client == null)
                {
                    _client = new HttpClient();

                    // Reading through the property here does not recurse, because _client was
                    // assigned on the line above.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", LocalData.Token);
                    
                }
                
                return _client;
            }
        }

        /// <summary>
        /// Call after LocalData.Token changes. Because the header is a client default, only
        /// requests sent after this call carry the new token. If the client does not exist yet,
        /// this call creates it first.
        /// </summary>
        public static void UpdateToken()
        {
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", LocalData.Token);
        }

        // Request Methods
        public static async Task Post(string url, List<KeyValuePair> data, Action<string> successAction, Action<HttpResponseMessage> failureAction)
        {
            // Sends the pairs as a form-urlencoded body with a 20 second timeout.
            await SendRequest(new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(ConstructDataString(data), Encoding.UTF8, "application/x-www-form-urlencoded")
            }, RequestType.POST, successAction, failureAction, 20);
        }

        /// <summary>
        /// Uploads raw bytes wrapped as the only part of a multipart body, with the pairs in the
        /// query string. It does not go through SendRequest, so it has no per-call timeout and no
        /// special handling of authorization denials.
        /// </summary>
        public static async Task PostBytes(string url, List<KeyValuePair> queryStringData, byte[] byteData, Action<string> successAction, Action<HttpResponseMessage> failureAction)
        {
            try
            {
                // With url "up" and pairs [("id","a b")], the address becomes "up?id=a+b". An
                // empty list still appends "?".
                var uriString = String.Format("{0}?{1}", url,
                    ConstructDataString(queryStringData));
                Toaster.Log("Stream point 10");

                var byteArrayContent = new ByteArrayContent(byteData);
                Toaster.Log("Stream point 11");

                //Pass content
                var multipartContent = new MultipartContent();
                multipartContent.Add(byteArrayContent);

                //Send
                try
                {
                    // Blocks the calling thread until the response arrives.
                    var postResponse = client.PostAsync(
                        uriString, multipartContent).Result;

                    if (postResponse.IsSuccessStatusCode == true)
                    {
                        // The body is read only when a success callback was supplied.
                        if (successAction != null)
                        {
                            var responseString =
                                await postResponse.Content.ReadAsStringAsync();
                            successAction(responseString);
                        }
                    }
                    else
                    {
                        // Prefixes the server's reason so the caller can tell the failure came
                        // from an upload.
                        postResponse.ReasonPhrase =
                                "Uploading file error: " + postResponse.ReasonPhrase;
                        failureAction(postResponse);
                    }
                }
                catch (WebException webEx)
                {
                    // Each handler reports a synthetic response instead of rethrowing; the code in
                    // the reason phrase identifies which catch produced it.
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "This device is not connected to the internet (Code: 8806)",
                        StatusCode = HttpStatusCode.RequestTimeout
                    });
                    Toaster.Log(webEx.ToString());
                }
                catch (InvalidOperationException)
                {
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "Woops, something wrong, please contact development team (Code: 8909)",
                        StatusCode = HttpStatusCode.BadRequest
                    });
                }
                catch (Xamarin.Forms.Xaml.XamlParseException)
                {
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "System error (Code: 8107)",
                        StatusCode = HttpStatusCode.BadRequest
                    });
                }
                catch (Exception e)
                {
                    Toaster.Log(e);
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "Cannot connect to LORRIRIA (Code: 8103)",
                        StatusCode = HttpStatusCode.RequestTimeout
                    });
                }
            }
            catch (Exception e)
            {
                // Catches anything thrown outside the inner try, such as a null query list in
                // ConstructDataString or an exception from a callback. It reports the error by
                // email with code 601, and the caller receives no callback.
                SendEmailRepository.SendError(601,"StreamException: " + e, "PostBytes");

            }
        }

        /// <summary>
        /// JSON body plus query-string parameters, with a 20 second timeout.
        /// </summary>
        public static async Task PostJSONWithQueryString(string url, List<KeyValuePair> queryStringData, string jsonData, Action<string> successAction, Action<HttpResponseMessage> failureAction = null)
        {
            await SendRequest(new HttpRequestMessage(HttpMethod.Post, String.Format("{0}?{1}", url,
                ConstructDataString(queryStringData)))
            {
                Content = new StringContent(jsonData, Encoding.UTF8, "application/json")
            }, RequestType.POST, successAction, failureAction, 20);
        }

        /// <summary>
        /// Sends all parameters in the URL and no body.
        /// </summary>
        public static async Task PostQueryString(string url, List<KeyValuePair> data, Action<string> successAction,
            Action<HttpResponseMessage> failureAction)
        {
            await SendRequest(new HttpRequestMessage(HttpMethod.Post, String.Format("{0}?{1}", url,
                    ConstructDataString(data)))
                , RequestType.POST, successAction, failureAction, 20);
        }

        /// <summary>
        /// Sends the string as-is with an application/json content type; the caller must supply
        /// serialized JSON.
        /// </summary>
        public static async Task PostJSON(string url, string data, Action<string> successAction, Action<HttpResponseMessage> failureAction)
        {
            await SendRequest(new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(data, Encoding.UTF8, "application/json")
            }, RequestType.POST, successAction, failureAction, 20);
        }

        /// <summary>
        /// Defaults to a 15 second timeout, shorter than the 20 seconds the POST helpers pass.
        /// </summary>
        public static async Task Get(string url, List<KeyValuePair> queryData, Action<string> successAction, Action<HttpResponseMessage> failureAction = null, int timeOut = 15)
        {
            // An empty list leaves a trailing "?" on the URL.
            var queryString = "?" + ConstructDataString(queryData);
            url += queryString;

            await SendRequest(new HttpRequestMessage(HttpMethod.Get, url), RequestType.GET, successAction, failureAction, timeOut);
        }



        /// <summary>
        /// Builds the request now but sends nothing until the returned Action runs. Run it only
        /// once: it reuses the same HttpRequestMessage, and HttpClient rejects a message that has
        /// already been sent.
        /// </summary>
        public static Action GetAction(string url, List<KeyValuePair> queryData, Action<string> successAction, Action<HttpResponseMessage> failureAction, CancellationToken? token = default(CancellationToken?))
        {
            var queryString = "?" + ConstructDataString(queryData);
            url += queryString;

            return SendRequestAction(new HttpRequestMessage(HttpMethod.Get, url), RequestType.GET, successAction, failureAction, token);
        }

        /// <summary>
        /// Shared path for most helpers. The type argument is passed through but does not change
        /// the behaviour shown here.
        /// </summary>
        protected static async Task SendRequest(HttpRequestMessage request, RequestType type, Action<string> successAction, Action<HttpResponseMessage> failureAction, int timeOut = 20)
        {
            Toaster.Log($"SendRequest Timeout: {timeOut}s URL: {request.RequestUri}");

            // Each request has its own timeout, since the shared client's Timeout cannot change
            // after its first request. A timeout cancels the request and is reported below as
            // "Request Timeout".
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeOut));

            try
            {
                // If the timeout token fires, the call surfaces as TaskCanceledException and
                // reaches its own catch below.
                var response = await client.SendAsync(request, timeout.Token);

                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    // The callback runs on whatever context resumes after the awaits; nothing here
                    // marshals it to the main thread.
                    successAction.Invoke(responseString);
                    
                    // Started without awaiting, so this method returns right after the success
                    // callback, before GoOnline finishes.
                    Task.Run(async () =>await InternetManager.GoOnline());
                    return;
                }
                else
                {
                    var reason = response.ReasonPhrase;
                    // If reading or parsing the body throws, failDetails stays this fresh
                    // instance, and the message comparison below uses its default value.
                    FailResponse failDetails = new FailResponse();
                    try
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        failDetails = JsonConvert.DeserializeObject<FailResponse>(responseString);
                    }
                    catch (Exception e)
                    {
                        Toaster.Log("Response is not a fail response" + e.StackTrace);
                    }

                    // An empty body deserializes to null, which counts as no denial, so the
                    // response still reaches failureAction.
                    if (failDetails?.message == "Authorization has been denied for this request.")
                    {
                        // A LoginPage main page is never exactly a MasterPage, so this branch
                        // covers every main page except MasterPage. There the denial is dropped
                        // except for the login request itself. On MasterPage the login screen is
                        // shown and failureAction is not called.
                        if (Application.Current.MainPage.GetType() == typeof(LoginPage) || Application.Current.MainPage.GetType() != typeof(MasterPage)) // Deal with the various permutations
                        {
                            Toaster.Log("Not showing Auth message, squashed in the WebClient, Currently on login page hopefully");
                            Toaster.Log(Application.Current.MainPage);
                            // Only a denied request to the exact login URL reaches the caller, so
                            // a failed sign-in can be reported; other denied calls get no
                            // callback.
                            if (request.RequestUri.ToString() == WebEndpoint.Login)
                            {
                                failureAction(response);
                            }
                        }
                        else
                        {

                            // Marshalled because this method can resume off the UI thread, and
                            // showing a page must happen on it.
                            Device.BeginInvokeOnMainThread(AccountRepository.ShowLogin);
                        }
                    }
                    else
                    {
                        failureAction(response);
                    }
                }
            }
            catch (WebException webEx)
            {
                failureAction(new HttpResponseMessage()
                {
                    ReasonPhrase =
                        "This device is not connected to the internet (Code: 8803)",
                    StatusCode = HttpStatusCode.RequestTimeout
                });
                Toaster.Log(webEx.ToString());
            }
            catch (InvalidOperationException e)
            {
                failureAction(new HttpResponseMessage()
                {
                    ReasonPhrase =
                        "Woops, something wrong, please contact development team (Code: 8906)",
                    StatusCode = HttpStatusCode.BadRequest
                });
                Toaster.Log("8906 exception" + e);
            }
            catch (Xamarin.Forms.Xaml.XamlParseException exc)
            {
                failureAction(new HttpResponseMessage()
                {
                    ReasonPhrase =
                        "System error (Code: 8105)",
                    StatusCode = HttpStatusCode.BadRequest
                });
                Toaster.Log("8105 exception" + exc);
            }
            catch (TaskCanceledException e)
            {
                Toaster.Log("Internet Timeout" + e);
                failureAction(new HttpResponseMessage()
                {
                    ReasonPhrase = "Request Timeout",
                    StatusCode = HttpStatusCode.RequestTimeout
                });
            }
            catch (Exception e)
            {
                Toaster.Log(e);
                // Error reports are themselves sent over HTTP, so requests to a URL containing
                // "Features" are not reported. This keeps a failing report from triggering another
                // report.
                if(!request.RequestUri.ToString().Contains("Features")) // So not to create a loop if sending errors doesnt work
                    SendEmailRepository.SendError(8101,"8101 error in webclient\n endpoint: " + request.RequestUri + "\nException: \n" + e + "\n\n" + e.StackTrace,"SendRequest");
                // Unlike the other handlers, this one tolerates a null failureAction.
                failureAction?.Invoke(new HttpResponseMessage()
                {
                    ReasonPhrase =
                        "Cannot connect to LORRIRIA (Code: 8101)",
                    StatusCode = HttpStatusCode.RequestTimeout
                });
            }
        }

        /// <summary>
        /// Wraps the send in an async lambda converted to Action, so the caller cannot await it or
        /// observe its completion.
        /// </summary>
        protected static Action SendRequestAction(HttpRequestMessage request, RequestType type, Action<string> successAction,
            Action<HttpResponseMessage> failureAction, CancellationToken? ct = default(CancellationToken?))
        {
            return async () =>
            {
                try
                {
                    HttpResponseMessage response;

                    // Without a token, no cancellation is applied apart from the HttpClient
                    // default timeout.
                    if (ct == null)
                    {
                        // .Result blocks whichever thread runs the delegate until the response
                        // arrives.
                        response = client.SendAsync(request).Result;
                    }
                    else
                    {
                        response = client.SendAsync(request, ct.Value).Result;
                    }
                    
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();

                        // Status-code outcomes are delivered on the main thread.
                        Device.BeginInvokeOnMainThread(() => { successAction.Invoke(responseBody); });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => { failureAction(response); });
                    }
                }
                catch (WebException webEx)
                {
                    // The exception paths call failureAction directly, on the thread running the
                    // delegate, not on the main thread.
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "This device is not connected to the internet (Code: 8802)",
                        StatusCode = HttpStatusCode.RequestTimeout
                    });
                    Toaster.Log(webEx.ToString());
                }
                catch (InvalidOperationException)
                {
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "Woops, something wrong, please contact development team (Code: 8907)",
                        StatusCode = HttpStatusCode.BadRequest
                    });
                }
                catch (Xamarin.Forms.Xaml.XamlParseException)
                {
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "System error (Code: 8105)",
                        StatusCode = HttpStatusCode.BadRequest
                    });
                }
                catch (Exception e)
                {
                    Toaster.Log(e);
                    failureAction(new HttpResponseMessage()
                    {
                        ReasonPhrase =
                            "Cannot connect to LORRIRIA (Code: 8102)",
                        StatusCode = HttpStatusCode.RequestTimeout
                    });
                }
            };
        }



        /// <summary>
        /// Joins pairs as key=value with "&amp;". Values are URL-encoded and keys are written
        /// unencoded. For [("q","a b"),("n","1")] it returns "q=a+b&amp;n=1". An empty list gives
        /// "", and a null list throws at data.Count.
        /// </summary>
        protected static String ConstructDataString(List<KeyValuePair> data)
        {
            var parameterString = "";

            for (var i = 0; i < data.Count; i++)
            {
                var parameter = data[i];

                // WebUtility.UrlEncode returns null for a null value, which formats as "key=".
                parameterString += String.Format("{0}={1}", parameter.Key, WebUtility.UrlEncode(parameter.Value));

                // Adds the separator only between pairs, so the string never ends with "&".
                if (i < data.Count - 1)
                {
                    parameterString += "&";
                }
            }

            return parameterString;
        }
    }

    /// <summary>
    /// Immutable string pair used for query and form data. It is separate from the generic
    /// System.Collections.Generic.KeyValuePair, which takes type arguments. A default instance has
    /// null key and value.
    /// </summary>
    public struct KeyValuePair
    {
        private string _key;
        private string _value;

        public KeyValuePair(string key, string value)
        {
            this._key = key;
            this._value = value;
        }

        public string Key { get { return this._key; } }

        public string Value { get { return this._value; } }

        /// <summary>
        /// Returns only the value, so formatting a pair as a string drops its key.
        /// </summary>
        public override string ToString()
        {
            return this._value;
        }
    }
}
