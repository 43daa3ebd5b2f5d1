// Stand-in for the app's web API server: the day's whiteboard as replayed offline orders reach it (until the whiteboard area's own is merged).
namespace BraneTro.Server
{
    public partial class ServerData
    {
        public const string OnWhiteboard = "MULTI_SUPPLIERS_ORDER";

        // Adds the items with a quantity to the day's whiteboard order of each one's supplier (a new one when there is none).
        // Returns the orders changed, or null with the reason.
        public List<StockOrder> AddStockToWhiteboard(Session caller, OfflineWhiteboardRequest request, out string refusal)
        {
            refusal = null;
            var items = (request.whiteboardStockOrderDetails ?? new List<OfflineWhiteboardItem>()).Where(i => i.stockQty > 0).ToList();
            if (items.Count == 0) { refusal = "There are no items to add to the whiteboard."; return null; }
            var unknown = items.FirstOrDefault(i => FindStockSupplier(i.stockSupplierId) == null);
            if (unknown != null) { refusal = $"Stock item {unknown.stockSupplierId} was not found."; return null; }
            lock (StockOrders)
            {
                var nextLineId = StockOrders.SelectMany(o => o.Lines).Select(l => l.StockOrderDetailId).DefaultIfEmpty(0).Max() + 1;
                var changed = new List<StockOrder>();
                foreach (var item in items)
                {
                    var supplierId = FindStockSupplier(item.stockSupplierId).SupplierId;
                    var order = StockOrders.FirstOrDefault(o => o.OutletId == caller.OutletId && o.Status == OnWhiteboard && !o.IsTemplate
                                                                && o.StockOrderDate.Date == request.whiteboardDate.Date && o.SupplierId == supplierId);
                    if (order == null)
                        StockOrders.Add(order = new StockOrder
                        {
                            StockOrderId = StockOrders.Select(o => o.StockOrderId).DefaultIfEmpty(0).Max() + 1, OutletId = caller.OutletId,
                            StockOrderDate = request.whiteboardDate.Date, StockOrderNo = $"WB-{request.whiteboardDate:yyyyMMdd}-{supplierId}",
                            SupplierId = supplierId, Status = OnWhiteboard, CreatedDate = DateTime.Now, CreatedBy = caller.User.FullName,
                        });
                    var line = order.Lines.FirstOrDefault(l => l.StockSupplierId == item.stockSupplierId);
                    if (line == null)
                        order.Lines.Add(line = new StockOrderLine { StockOrderDetailId = nextLineId++, StockSupplierId = item.stockSupplierId, StockOrderCost = item.supplierCost, Notes = "" });
                    line.StockQty += item.stockQty;
                    if (!changed.Contains(order)) changed.Add(order);
                }
                return changed;
            }
        }
    }
}
