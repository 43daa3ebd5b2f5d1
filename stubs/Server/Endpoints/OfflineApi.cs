// Stand-in for the app's web API server: putting an order and stock on the whiteboard, as replayed offline orders do
// (the least the offline area needs until the whiteboard area's own routes are merged).
namespace BraneTro.Server
{
    public static class OfflineApi
    {
        public static void Map(WebApplication app)
        {
            var orders = app.MapGroup("/api/StockOrder");

            orders.MapPost("/UpdateMultiSupplierOrderStatus", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<OfflineOrderStatusRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                if (request.orderStatus != ServerData.OnWhiteboard) return Api.Fail($"The status {request.orderStatus} cannot be set here.");
                var order = data.FindOrder(http.Caller().OutletId, request.stockOrderId);
                if (order == null) return Api.Fail($"Order {request.stockOrderId} was not found.");
                lock (data.StockOrders) order.Status = request.orderStatus;
                return Api.Ok(info: $"Order {order.StockOrderNo} is on the whiteboard", returnId: order.StockOrderId);
            });

            orders.MapPost("/AddNewStockItemToWhiteboardOrder", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<OfflineWhiteboardRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                var changed = data.AddStockToWhiteboard(http.Caller(), request, out var refusal);
                return changed == null ? Api.Fail(refusal)
                    : Api.Ok(changed.Select(o => new { stockOrderId = o.StockOrderId }).ToList(), $"Items added to the whiteboard of {request.whiteboardDate:dd/MM/yyyy}");
            });
        }
    }
}
