using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Repositories;
using BraneTro.Service;
using BraneTro.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    /// <summary>
    /// A purchase invoice as listed and as entered from a photo of its receipt. Every way of
    /// sending it uploads the photo first; the photo's address then goes with the invoice. Each
    /// success action is given the server's message.
    /// </summary>
    public class PurchaseInvoiceViewModel : PurchaseInvoiceResponse
    {
        protected string _photoPath;

        public int Index { get; set; }

        public Color RowColor
        {
            get
            {
                return PurchaseInvoiceList.GetRowColor(Index);
            }
        }

        public string Type
        {
            get
            {
                if (isReturned)
                    return "Return";
                return "Purchase";
            }
        }

        public bool PdfExists
        {
            get
            {
                return !string.IsNullOrEmpty(pdfFile);
            }
        }

        public bool PdfDoesNotExist
        {
            get
            {
                return !PdfExists;
            }
        }

        /// <summary>
        /// True for a new invoice, whose fields can be entered; false for one opened from the list.
        /// </summary>
        public bool ShouldUpdateData { get; set; }

        public bool ShouldNotUpdateData
        {
            get
            {
                return !ShouldUpdateData;
            }
        }

        /// <summary>
        /// A new invoice can be dated from a year back up to today; an invoice already dated
        /// outside that range keeps its date.
        /// </summary>
        public DateTime MinDate
        {
            get
            {
                var earliest = DateTime.Today.AddYears(-1);
                if (InvoiceDate.HasValue && InvoiceDate.Value < earliest)
                    return InvoiceDate.Value;
                return earliest;
            }
        }

        public DateTime MaxDate
        {
            get
            {
                if (InvoiceDate.HasValue && InvoiceDate.Value > DateTime.Today)
                    return InvoiceDate.Value;
                return DateTime.Today;
            }
        }

        /// <summary>
        /// The photo taken or picked for the invoice; until there is one, the invoice's own file.
        /// </summary>
        public string PhotoPath
        {
            get
            {
                return _photoPath ?? pdfFile;
            }
            set
            {
                _photoPath = value;
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return ImageBytes;
            }
            set
            {
                ImageBytes = value;
                NotifyPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// The photo as uploaded.
        /// </summary>
        public byte[] ImageByteArray { get; set; }

        public List<SupplierResponse> Suppliers { get; private set; } = new List<SupplierResponse>();

        public async Task GetSuppliers(string name)
        {
            Suppliers = await SupplierRepository.GetSuppliers(name);
        }

        public async Task UploadInvoiceImage(Action<string> successAction, Action<string> failureAction)
        {
            var message = await UploadReceipt(failureAction);
            if (message != null)
            {
                successAction(message);
            }
        }

        /// <summary>
        /// Sends the invoice as a proforma invoice with no lines, to be filled in when it is
        /// received.
        /// </summary>
        public async Task CreateInvoiceWithoutItems(Action<string> successAction, Action<string> failureAction)
        {
            var message = await SendInvoice(WebEndpoint.CreatePrormaInvoiceFromReceipt, new List<InvoiceItemViewModel>(), failureAction);
            if (message != null)
            {
                successAction(message);
            }
        }

        /// <summary>
        /// Sends the invoice with the lines entered so far as a proforma invoice, to be finished
        /// when it is received.
        /// </summary>
        public async Task CreatePartialInvoiceWithItems(List<InvoiceItemViewModel> items, Action<string> successAction, Action<string> failureAction)
        {
            var message = await SendInvoice(WebEndpoint.CreatePrormaInvoiceFromReceipt, items, failureAction);
            if (message != null)
            {
                successAction(message);
            }
        }

        public async Task<bool> CompleteInvoice(List<InvoiceItemViewModel> items, Action<string> successAction, Action<string> failureAction)
        {
            var message = await SendInvoice(WebEndpoint.SaveInvoice, items, failureAction);
            if (message != null)
            {
                successAction(message);
            }
            return message != null;
        }

        /// <summary>
        /// Uploads ImageByteArray for this invoice (an id of -1 while it is new) and keeps the
        /// address the server answers in pdfFile. Returns the server's message, or null when the
        /// upload failed.
        /// </summary>
        protected async Task<string> UploadReceipt(Action<string> failureAction)
        {
            string uploaded = null;
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("invoiceId", InvoiceId.ToString()));

            await WebClient.PostBytes(WebEndpoint.UploadReceipt, parameters, ImageByteArray, (responseBody) =>
            {
                var response = JObject.Parse(responseBody);
                if (response["message"]["IsSuccess"].ToObject<bool>())
                {
                    pdfFile = response["data"].ToObject<string>();
                    uploaded = response["message"]["Info"].ToObject<string>() ?? "";
                }
                else
                {
                    failureAction(response["message"]["Info"].ToObject<string>());
                }
            }, (response) =>
            {
                failureAction(response.ReasonPhrase);
            });

            return uploaded;
        }

        /// <summary>
        /// Uploads the photo, then posts the invoice and its lines to url with the photo's address
        /// in the query string as fileName. Returns the server's message, or null when either failed.
        /// </summary>
        protected async Task<string> SendInvoice(string url, List<InvoiceItemViewModel> items, Action<string> failureAction)
        {
            if (await UploadReceipt(failureAction) == null)
            {
                return null;
            }

            string saved = null;
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("fileName", pdfFile));

            await WebClient.PostJSONWithQueryString(url, parameters, JsonConvert.SerializeObject(CreateSaveRequest(items)), (responseBody) =>
            {
                var response = JObject.Parse(responseBody);
                if (response["message"]["IsSuccess"].ToObject<bool>())
                {
                    saved = response["message"]["Info"].ToObject<string>() ?? "";
                }
                else
                {
                    failureAction(response["message"]["Info"].ToObject<string>());
                }
            }, (response) =>
            {
                failureAction(response.ReasonPhrase);
            });

            return saved;
        }

        protected StockReceiveSaveRequest CreateSaveRequest(List<InvoiceItemViewModel> items)
        {
            // The tax is the total keyed from the paper invoice, not the sum of the lines.
            var saveRequest = new StockReceiveSaveRequest()
            {
                InvoiceId = InvoiceId,
                InvoiceDate = InvoiceDate ?? DateTime.Today,
                InvoiceNo = InvoiceNumber,
                Discount = Discount,
                IsReturned = isReturned,
                SupplierId = SupplierId,
                TotalAmountOnPaper = TotalAmount,
                OverrideTotalTax = true,
                TotalTax = TotalTax
            };
            foreach (var item in items)
            {
                saveRequest.Items.Add(new StockReceiveSaveItemRequest()
                {
                    InvoiceDetailId = item.ProformaInvoiceDetailId,
                    StockQty = item.StockQty,
                    InvoiceDetailCost = item.SupplierCost,
                    InvoiceDetailTax = item.InvoiceDetailTax,
                    InvoiceDetailSubtotal = item.SubTotal,
                    DiscountPercentage = item.DiscountPercentage,
                    StockDesc = item.StockDesc,
                    StockId = item.StockId,
                    StockSupplierId = item.StockSupplierId
                });
            }
            return saveRequest;
        }
    }
}
