// Stand-in for the app's web API server: PDF invoices (link to an order or a supplier, hide, new stock items, allocation to outlets, the PDF file).
namespace BraneTro.Server
{
    public static class PdfApi
    {
        static int Int(string value, int otherwise = 0) => int.TryParse(value, out var n) ? n : otherwise;

        // A refused StockPending call: an HTTP error whose body is the envelope, as the app's failure handlers read message.Info.
        static IResult Refuse(string info, int statusCode = StatusCodes.Status409Conflict) =>
            Results.Json(new Dictionary<string, object> { ["data"] = null, ["message"] = new Dictionary<string, object> { ["IsSuccess"] = false, ["Info"] = info } },
                Api.Json, statusCode: statusCode);

        // An order of the caller's outlet still to be received (the hidden ones are no longer listed).
        static ReceivingOrder OpenOrder(HttpContext http, ServerData data, int stockOrderId) =>
            data.FindReceivingOrder(stockOrderId) is ReceivingOrder o && o.OutletId == http.Caller().OutletId && o.Status != "ORDER_RECEIVED" ? o : null;

        public static void Map(WebApplication app)
        {
            var proforma = app.MapGroup("/api/ProformaInvoice");
            var orders = app.MapGroup("/api/StockOrder");
            var pending = app.MapGroup("/api/StockPending");

            // The PDF behind GetStockProformaInvoiceMetaDataByProformaInvoiceId's address; a web view loads it with no token.
            app.MapGet("/files/ProformaInvoice", (ServerData data, string fileName) =>
                data.ProformaInvoices.FirstOrDefault(p => p.PdfFile != null && p.PdfFile == fileName) is ProformaInvoice invoice
                    ? Results.Bytes(data.InvoicePdf(invoice), "application/pdf") : Results.NotFound());

            // The caller's open orders of a supplier dated from..to (whole days), newest first; the placeholder orders of
            // PDF invoices still waiting to be linked are not orders to link to.
            orders.MapGet("/IRSearchStockOrders", (HttpContext http, ServerData data, string start, string limit, string supplierId, string fromDate, string toDate) =>
            {
                var from = DateTime.TryParse(fromDate, out var f) ? f.Date : DateTime.MinValue;
                var to = DateTime.TryParse(toDate, out var t) ? t.Date : DateTime.MaxValue.Date;
                var found = data.ReceivingOrders.ToList()
                    .Where(o => o.OutletId == http.Caller().OutletId && o.SupplierId == Int(supplierId) && o.Status != "ORDER_RECEIVED"
                                && o.Status != "WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED" && o.StockOrderDate.Date >= from && o.StockOrderDate.Date <= to)
                    .OrderByDescending(o => o.StockOrderDate).ToList();
                return Api.Ok(found.Skip(Int(start)).Take(Int(limit, 100)).Select(data.ReceiptRow).ToList(), totalCount: found.Count);
            });

            // The invoice moves to the chosen order; its placeholder order, now empty, leaves the receipt list.
            proforma.MapGet("/LinkProformaInvoiceToOrder", (HttpContext http, ServerData data, string proformaInvoiceId, string stockOrderId) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                if (invoice == null || invoice.Status != "UNPROCESSED") return Api.Fail($"Proforma invoice {proformaInvoiceId} was not found or is already in the invoice box.");
                var order = OpenOrder(http, data, Int(stockOrderId));
                if (order == null) return Api.Fail($"Order {stockOrderId} was not found.");
                if (data.UnprocessedInvoiceOf(order.StockOrderId) is ProformaInvoice other && other != invoice)
                    return Api.Fail($"Order {order.StockOrderNo} already has invoice {other.InvoiceNumber}.");
                lock (data.ProformaInvoices)
                {
                    var placeholder = data.FindReceivingOrder(invoice.StockOrderId);
                    invoice.StockOrderId = order.StockOrderId;
                    if (placeholder != null && placeholder != order && placeholder.Lines.Count == 0 && data.UnprocessedInvoiceOf(placeholder.StockOrderId) == null)
                        lock (data.ReceivingOrders) data.ReceivingOrders.Remove(placeholder);
                }
                return Api.Ok(info: $"Invoice {invoice.InvoiceNumber} linked to order {order.StockOrderNo}", returnId: order.StockOrderId);
            });

