/*
 * Shows a proforma invoice's PDF and posts requests that either link the invoice to a chosen
 * supplier or hide its stock order. Init must run before the view appears, because OnViewAppearing
 * reads ProformaInvoice.ProformaInvoiceId to fetch the PDF link, and LinkSupplier reads it again
 * to build its request. The link is fetched each time the view appears and cleared when it
 * disappears, with a change notice each time so bindings follow. Both posting methods toast the
 * outcome and hand control back through the caller's success or failure action.
 */
using System.Collections.Generic;
using System;

using XLabs.Forms.Mvvm;
using BraneTro.Models.Response;
using Newtonsoft.Json.Linq;
using BraneTro.Service;
using Newtonsoft.Json;
using System.Net.Http;

namespace BraneTro.ViewModels
{
    public class LinkPDFInvoiceToSupplierViewModel : ViewModel
    {
        public ProformaInvoiceResponse ProformaInvoice { get; private set; }
        public int stockOrderId { get; private set; }
        public string PDFLink { get; set; }
        public SupplierResponse selectedSupplier { get; private set; }

        public LinkPDFInvoiceToSupplierViewModel()
        {

        }

        /// <summary>
        /// Stores the invoice and stock order id that every later call reads; neither is checked
        /// for null or zero here.
        /// </summary>
        public void Init(ProformaInvoiceResponse invoice, int stockOrderId)
        {
            ProformaInvoice = invoice;
            this.stockOrderId = stockOrderId;
        }

        public async override void OnViewAppearing()
        {
            base.OnViewAppearing();

            // Runs after base.OnViewAppearing, and the prompt toast below only shows once the link
            // has come back from the repository.
            PDFLink = await Repositories.StockReceiveRepository.GetPDFLink(ProformaInvoice.ProformaInvoiceId);
            // PDFLink is a plain auto-property, so the change has to be raised by hand for bound
            // views to pick up the new link.
            NotifyPropertyChanged("PDFLink");

            Toaster.Toast("Please select a supplier for this invoice", ToastType.Info);
        }

        public override void OnViewDisappearing()
        {
            // Dropping the link and raising the change lets bound views let go of this invoice's
            // PDF before the base handler runs.
            PDFLink = null;
            NotifyPropertyChanged("PDFLink");

            base.OnViewDisappearing();
        }

        /// <summary>
        /// Sends the supplier id and invoice id as query string pairs. Success toasts and runs
        /// successAction; failure toasts the HTTP reason phrase and runs failureAction. The method
        /// is async void, so callers cannot await it and learn the outcome only through these two
        /// actions.
        /// </summary>
        public async void LinkSupplier( SupplierResponse selectedSupplier, Action successAction, Action failureAction)
        {
            var parameters = new List<KeyValuePair>();

            parameters.Add(new KeyValuePair("supplierId", selectedSupplier.SupId.ToString()));
            parameters.Add(new KeyValuePair("proformaInvoiceId", ProformaInvoice.ProformaInvoiceId.ToString()));

            try
            {
                await WebClient.PostQueryString(WebEndpoint.LinkProformaInvoiceToSupplier, parameters, responseBody =>
                    {
                        Toaster.Toast("Link to supplier succeeded", ToastType.Success);
                        successAction();
                    }, 
                    response =>
                    {
                        // If toasting the reason or running failureAction throws, the error is
                        // toasted as a connection problem and reported by email instead of leaving
                        // the callback.
                        try
                        {
                            Toaster.Toast(response.ReasonPhrase, ToastType.Error);
                            failureAction();
                        }
                        catch (Exception e)
                        {
                            Toaster.Toast("Internet interupted. Check Connection and try again", ToastType.Error);
                            BraneTro.Repositories.SendEmailRepository.SendError(ErrorReport.Link_PDF_to_Supplier, "Link pdf internet exception: " + e, "LinkSupplier");
                        }
                    });
            }
            catch (Exception e)
            {
                // Catches exceptions raised while the post is awaited and puts the exception text
                // into the toast.
                Toaster.Toast("PDF linking failed:\n " + e, ToastType.Email);
            }

        }

        public async void HideInvoice (Action successAction, Action failureAction)
        {
            // The endpoint takes a JSON array of stock order ids, so a stock order id of 42
            // becomes the body [42].
            var requestString = "[" + stockOrderId.ToString() + "]";

            // Uses the same callback pattern as LinkSupplier, with failureAction's errors reported
            // under the hide-invoice error code.
            await WebClient.PostJSON(WebEndpoint.HideStockOrderInInvoice, requestString, responseBody =>
                {
                    Toaster.Toast("Delete succeeded", ToastType.Success);
                    successAction();
                },
                response =>
                {
                    try
                    {
                        Toaster.Toast(response.ReasonPhrase, ToastType.Error);
                        failureAction();
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                        BraneTro.Repositories.SendEmailRepository.SendError(ErrorReport.Hide_Invoice, "Internet exception: " + e, "HideInvoice");
                    }
                });
        }
    }
}
