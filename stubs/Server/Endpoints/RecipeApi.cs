// Stand-in for the app's web API server: the recipe folder tree, the recipe book's reads and saves, recipe photos and the stock of recipes.
namespace BraneTro.Server
{
    public static class RecipeApi
    {
        public static void Map(WebApplication app)
        {
            // Browse: the folder's subfolders and recipes under data[0].children, without their own
            // children. Search: every folder or recipe whose name holds the keyword, in the tree of
            // folders that leads to it, nested; a matched folder brings its whole content.
            app.MapGet("/api/RecipeFolder/GetTreeItemsUnderRecipeFolder", (ServerData data, int recipeFolderId = 0, string recipeName = null) =>
            {
                var folder = data.RecipeFolders.FirstOrDefault(f => f.RecipeFolderId == recipeFolderId);
                var top = new Dictionary<string, object>
                {
                    ["id"] = $"folder;{recipeFolderId}", ["text"] = folder?.FolderName ?? "Recipes", ["leaf"] = false,
                    ["children"] = string.IsNullOrEmpty(recipeName)
                        ? Contents(data, recipeFolderId, _ => null)
                        : Found(data, recipeFolderId, recipeName) ?? new List<object>(),
                };
                return Api.Ok(new[] { top });
            });

            var g = app.MapGroup("/api/RecipeBook");

            g.MapGet("/GetRecipeByRecipeId", (ServerData data, int recipeId) =>
                data.FindRecipe(recipeId) is Recipe recipe ? Api.Ok(Detail(data, recipe)) : NotFound(recipeId));

            g.MapGet("/GetRecipeDetailByRecipeId", (ServerData data, int recipeId) =>
                data.FindRecipe(recipeId) == null ? NotFound(recipeId)
                    : Api.Ok(data.RecipeStockLines.Where(l => l.RecipeId == recipeId).OrderBy(l => l.RecipeDetailId).Select(l => StockLine(data, l)).ToList()));

            g.MapGet("/GetIngredientFromExistingRecipesByRecipeId", (ServerData data, int recipeId) =>
                data.FindRecipe(recipeId) == null ? NotFound(recipeId)
                    : Api.Ok(data.RecipeSubLines.Where(l => l.RecipeId == recipeId).OrderBy(l => l.RecipeAsIngredientId).Select(l => SubLine(data, l)).ToList()));

            g.MapPost("/SaveRecipe", async (HttpRequest request, ServerData data) =>
            {
                var body = await Api.ReadBody<RecipeSaveRequest>(request);
                if (body == null) return Api.Error(400, "The request is invalid.");
                var recipe = data.FindRecipe(body.RecipeId);
                if (recipe == null) return Api.Fail($"Recipe {body.RecipeId} was not found.");
                if (string.IsNullOrWhiteSpace(body.RecipeName)) return Api.Fail("A recipe needs a name.");
                lock (data.Recipes)
                {
                    recipe.RecipeName = body.RecipeName;
                    if (body.IsUpdateCosting)
                    {
                        recipe.NoOfPortion = body.NoOfPortion;
                        recipe.CostChefPerHour = body.CostChefPerHour;
                        recipe.MenuSellingPrice = body.MenuSellingPrice;
                        recipe.TimeTaken = body.TimeTaken;
                        recipe.CustomFoodCostPercentageLimit = body.CustomFoodCostPercentageLimit;
                        recipe.CustomFoodCostPercentageLimitWithLabour = body.CustomFoodCostPercentageLimitWithLabour;
                    }
                }
                return Api.Ok(info: "Recipe saved", returnId: recipe.RecipeId);
            });

            // Stock lines are added and removed by the supplier's stock item (StockSupplierId).
            g.MapPost("/AddStockToRecipe", async (HttpRequest request, ServerData data, int recipeId) =>
            {
                var ids = await Api.ReadBody<List<int>>(request);
                if (ids == null) return Api.Error(400, "The request is invalid.");
                if (data.FindRecipe(recipeId) == null) return Api.Fail($"Recipe {recipeId} was not found.");
                var offers = ids.Select(id => data.StockSuppliers.FirstOrDefault(s => s.StockSupplierId == id)).ToList();
                if (offers.Contains(null)) return Api.Fail("A stock item to add was not found.");
                lock (data.Recipes)
                {
                    foreach (var offer in offers.Where(o => !data.RecipeStockLines.Any(l => l.RecipeId == recipeId && l.StockSupplierId == o.StockSupplierId)))
                    {
                        var stock = data.Stocks.FirstOrDefault(s => s.StockId == offer.StockId);
                        data.RecipeStockLines.Add(new RecipeStockLine
                        {
                            RecipeDetailId = data.NewRecipeLineId(), RecipeId = recipeId, StockSupplierId = offer.StockSupplierId,
                            UnitOfMeasurementId = offer.SupplierUOMId, StockWastage = stock?.StockWastage ?? 0, CostPerUnit = offer.SupplierCost,
                            IngredientDescription = stock?.StockDesc,
                        });
                    }
                }
                return Api.Ok(info: "Stock added to the recipe");
            });

            g.MapPost("/DeleteIngredientsFromStock", async (HttpRequest request, ServerData data, int recipeId) =>
            {
                var ids = await Api.ReadBody<List<int>>(request);
                if (ids == null) return Api.Error(400, "The request is invalid.");
                if (data.FindRecipe(recipeId) == null) return Api.Fail($"Recipe {recipeId} was not found.");
                lock (data.Recipes)
                    data.RecipeStockLines.RemoveAll(l => l.RecipeId == recipeId && ids.Contains(l.StockSupplierId));
                return Api.Ok(info: "Stock removed from the recipe");
            });

            g.MapPost("/AddRecipeAsIngredientToRecipe", async (HttpRequest request, ServerData data) =>
            {
                var body = await Api.ReadBody<RecipeListRequest>(request);
                if (body?.ListOfRecipes == null) return Api.Error(400, "The request is invalid.");
                if (data.FindRecipe(body.RecipeId) == null) return Api.Fail($"Recipe {body.RecipeId} was not found.");
                var used = body.ListOfRecipes.Select(i => data.FindRecipe(i.RecipeId)).ToList();
                if (used.Contains(null)) return Api.Fail("A recipe to add was not found.");
                if (used.FirstOrDefault(u => u.RecipeId == body.RecipeId || data.RecipeUses(u.RecipeId, body.RecipeId)) is Recipe loop)
                    return Api.Fail($"{loop.RecipeName} cannot be used in a recipe it is made with.");
                lock (data.Recipes)
                {
                    foreach (var recipe in used.Where(u => !data.RecipeSubLines.Any(l => l.RecipeId == body.RecipeId && l.RecipeUsedId == u.RecipeId)))
                        data.RecipeSubLines.Add(new RecipeSubLine
                        {
                            RecipeAsIngredientId = data.NewRecipeLineId(), RecipeId = body.RecipeId, RecipeUsedId = recipe.RecipeId,
                            PortionWeight = recipe.PortionSize, UnitOfMeasurementId = recipe.RecipeUnitOfMeasurementId, IngredientDescription = recipe.RecipeName,
                        });
                }
                return Api.Ok(info: "Recipes added to the recipe");
            });

            g.MapPost("/DeleteRecipeAsIngredientFromRecipe", async (HttpRequest request, ServerData data) =>
            {
                var body = await Api.ReadBody<RecipeListRequest>(request);
                if (body?.ListOfRecipes == null) return Api.Error(400, "The request is invalid.");
                if (data.FindRecipe(body.RecipeId) == null) return Api.Fail($"Recipe {body.RecipeId} was not found.");
                var ids = body.ListOfRecipes.Select(i => i.RecipeId).ToList();
                lock (data.Recipes)
                    data.RecipeSubLines.RemoveAll(l => l.RecipeId == body.RecipeId && ids.Contains(l.RecipeUsedId));
                return Api.Ok(info: "Recipes removed from the recipe");
            });

            // Every line's portion, unit, wastage, price and description; a line not in the recipe
            // refuses the whole save.
            g.MapPost("/SaveRecipeDetails", async (HttpRequest request, ServerData data) =>
            {
                var lines = await Api.ReadBody<List<RecipeStockLine>>(request);
                if (lines == null) return Api.Error(400, "The request is invalid.");
                lock (data.Recipes)
                {
                    var stored = lines.Select(l => data.RecipeStockLines.FirstOrDefault(s => s.RecipeDetailId == l.RecipeDetailId && s.RecipeId == l.RecipeId)).ToList();
                    if (stored.Contains(null)) return Api.Fail("An ingredient line to save is not in the recipe.");
                    for (var i = 0; i < lines.Count; i++)
                    {
                        stored[i].PortionWeight = lines[i].PortionWeight;
                        stored[i].UnitOfMeasurementId = lines[i].UnitOfMeasurementId;
                        stored[i].StockWastage = lines[i].StockWastage;
                        stored[i].CostPerUnit = lines[i].CostPerUnit;
                        stored[i].IngredientDescription = lines[i].IngredientDescription;
                    }
                }
                return Api.Ok(info: "Ingredients saved");
            });

            g.MapPost("/SaveRecipeAsIngredients", async (HttpRequest request, ServerData data) =>
            {
                var lines = await Api.ReadBody<List<RecipeSubLine>>(request);
                if (lines == null) return Api.Error(400, "The request is invalid.");
                lock (data.Recipes)
                {
                    var stored = lines.Select(l => data.RecipeSubLines.FirstOrDefault(s => s.RecipeAsIngredientId == l.RecipeAsIngredientId && s.RecipeId == l.RecipeId)).ToList();
                    if (stored.Contains(null)) return Api.Fail("A recipe line to save is not in the recipe.");
                    for (var i = 0; i < lines.Count; i++)
                    {
                        stored[i].PortionWeight = lines[i].PortionWeight;
                        stored[i].UnitOfMeasurementId = lines[i].UnitOfMeasurementId;
                        stored[i].IngredientDescription = lines[i].IngredientDescription;
                    }
                }
                return Api.Ok(info: "Recipe lines saved");
            });

            // The image's own bytes, not the envelope.
            app.MapGet("/api/MediaManager/GetMediaByMediaId", (ServerData data, int mediaId) =>
                data.Medias.FirstOrDefault(m => m.MediaId == mediaId) is Media media
                    ? Results.Bytes(Convert.FromBase64String(media.Base64), media.ContentType)
                    : Api.Error(StatusCodes.Status404NotFound, $"Media {mediaId} was not found."));

            // The stock the chosen recipes are made of (their own stock lines and those of their
            // sub-recipes), as the requisition supplier's offers; stock it does not carry is left out.
            // Each offer comes wrapped in its own {"data": ...}.
            app.MapPost("/api/Stock/GetStockSuppliersFromRecipeIds", async (HttpRequest request, ServerData data) =>
            {
                var body = await Api.ReadBody<RecipeStockFromRecipesRequest>(request);
                if (body?.RecipeIds == null) return Api.Error(400, "The request is invalid.");
                var recipes = new HashSet<int>();
                var next = new Queue<int>(body.RecipeIds);
                while (next.TryDequeue(out var id))
                    if (recipes.Add(id))
                        foreach (var sub in data.RecipeSubLines.Where(l => l.RecipeId == id)) next.Enqueue(sub.RecipeUsedId);
                var stockIds = data.RecipeStockLines.Where(l => recipes.Contains(l.RecipeId))
                    .Select(l => data.StockSuppliers.FirstOrDefault(s => s.StockSupplierId == l.StockSupplierId)?.StockId).Distinct().ToList();
                var offers = data.StockSuppliers.Where(s => s.SupplierId == body.RequistionSupplierId && stockIds.Contains(s.StockId)).OrderBy(s => stockIds.IndexOf(s.StockId));
                return Api.Ok(offers.Select(o => new { data = data.RecipeStockRow(o) }).ToList());
            });
        }

