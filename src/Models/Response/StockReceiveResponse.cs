/*
 * One entry in the receiving list, extending the order header with a receive type, status, pricing
 * lock, park and split flags and a proforma invoice id. Color and Type turn the receive type into
 * a background colour and a text label. Both enums are read through ReciveOrderEnumConverter, so
 * values the enum does not define become UNKNOWN and the rest of the object still deserializes.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace BraneTro.Models.Response
{
    public class StockReceiveResponse : BaseOrderResponse
    {
        public StockReceiveResponse()
        {
        }

        public int UniqueId { get; set; }

        /// <summary>
        /// Electronic and PDF invoices share a colour. UNKNOWN and any unlisted value fall to the
        /// default, which matches INCOMPLETE_INVOICE.
        /// </summary>
        public Xamarin.Forms.Color Color
        {
            get
            {
                switch (ReceivingOrderType)
                {
                    case StockReceiveType.ELECTRONIC_CREDIT_NOTE:
                        return Xamarin.Forms.Color.FromHex("4575ad");
                    case StockReceiveType.ELECTRONIC_INVOICE:
                        return Xamarin.Forms.Color.FromHex("ce3737");
                    case StockReceiveType.NORMAL_ORDER:
                        return Xamarin.Forms.Color.FromHex("F1F1F3");
                    case StockReceiveType.PDF_INVOICE:
                        return Xamarin.Forms.Color.FromHex("ce3737");
                    case StockReceiveType.REQUISITION_IN:
                        return Xamarin.Forms.Color.FromHex("2c5f99");
                    case StockReceiveType.INCOMPLETE_INVOICE:
                        return Xamarin.Forms.Color.FromHex("f2f5a9");
					case StockReceiveType.ORDER_RECEIVED:
						return Xamarin.Forms.Color.White;
                    case StockReceiveType.UNKNOWN:
                    default:
                        return Xamarin.Forms.Color.FromHex("f2f5a9");
                }
            }
        }

        public int ProformaInvoiceId { get; set; }

        /// <summary>
        /// With no default branch, any value not listed keeps the empty label, just as UNKNOWN
        /// does.
        /// </summary>
        public String Type
        {
            get
            {
                var type = "";
                switch (ReceivingOrderType)
                {
                    case StockReceiveType.ELECTRONIC_CREDIT_NOTE:
                        type = "E-Credit Note";
                        break;
                    case StockReceiveType.ELECTRONIC_INVOICE:
                        type = "E-Invoice";
                        break;
                    case StockReceiveType.NORMAL_ORDER:
                        type = "Normal Order";
                        break;
                    case StockReceiveType.PDF_INVOICE:
                        type = "PDF Invoice";
                        break;
                    case StockReceiveType.REQUISITION_IN:
                        type = "E-Requisition";
                        break;
                    case StockReceiveType.INCOMPLETE_INVOICE:
                        type = "Receipt";
                        break;
					case StockReceiveType.ORDER_RECEIVED:
                        type = "Order Received";
                        break;
                    case StockReceiveType.UNKNOWN:
                        type = "";
                        break;
				}               
                return type;
            }
        }

        public Boolean IsHavingParkItems { get; set; }

        public Boolean IsLockedInPricing { get; set; }

        public Boolean IsSplit { get; set; }

        [JsonConverter(typeof(ReciveOrderEnumConverter))]
        public StockReceiveType ReceivingOrderType { get; set; }

        [JsonConverter(typeof(ReciveOrderEnumConverter))]
        public StockReceiveStatus Status { get; set; }
    }

    /// <summary>
    /// Receive order enum converter.
    /// 
    /// This is a json converter to handle 
    /// Unknown StockReceiveType from the server. This will read the string and set an
    /// known value StockReceiveType.UNKNOWN or Unknow StockReceiveStatus.UNKNOWN
    /// </summary>
    public class ReciveOrderEnumConverter : Newtonsoft.Json.Converters.StringEnumConverter
    {

        /// <summary>
        /// Example: the string "SOMETHING_NEW" for Status returns StockReceiveStatus.UNKNOWN
        /// without reaching the base converter, and so does an integer that is not defined.
        /// IsDefined compares names exactly, so a defined name written in a different case also
        /// becomes UNKNOWN. An undefined value for any other enum type still goes to the base
        /// converter.
        /// </summary>
        public override Object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {

            // Checks the raw token text against the enum names, or an integer against the enum
            // values, before handing it to the base converter, which would throw on an unknown
            // name.
            var value = reader.TokenType == JsonToken.Integer ? Enum.ToObject(objectType, reader.Value) : reader.Value.ToString();
            if (!Enum.IsDefined(objectType, value))
            {
                if (objectType.Equals(typeof(StockReceiveStatus)))
                {
                    return StockReceiveStatus.UNKNOWN;
                }
                else if (objectType.Equals(typeof(StockReceiveType)))
                {
                    return StockReceiveType.UNKNOWN;
                }
            }
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }
}
