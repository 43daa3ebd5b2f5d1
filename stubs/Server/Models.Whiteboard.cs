// Stand-in for the app's web API server: the records of the whiteboard (advertisements, their orders and messages) and its requests.
namespace BraneTro.Server
{
    // An advertisement shown on the whiteboard, in the shape the app reads (BraneTro.Advertisement).
    public class Advertisement
    {
        public string AdvId { get; set; }
        public string AdvTitle { get; set; }
        public string AdvDescription { get; set; }
        public string AdvImageUrl { get; set; }
        public string AdvVideoId { get; set; }
        public string AdvProLink { get; set; }
        public int AdvUploadType { get; set; }
        public string AdvSupplierId { get; set; }
        public string AdvSupplierCompany { get; set; }
        public string AdvSupplierABNNo { get; set; }
        public string AdvSupplierWebsite { get; set; }
        public string AdvOrderCusName { get; set; }
        public string AdvOrderCusPhone { get; set; }
        public string AdvOrderCusCompany { get; set; }
        public string AdvOrderCusEmail { get; set; }
        public string AdvOrderCusAddress { get; set; }
        public List<AdProduct> APIProductAds { get; set; } = new();
    }

    // A product of an advertisement; type 1 can be ordered from the whiteboard.
    public class AdProduct
    {
        public string AdvProductId { get; set; }
        public int AdvProductTypeId { get; set; }
        public string AdvProductTypeTitle { get; set; }
        public double AdvProductPrice { get; set; }
        public string AdvProductName { get; set; }
        public string AdvProductDescription { get; set; }
        public string AdvProductUnit { get; set; }
        public int AdvProductQuantity { get; set; }
        public double AdvProductTotal { get; set; }
        public string AdvProductCode { get; set; }
        public int AdvProductAmount { get; set; }
        public string AdvProductPackageType { get; set; }
    }

    // An order an outlet placed from an advertisement.
    public class AdOrder
    {
        public int AdOrderId { get; set; }
        public int OutletId { get; set; }
        public int UserId { get; set; }
        public string AdvertisementId { get; set; }
        public string OrderNo { get; set; }
        public DateTime Created { get; set; }
        public string CustomerName { get; set; }
        public string CustomerCompany { get; set; }
        public string CustomerEmail { get; set; }
        public string Notes { get; set; }
        public List<AdOrderLine> Lines { get; set; } = new();
        public double Total => Math.Round(Lines.Sum(l => l.Quantity * l.UnitPrice), 2);
    }

    public class AdOrderLine
    {
        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public double Quantity { get; set; }
        public double UnitPrice { get; set; }
    }

    // A message an outlet sent to an advertiser.
    public class AdContact
    {
        public int AdContactId { get; set; }
        public int OutletId { get; set; }
        public int UserId { get; set; }
        public DateTime Sent { get; set; }
        public string AdvertisementId { get; set; }
        public string ContactSubject { get; set; }
        public string ContactContents { get; set; }
        public string ContactEmail { get; set; }
        public string ContactName { get; set; }
        public string ContactPhone { get; set; }
        public string ContactCompany { get; set; }
        public string ContactAddress { get; set; }
    }

    public class OrderStatusRequest
    {
        public int stockOrderId { get; set; }
        public string orderStatus { get; set; }
        public bool isForSingleOrder { get; set; } = true;
    }

    public class WhiteboardItemsRequest
    {
        public int id { get; set; }
        public DateTime whiteboardDate { get; set; }
        public List<WhiteboardItem> whiteboardStockOrderDetails { get; set; }
    }

    public class WhiteboardItem
    {
        public int _id { get; set; }
        public int stockSupplierId { get; set; }
        public double supplierCost { get; set; }
        public double stockQty { get; set; }
        public int whiteboardStockItemRequestId { get; set; }
    }

    // AdOrderRequest of the app: the order as a stock order (orderWrapper) and as the advertiser's order (adsOrderWrapper).
    public class AdOrderRequest
    {
        public AdStockOrderWrapper orderWrapper { get; set; }
        public AdsOrderWrapper adsOrderWrapper { get; set; }
    }

    public class AdStockOrderWrapper
    {
        public string advertisementId { get; set; }
        public string supplierGUID { get; set; }
        public string supplierName { get; set; }
        public double stockOrderTotal { get; set; }
        public string stockOrderNo { get; set; }
    }

    public class AdsOrderWrapper
    {
        public string orderCusName { get; set; }
        public string orderCusCompany { get; set; }
        public string orderCusEmail { get; set; }
        public string orderNotes { get; set; }
        public string advertisementId { get; set; }
        public double orderTotalPrice { get; set; }
        public List<AdsOrderLine> OrderLines { get; set; }
    }

    public class AdsOrderLine
    {
        public string productId { get; set; }
        public double orderLineQuantity { get; set; }
        public double orderLineUnitPrice { get; set; }
        public double orderLineTotalPrice { get; set; }
    }
}
