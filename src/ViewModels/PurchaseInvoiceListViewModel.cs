/*
 * Builds a paged list of purchase invoices from a search endpoint. GetInvoices returns an action
 * that requests one page and appends its rows to InvoiceList. The page offset is the number of
 * rows already loaded, so repeated calls page forward, and shouldClear empties the list first so
 * paging starts again from zero. SearchType is sent only together with a non-blank keyword.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows.Input;
using System.Threading;
using System.Collections.Generic;

using XLabs.Forms.Mvvm;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Linq;
using Xamarin.Forms;
using BraneTro.Models.Response; 
using BraneTro.Repositories;
using BraneTro.Service;

namespace BraneTro.ViewModels
{
    public class PurchaseInvoiceListViewModel : ViewModel
    {
        public ObservableCollection<PurchaseInvoiceViewModel> InvoiceList { get; set;}
        
        public int SearchType { get; internal set;} = 1;

        public PurchaseInvoiceListViewModel()
        {
            InvoiceList = new ObservableCollection<PurchaseInvoiceViewModel>();
        }

        /// <summary>
        /// The offset is taken when the action is built. Example: with 44 rows loaded the request
        /// asks for start=44, limit=22; with shouldClear it asks for start=0.
        /// </summary>
        public Action GetInvoices(string keyword = "", bool shouldClear = false, Action SuccessAction = null, Action failAction = null, CancellationToken? token = null)
        {
            if (shouldClear) { InvoiceList.Clear();}
            var start = InvoiceList.Count;
            var limit = 22;
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("start", start.ToString()));
            parameters.Add(new KeyValuePair("limit", limit.ToString()));

            if (!string.IsNullOrWhiteSpace(keyword))
            {
                parameters.Add(new KeyValuePair("searchType", SearchType.ToString()));
                parameters.Add(new KeyValuePair("keyword", keyword));
            }

            return WebClient.GetAction(WebEndpoint.SearchInvoices, parameters, responseBody =>
            { 
                // Each element of the response's data array becomes one row. Index records the
                // row's position in the list, so the first row of a second page of 22 gets Index
                // 22.
                foreach (var item in JObject.Parse(responseBody)["data"].Children().ToList())
                {
                    var invoice = JsonConvert.DeserializeObject<PurchaseInvoiceViewModel>(item.ToString());
                    invoice.Index = InvoiceList.Count;
                    InvoiceList.Add(invoice);
                }

                if (SuccessAction != null)
                {
                    SuccessAction();
                }
            }, errorMessage => 
            {
                // The error text is not passed on; callers only learn that the request failed.
                if (failAction != null)
                {
                    failAction();
                }
            }, token);
        }

        public ICommand LoadInvoices { get; set; }

        public void ClearInvoices()
        {
            InvoiceList.Clear();
        }
    }
}
