/*
 * Extends the order header with an invoice reference, par level, reconnect action and a reconnect
 * email. The email is kept only as JSON text in SerializedReconnectEmail, so SQLite stores it as
 * one string column.
 */
using BraneTro.Models.Request;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace BraneTro.Models.Response
{
    public class StockOrderResponse : BaseOrderResponse
    {
        public string InvoiceReferenceNo { get; set; }
        /// <summary>
        /// Stays -1 when no par level is supplied.
        /// </summary>
        public int ParLevel { get; set; } = -1;

        public StockOrderResponse()
        {
        }

        public string SerializedReconnectEmail { get; set; }

        /// <summary>
        /// Each read deserializes a new object, so editing the result changes nothing until it is
        /// assigned back. An empty string gives a new empty request.
        /// </summary>
        [Ignore]
        public SendEmailRequest ReconnectEmail
        {
            get
            {
                if (!string.IsNullOrEmpty(SerializedReconnectEmail)) {
                    return JsonConvert.DeserializeObject<SendEmailRequest>(SerializedReconnectEmail);
                }
                return new SendEmailRequest();
            }
            set
            {
                SerializedReconnectEmail = JsonConvert.SerializeObject(value);
            }
        }

        public OrderReconnectAction ReconnectAction { get; set; }

        /// <summary>
        /// Internal only, not send from server end
        /// </summary>
        /// <value>The requisition supplier outlet identifier.</value>
        public int RequisitionSupplierOutletId { get; internal set; }

    }
}
