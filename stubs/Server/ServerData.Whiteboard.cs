// Stand-in for the app's web API server: the whiteboard store (a date's multi-supplier orders, advertisements, their orders and messages, supplier contacts).
using System.Text.Json.Serialization;

namespace BraneTro.Server
{
    public partial class ServerData
    {
        public List<Advertisement> Advertisements { get; set; } = new();
        [JsonIgnore] public List<AdOrder> AdOrders { get; } = new();
        [JsonIgnore] public List<AdContact> AdContacts { get; } = new();

        public const string MultiSuppliersOrder = "MULTI_SUPPLIERS_ORDER";

        // The outlet's orders on the whiteboard of that day.
        public List<StockOrder> WhiteboardOrders(int outletId, DateTime date)
        {
            lock (StockOrders)
                return StockOrders.Where(o => o.OutletId == outletId && !o.IsTemplate && o.Status == MultiSuppliersOrder && o.StockOrderDate.Date == date.Date)
                    .OrderBy(o => o.StockOrderId).ToList();
        }

        // Puts the order (or, not for a single order, every order of the outlet on its day) on the whiteboard; null, or why not.
        public string PutOnWhiteboard(int outletId, OrderStatusRequest request)
        {
            if (request.orderStatus != MultiSuppliersOrder) return $"The status {request.orderStatus} cannot be set here.";
            lock (StockOrders)
            {
                var order = FindOrder(outletId, request.stockOrderId);
                if (order == null) return $"Order {request.stockOrderId} was not found.";
                if (order.IsTemplate) return $"The template {order.TemplateName} cannot go on the whiteboard.";
                foreach (var o in request.isForSingleOrder ? new List<StockOrder> { order }
                             : StockOrders.Where(o => o.OutletId == outletId && !o.IsTemplate && o.StockOrderDate.Date == order.StockOrderDate.Date).ToList())
                    o.Status = MultiSuppliersOrder;
            }
            return null;
        }

        // Adds the items to the whiteboard of the day: each to the day's whiteboard order of its supplier (a new one when there
        // is none), a stock already there gaining the quantity. Returns the orders changed, or null with the reason.
        public List<StockOrder> AddToWhiteboard(Session caller, WhiteboardItemsRequest request, out string refusal)
        {
            refusal = null;
            var items = (request.whiteboardStockOrderDetails ?? new List<WhiteboardItem>()).Where(i => i.stockQty > 0).ToList();
            if (request.whiteboardDate == default) { refusal = "The whiteboard date is missing."; return null; }
            if (items.Count == 0) { refusal = "There are no items to add to the whiteboard."; return null; }
            var unknown = items.FirstOrDefault(i => FindStockSupplier(i.stockSupplierId) == null);
            if (unknown != null) { refusal = $"Stock item {unknown.stockSupplierId} was not found."; return null; }
            var changed = new List<StockOrder>();
            lock (StockOrders)
            {
                var nextLineId = StockOrders.SelectMany(o => o.Lines).Select(l => l.StockOrderDetailId).DefaultIfEmpty(0).Max() + 1;
                foreach (var item in items)
                {
                    var supplierId = FindStockSupplier(item.stockSupplierId).SupplierId;
                    var order = WhiteboardOrders(caller.OutletId, request.whiteboardDate).FirstOrDefault(o => o.SupplierId == supplierId);
                    if (order == null)
                    {
                        order = new StockOrder
                        {
                            StockOrderId = StockOrders.Select(o => o.StockOrderId).DefaultIfEmpty(0).Max() + 1,
                            OutletId = caller.OutletId,
                            StockOrderDate = request.whiteboardDate.Date,
                            StockOrderNo = $"WB-{request.whiteboardDate:yyyyMMdd}-{supplierId}",
                            SupplierId = supplierId,
                            Status = MultiSuppliersOrder,
                            CreatedDate = DateTime.Now,
                            CreatedBy = caller.User.FullName,
                        };
                        StockOrders.Add(order);
                    }
                    var line = order.Lines.FirstOrDefault(l => l.StockSupplierId == item.stockSupplierId);
                    if (line == null)
                        order.Lines.Add(line = new StockOrderLine { StockOrderDetailId = nextLineId++, StockSupplierId = item.stockSupplierId, StockOrderCost = item.supplierCost, Notes = "" });
                    line.StockQty += item.stockQty;
                    if (!changed.Contains(order)) changed.Add(order);
                }
            }
            return changed;
        }

        public Advertisement FindAdvertisement(string advId) =>
            Advertisements.FirstOrDefault(a => string.Equals(a.AdvId, advId, StringComparison.OrdinalIgnoreCase));

