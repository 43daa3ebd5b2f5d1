// Stand-in for the app's web API server: the whiteboard page, putting orders and stock on it, orders and messages from its advertisements, supplier contacts.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;

namespace BraneTro.Server
{
    public static class WhiteboardApi
    {
        public static void Map(WebApplication app)
        {
            // The page the app shows in its web view; the token comes in the address, not in a header.
            app.MapGet("/stockorder/Getwhiteboard", (HttpContext http, ServerData data) =>
            {
                var q = http.Request.Query;
                var session = data.FindSession(q["token"]);
                if (session == null) return Results.Content(Page("Whiteboard", $"<p>{Api.AuthDenied}</p>"), "text/html", Encoding.UTF8, 401);
                var text = q["date"].ToString();
                if (text == "") text = DateTime.Today.ToString("yyyy-MM-dd");
                if (!DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    return Results.Content(Page("Whiteboard", $"<p>The date {WebUtility.HtmlEncode(text)} is not valid.</p>"), "text/html", Encoding.UTF8, 400);
                return Results.Content(Whiteboard(data, session, date, q["ctbagent"]), "text/html", Encoding.UTF8);
            });

            var orders = app.MapGroup("/api/StockOrder");

            orders.MapPost("/UpdateMultiSupplierOrderStatus", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<OrderStatusRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                var refusal = data.PutOnWhiteboard(http.Caller().OutletId, request);
                return refusal == null ? Api.Ok(info: $"Order {request.stockOrderId} is on the whiteboard", returnId: request.stockOrderId) : Api.Fail(refusal);
            });

            orders.MapPost("/AddNewStockItemToWhiteboardOrder", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<WhiteboardItemsRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                var changed = data.AddToWhiteboard(http.Caller(), request, out var refusal);
                return changed == null ? Api.Fail(refusal)
                    : Api.Ok(changed.Select(o => new { stockOrderId = o.StockOrderId }).ToList(), $"Items added to the whiteboard of {request.whiteboardDate:dd/MM/yyyy}");
            });

            // The app only reads a success here; a refusal comes as an error whose Message it shows.
            orders.MapPost("/AddNewStockOrderFromLORRIRIAAds", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<AdOrderRequest>(http.Request);
                if (request?.adsOrderWrapper == null) return Api.Error(400, "The request is invalid.");
                var order = data.PlaceAdOrder(http.Caller(), request, out var refusal);
                return order == null ? Api.Error(400, refusal) : Api.Ok(new { adOrderId = order.AdOrderId, total = order.Total }, $"Order {order.OrderNo} sent", order.AdOrderId);
            });

