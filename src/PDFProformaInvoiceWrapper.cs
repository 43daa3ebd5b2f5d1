/*
 * Plain data classes describing a proforma invoice: a header with supplier, delivery, date and
 * total fields, a list of line details, and a list of user notes. No values are computed here;
 * whatever fills them must keep the totals consistent with the lines.
 */
using System;
using System.Collections.Generic;

namespace BraneTro
{
    /// <summary>
    /// Freight is held both tax-exclusive and tax-inclusive, and IsTaxInclusive says which basis
    /// applies. TotalDiscount and Rounding are nullable, so they can be absent rather than zero.
    /// </summary>
    public class PDFProformaInvoiceWrapper
    {
        public string DocumentType { get; set; }
        public string InvoiceNumber { get; set; }
        public string ImageFilePath { get; set; }
        public string SupplierName { get; set; }
        public string SupplierABN { get; set; }
        public string DeliverTo { get; set; }
        public string LORRIRIAReceiverEmailAddress { get; set; }
        public string OrderReferenceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime PromisedDate { get; set; }
        public double TaxExclusiveFreight { get; set; }
        public double TaxInclusiveFreight { get; set; }
        public bool IsTaxInclusive { get; set; }
        public double TotalTax { get; set; }
        public double TotalLines { get; set; }
        public double TotalAmount { get; set; }
        public double? TotalDiscount { get; set; }
        public double? Rounding { get; set; }
        public List<PDFProformaInvoiceDetailWrapper> InvoiceDetails { get; set; }
        public List<PDFProformaInvoiceDetailUserNoteWrapper> UserNotes { get; set; }
    }

    /// <summary>
    /// One invoice line, with unit price and total each given both tax-exclusive and tax-inclusive,
    /// plus a discount percentage and subtotal.
    /// </summary>
    public class PDFProformaInvoiceDetailWrapper
    {
        public string ItemNumber { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public double TaxExclusiveTotal { get; set; }
        public double TaxInclusiveTotal { get; set; }
        public double TaxBasisAmount { get; set; }
        public double Quantity { get; set; }
        public double TaxExclusiveUnitPrice { get; set; }
        public double TaxInclusiveUnitPrice { get; set; }
        public double DiscountPercentage { get; set; }
        public double SubTotal { get; set; }
    }

    /// <summary>
    /// A note attached to the invoice, with the full name of whoever wrote it.
    /// </summary>
    public class PDFProformaInvoiceDetailUserNoteWrapper
    {
        public string Fullname { get; set; }
        public string Note { get; set; }
    }
}
