/*
 * Plain data holder pairing a supplier id and a deallocate flag with lists of stock-supplier ids
 * and outlet ids.
 */
namespace BraneTro
{
    public class AllocateStocksToOutletsWrapper
    {
        public int supplierId { get; set; }
        public System.Collections.Generic.List<int> stockSupplierIds { get; set; }
        public System.Collections.Generic.List<int> outletIds { get; set; }
        public bool isDeallocate { get; set; }
    }
}