            orders.MapPost("/AddContactFromLORRIRIAAds", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<AdContact>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                var message = data.AddAdContact(http.Caller(), request, out var refusal);
                return message == null ? Api.Fail(refusal) : Api.Ok(info: "Message sent", returnId: message.AdContactId);
            });

            app.MapPost("/api/Contact/UpdateSupplierContacts", async (HttpContext http, ServerData data) =>
            {
                var contacts = await Api.ReadBody<List<SupplierContact>>(http.Request);
                if (contacts == null) return Api.Error(400, "The request is invalid.");
                var refusal = data.SaveContacts(http.Caller(), contacts);
                return refusal == null ? Api.Ok(info: $"{contacts.Count} contact(s) saved", returnId: contacts[0].ContactId) : Api.Fail(refusal);
            });
        }

        static string H(object text) => WebUtility.HtmlEncode(Convert.ToString(text, CultureInfo.InvariantCulture) ?? "");

        static string Money(double value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        // A call of one of the app's web view callbacks (each takes one text argument), as an HTML attribute value.
        static string Call(string callback, string argument) => H($"{callback}({argument})");

        static string Js(object value) => JsonSerializer.Serialize(value, Api.Json);

        static string Page(string title, string body, string script = "") =>
            $"<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>{H(title)}</title></head>\n<body>\n{body}\n<script>\n{script}</script>\n</body></html>\n";

        // That day's whiteboard of the caller's outlet, by supplier, with the supplier's contacts, then the advertisements.
        static string Whiteboard(ServerData data, Session session, DateTime date, string agent)
        {
            var html = new StringBuilder();
            html.Append($"<h1>Whiteboard {date:dd/MM/yyyy}</h1>\n<input type=\"date\" id=\"date\" value=\"{date:yyyy-MM-dd}\" onchange=\"changeDate(this.value)\">\n");
            html.Append($"<button onclick=\"{Call("onRequestAddStock", $"JSON.stringify({Js(new { SupplierId = 0, IsRequisitionSupplier = false })})")}\">New order</button>\n");
            var orders = data.WhiteboardOrders(session.OutletId, date);
            List<(StockOrder Order, StockOrderLine Line, StockSupplier Item)> lines;
            lock (data.StockOrders)
                lines = orders.SelectMany(o => o.Lines.Select(l => (o, l, data.FindStockSupplier(l.StockSupplierId)))).Where(x => x.Item3 != null).ToList();
            if (lines.Count == 0)
                html.Append("<p class=\"empty\">No orders on the whiteboard for this date.</p>\n");
            foreach (var group in lines.GroupBy(x => x.Item.SupplierId).OrderBy(g => data.FindSupplier(g.Key)?.SupName))
            {
                var supplier = data.FindSupplier(group.Key);
                html.Append($"<section class=\"supplier\" id=\"supplier-{supplier.SupId}\">\n<h2>{H(supplier.SupName)}</h2>\n<table>\n<tr><th>Item</th><th>Qty</th><th>Unit</th><th>Cost</th><th>Subtotal</th><th>Order</th></tr>\n");
                foreach (var (order, line, item) in group)
                {
                    var stock = data.Stocks.First(s => s.StockId == item.StockId);
                    var unit = data.Uoms.FirstOrDefault(u => u.UOMId == item.SupplierUOMId)?.UOMShortname;
                    html.Append($"<tr><td>{H(stock.StockDesc)}</td><td>{H(line.StockQty)}</td><td>{H(unit)}</td><td>{Money(line.StockOrderCost)}</td><td>{Money(line.StockQty * line.StockOrderCost)}</td><td>{H(order.StockOrderNo)}</td></tr>\n");
                }
                html.Append($"</table>\n<p class=\"total\">Total {Money(group.Sum(x => x.Line.StockQty * x.Line.StockOrderCost))}</p>\n<ul class=\"contacts\">\n");
                foreach (var contact in data.ContactsFor(session.OutletId, supplier.SupId))
                    html.Append($"<li>{H(contact.ContactFirstName)} &lt;{H(contact.Email)}&gt; {H(contact.PhoneNo)}</li>\n");
                html.Append($"</ul>\n<button onclick=\"{Call("onRequestAddStock", $"JSON.stringify({Js(new { SupplierId = supplier.SupId, supplier.IsRequisitionSupplier })})")}\">Add stock</button>\n");
                html.Append($"<button onclick=\"{Call("onRequestAddContact", Js(supplier.SupId.ToString()))}\">Add contact</button>\n</section>\n");
            }
            html.Append("<aside class=\"ads\">\n");
            foreach (var (ad, i) in data.Advertisements.Select((ad, i) => (ad, i)))
            {
                html.Append($"<div class=\"ad\" id=\"ad-{H(ad.AdvId)}\">\n<h3>{H(ad.AdvTitle)}</h3>\n<p>{H(ad.AdvSupplierCompany)}: {H(ad.AdvDescription)}</p>\n");
                html.Append($"<img src=\"{H(ad.AdvImageUrl)}\" onclick=\"{Call("onClickAdImage", Js(ad.AdvProLink))}\">\n<ul class=\"products\">\n");
                foreach (var product in ad.APIProductAds)
                    html.Append($"<li>{H(product.AdvProductName)} {Money(product.AdvProductPrice)} per {H(product.AdvProductUnit)}</li>\n");
                html.Append($"</ul>\n<button onclick=\"{Call("onClickMoreInfo", $"JSON.stringify(window.ads[{i}])")}\">More info</button>\n<button onclick=\"{Call("onClickContact", $"JSON.stringify(window.ads[{i}])")}\">Contact</button>\n");
                if (ad.APIProductAds.FirstOrDefault()?.AdvProductTypeId == 1)
                    html.Append($"<button onclick=\"{Call("onClickOrder", $"JSON.stringify(window.ads[{i}])")}\">Order</button>\n");
                List<AdOrder> placed;
                lock (data.AdOrders) placed = data.AdOrders.Where(o => o.OutletId == session.OutletId && o.AdvertisementId == ad.AdvId).ToList();
                foreach (var order in placed)
                    html.Append($"<p class=\"ad-order\">Ordered {order.Created:dd/MM/yyyy} ({H(order.OrderNo)}): {H(string.Join(", ", order.Lines.Select(l => $"{l.Quantity} x {l.ProductName}")))}, total {Money(order.Total)}</p>\n");
                List<AdContact> sent;
                lock (data.AdContacts) sent = data.AdContacts.Where(c => c.OutletId == session.OutletId && c.AdvertisementId == ad.AdvId).ToList();
                foreach (var message in sent)
                    html.Append($"<p class=\"ad-message\">Message sent {message.Sent:dd/MM/yyyy}: {H(message.ContactSubject)}</p>\n");
                html.Append("</div>\n");
            }
            html.Append("</aside>");
            var script = $@"window.agent = {Js(agent ?? "")};
window.ads = {Js(data.Advertisements)};
window.currentDate = new Date({date.Year}, {date.Month - 1}, {date.Day});
window.pendingAction = null;
window.confirmLastAction = function (ok) {{ var next = window.pendingAction; window.pendingAction = null; if (ok && next) next(); }};
window.reloadWhiteboard = function (d) {{ location.href = location.href.replace(/date=[^&]*/, 'date=' + String(d).substring(0, 10)); }};
function changeDate(value) {{ var p = value.split('-'); window.currentDate = new Date(p[0], p[1] - 1, p[2]); dateCallback(window.currentDate.toJSON()); window.reloadWhiteboard(value); }}
window.addEventListener('load', function () {{ csFinishedLoading('{date:yyyy-MM-dd}'); }});
";
            return Page($"Whiteboard {date:dd/MM/yyyy}", html.ToString(), script);
        }
    }
}
