/*
 * Exposes lower-camel aliases whose getters and setters forward to StockListItemViewModel's
 * properties, so values set through these names land in the inherited members. Each alias stores
 * nothing of its own; most add an 'active' prefix, and stockId maps to StockId.
 */
using BraneTro.Models.Response;
using Xamarin.Forms;

namespace BraneTro.ViewModels
{
    public class SearchStockListItemViewModel : StockListItemViewModel
    {
        public int stockId { get { return base.StockId; } set { base.StockId = value; } }
        public int activeStockSupplierId { get { return base.StockSupplierId; } set { base.StockSupplierId = value; } }
        public double activeSupplierCost { get { return base.SupplierCost; } set { base.SupplierCost = value; } }
        public string activeSupplierName { get { return base.SupplierName; } set { base.SupplierName = value; } }
        public int activeSupplierId { get { return base.SupplierId; } set { base.SupplierId = value; } }
        public string activeSupplierStockCode { get { return base.SupplierStockCode; } set { base.SupplierStockCode = value; } }
        public string activeSupplierUnitMeasurement { get { return base.SupplierUnitMeasurement; } set { base.SupplierUnitMeasurement = value; } }

    }
}
