/*
 * Invoice record read from JSON that extends an XLabs ViewModel, holding header amounts, supplier,
 * status and credit note data, an attached file, a list of outlets and an image source.
 */
using BraneTro.Models.UI;
using BraneTro.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using XLabs.Forms.Mvvm;
using Xamarin.Forms;

namespace BraneTro.Models.Response {
    public class PurchaseInvoiceResponse : ViewModel {
        /// <summary>
        /// A public field rather than a property; Xamarin.Forms bindings resolve properties only,
        /// so a view cannot bind to it by name.
        /// </summary>
        public ImageSource ImageBytes;

        public int InvoiceId { get; set; }

        [JsonProperty("InvoiceNo")]
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// Read from invoiceDate; it starts as today at midnight when the JSON omits the field, but
        /// an explicit null clears it.
        /// </summary>
        [JsonProperty("invoiceDate")]
        public DateTime? InvoiceDate { get; set; } = DateTime.Today;

        public DateTime? CreatedDate { get; set; }

        public int SupplierId { get; set; }

        public string SupplierName { get; set; }

        public double TotalAmount { get; set; }

        public double Discount { get; set; }

        public double TotalDiscount { get; set; }

        public string OrderReferenceNo { get; set; }

        public double TotalTax { get; set; }

        public string Status { get; set; }

        public bool isReturned { get; set; }

        public string CreditNoteStatus { get; set; }

        public string pdfFile { get; set; }

        public string AttachedFileType { get; set; }

        public List<OutletResponse> Outlets { get; set; }
    }
}