        static IResult NotFound(int recipeId) => Api.Error(StatusCodes.Status404NotFound, $"Recipe {recipeId} was not found.");

        static object Node(RecipeFolder folder, List<object> children) =>
            new { id = $"folder;{folder.RecipeFolderId}", text = folder.FolderName, leaf = false, children };

        static object Node(Recipe recipe) => new { id = $"recipe;{recipe.RecipeId}", text = recipe.RecipeName, leaf = true, children = (object)null };

        /// <summary>A folder's subfolders, then its recipes, by name; each subfolder's children as given (null when not sent).</summary>
        static List<object> Contents(ServerData data, int folderId, Func<RecipeFolder, List<object>> childrenOf) =>
            data.RecipeFolders.Where(f => f.ParentFolderId == folderId && f.RecipeFolderId != folderId).OrderBy(f => f.FolderName).Select(f => Node(f, childrenOf(f)))
                .Concat(data.Recipes.Where(r => r.RecipeFolderId == folderId && r.IsActive).OrderBy(r => r.RecipeName).Select(Node)).ToList();

        /// <summary>The whole content of a folder, nested; an empty folder's children are null.</summary>
        static List<object> Whole(ServerData data, int folderId) =>
            Contents(data, folderId, f => Whole(data, f.RecipeFolderId)) is { Count: > 0 } list ? list : null;