            // The order the invoice came with ("No match order" receives the invoice as it is).
            proforma.MapGet("/GetStockOrderByProformaInvoiceById", (HttpContext http, ServerData data, string proformaInvoiceId) =>
            {
                var invoice = data.FindProformaInvoice(Int(proformaInvoiceId));
                var order = invoice == null ? null : OpenOrder(http, data, invoice.StockOrderId);
                return order == null ? Api.Fail($"No order to receive proforma invoice {proformaInvoiceId} with.")
                    : Api.Ok(new List<object> { new { stockOrderId = order.StockOrderId, proformaInvoiceId = invoice.ProformaInvoiceId, outletId = (int?)order.OutletId } });
            });

            // The anonymous supplier's invoice and its placeholder order become the chosen supplier's.
            proforma.MapPost("/LinkProformaInvoiceToCorrectSupplier", async (HttpContext http, ServerData data) =>
            {
                var fields = await Api.ReadFields(http.Request);
                var supplier = data.Suppliers.FirstOrDefault(s => s.SupId == Int(fields.GetValueOrDefault("supplierId")));
                var invoice = data.FindProformaInvoice(Int(fields.GetValueOrDefault("proformaInvoiceId")));
                if (supplier == null || invoice == null) return Api.Error(404, "The supplier or the proforma invoice was not found.");
                if (invoice.Status != "UNPROCESSED") return Api.Error(400, $"Proforma invoice {invoice.InvoiceNumber} has already been moved to the invoice box.");
                invoice.SupplierId = supplier.SupId;
                if (data.FindReceivingOrder(invoice.StockOrderId) is ReceivingOrder order && order.Status == "WAIT_FOR_PROFORMA_INVOICE_TO_BE_LINKED")
                    order.SupplierId = supplier.SupId;
                return Api.Ok(info: $"Invoice {invoice.InvoiceNumber} linked to {supplier.SupName}");
            });

            // "Delete invoice".
            orders.MapPost("/HideSuggestionStockOrdersInInvoice", async (HttpContext http, ServerData data) =>
            {
                var ids = await Api.ReadBody<List<int>>(http.Request);
                var found = ids?.Select(id => OpenOrder(http, data, id)).ToList();
                if (found == null || found.Count == 0 || found.Contains(null)) return Api.Error(404, $"Order {string.Join(", ", ids ?? new())} was not found.");
                foreach (var order in found) data.Hide(order);
                return Api.Ok(info: $"{found.Count} order(s) hidden");
            });

            pending.MapGet("/CheckIfTheProformaInvoiceHaveNewStockItems", (ServerData data, string proformaInvoiceId) =>
                Api.Ok(data.PendingItemsOf(Int(proformaInvoiceId)).Count > 0));

