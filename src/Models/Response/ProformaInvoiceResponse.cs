/*
 * Header of a proforma invoice: number, invoice and promised dates, freight with and without tax,
 * tax, line total, overall amount, discount, rounding, supplier, status and flags. PromisedDate
 * and outletId are nullable, so absent values stay null instead of defaulting to zero.
 */
using System;
namespace BraneTro.Models.Response
{
    public class ProformaInvoiceResponse
    {
        public int ProformaInvoiceId { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime? PromisedDate { get; set; }
        public double TaxExclusiveFreight { get; set; }
        public double TaxInclusiveFreight { get; set; }
        public double TotalTax { get; set; }
        public double TotalLines { get; set; }
        public double TotalAmount { get; set; }
        public bool IsTaxInclusive { get; set; }
        public double Discount { get; set; }
        public double Rounding { get; set; }
        public bool IsReturned { get; set; }

        public int SupplierId { get; set; }
        public string SupplierName { get; set; }

        public bool IsActive { get; set; }
        public string Status { get; set; }

        public bool IsFromNormalOrder { get; set; }

        public int? outletId { get; set; }

    }
}
