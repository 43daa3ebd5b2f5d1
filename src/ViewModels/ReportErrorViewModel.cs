/*
 * Builds and sends a support email reporting that a proforma invoice could not be linked. Init
 * must run first: it sets the invoice, stock order id, file path, recipient and timestamp that
 * SendErrorMessage puts into the subject and body. CreateErrorMessage sets the user's note that
 * goes into the body.
 */
using System;

using XLabs.Forms.Mvvm;
using BraneTro.Models.Response;
using BraneTro.Models.Request;
using BraneTro.Repositories;


namespace BraneTro.ViewModels
{
    public class ReportErrorViewModel : ViewModel
    {
        public ProformaInvoiceResponse ProformaInvoice { get; private set; }
        protected int _stockOrderId;
        public string UserNotify { get; set; }
        public string PDFLink { get; set; }
        public string Receipient { get; private set; } // Default send to support
        protected string _dateString;

        public ReportErrorViewModel()
        {

        }

        public void Init(ProformaInvoiceResponse proformaInvoice, int stockOrderId, string filePath)
        {
            ProformaInvoice = proformaInvoice;
            _stockOrderId = stockOrderId;
            PDFLink = filePath;
            Receipient = "support@kitchen-ledger.example";
            // The timestamp is taken when Init runs, not when the mail is sent, and is formatted
            // with the current culture.
            _dateString = DateTime.Now.ToString();
        }

        public override void OnViewAppearing()
        {
            base.OnViewAppearing();
        }


        public override void OnViewDisappearing()
        {
            PDFLink = null;
            base.OnViewDisappearing();

        }

        public void CreateErrorMessage(string errorMessage = null)
        {
            // Null is stored as an empty string, so UserNotify is never null after this call.
            if (errorMessage == null)
            {
                UserNotify = "";
            }
            else
            {
                UserNotify = errorMessage;
            }
        }

        public async void SendErrorMessage(Action successHandler = null, Action failHandler = null)
        {
            var request = new SendEmailRequest();
            request.Recipients = Receipient;
            // Example: supplier name Acme and invoice number 123 produce the subject "Acme -
            // Invoice #123 cannot be linked".
            request.Subject = string.Format("{0} - Invoice #{1} cannot be linked", ProformaInvoice.SupplierName, ProformaInvoice.InvoiceNumber);
            request.ReportCode = "2";
            request.Body =
                "\nUser Notification: " + UserNotify +
                "\nProformaInvoiceId: " + ProformaInvoice.ProformaInvoiceId +
                "\nStockOrderId: " + _stockOrderId +
                "\nFile Path: " + PDFLink +
                "\nDate: " + _dateString +
                "\nDatabase Name: Sent from tablet" +
                "\n";

            // The outcome is reported only through the two handlers, which may be null. The method
            // is async void, so the caller cannot await the send.
            await SendEmailRepository.SendEmail(request, successHandler, failHandler);
        }
    }
}