        /// <summary>The matches under a folder, with the folders leading to them; null when none.</summary>
        static List<object> Found(ServerData data, int folderId, string keyword)
        {
            bool Matches(string name) => name != null && name.Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase);
            var found = new List<object>();
            foreach (var folder in data.RecipeFolders.Where(f => f.ParentFolderId == folderId && f.RecipeFolderId != folderId).OrderBy(f => f.FolderName))
            {
                if (Matches(folder.FolderName))
                    found.Add(Node(folder, Whole(data, folder.RecipeFolderId)));
                else if (Found(data, folder.RecipeFolderId, keyword) is List<object> inside)
                    found.Add(Node(folder, inside));
            }
            found.AddRange(data.Recipes.Where(r => r.RecipeFolderId == folderId && r.IsActive && Matches(r.RecipeName)).OrderBy(r => r.RecipeName).Select(Node));
            return found.Count > 0 ? found : null;
        }

        static Dictionary<string, object> Detail(ServerData data, Recipe recipe)
        {
            var costs = data.CostsOf(recipe);
            var gst = recipe.MenuSellingPrice / (ServerData.RecipeGst + 1) * ServerData.RecipeGst;
            var revenue = recipe.MenuSellingPrice - gst;
            return new Dictionary<string, object>
            {
                ["RecipeId"] = recipe.RecipeId, ["RecipeName"] = recipe.RecipeName, ["RecipeFolderId"] = recipe.RecipeFolderId, ["IsActive"] = recipe.IsActive,
                ["MenuDescription"] = recipe.MenuDescription, ["RecipeDesc"] = recipe.RecipeDesc, ["RecipeHandyHints"] = recipe.RecipeHandyHints,
                ["recipeDate"] = recipe.RecipeDate, ["DifficultyRating"] = recipe.DifficultyRating, ["RecipeMediaId"] = recipe.RecipeMediaId,
                ["NoOfPortion"] = recipe.NoOfPortion, ["PortionSize"] = recipe.PortionSize,
                ["RecipeUnitOfMeasurementId"] = recipe.RecipeUnitOfMeasurementId, ["RecipeUnitOfMeasurementName"] = data.UomShortname(recipe.RecipeUnitOfMeasurementId),
                ["CostChefPerHour"] = recipe.CostChefPerHour, ["MenuSellingPrice"] = recipe.MenuSellingPrice, ["TimeTaken"] = recipe.TimeTaken,
                ["TotalCost"] = costs.TotalCost, ["LabourCost"] = costs.LabourCost, ["CostPerPortion"] = costs.CostPerPortion,
                ["PortionIncludingLabour"] = costs.PortionIncludingLabour,
                ["LessGST"] = gst, ["KitchenRevenue"] = revenue, ["GrossProfit"] = revenue - costs.CostPerPortion,
                ["FoodCost"] = revenue > 0 ? costs.CostPerPortion / revenue * 100 : 0,
                ["FoodCostWithLabour"] = revenue > 0 ? costs.PortionIncludingLabour / revenue * 100 : 0,
                ["MarginContributionWithLabour"] = revenue - costs.PortionIncludingLabour,
                ["CookingVideoURL"] = null, ["IsHavingApprovalPermission"] = true, ["IsRequireApprovalPermission"] = false, ["WarningMessage"] = null,
                ["CustomFoodCostPercentageLimit"] = recipe.CustomFoodCostPercentageLimit,
                ["CustomFoodCostPercentageLimitWithLabour"] = recipe.CustomFoodCostPercentageLimitWithLabour,
                ["GlobalFoodCostLimit"] = data.RecipeGlobalFoodCostLimit,
            };
        }

