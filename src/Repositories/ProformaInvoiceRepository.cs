/*
 * Serializes the wrapper to JSON, posts it to the data-entry endpoint and reports the outcome with
 * a toast.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using BraneTro.Models.Request;
using BraneTro.Service;
using Newtonsoft.Json;

namespace BraneTro.Repositories
{
    public static class ProformaInvoiceRepository
    {
        public async static Task RequestDataEntry(RequestForEntryDataWrapper data)
        {
            try
            {
            // The body is parsed as a BaseResponse, and a success toast appears only when
            // message.IsSuccess is true; a false flag shows nothing.
            await WebClient.PostJSON(WebEndpoint.RequestForEntryData, JsonConvert.SerializeObject(data),
                (string obj) => 
                {
                    var baseRes = JsonConvert.DeserializeObject<BaseResponse>(obj);
                    if(baseRes.message.IsSuccess)
                    {
                        Toaster.Toast("Data entry requested successfully", ToastType.Success);
                    }
                },
                (HttpResponseMessage obj) => 
                {
                    // An HTTP error shows the same failure text as a thrown exception, with
                    // ToastType.Email.
                    Toaster.Toast("Data entry could not be requested", ToastType.Email);
                });
            }
            catch(Exception)
            {
                // Any exception from serializing, posting or parsing ends here, so the caller's
                // task completes without an error.
                Toaster.Toast("Data entry could not be requested", ToastType.Email);
            }
        }
    }
}
