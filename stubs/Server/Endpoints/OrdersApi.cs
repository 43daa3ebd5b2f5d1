// Stand-in for the app's web API server: stock orders, templates, suppliers, their contacts, stock lists and categories.
using System.Globalization;

namespace BraneTro.Server
{
    public static class OrdersApi
    {
        public static void Map(WebApplication app)
        {
            var orders = app.MapGroup("/api/StockOrder");

            orders.MapGet("/SearchStockOrders", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var found = Orders(data, http, false, Text(f, "keyword")).ToList();
                return Api.Ok(Page(found, f).Select(o => OrderRow(data, o)).ToList(), totalCount: found.Count);
            });

            orders.MapGet("/SearchStockOrderTemplates", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var found = Orders(data, http, true, Text(f, "keyword")).ToList();
                return Api.Ok(Page(found, f).Select(o => OrderRow(data, o)).ToList(), totalCount: found.Count);
            });

            orders.MapGet("/GetStockOrderDetailByStockOrderId", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var order = data.FindOrder(http.Caller().OutletId, Int(f, "stockOrderId", 0));
                // An order waiting to be received (the PDF link page expands those) answers with its ordered lines.
                if (order == null && data.FindReceivingOrder(Int(f, "stockOrderId", 0)) is ReceivingOrder receiving && receiving.OutletId == http.Caller().OutletId)
                    return Api.Ok(Page(receiving.Lines, f).Select(l => new Dictionary<string, object>
                    {
                        ["StockOrderId"] = receiving.StockOrderId, ["StockSupplierId"] = l.StockSupplierId, ["StockDesc"] = l.StockDesc, ["StockQty"] = l.StockQty,
                        ["StockOrderCost"] = l.StockOrderCost, ["StockOrderSubtotal"] = Math.Round(l.StockQty * l.StockOrderCost, 2),
                        ["SupplierStockCode"] = data.StockSuppliers.FirstOrDefault(s => s.StockSupplierId == l.StockSupplierId)?.SupplierStockCode,
                    }).ToList(), totalCount: receiving.Lines.Count);
                if (order == null) return Api.Fail($"Order {Text(f, "stockOrderId")} was not found.", data: new List<object>());
                List<StockOrderLine> lines;
                lock (data.StockOrders) lines = order.Lines.ToList();
                return Api.Ok(Page(lines, f).Select(l => LineRow(data, order, l)).ToList(), totalCount: lines.Count);
            });

            orders.MapPost("/SaveStockOrder", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<StockOrderSaveRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                var order = data.SaveOrder(http.Caller(), request, out var refusal);
                if (order != null) data.NoteCreditNoteOrder(order.MetaData, order.StockOrderId);
                return order == null ? Api.Fail(refusal)
                    : Api.Ok(new { stockOrderId = order.StockOrderId }, $"Order {order.StockOrderNo} saved", order.StockOrderId);
            });

            orders.MapPost("/DeleteStockOrders", async (HttpContext http, ServerData data) =>
            {
                var ids = (await Api.ReadBody<DeleteOrdersRequest>(http.Request))?.ListOfNumbers;
                if (ids == null) return Api.Error(400, "The request is invalid.");
                var outletId = http.Caller().OutletId;
                lock (data.StockOrders)
                {
                    var missing = ids.FirstOrDefault(id => data.FindOrder(outletId, id) == null, 0);
                    if (missing != 0) return Api.Fail($"Order {missing} was not found.");
                    data.StockOrders.RemoveAll(o => o.OutletId == outletId && ids.Contains(o.StockOrderId));
                }
                return Api.Ok(info: $"{ids.Count} order(s) deleted");
            });

            // Lines not saved yet (id 0 or -1) have nothing to delete.
            orders.MapPost("/DeleteStockOrderDetails", async (HttpContext http, ServerData data) =>
            {
                var ids = await Api.ReadBody<List<int>>(http.Request);
                if (ids == null) return Api.Error(400, "The request is invalid.");
                var outletId = http.Caller().OutletId;
                lock (data.StockOrders)
                {
                    var mine = data.StockOrders.Where(o => o.OutletId == outletId).ToList();
                    var missing = ids.Where(id => id > 0).FirstOrDefault(id => !mine.Any(o => o.Lines.Any(l => l.StockOrderDetailId == id)));
                    if (missing != 0) return Api.Fail($"Order line {missing} was not found.");
                    foreach (var order in mine)
                        order.Lines.RemoveAll(l => ids.Contains(l.StockOrderDetailId));
                }
                return Api.Ok(info: "Order lines deleted");
            });

            orders.MapPost("/DoesSupplierAcceptDeliveryOnDate", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<DeliveryCheckRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                var refusal = data.DeliveryRefusal(request.SupplierId, request.StockOrderDate);
                return refusal == null ? Api.Ok(info: "Delivery accepted") : Api.Fail(refusal);
            });

            // Maps the ids of the supplying outlet's items (actual data) to the requisition supplier's ids for them.
            orders.MapPost("/GetRequisitionStockSupplierIDsFromActualData", async (HttpContext http, ServerData data) =>
            {
                var ids = await Api.ReadBody<List<int>>(http.Request);
                var supplierId = http.Request.Query["requisitionSupplierId"].ToString();
                var supplier = data.Suppliers.FirstOrDefault(s => s.SupId.ToString() == supplierId);
                if (ids == null) return Api.Error(400, "The request is invalid.");
                if (supplier == null || !supplier.IsRequisitionSupplier) return Api.Fail($"Supplier {supplierId} is not a requisition supplier.");
                var mapped = ids.Distinct()
                    .Select(id => new { actualStockSupplierId = id, link = data.RequisitionStockSuppliers.FirstOrDefault(r => r.ActualStockSupplierId == id) })
                    .Where(m => m.link != null && data.FindStockSupplier(m.link.StockSupplierId)?.SupplierId == supplier.SupId)
                    .Select(m => new { m.actualStockSupplierId, stockSupplierId = m.link.StockSupplierId }).ToList();
                return Api.Ok(mapped);
            });

            orders.MapGet("/SendRequisitionOrder", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var order = data.FindOrder(http.Caller().OutletId, Int(f, "stockOrderId", 0));
                if (order == null) return Api.Fail($"Order {Text(f, "stockOrderId")} was not found.");
                var supplier = data.FindSupplier(order.SupplierId);
                if (supplier == null || !supplier.IsRequisitionSupplier) return Api.Fail($"Order {order.StockOrderNo} is not a requisition order.");
                lock (data.StockOrders) order.Status = ServerData.RequisitionSent;
                return Api.Ok(info: $"Requisition order {order.StockOrderNo} sent to {data.FindOutlet(supplier.RequisitionSupplierOutletId)?.OutletName}");
            });

            // Par level of the chosen category less the outlet's last count, for each item of the supplier that is below it.
            orders.MapGet("/GetStockOrderBaseOnParLevelAndStocktakeCount", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var supplierId = Int(f, "supplierId", 0);
                if (data.FindSupplier(supplierId) == null) return Api.Fail($"Supplier {supplierId} was not found.", data: new List<object>());
                var date = DateTime.TryParse(Text(f, "stockOrderDate"), CultureInfo.CurrentCulture, DateTimeStyles.None, out var d) ? d : DateTime.Today;
                var category = Int(f, "stockParLevelCategoryId", 2);
                var lines = new List<Dictionary<string, object>>();
                foreach (var item in data.StockSuppliers.Where(s => s.SupplierId == supplierId))
                {
                    var stock = data.Stocks.First(s => s.StockId == item.StockId);
                    var par = data.ParLevel(stock, category);
                    var qty = Math.Round(par - data.LastCount(http.Caller().OutletId, stock.StockId, date), 2);
                    if (qty <= 0) continue;
                    var row = LineRow(data, null, new StockOrderLine { StockSupplierId = item.StockSupplierId, StockQty = qty, StockOrderCost = item.SupplierCost, Notes = "" });
                    row["StockParLevel"] = par;
                    row["supplierCost"] = item.SupplierCost;
                    lines.Add(row);
                }
                return Api.Ok(lines);
            });

            var suppliers = app.MapGroup("/api/Supplier");

            suppliers.MapGet("/GetAllSuppliers", async (HttpContext http, ServerData data) =>
            {
                var name = Text(await Api.ReadFields(http.Request), "supplierName");
                return Api.Ok(data.Suppliers.Where(s => Has(s.SupName, name)).OrderBy(s => s.SupName).ToList());
            });

            suppliers.MapGet("/GetSupplierById", async (HttpContext http, ServerData data) =>
            {
                var id = Text(await Api.ReadFields(http.Request), "supplierId");
                var supplier = data.Suppliers.FirstOrDefault(s => s.SupId.ToString() == id);
                if (supplier == null) return Api.Fail($"Supplier {id} was not found.");
                // The default discount also travels in metaData (JSON text), where the app reads it.
                var row = System.Text.Json.JsonSerializer.SerializeToNode(supplier, Api.Json).AsObject();
                row["metaData"] = System.Text.Json.JsonSerializer.Serialize(new { defaultDiscountPercentage = supplier.DefaultDiscountPercentage });
                return Api.Ok(row);
            });

            // The supplier's active contacts kept by the caller's outlet or an outlet above or below it.
            app.MapGet("/api/Contact/SearchContactsBySupplierId", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var outletId = http.Caller().OutletId;
                var related = data.OutletsUnder(outletId).Select(o => o.OutletId).ToHashSet();
                var found = data.Contacts.Where(c => c.SupplierId == Int(f, "supplierId", 0) && c.IsActive
                        && (related.Contains(c.OutletId) || data.OutletsUnder(c.OutletId).Any(o => o.OutletId == outletId))
                        && (Has(c.ContactFirstName, Text(f, "keyword")) || Has(c.Email, Text(f, "keyword"))))
                    .OrderByDescending(c => c.IsPrimary).ThenBy(c => c.ContactFirstName).ToList();
                return Api.Ok(Page(found, f).ToList(), totalCount: found.Count);
            });

            var stock = app.MapGroup("/api/Stock");

            // One supplier's items (all suppliers' when supplierId is left out), with recipes when asked.
            stock.MapGet("/GetStockBySupplier", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var all = !f.ContainsKey("supplierId");
                var rows = data.StockSuppliers.Where(s => all || s.SupplierId == Int(f, "supplierId", 0)).Select(s => StockRow(data, s))
                    .Concat(Text(f, "isIncludeRecipes") == "true" && all ? data.StockRecipes.Select(r => RecipeRow(data, r)) : Enumerable.Empty<Dictionary<string, object>>())
                    .Where(r => Has((string)r["StockDesc"], Text(f, "description"))).ToList();
                return Api.Ok(Page(rows, f).ToList(), totalCount: rows.Count);
            });

            stock.MapGet("/GetStockByCategory", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var category = data.StockCategories.FirstOrDefault(c => string.Equals(c.StockCategoryName, Text(f, "keyword"), StringComparison.OrdinalIgnoreCase));
                var rows = data.StockSuppliers.Where(s => data.Stocks.Any(x => x.StockId == s.StockId && x.StockCategoryId == category?.StockCategoryId))
                    .Select(s => StockRow(data, s)).ToList();
                return Api.Ok(Page(rows, f).ToList(), totalCount: rows.Count);
            });

            // Every stock once, with the cheapest supplier's offer as the active one; the app reads {success, data}.
            stock.MapGet("/SearchStocks", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var rows = data.Stocks.Where(s => Has(s.StockDesc, Text(f, "keyword")) || Has(s.StockCode, Text(f, "keyword")))
                    .Select(s => data.StockSuppliers.Where(x => x.StockId == s.StockId).OrderBy(x => x.SupplierCost).FirstOrDefault())
                    .Where(s => s != null).Select(s => SearchRow(StockRow(data, s)))
                    .Concat(Text(f, "isIncludeRecipeStockItems") == "True" ? data.StockRecipes.Where(r => Has(r.RecipeName, Text(f, "keyword"))).Select(r => SearchRow(RecipeRow(data, r))) : Enumerable.Empty<Dictionary<string, object>>())
                    .ToList();
                return Results.Json(new { success = true, data = Page(rows, f).ToList(), totalCount = rows.Count }, Api.Json);
            });

            app.MapPost("/api/StockCategory/GetAllStockCategories", (ServerData data) =>
                Api.Ok(data.StockCategories.OrderBy(c => c.StockCategoryName).Select(c => new
                {
                    c.StockCategoryId,
                    c.StockCategoryName,
                    c.StockCategoryMediaId,
                    NumberOfStocks = data.Stocks.Count(s => s.StockCategoryId == c.StockCategoryId),
                }).ToList()));
        }

        static IEnumerable<StockOrder> Orders(ServerData data, HttpContext http, bool templates, string keyword)
        {
            var outletId = http.Caller().OutletId;
            lock (data.StockOrders)
                return data.StockOrders.Where(o => o.OutletId == outletId && o.IsTemplate == templates
                        && (Has(o.StockOrderNo, keyword) || Has(o.TemplateName, keyword) || Has(data.FindSupplier(o.SupplierId)?.SupName, keyword)))
                    .OrderByDescending(o => templates ? 0 : o.StockOrderDate.Ticks).ThenBy(o => templates ? o.TemplateName : "").ThenByDescending(o => o.StockOrderId)
                    .ToList();
        }

        static Dictionary<string, object> OrderRow(ServerData data, StockOrder o)
        {
            lock (data.StockOrders)
                return new Dictionary<string, object>
                {
                    ["StockOrderId"] = o.StockOrderId,
                    ["StockOrderDate"] = o.StockOrderDate,
                    ["StockOrderNo"] = o.StockOrderNo,
                    ["SupplierId"] = o.SupplierId,
                    ["SupplierName"] = data.FindSupplier(o.SupplierId)?.SupName ?? "",
                    ["StockOrderTotal"] = ServerData.OrderTotal(o),
                    ["TemplateName"] = o.TemplateName,
                    ["IsTemplate"] = o.IsTemplate,
                    ["Status"] = data.OrderStatus(o),
                    ["OutletName"] = data.FindOutlet(o.OutletId)?.OutletName,
                    ["CreatedDate"] = o.CreatedDate,
                    ["CreatedBy"] = o.CreatedBy,
                    ["SupplierReferenceOrderNumber"] = o.SupplierReferenceOrderNumber,
                    ["InvoiceReferenceNo"] = o.InvoiceReferenceNo,
                    ["ParLevel"] = -1,
                };
        }

        static Dictionary<string, object> LineRow(ServerData data, StockOrder order, StockOrderLine l)
        {
            var row = StockRow(data, data.FindStockSupplier(l.StockSupplierId));
            return new Dictionary<string, object>
            {
                ["stockSupplierId"] = l.StockSupplierId,
                ["StockOrderDetailId"] = l.StockOrderDetailId,
                ["StockOrderId"] = order?.StockOrderId ?? -1,
                ["StockCode"] = row["StockCode"],
                ["StockDesc"] = row["StockDesc"],
                ["StockUnit"] = row["StockUnit"],
                ["StockUnitOfMeasurementId"] = row["UnitOfMeasurementId"],
                ["StockUnitOfMeasurementName"] = row["UnitOfMeasurementName"],
                ["SupplierSellingUnit"] = row["SupplierSellingUnit"],
                ["SupplierUnitMeasurement"] = row["SupplierUnitMeasurement"],
                ["StockOrderCost"] = l.StockOrderCost,
                ["StockQty"] = l.StockQty,
                ["StockOrderSubtotal"] = Math.Round(l.StockQty * l.StockOrderCost, 2),
                ["StockParLevel"] = row["StockParLevel"],
                ["Notes"] = l.Notes ?? "",
                ["StockCategoryName"] = row["StockCategoryName"],
                ["CheckingStatus"] = l.CheckingStatus,
                ["SupplierName"] = row["SupplierName"],
            };
        }

        static Dictionary<string, object> StockRow(ServerData data, StockSupplier s)
        {
            var stock = data.Stocks.First(x => x.StockId == s.StockId);
            var supplier = data.FindSupplier(s.SupplierId);
            return new Dictionary<string, object>
            {
                ["StockSupplierId"] = s.StockSupplierId,
                ["SupplierStockCode"] = s.SupplierStockCode,
                ["SupplierCost"] = s.SupplierCost,
                ["SupplierId"] = s.SupplierId,
                ["SupplierName"] = supplier?.SupName,
                ["StockId"] = stock.StockId,
                ["StockCode"] = stock.StockCode,
                ["StockDesc"] = stock.StockDesc,
                ["StockUnit"] = stock.StockUnit,
                ["StockCategoryId"] = stock.StockCategoryId,
                ["StockCategoryName"] = data.StockCategories.FirstOrDefault(c => c.StockCategoryId == stock.StockCategoryId)?.StockCategoryName,
                ["StockWastage"] = stock.StockWastage,
                ["StockParLevel"] = stock.StockParLevel,
                ["UnitOfMeasurementId"] = stock.UnitOfMeasurementId,
                ["UnitOfMeasurementName"] = data.Uoms.FirstOrDefault(u => u.UOMId == stock.UnitOfMeasurementId)?.UOMShortname,
                ["IsGstApplied"] = stock.IsGstApplied,
                ["IsNonFoodItem"] = stock.IsNonFoodItem,
                ["IsActive"] = stock.IsActive,
                ["IsLockedInPricing"] = supplier?.IsLockedInPricing ?? false,
                ["SupplierSellingUnit"] = s.SupplierSellingUnit,
                ["SupplierUnitMeasurement"] = data.Uoms.FirstOrDefault(u => u.UOMId == s.SupplierUOMId)?.UOMShortname,
                ["RecipeId"] = 0,
            };
        }

        static Dictionary<string, object> RecipeRow(ServerData data, StockRecipe r) => new()
        {
            ["StockSupplierId"] = 0,
            ["SupplierStockCode"] = "",
            ["SupplierCost"] = r.Cost,
            ["SupplierId"] = 0,
            ["SupplierName"] = "Recipe",
            ["StockId"] = 0,
            ["StockCode"] = "",
            ["StockDesc"] = r.RecipeName,
            ["StockUnit"] = r.Unit,
            ["StockCategoryId"] = r.StockCategoryId,
            ["StockCategoryName"] = data.StockCategories.FirstOrDefault(c => c.StockCategoryId == r.StockCategoryId)?.StockCategoryName,
            ["UnitOfMeasurementId"] = r.UnitOfMeasurementId,
            ["UnitOfMeasurementName"] = data.Uoms.FirstOrDefault(u => u.UOMId == r.UnitOfMeasurementId)?.UOMShortname,
            ["IsActive"] = true,
            ["SupplierSellingUnit"] = r.Unit,
            ["SupplierUnitMeasurement"] = data.Uoms.FirstOrDefault(u => u.UOMId == r.UnitOfMeasurementId)?.UOMShortname,
            ["RecipeId"] = r.RecipeId,
        };

        // SearchStocks names the item's supplier fields after its active supplier.
        static Dictionary<string, object> SearchRow(Dictionary<string, object> row)
        {
            foreach (var (from, to) in new[] { ("StockId", "stockId"), ("StockSupplierId", "activeStockSupplierId"), ("SupplierCost", "activeSupplierCost"),
                         ("SupplierName", "activeSupplierName"), ("SupplierId", "activeSupplierId"), ("SupplierStockCode", "activeSupplierStockCode"),
                         ("SupplierUnitMeasurement", "activeSupplierUnitMeasurement") })
            {
                row[to] = row.GetValueOrDefault(from);
                row.Remove(from);
            }
            return row;
        }

        static IEnumerable<T> Page<T>(List<T> items, Dictionary<string, string> f) =>
            items.Skip(Math.Max(0, Int(f, "start", 0))).Take(Int(f, "limit", 1000));

        static int Int(Dictionary<string, string> f, string name, int fallback) =>
            f.TryGetValue(name, out var v) && int.TryParse(v, out var i) ? i : fallback;

        static string Text(Dictionary<string, string> f, string name) => f.GetValueOrDefault(name) ?? "";

        static bool Has(string text, string part) =>
            string.IsNullOrWhiteSpace(part) || (text ?? "").Contains(part.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
