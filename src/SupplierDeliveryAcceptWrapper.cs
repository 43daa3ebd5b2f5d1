/*
 * Plain data holder with an order date, a supplier id and a nullable order total.
 */
using System;

namespace BraneTro
{
    public class SupplierDeliveryAcceptWrapper
    {
        public DateTime stockOrderDate { get; set; }
        public int supplierId { get; set; }
        public double? orderTotalValue { get; set; }
    }
}
