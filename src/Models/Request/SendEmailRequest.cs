/*
 * Payload for an email request, holding recipients, subject, body and optional links to a stock
 * order, a credit note, a report code or a record.
 */
using Newtonsoft.Json;

namespace BraneTro.Models.Request
{
    public class SendEmailRequest
    {
        /// <summary>
        /// Recipients is one string, so several addresses must already be joined into it.
        /// </summary>
        [JsonProperty(PropertyName = "recipients")]
        public string Recipients { get; set; }
        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }
        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }
        /// <summary>
        /// These two ids are plain ints, so when unset they are still sent, as 0.
        /// </summary>
        [JsonProperty(PropertyName = "stockOrderId")]
        public int StockOrderId { get; set; }
        [JsonProperty(PropertyName = "creditNoteProformaInvoiceId")]
        public int CreditNoteProformaInvoiceId { get; set; }
        [JsonProperty(PropertyName = "reportCode")]
        public string ReportCode { get; set; }
        [JsonProperty(PropertyName = "recordId")]
        public string RecordId { get; set; }
    }
}