        static Dictionary<string, object> StockLine(ServerData data, RecipeStockLine line)
        {
            var offer = data.StockSuppliers.FirstOrDefault(s => s.StockSupplierId == line.StockSupplierId);
            var stock = data.Stocks.FirstOrDefault(s => s.StockId == offer?.StockId);
            return new Dictionary<string, object>
            {
                ["RecipeDetailId"] = line.RecipeDetailId, ["RecipeId"] = line.RecipeId, ["StockId"] = offer?.StockId ?? 0, ["StockSupplierId"] = line.StockSupplierId,
                ["StockCode"] = stock?.StockCode, ["SupplierStockCode"] = offer?.SupplierStockCode, ["StockDesc"] = stock?.StockDesc,
                ["IngredientDescription"] = line.IngredientDescription, ["PortionWeight"] = line.PortionWeight,
                ["UnitOfMeasurementId"] = line.UnitOfMeasurementId, ["UnitOfMeasurementName"] = data.UomShortname(line.UnitOfMeasurementId),
                ["StockWastage"] = line.StockWastage, ["StockUsable"] = 100 - line.StockWastage, ["CostPerUnit"] = line.CostPerUnit,
                ["CostPerQty"] = data.RecipeStockLineCost(line), ["IsNutritionLinked"] = false,
                ["StockUnit"] = offer?.SupplierSellingUnit ?? 0, ["StockUnitOfMeasurementId"] = offer?.SupplierUOMId ?? 0,
                ["StockUnitOfMeasurementName"] = offer == null ? null : data.UomShortname(offer.SupplierUOMId),
            };
        }

