// Stand-in for the app's web API server: the whiteboard requests that replayed offline orders send (until the whiteboard area's own are merged).
namespace BraneTro.Server
{
    public class OfflineOrderStatusRequest
    {
        public int stockOrderId { get; set; }
        public string orderStatus { get; set; }
        public bool isForSingleOrder { get; set; } = true;
    }

    public class OfflineWhiteboardRequest
    {
        public int id { get; set; }
        public DateTime whiteboardDate { get; set; }
        public List<OfflineWhiteboardItem> whiteboardStockOrderDetails { get; set; }
    }

    public class OfflineWhiteboardItem
    {
        public int stockSupplierId { get; set; }
        public double supplierCost { get; set; }
        public double stockQty { get; set; }
    }
}
