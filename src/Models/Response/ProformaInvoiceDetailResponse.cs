/*
 * One proforma invoice line: item number, description, unit, tax-exclusive and inclusive totals
 * and unit prices, quantity, subtotal and discount. It also carries credit-note adjustment
 * quantities and a pricing lock flag. The amounts are virtual so subclasses can override them, and
 * nothing is computed here.
 */
namespace BraneTro.Models.Response
{
    public class ProformaInvoiceDetailResponse
    {
        public int ProformaInvoiceDetailId { get; set; }
        public string ItemNumber { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public virtual double TaxExclusiveTotal { get; set; }
        public virtual double TaxInclusiveTotal { get; set; }
        public virtual double TaxBasisAmount { get; set; }
        public virtual double Quantity { get; set; }
        public virtual double SubTotal { get; set; }
        public virtual double TaxExclusiveUnitPrice { get; set; }
        public virtual double TaxInclusiveUnitPrice { get; set; }
        public virtual double DiscountPercentage { get; set; }
        public string LORRIRIAStockDesc { get; set; }
        public string LORRIRIASupplierStockCode { get; set; }

        public double AdjustQuantityForCreditNote { get; set; }
        public double QuantityNeedRefund { get; set; }
        public bool IsLockedInPricing { get; set; }

    }
}