            // The app reads this envelope into a class whose ReturnId is an int.
            pending.MapGet("/SearchStockPendingRequest", (ServerData data, string keyword, string filterByProformaInvoiceId) =>
                Api.Ok(data.PendingItemsOf(Int(filterByProformaInvoiceId))
                    .Where(p => string.IsNullOrWhiteSpace(keyword) || (p.Desc ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase) || (p.Code ?? "").Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    .Select(data.PendingRow).ToList(), returnId: 0));

            pending.MapGet("/DeleteTheNewStockItem", (HttpContext http, ServerData data, string stockPendingId) =>
            {
                var item = data.StockPendings.FirstOrDefault(p => p.StockPendingId == Int(stockPendingId));
                if (item == null) return Refuse($"New stock item {stockPendingId} was not found.", 404);
                if (item.Status != "PENDING") return Refuse($"{item.Desc} has already been {item.Status.ToLowerInvariant()}.");
                data.Resolve(item, "DELETED", http.Caller().User.UserName);
                return Api.Ok(info: $"{item.Desc} deleted");
            });

            // A new stock item of the supplier, with its own code, price and pack.
            pending.MapGet("/AddTheNewStockItem", (HttpContext http, ServerData data, string stockPendingId) =>
            {
                var item = data.StockPendings.FirstOrDefault(p => p.StockPendingId == Int(stockPendingId));
                if (item == null) return Refuse($"New stock item {stockPendingId} was not found.", 404);
                var invoice = data.FindProformaInvoice(item.ProformaInvoiceId);
                if (item.IsExistedInCorporate) return Refuse($"{item.Desc} exists in the corporate database; ask your administrator to allocate it.");
                if (data.CatalogueRefusal(item, invoice) is string refusal) return Refuse(refusal);
                var offer = data.AddToCatalogue(item, invoice, data.NewStock(item).StockId, "ADDED", http.Caller().User.UserName);
                return Api.Ok(info: $"{item.Desc} added", returnId: offer.StockSupplierId);
            });

            // The invoice's code becomes the supplier's code for one of its existing stock items.
            pending.MapGet("/LinkNewStockItemToExistingStockItem", (HttpContext http, ServerData data, string stockPendingId, string linkToExistingStockSupplierId) =>
            {
                var item = data.StockPendings.FirstOrDefault(p => p.StockPendingId == Int(stockPendingId));
                if (item == null) return Refuse($"New stock item {stockPendingId} was not found.", 404);
                var invoice = data.FindProformaInvoice(item.ProformaInvoiceId);
                var existing = data.StockSuppliers.FirstOrDefault(s => s.StockSupplierId == Int(linkToExistingStockSupplierId) && s.SupplierId == invoice?.SupplierId);
                if (existing == null) return Refuse($"Stock item {linkToExistingStockSupplierId} is not one of the supplier's.", 404);
                if (data.CatalogueRefusal(item, invoice) is string refusal) return Refuse(refusal);
                item.LinkToExistingStockSupplierId = existing.StockSupplierId;
                var offer = data.AddToCatalogue(item, invoice, existing.StockId, "LINKED", http.Caller().User.UserName);
                return Api.Ok(info: $"{item.Code} linked", returnId: offer.StockSupplierId);
            });

            pending.MapPost("/EditTheNewStockItem", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<StockPendingEdit>(http.Request);
                var edit = request?.StockSupplierWrapperData;
                if (edit == null) return Api.Error(400, "The request is invalid.");
                var item = data.StockPendings.FirstOrDefault(p => p.StockPendingId == request.StockPendingId);
                if (item == null || item.Status != "PENDING") return Api.Fail($"New stock item {request.StockPendingId} is not waiting to be processed.");
                if (string.IsNullOrWhiteSpace(edit.SupplierStockCode) || string.IsNullOrWhiteSpace(edit.StockDesc)) return Api.Fail("The stock code and description are required.");
                item.EditedStockCode = edit.SupplierStockCode.Trim();
                item.EditedStockDesc = edit.StockDesc.Trim();
                item.StockUnit = edit.StockUnit;
                item.UnitOfMeasurementId = edit.UnitOfMeasurementId;
                item.StockCategoryId = edit.StockCategoryId;
                item.IsNonFoodItem = edit.IsNonFoodItem;
                item.SupplierSellingUnit = edit.SupplierSellingUnit;
                item.SupplierUnitMeasurement = edit.SupplierUnitMeasurement;
                item.IsEdited = true;
                return Api.Ok(info: $"{item.Desc} saved");
            });

            // The supplier's stock items (in its catalogue or waiting in an invoice) made available to outlets of the caller's.
            app.MapPost("/api/OutletHierarchy/AllocateSelectedStocksOfSupplierToMultipleOutlets", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<AllocateRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                if (data.Suppliers.All(s => s.SupId != request.SupplierId)) return Api.Fail($"Supplier {request.SupplierId} was not found.");
                if (request.OutletIds == null || request.OutletIds.Count == 0) return Api.Fail("Choose at least one outlet.");
                var outlets = data.OutletsUnder(http.Caller().User.OutletId).Select(o => o.OutletId).ToHashSet();
                if (request.OutletIds.Where(id => !outlets.Contains(id)).ToList() is { Count: > 0 } foreign) return Api.Fail($"Outlet {string.Join(", ", foreign)} is not one of yours.");
                var items = data.StockSuppliers.Where(s => s.SupplierId == request.SupplierId).Select(s => s.StockSupplierId)
                    .Concat(data.StockPendings.Where(p => data.FindProformaInvoice(p.ProformaInvoiceId)?.SupplierId == request.SupplierId).Select(p => p.StockSupplierId)).ToHashSet();
                if (request.StockSupplierIds == null || request.StockSupplierIds.Count == 0 || request.StockSupplierIds.Any(id => !items.Contains(id)))
                    return Api.Fail("Choose stock items of the supplier.");
                lock (data.StockAllocations)
                {
                    data.StockAllocations.RemoveAll(a => request.StockSupplierIds.Contains(a.StockSupplierId) && request.OutletIds.Contains(a.OutletId));
                    if (!request.IsDeallocate)
                        foreach (var id in request.StockSupplierIds)
                            foreach (var outletId in request.OutletIds)
                                data.StockAllocations.Add(new StockAllocation { SupplierId = request.SupplierId, StockSupplierId = id, OutletId = outletId, UserName = http.Caller().User.UserName });
                }
                return Api.Ok(info: $"{request.StockSupplierIds.Count} stock item(s) {(request.IsDeallocate ? "taken from" : "allocated to")} {request.OutletIds.Count} outlet(s)");
            });
        }
    }
}
