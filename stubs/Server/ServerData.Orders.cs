// Stand-in for the app's web API server: the stock-ordering store (orders, templates, delivery days, par levels, counts).
namespace BraneTro.Server
{
    public partial class ServerData
    {
        public List<StockOrder> StockOrders { get; set; } = new();
        public List<SupplierDelivery> SupplierDeliveries { get; set; } = new();
        public List<StockParLevel> StockParLevels { get; set; } = new();
        public List<StocktakeCount> StocktakeCounts { get; set; } = new();
        public List<RequisitionStockSupplier> RequisitionStockSuppliers { get; set; } = new();
        public List<StockRecipe> StockRecipes { get; set; } = new();

        public const string OrderSaved = "SAVED", OrderEmailSent = "EMAIL_SENT", RequisitionSent = "REQUISITION_SENT";

        public Supplier FindSupplier(int supplierId) => Suppliers.FirstOrDefault(s => s.SupId == supplierId);

        // The supplying outlet's item behind a stock supplier id, whether it is one of StockSuppliers or
        // the id a requisition supplier's item has for the ordering outlet.
        public StockSupplier FindStockSupplier(int stockSupplierId) =>
            StockSuppliers.FirstOrDefault(s => s.StockSupplierId == stockSupplierId)
            ?? RequisitionStockSuppliers.Where(r => r.StockSupplierId == stockSupplierId)
                .Select(r => StockSuppliers.FirstOrDefault(s => s.StockSupplierId == r.ActualStockSupplierId)).FirstOrDefault();

        public StockOrder FindOrder(int outletId, int stockOrderId)
        {
            lock (StockOrders) return StockOrders.FirstOrDefault(o => o.OutletId == outletId && o.StockOrderId == stockOrderId);
        }

        // A saved order that was e-mailed to its supplier (report code 1) shows as sent.
        public string OrderStatus(StockOrder order)
        {
            if (order.Status == OrderSaved)
                lock (Mails)
                    if (Mails.Any(m => m.StockOrderId == order.StockOrderId && m.ReportCode == "1" && m.OutletId == order.OutletId))
                        return OrderEmailSent;
            return order.Status;
        }

        public static double OrderTotal(StockOrder order) => Math.Round(order.Lines.Sum(l => l.StockQty * l.StockOrderCost), 2);

        // Null when the supplier delivers on that day, else why not.
        public string DeliveryRefusal(int supplierId, DateTime date)
        {
            var supplier = FindSupplier(supplierId);
            if (supplier == null) return $"Supplier {supplierId} was not found.";
            var days = SupplierDeliveries.FirstOrDefault(d => d.SupplierId == supplierId)?.DeliveryDays;
            if (days == null || days.Contains(date.DayOfWeek.ToString(), StringComparer.OrdinalIgnoreCase)) return null;
            return $"{supplier.SupName} does not deliver on {date.DayOfWeek}s ({date:dd/MM/yyyy}). Delivery days: {string.Join(", ", days)}.";
        }

        // Adds (id -1) or updates an order of the outlet with the lines sent: lines with id -1 are added,
        // others updated. The supplier is that of the lines. Returns the order, or null with the reason.
        public StockOrder SaveOrder(Session caller, StockOrderSaveRequest request, out string refusal)
        {
            refusal = null;
            var lines = request.StockOrderDetails ?? new List<StockOrderSaveLine>();
            if (lines.Count == 0) { refusal = "You can not save an empty order."; return null; }
            var unknown = lines.FirstOrDefault(l => FindStockSupplier(l.StockSupplierId) == null);
            if (unknown != null) { refusal = $"Stock item {unknown.StockSupplierId} ({unknown.StockDesc}) was not found."; return null; }
            var suppliers = lines.Select(l => FindStockSupplier(l.StockSupplierId).SupplierId).Distinct().ToList();
            lock (StockOrders)
            {
                StockOrder order;
                if (request.StockOrderId > 0)
                {
                    order = FindOrder(caller.OutletId, request.StockOrderId);
                    if (order == null) { refusal = $"Order {request.StockOrderId} was not found."; return null; }
                }
                else
                {
                    order = new StockOrder
                    {
                        StockOrderId = StockOrders.Select(o => o.StockOrderId).DefaultIfEmpty(0).Max() + 1,
                        OutletId = caller.OutletId,
                        Status = OrderSaved,
                        CreatedDate = DateTime.Now,
                        CreatedBy = caller.User.FullName,
                    };
                    StockOrders.Add(order);
                }
                order.StockOrderDate = request.StockOrderDate;
                order.StockOrderNo = request.StockOrderNo;
                order.IsTemplate = request.IsTemplate;
                order.TemplateName = request.TemplateName;
                order.MetaData = request.MetaData;
                order.SupplierId = suppliers.Count == 1 ? suppliers[0] : -1;
                var nextLineId = StockOrders.SelectMany(o => o.Lines).Select(l => l.StockOrderDetailId).DefaultIfEmpty(0).Max() + 1;
                foreach (var sent in lines)
                {
                    var line = sent.StockOrderDetailId > 0 ? order.Lines.FirstOrDefault(l => l.StockOrderDetailId == sent.StockOrderDetailId) : null;
                    if (line == null)
                        order.Lines.Add(line = new StockOrderLine { StockOrderDetailId = nextLineId++ });
                    line.StockSupplierId = sent.StockSupplierId;
                    line.StockQty = sent.StockQty;
                    line.StockOrderCost = sent.StockOrderCost;
                    line.Notes = sent.Notes;
                }
                return order;
            }
        }

        // The last count of the stock at the outlet on or before the date; 0 when never counted.
        public double LastCount(int outletId, int stockId, DateTime date) =>
            StocktakeCounts.Where(c => c.OutletId == outletId && c.StockId == stockId && c.StocktakeDate.Date <= date.Date)
                .OrderByDescending(c => c.StocktakeDate).Select(c => c.QtyCount).FirstOrDefault();

        public double ParLevel(Stock stock, int parLevelCategoryId) =>
            StockParLevels.FirstOrDefault(p => p.StockId == stock.StockId && p.StockParLevelCategoryId == parLevelCategoryId)?.ParLevel ?? stock.StockParLevel;
    }
}
