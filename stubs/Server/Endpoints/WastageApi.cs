// Stand-in for the app's web API server: wastage records (list, lines, save and delete), and the recipe and stock list calls the wastage page makes.
namespace BraneTro.Server
{
    public static class WastageApi
    {
        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/WastageRecord");

            // The records of the caller's outlet and those under it. An outlet gone from the store fails the way
            // the real server does, with its HTML error page.
            g.MapGet("/SearchWastageRecords", (HttpContext http, ServerData data, int start = 0, int limit = 20) =>
            {
                if (data.FindOutlet(http.Caller().OutletId) == null)
                    return Results.Text("<html><body><h1>Server Error in '/' Application.</h1></body></html>", "text/html", statusCode: 500);
                var records = data.WastageRecordsFor(http.Caller().OutletId);
                return Api.Ok(records.Skip(start).Take(limit).Select(data.WastageRow).ToList(), totalCount: records.Count);
            });

            // A record's active lines; -1 is a record not saved yet, with none.
            g.MapGet("/GetWastageRecordDetailByWastageRecordId", (ServerData data, int wastageRecordId = -1) =>
            {
                if (wastageRecordId == -1)
                    return Api.Ok(new List<object>());
                var record = data.FindWastageRecord(wastageRecordId);
                if (record == null)
                    return Api.Fail($"Wastage record {wastageRecordId} was not found.", data: new List<object>());
                lock (data.WastageRecords)
                    return Api.Ok(record.Details.Where(d => d.IsActive).Select(d => data.WastageLineRow(record, d)).ToList());
            });

            // A JSON array of records. Id -1 adds one to the caller's outlet; isActive false deletes a record, or a
            // line. The total the app sends is not kept: it is worked out from the lines.
            g.MapPost("/SaveWastageRecords", async (HttpContext http, ServerData data) =>
            {
                var sent = await Api.ReadBody<List<WastageSaveRecord>>(http.Request);
                if (sent == null || sent.Count == 0)
                    return Api.Fail("No wastage record was sent.");
                var (error, id) = data.SaveWastageRecords(sent, http.Caller().OutletId);
                return error != null ? Api.Fail(error) : Api.Ok(info: "Wastage saved", returnId: id);
            });
        }
    }

    // The two recipe calls of the wastage page's recipe picker (recipes.md §2), until the recipes area maps them.
    public static class WastageRecipeApi
    {
        public static void Map(WebApplication app)
        {
            // Browse with recipeFolderId (0 = the top); search with recipeName (searchType=1), under recipeFolderId if > 0.
            // Only data[0].children is read.
            app.MapGet("/api/RecipeFolder/GetTreeItemsUnderRecipeFolder", (ServerData data, int recipeFolderId = 0, string recipeName = null) =>
                Api.Ok(new[] { new { children = RecipeTree(data, recipeFolderId, string.IsNullOrEmpty(recipeName) ? null : recipeName) } }));

            app.MapGet("/api/RecipeBook/GetRecipeByRecipeId", (ServerData data, int recipeId = -1) =>
            {
                var recipe = data.Recipes.FirstOrDefault(r => r.RecipeId == recipeId);
                return recipe == null ? Api.Fail($"Recipe {recipeId} was not found.") : Api.Ok(RecipeDetail(data, recipe));
            });
        }

        // The tree under a folder: its folders, then its recipes. With a name, only recipes whose name holds it,
        // and only folders holding such recipes, each with its matches nested under children.
        static List<object> RecipeTree(ServerData data, int folderId, string name)
        {
            var nodes = new List<object>();
            foreach (var f in data.RecipeFolders.Where(f => f.ParentFolderId == folderId))
            {
                var children = name == null ? new List<object>() : RecipeTree(data, f.RecipeFolderId, name);
                if (name == null || children.Count > 0)
                    nodes.Add(new { id = $"folder;{f.RecipeFolderId}", text = f.FolderName, leaf = false, children });
            }
            foreach (var r in data.Recipes.Where(r => r.IsActive && r.RecipeFolderId == folderId && (name == null || r.RecipeName.Contains(name, StringComparison.OrdinalIgnoreCase))))
                nodes.Add(new { id = $"recipe;{r.RecipeId}", text = r.RecipeName, leaf = true, children = new List<object>() });
            return nodes;
        }

        // RecipeDetailResponse's keys; labour is TimeTaken (minutes) at CostChefPerHour, shared over the portions.
        static object RecipeDetail(ServerData data, Recipe r)
        {
            var labour = Math.Round(r.TimeTaken / 60 * r.CostChefPerHour, 2);
            var portions = Math.Max(r.NoOfPortion, 1);
            return new
            {
                r.RecipeId, r.RecipeName, r.RecipeFolderId, r.NoOfPortion, r.PortionSize, r.RecipeUnitOfMeasurementId,
                RecipeUnitOfMeasurementName = data.UomName(r.RecipeUnitOfMeasurementId),
                recipeDate = r.RecipeDate,
                r.CostChefPerHour, r.TimeTaken, r.MenuSellingPrice, r.TotalCost, r.IsActive,
                LabourCost = labour,
                CostPerPortion = r.TotalCost / portions,
                PortionIncludingLabour = (r.TotalCost + labour) / portions,
            };
        }
    }

    // The two calls of the stock list the wastage page opens (take.md §2), until the ordering area maps them.
    public static class WastageStockListApi
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/api/Supplier/GetAllSuppliers", (ServerData data, string supplierName = null) =>
                Api.Ok(data.Suppliers.Where(s => string.IsNullOrEmpty(supplierName) || s.SupName.Contains(supplierName, StringComparison.OrdinalIgnoreCase)).OrderBy(s => s.SupName).ToList()));

            // No supplierId is every supplier's stock. No stock item of the seed is a recipe, so isIncludeRecipes adds none.
            app.MapGet("/api/Stock/GetStockBySupplier", (ServerData data, int start = 0, int limit = 20, int? supplierId = null, string description = null) =>
            {
                var rows = (from offer in data.StockSuppliers
                            join stock in data.Stocks on offer.StockId equals stock.StockId
                            where stock.IsActive && (supplierId == null || offer.SupplierId == supplierId)
                                  && (string.IsNullOrEmpty(description) || stock.StockDesc.Contains(description, StringComparison.OrdinalIgnoreCase))
                            select StockRow(data, offer, stock)).ToList();
                return Api.Ok(rows.Skip(start).Take(limit).ToList(), totalCount: rows.Count);
            });
        }

        // StockResponse's keys for one supplier's offer of a stock item.
        static object StockRow(ServerData data, StockSupplier offer, Stock stock) => new
        {
            offer.StockSupplierId, offer.SupplierStockCode, offer.SupplierCost, offer.SupplierId,
            SupplierName = data.Suppliers.FirstOrDefault(s => s.SupId == offer.SupplierId)?.SupName,
            stock.StockId, stock.StockCode, stock.StockDesc, stock.StockUnit, stock.StockCategoryId,
            StockCategoryName = data.StockCategories.FirstOrDefault(c => c.StockCategoryId == stock.StockCategoryId)?.StockCategoryName,
            stock.StockWastage, stock.StockParLevel, stock.UnitOfMeasurementId,
            UnitOfMeasurementName = data.UomName(stock.UnitOfMeasurementId),
            stock.IsGstApplied, stock.IsNonFoodItem, stock.IsActive,
            offer.SupplierSellingUnit,
            SupplierUnitMeasurement = data.UomName(offer.SupplierUOMId),
            RecipeId = 0,
        };
    }
}