        static Dictionary<string, object> SubLine(ServerData data, RecipeSubLine line)
        {
            var used = data.FindRecipe(line.RecipeUsedId);
            var costs = used == null ? null : data.CostsOf(used);
            var (cost, withLabour) = data.SubLineCosts(line);
            return new Dictionary<string, object>
            {
                ["RecipeAsIngredientId"] = line.RecipeAsIngredientId, ["RecipeId"] = line.RecipeId, ["RecipeUsedId"] = line.RecipeUsedId,
                ["RecipeName"] = used?.RecipeName, ["IngredientDescription"] = line.IngredientDescription, ["PortionWeight"] = line.PortionWeight,
                ["OriginalPortionSize"] = used?.PortionSize ?? 0, ["originalUOMId"] = used?.RecipeUnitOfMeasurementId ?? 0,
                ["originalUOM"] = used == null ? null : data.UomShortname(used.RecipeUnitOfMeasurementId),
                ["UnitOfMeasurementId"] = line.UnitOfMeasurementId, ["UnitOfMeasurementName"] = data.UomShortname(line.UnitOfMeasurementId),
                ["CostPerPortion"] = costs?.CostPerPortion ?? 0, ["CostPerPortionIncludingLabour"] = costs?.PortionIncludingLabour ?? 0,
                ["CostPerQty"] = cost, ["CostPerQtyIncludingLabour"] = withLabour, ["NoOfPortion"] = used?.NoOfPortion ?? 0,
            };
        }
    }
}
