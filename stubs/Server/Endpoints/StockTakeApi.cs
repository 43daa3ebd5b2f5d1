// Stand-in for the app's web API server: stock takes, their templates and counts, stock categories, suppliers and barcodes.
namespace BraneTro.Server
{
    public static class StockTakeApi
    {
        static int Int(Dictionary<string, string> f, string key, int fallback = -1) =>
            f.TryGetValue(key, out var v) && int.TryParse(v, out var n) ? n : fallback;

        static bool Flag(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) && bool.TryParse(v, out var b) && b;

        static List<object> Page<T>(IEnumerable<T> items, Dictionary<string, string> f, Func<T, object> view, out int total)
        {
            var list = items.ToList();
            total = list.Count;
            var limit = Int(f, "limit", 22);
            return list.Skip(Math.Max(0, Int(f, "start", 0))).Take(limit < 0 ? int.MaxValue : limit).Select(view).ToList();
        }

        static bool Has(string text, string keyword) => text != null && text.Contains(keyword, StringComparison.OrdinalIgnoreCase);

        static object Categories(ServerData data, IEnumerable<StockCategory> categories) =>
            categories.Select(c => new
            {
                c.StockCategoryId,
                c.StockCategoryName,
                c.StockCategoryMediaId,
                NumberOfStocks = data.Stocks.Count(s => s.IsActive && s.StockCategoryId == c.StockCategoryId),
            }).ToList();

        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/StockTake");

            g.MapGet("/SearchStockTakes", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var keyword = f.GetValueOrDefault("keyword") ?? "";
                var takes = data.StockTakes.Where(t => t.OutletId == http.Caller().OutletId && (keyword == "" || Has(t.StocktakeDesc, keyword)))
                    .OrderByDescending(t => t.StocktakeDate).ThenByDescending(t => t.StockTakeId);
                var page = Page(takes, f, data.StockTakeView, out var total);
                return Api.Ok(page, totalCount: total);
            });

