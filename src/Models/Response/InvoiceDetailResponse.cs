/*
 * One invoice line extending the shared supplier-stock response with codes, quantities, costs,
 * discounts, freight, tax and totals. Its checked and parked flags come from a JSON status in
 * MetaData. Assigning MetaData sets or clears both flags, and they can also be assigned directly
 * afterwards, so the last assignment wins.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Xamarin.Forms;

namespace BraneTro.Models.Response
{
    public class InvoiceDetailResponse : BaseSupplierStockResponse
    {
        /// <summary>
        /// Holds the raw text exactly as assigned; the getter returns it even when it could not be
        /// parsed.
        /// </summary>
        protected string _metaData;

        /// <summary>
        /// Protected so subclasses can set the flags without going through MetaData.
        /// </summary>
        protected bool _isChecked;
        protected bool _isParked;

        public int ProformaInvoiceDetailId { get; set; }
        public int ProformaInvoiceId { get; set; }
        public string SupplierStockCode { get; set; }
        public string StockDesc { get; set; }
        public double StockUnit { get; set; }
        public int StockUnitOfMeasurementId { get; set; }
        public string StockUnitOfMeasurementName { get; set; }
        /// <summary>
        /// Virtual so a subclass can override it; Json.NET uses the key stockQty.
        /// </summary>
        [JsonProperty("stockQty")]
        public virtual double StockQty { get; set; }
        public int StockId { get; set; }

        public double SupplierCost { get; set; }
        public double DiscountPercentage { get; set; }
        public bool IsGstApplied { get; set; }
        public double TotalAmountFromInvoiceRipper { get; set; }
        public double TotalDiscount { get; set; }
        public double TotalFreight { get; set; }
        public double InvoiceDetailTax { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime InvoiceDate { get; set; }
        public double TotalTax { get; set; }
        public double TotalAmount { get; set; }
        public bool IsReturned { get; set; } = false;

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
            }
        }

        public bool IsParked
        {
            get
            {
                return _isParked;
            }
            set
            {
                _isParked = value;
            }
        }

        /// Gets or sets the meta data. Included checked and parked status
        public string MetaData { get {

                return _metaData;
            }
            set {
                _metaData = value;
                // A plain text search for "status" first, so text that does not mention it is
                // never parsed; text that is not a JSON object, or has no top-level "status", is
                // read as no status.
                if (_metaData != null && _metaData.IndexOf("status") != -1)
                {
                        JObject metaData = null;
                        try { metaData = JObject.Parse(_metaData); } catch (JsonReaderException) { }
                        var status = metaData?["status"]?.ToObject<string>();
                        if (!String.IsNullOrEmpty(status))
                        {
                            // Matching is exact and case-sensitive. For example,
                            // {"status":"PARKED"} gives IsChecked false and IsParked true, while
                            // "parked" or any other non-empty value matches no branch and leaves
                            // both flags as they were.
                            if (string.Equals(status, "NONE"))
                            {
                                IsChecked = false;
                                IsParked = false;

                            }
                            else if (string.Equals(status, "PARKED"))
                            {
                                IsChecked = false;
                                IsParked = true;

                            }
                            else if (string.Equals(status, "CHECKED"))
                            {
                                IsChecked = true;
                                IsParked = false;

                            }
                    }
                    else
                        {
                        // Text that mentions "status" but has no usable status, such as
                        // {"status":""} or an unparsable string, clears both flags.
                        IsChecked = false;
                        IsParked = false;
                    }
                    
                }
                else
                {
                    // Null text clears both flags. So does text lacking the lower-case word
                    // "status", which includes a key spelled "Status".
                    IsChecked = false;
                    IsParked = false; 
                }
            }
        }

        public bool IsLockedInPricing { get; set; }

        public string ProformaMetaData { get; set; }

        public string PdfFile { get; set; }
    }
}