        // Keeps an order placed from an advertisement: its lines with a quantity, at the advertised prices; null with the reason.
        public AdOrder PlaceAdOrder(Session caller, AdOrderRequest request, out string refusal)
        {
            refusal = null;
            var ad = FindAdvertisement(request.adsOrderWrapper?.advertisementId ?? request.orderWrapper?.advertisementId);
            if (ad == null) { refusal = "The advertisement was not found."; return null; }
            var lines = (request.adsOrderWrapper.OrderLines ?? new List<AdsOrderLine>()).Where(l => l.orderLineQuantity > 0).ToList();
            if (lines.Count == 0) { refusal = "You can not send an empty order."; return null; }
            var unknown = lines.FirstOrDefault(l => !ad.APIProductAds.Any(p => p.AdvProductId == l.productId));
            if (unknown != null) { refusal = $"Product {unknown.productId} is not in the advertisement {ad.AdvTitle}."; return null; }
            lock (AdOrders)
            {
                var order = new AdOrder
                {
                    AdOrderId = AdOrders.Count + 1,
                    OutletId = caller.OutletId,
                    UserId = caller.User.UserId,
                    AdvertisementId = ad.AdvId,
                    OrderNo = request.orderWrapper?.stockOrderNo,
                    Created = DateTime.Now,
                    CustomerName = request.adsOrderWrapper.orderCusName,
                    CustomerCompany = request.adsOrderWrapper.orderCusCompany,
                    CustomerEmail = request.adsOrderWrapper.orderCusEmail,
                    Notes = request.adsOrderWrapper.orderNotes,
                    Lines = lines.Select(l => (l, p: ad.APIProductAds.First(p => p.AdvProductId == l.productId)))
                        .Select(x => new AdOrderLine { ProductId = x.p.AdvProductId, ProductName = x.p.AdvProductName, Quantity = x.l.orderLineQuantity, UnitPrice = x.p.AdvProductPrice }).ToList(),
                };
                AdOrders.Add(order);
                return order;
            }
        }

        // Keeps a message to an advertiser; null with the reason.
        public AdContact AddAdContact(Session caller, AdContact message, out string refusal)
        {
            refusal = null;
            if (FindAdvertisement(message.AdvertisementId) == null) { refusal = "The advertisement was not found."; return null; }
            if (string.IsNullOrWhiteSpace(message.ContactSubject) && string.IsNullOrWhiteSpace(message.ContactContents)) { refusal = "The message is empty."; return null; }
            lock (AdContacts)
            {
                message.AdContactId = AdContacts.Count + 1;
                message.OutletId = caller.OutletId;
                message.UserId = caller.User.UserId;
                message.Sent = DateTime.Now;
                AdContacts.Add(message);
            }
            return message;
        }

        // Adds (ContactId -1) or updates supplier contacts; a new one without an outlet is the caller's. Null, or why not.
        public string SaveContacts(Session caller, List<SupplierContact> contacts)
        {
            if (contacts.Count == 0) return "There is no contact to save.";
            var noSupplier = contacts.FirstOrDefault(c => FindSupplier(c.SupplierId) == null);
            if (noSupplier != null) return $"Supplier {noSupplier.SupplierId} was not found.";
            if (contacts.Any(c => string.IsNullOrWhiteSpace(c.Email))) return "Email address cannot be empty.";
            lock (Contacts)
            {
                var missing = contacts.FirstOrDefault(c => c.ContactId > 0 && !Contacts.Any(x => x.ContactId == c.ContactId));
                if (missing != null) return $"Contact {missing.ContactId} was not found.";
                foreach (var c in contacts)
                {
                    c.ContactFirstName ??= "";
                    c.PhoneNo ??= "";
                    if (c.OutletId <= 0) c.OutletId = caller.OutletId;
                    if (c.ContactId > 0)
                        Contacts[Contacts.FindIndex(x => x.ContactId == c.ContactId)] = c;
                    else
                    {
                        c.ContactId = Contacts.Select(x => x.ContactId).DefaultIfEmpty(0).Max() + 1;
                        Contacts.Add(c);
                    }
                }
            }
            return null;
        }

        // The supplier's active contacts kept by the outlet or an outlet above or below it.
        public List<SupplierContact> ContactsFor(int outletId, int supplierId)
        {
            var related = OutletsUnder(outletId).Select(o => o.OutletId).ToHashSet();
            lock (Contacts)
                return Contacts.Where(c => c.SupplierId == supplierId && c.IsActive
                        && (related.Contains(c.OutletId) || OutletsUnder(c.OutletId).Any(o => o.OutletId == outletId)))
                    .OrderByDescending(c => c.IsPrimary).ThenBy(c => c.ContactFirstName).ToList();
        }
    }
}
