using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    /// <summary>
    /// Every field is always sent. TotalTax goes out even when OverrideTotalTax is false, and zero
    /// amounts are sent as 0 rather than left out. Amounts are doubles and are serialized without
    /// rounding.
    /// </summary>
    public class StockReceiveSaveRequest
    {
        /// <summary>
        /// Gets or sets the invoice id.
        /// </summary>
        /// <value>The invoice id.</value>
        [JsonProperty(PropertyName = "invoiceId")]
        public int InvoiceId { get; set; }

        /// <summary>
        /// Gets or sets the invoice date.
        /// </summary>
        /// <value>The invoice date.</value>
        [JsonProperty(PropertyName = "invoiceDate")]
        public DateTime InvoiceDate { get; set; }

        /// <summary>
        /// Gets or sets the invoice no.
        /// </summary>
        /// <value>The invoice no.</value>
        [JsonProperty(PropertyName = "invoiceNo")]
        public string InvoiceNo { get; set; }

        /// <summary>
        /// Gets or sets the discount.
        /// </summary>
        /// <value>The discount.</value>
        [JsonProperty(PropertyName = "discount")]
        public double Discount { get; set; }

        /// <summary>
        /// Gets or sets the freight include GST.
        /// </summary>
        /// <value>The freight include GST.</value>
        [JsonProperty(PropertyName = "freightIncludeGST")]
        public double FreightIncludeGST { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is returned.
        /// </summary>
        /// <value><c>true</c> if this instance is returned; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "isReturned")]
        public bool IsReturned { get; set; }

        /// <summary>
        /// Gets or sets the supplier id.
        /// </summary>
        /// <value>The supplier id.</value>
        [JsonProperty(PropertyName = "supplierId")]
        public int SupplierId { get; set; }

        /// <summary>
        /// Gets or sets the business unit of business department.
        /// </summary>
        /// <value>The business unit of business department.</value>
        [JsonProperty(PropertyName = "businessDepartmentId")]
        public int BusinessDepartmentId { get; set; }

        /// <summary>
        /// Gets or sets the total amount on paper.
        /// </summary>
        /// <value>The total amount on paper.</value>
        [JsonProperty(PropertyName = "totalAmountOnPaper")]
        public double TotalAmountOnPaper { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the total tax is overridden.
        /// </summary>
        /// <value><c>true</c> if the total tax is overridden; otherwise, <c>false</c>.</value>
        [JsonProperty(PropertyName = "overrideTotalTax")]
        public bool OverrideTotalTax { get; set; }

        /// <summary>
        /// Gets or sets the total tax.
        /// </summary>
        /// <value>The total tax.</value>
        [JsonProperty(PropertyName = "totalTax")]
        public double TotalTax { get; set; }

        /// <summary>
        /// The key is the singular "invoiceDetail", although it holds a list of lines.
        /// </summary>
        [JsonProperty(PropertyName = "invoiceDetail")]
        public List<StockReceiveSaveItemRequest> Items { get; set; }

        /// <summary>
        /// Items starts empty, so an invoice with no lines serializes as an empty array rather than
        /// null.
        /// </summary>
        public StockReceiveSaveRequest()
        {
            // InvoiceDate is a DateTime and is written in Json.NET's own date format.
            Items = new List<StockReceiveSaveItemRequest>();
        }
    }
}
