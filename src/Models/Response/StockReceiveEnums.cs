/*
 * Holds two enums, one for the kind of a stock receive and one for its status. Each has an
 * explicit value for every member, with UNKNOWN at 0.
 */
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BraneTro.Models.Response
{
    #region [ StockReceiveType ]
    public enum StockReceiveType
    {
        UNKNOWN = 0,
        REQUISITION_IN = 1,
        NORMAL_ORDER = 2,
        ELECTRONIC_CREDIT_NOTE = 3,
        ELECTRONIC_INVOICE = 4,
        PDF_INVOICE = 5,
        INCOMPLETE_INVOICE = 6,
        ORDER_RECEIVED = 7,
    }
    #endregion

    #region [ StockReceiveStatus ]
    public enum StockReceiveStatus
    {
        UNKNOWN = 0,
        REQUISITION_IN = 1,
        EMAIL_SENT = 2,
        WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED = 3,
        /// <summary>
        /// ORDER_RECEIVED is 4 here but 7 in StockReceiveType, so the two enums do not match by
        /// number.
        /// </summary>
        ORDER_RECEIVED = 4,
        ACK_ELECTRONIC_INVOICE = 5,
        WAIT_FOR_PDF_INV = 6,
        INCOMPLETE_INVOICE = 7,
        NONE = 8
    }
    #endregion
}