            g.MapGet("/DeleteStocktakes", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var ids = (f.GetValueOrDefault("stocktakeIds") ?? "").Split(',').Select(s => int.TryParse(s, out var n) ? n : 0).ToHashSet();
                lock (data.StockTakes)
                {
                    var removed = data.StockTakes.RemoveAll(t => ids.Contains(t.StockTakeId) && t.OutletId == http.Caller().OutletId);
                    if (removed == 0) return Api.Fail("No such stocktake.");
                    data.StockTakeCountLines.RemoveAll(l => ids.Contains(l.StockTakeId));
                    data.StocktakeTemplateCounts.RemoveAll(c => ids.Contains(c.StocktakeId));
                    return Api.Ok(null, $"{removed} stocktake(s) deleted");
                }
            });

            g.MapGet("/GetStocktakeDetailByStocktakeId", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var stockTakeId = Int(f, "stockTakeId");
                var templateId = Int(f, "stocktakeTemplateId");
                var categoryId = Int(f, "stockCategoryId");
                var keyword = f.GetValueOrDefault("keyword") ?? "";
                var searchType = Int(f, "searchType");
                var template = data.StocktakeTemplates.FirstOrDefault(t => t.StocktakeTemplateId == templateId);
                var outlet = http.Caller().OutletId;
                IEnumerable<StockSupplier> rows = data.CountableStock();
                if (template != null)
                    rows = rows.Where(s => template.StockCategoryIds.Contains(data.StockOf(s).StockCategoryId));
                if (categoryId != -1)
                    rows = rows.Where(s => data.StockOf(s).StockCategoryId == categoryId);
                if (keyword != "")
                    rows = rows.Where(s => searchType switch
                    {
                        3 => Has(data.StockOf(s).StockCode, keyword) || Has(s.SupplierStockCode, keyword),
                        4 => Has(data.CategoryName(data.StockOf(s).StockCategoryId), keyword),
                        6 => data.StockBarcodes.Any(b => b.StockSupplierId == s.StockSupplierId && b.Barcode == keyword),
                        _ => Has(data.StockOf(s).StockDesc, keyword),
                    });
                if (Flag(f, "isFilterByLastStocktakeCount"))
                {
                    var last = Int(f, "filterByLastStocktakeId");
                    rows = rows.Where(s => data.StockTakeCountLines.Any(l => l.StockTakeId == last && l.StockSupplierId == s.StockSupplierId && l.QtyCount > 0));
                }
                if (f.ContainsKey("filterBySupplierId"))
                    rows = rows.Where(s => s.SupplierId == Int(f, "filterBySupplierId"));
                if (Flag(f, "isFilterByItemsHaveBeenOrdered"))
                {
                    var from = ServerData.ParseAppDate(f.GetValueOrDefault("filterByItemsHaveBeenOrderedStartDate")) ?? DateTime.MinValue;
                    var to = ServerData.ParseAppDate(f.GetValueOrDefault("filterByItemsHaveBeenOrderedEndDate")) ?? DateTime.MaxValue.Date;
                    rows = rows.Where(s => data.OrderedStockLines.Any(o => o.OutletId == outlet && o.StockSupplierId == s.StockSupplierId && o.OrderDate.Date >= from && o.OrderDate.Date <= to));
                }
                var page = Page(rows, f, s => data.StockTakeRow(s, stockTakeId, template?.StocktakeTemplateId ?? -1), out var total);
                return Api.Ok(page, totalCount: total);
            });

            g.MapPost("/SaveStocktake", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<StockTakeSaveRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                request.stocktakeTemplateId = -1;
                var take = data.SaveStockTakeCounts(http.Caller(), request);
                return take == null ? Api.Fail("No such stocktake.") : Api.Ok(new { stocktakeId = take.StockTakeId }, "Stocktake saved", take.StockTakeId);
            });

            g.MapGet("/CheckStocktakeDateAvailable", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var date = ServerData.ParseAppDate(f.GetValueOrDefault("stocktakeDate"));
                if (date == null) return Api.Error(400, "The stocktake date is invalid.");
                var taken = data.StockTakes.FirstOrDefault(t => t.OutletId == http.Caller().OutletId && t.StocktakeDate.Date == date);
                return taken == null
                    ? Api.Ok(null, "The date is available.")
                    : Api.Fail($"A stocktake already exists on {date:d}.", taken.StockTakeId, new { stocktakeId = taken.StockTakeId });
            });

            g.MapGet("/GetSumOfStocktakeValue", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var stockTakeId = Int(f, "stocktakeId");
                var template = data.StocktakeTemplates.FirstOrDefault(t => t.StocktakeTemplateId == Int(f, "currentStocktakeTemplateId"));
                var categories = data.StockCategories.Where(c => template == null || template.StockCategoryIds.Contains(c.StockCategoryId));
                return Api.Ok(new
                {
                    TotalStockValue = Math.Round(data.StockTakeValue(stockTakeId), 2),
                    Categories = categories.Select(c => new
                    {
                        c.StockCategoryId,
                        c.StockCategoryName,
                        SumByCategory = Math.Round(data.StockTakeValue(stockTakeId, s => data.StockOf(s)?.StockCategoryId == c.StockCategoryId), 2),
                    }).ToList(),
                });
            });

            var t = app.MapGroup("/api/StocktakeTemplate");

            t.MapGet("/SearchStocktakeTemplates", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var keyword = f.GetValueOrDefault("keyword") ?? "";
                var templates = data.StocktakeTemplates.Where(p => p.OutletId == http.Caller().OutletId && (keyword == "" || Has(p.StocktakeTemplateName, keyword)))
                    .OrderBy(p => p.StocktakeTemplateName);
                var page = Page(templates, f, data.TemplateView, out var total);
                return Api.Ok(page, totalCount: total);
            });

            t.MapPost("/GetStockCategoriesByStocktakeTemplate", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var template = data.StocktakeTemplates.FirstOrDefault(p => p.StocktakeTemplateId == Int(f, "stocktakeTemplateId"));
                if (template == null) return Api.Fail("No such stocktake template.");
                return Api.Ok(Categories(data, data.StockCategories.Where(c => template.StockCategoryIds.Contains(c.StockCategoryId))));
            });

            t.MapPost("/SaveStocktakeTemplateCount", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<StockTakeSaveRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                if (!data.StocktakeTemplates.Any(p => p.StocktakeTemplateId == request.stocktakeTemplateId)) return Api.Fail("No such stocktake template.");
                var take = data.SaveStockTakeCounts(http.Caller(), request);
                return take == null ? Api.Fail("No such stocktake.") : Api.Ok(new { stocktakeId = take.StockTakeId }, "Stocktake template count saved", take.StockTakeId);
            });

            app.MapGet("/api/Stock/AddBarcode", async (HttpContext http, ServerData data) =>
            {
                var f = await Api.ReadFields(http.Request);
                var supplier = data.StockSuppliers.FirstOrDefault(s => s.StockSupplierId == Int(f, "stockSupplierId"));
                var code = f.GetValueOrDefault("barcode") ?? "";
                if (supplier == null || code == "") return Api.Fail("Unknown stock item or empty barcode.");
                lock (data.StockBarcodes)
                {
                    // A barcode names one item: linking it again moves it.
                    data.StockBarcodes.RemoveAll(b => b.Barcode == code);
                    data.StockBarcodes.Add(new StockBarcode { Barcode = code, StockSupplierId = supplier.StockSupplierId });
                }
                return Api.Ok(null, "Barcode added", supplier.StockSupplierId);
            });
        }
    }
}
