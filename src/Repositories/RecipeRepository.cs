/*
 * Wraps the recipe web endpoints as static async calls built on WebClient. Read methods build
 * query parameters and hand WebClient a body callback. That callback parses the JSON "data" node
 * into response or view-model objects, and the method returns whatever was collected, so an
 * unsuccessful call yields an empty list or null. Write methods serialize a request into a JSON
 * body and report the outcome only through optional success and failure delegates, chosen by the
 * body's message.IsSuccess flag. In every method the callback that receives the
 * HttpResponseMessage toasts any server Message and reports read or parse errors through
 * SendEmailRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BraneTro.Models.Request;
using BraneTro.Models.Response;
using BraneTro.Service;
using BraneTro.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneTro.Repositories
{
    public static class RecipeRepository
    {
        /// <summary>
        /// Without a name this browses one folder by id; with a name it searches, adding searchType
        /// 1 and narrowing to the folder only when id is positive. For example, id 0 with a null
        /// name sends recipeFolderId=0, while id 5 with name "soup" sends recipeName=soup,
        /// searchType=1 and recipeFolderId=5.
        /// </summary>
        public static async Task<List<RecipeFolderResponse>> GetRecipeFolders(int id = 0, string name = null) {
            List<KeyValuePair> parameters = new List<KeyValuePair>();
            if (string.IsNullOrEmpty(name))
                parameters.Add(new KeyValuePair("recipeFolderId", id.ToString()));
            else {
                parameters.Add(new KeyValuePair("recipeName", name));
                parameters.Add(new KeyValuePair("searchType", "1"));
                if (id > 0)
                    parameters.Add(new KeyValuePair("recipeFolderId", id.ToString()));
            }

            // Created before the call so that both the body callback and the catch return this
            // same list, which is empty if nothing was parsed.
            var recipes = new List<RecipeFolderResponse>();
            try
            {
                await WebClient.Get(
                    WebEndpoint.RecipeFolderGet,
                    parameters,
                    (responseBody) => {
                        // The body must be a JSON object whose data node holds the folder tree.
                        var jsonResult = JObject.Parse(responseBody);
                        // Only the first element of data is read, and its children array supplies
                        // the folders. So data must hold at least one element, and that element
                        // must have a children array, or this line throws.
                        var arr = (jsonResult["data"].Children().First() as JObject).GetValue("children") as IList<JToken>;
                        foreach (var recipeToken in arr) {
                            // Each child is turned back into text and deserialized on its own into
                            // a RecipeFolderResponse.
                            var recipe = JsonConvert.DeserializeObject<RecipeFolderResponse>(recipeToken.ToString());
                            recipes.Add(recipe);
                        }
                    },
                    async (response) =>
                    {
                        // Shows the reply's Message field, if present, as an error toast. A read
                        // failure, or a body that JObject.Parse rejects, lands in the catch, which
                        // shows a generic connection toast and reports under code 30326.
                        try
                        {
                            var json = await response.Content.ReadAsStringAsync();
                            var result = JObject.Parse(json);
                            JToken message;
                            result.TryGetValue("Message", out message);
                            if (message != null)
                                Toaster.Toast(message.ToString(), ToastType.Error);
                        }
                        catch (Exception e)
                        {
                            Toaster.Toast("Internet Connection Interrupted. Please try again", ToastType.Error);
                            SendEmailRepository.SendError(30326, "Internet exception: " + e,"GetRecipeFolders"); 

                        }
                    });
                return recipes;
            }
            catch(Exception ex)
            {
                // Any exception escaping WebClient.Get is toasted and reported, and the caller
                // still gets the list as it was filled up to that point.
                Toaster.Toast("Internet interupted. Check Connection and try again", ToastType.Error);
                SendEmailRepository.SendError(918, "Recipe internet exception: " + ex, "GetRecipeFolders"); 
                return recipes;
            }

        }


        /// <summary>
        /// Fetches one recipe's detail by id and deserializes the whole data node into a
        /// RecipeDetailResponse. With no outer catch here, the result stays null when the body
        /// callback never runs, and any exception thrown by WebClient.Get reaches the caller.
        /// </summary>
        public static async Task<RecipeDetailResponse> GetRecipeDetail(int id = -1) {
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("recipeId", id.ToString()));
            RecipeDetailResponse detail = null;
            await WebClient.Get(
                WebEndpoint.RecipeDetail,
                parameters,
                (responseBody) => {
                    // data must be present: the indexer returns null for a missing key, and
                    // calling ToString on that null throws.
                    var jsonResult = JObject.Parse(responseBody);
                    detail =
                    JsonConvert.DeserializeObject<RecipeDetailResponse>(jsonResult["data"].ToString());
                },
                async (response) =>
                {
                    // Same error handling as the folder request, reported under code 555.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                    }
                    catch (Exception e)
                    {
                      
                        Toaster.Toast("Internet interupted. Check Connection and try again.", ToastType.Error);
                        SendEmailRepository.SendError(555, "Internet exception: " + e, "GetRecipeDetail");
                    }
                });
            return detail;
        }

        /// <summary>
        /// Each element of the data array is deserialized into the caller's TResult, so TResult
        /// must match the JSON item shape. An empty array returns an empty list.
        /// </summary>
        public static async Task<List<TResult>> GetRecipeIngredient<TResult>(int id = -1)
        {
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("recipeId", id.ToString()));

            var ingredients = new List<TResult>();
            await WebClient.Get(
                WebEndpoint.RecipeIngredient,
                parameters,
                (responseBody) => {
                    var jsonResult = JObject.Parse(responseBody);
                    // ToList snapshots the children before iterating, and each child is turned
                    // back into text and deserialized separately.
                    foreach (var tokenResponseBody in jsonResult["data"].Children().ToList())
                    {
                        var ingredient = JsonConvert.DeserializeObject<TResult>(tokenResponseBody.ToString());
                        ingredients.Add(ingredient);
                    }
                },
                async (response) =>
                {
                    // Reports under code 928, which also appears in the toast text.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again 928", ToastType.Error);
                        SendEmailRepository.SendError(928, "Recipe internet exception: " + e, "GetRecipeIngredient"); 
                    }
                });
            return ingredients;
        }

        /// <summary>
        /// Fetches the ingredients that are themselves recipes and fills in derived fields on each
        /// view model before returning them.
        /// </summary>
        public static async Task<List<RecipeIngredientFromRecipeViewModel>> GetRecipeIngredientFromRecipe(int id = -1)
        {
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("recipeId", id.ToString()));

            var ingredients = new List<RecipeIngredientFromRecipeViewModel>();
            await WebClient.Get(
                WebEndpoint.RecipeIngredientFromRecipe,
                parameters,
                (responseBody) => {
                    var jsonResult = JObject.Parse(responseBody);
                    foreach (var tokenResponseBody in jsonResult["data"].Children().ToList())
                    {
                        var ingredient = JsonConvert.DeserializeObject<RecipeIngredientFromRecipeViewModel>(tokenResponseBody.ToString());
                        // Copies the loaded unit id, and the stock unit name, into the Original
                        // fields so they keep the values as received even after
                        // UnitOfMeasurementId is changed later.
                        ingredient.OriginalUnitOfMeasurementId = ingredient.UnitOfMeasurementId;
                        ingredient.OriginalUnitOfMeasurementName = ingredient.StockUnitOfMeasurementName;
                        // Labour cost for the whole batch is the per-portion labour share times
                        // the portion count. For example, (5.50 - 4.00) * 10 = 15.00. If the cost
                        // including labour is lower than CostPerPortion, the result is negative.
                        ingredient.LabourCost = (ingredient.CostPerPortionIncludingLabour - ingredient.CostPerPortion) * ingredient.NoOfPortion;
                        ingredients.Add(ingredient);
                    }
                },
                async (response) =>
                {
                    // Reported under code 926, which is also shown in the toast.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again 926", ToastType.Error);
                        SendEmailRepository.SendError(926, "Recipe internet exception: " + e, "GetRecipeIngredientFromRecipe"); 
                    }
                });
            return ingredients;
        }
        /// <summary>
        /// recipeId travels in the query string, and the stock ids form the JSON body as a plain
        /// array, so [3, 7] is sent as "[3,7]". The outcome reaches the caller only through the
        /// optional delegates; the task itself carries no result.
        /// </summary>
        public static async Task RemoveStocks(int recipeId, int[] stockIds, Action success = null, Action failure = null)
        {
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("recipeId", recipeId.ToString()));

            await WebClient.PostJSONWithQueryString(
                WebEndpoint.RecipeRemoveStocks,
                parameters,
                JsonConvert.SerializeObject(stockIds),
                (responseBody) =>
                {
                    // The body must contain a message object. If it is missing, the indexer
                    // returns null, and the IsSuccess lookup on it throws.
                    var json = JObject.Parse(responseBody);
                    // A 2xx reply still counts as failure unless message.IsSuccess is true.
                    if (json["message"]["IsSuccess"].ToObject<bool>())
                        success?.Invoke();
                    else if (failure != null)
                        failure.Invoke();
                },
                async (response) =>
                {
                    // Unlike the read methods, this path also invokes failure after toasting, but
                    // only when the body was read and parsed. If reading or parsing throws,
                    // failure is not called; the error is only toasted and reported.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        if (failure != null)
                            failure.Invoke();
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again 925", ToastType.Error);
                        SendEmailRepository.SendError(925, "Recipe internet exception: " + e, "RemoveStocks"); 
                    }
                });
        }

        /// <summary>
        /// Each id in stockIds becomes one item whose RecipeId is that id. The parent recipeId goes
        /// on the request object itself, not in a query string. stockIds must not be null, or the
        /// loop throws.
        /// </summary>
        public static async Task RemoveRecipes(int recipeId, int[] stockIds, Action success = null, Action failure = null)
        {
            var deleteRequest = new RecipeDeleteRecipeRequest();
            deleteRequest.RecipeId = recipeId;
            foreach (var stockId in stockIds)
            {
                deleteRequest.Items.Add(new RecipeDeleteRecipeItemRequest
                {
                    RecipeId = stockId
                });
            }
            // The whole request object is serialized into the body, and the outcome follows the
            // same message.IsSuccess rule as RemoveStocks.
            await WebClient.PostJSON(
                WebEndpoint.RecipeRemoveRecipes,
                JsonConvert.SerializeObject(deleteRequest),
                (responseBody) =>
                {
                    var json = JObject.Parse(responseBody);
                    if (json["message"]["IsSuccess"].ToObject<bool>())
                        success?.Invoke();
                    else if (failure != null)
                        failure.Invoke();
                },
                async (response) =>
                {
                    // Failure handling matches RemoveStocks, reported under code 923.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        if (failure != null)
                            failure.Invoke();
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again 923", ToastType.Error);
                        SendEmailRepository.SendError(923, "Recipe internet exception: " + e, "RemoveRecipes"); 
                    }
                });
        }

        /// <summary>
        /// Uses the same query-string-plus-array-body shape as RemoveStocks, but against the add
        /// endpoint.
        /// </summary>
        public static async Task AddStocks(int recipeId, int[] stockIds, Action success = null, Action failure = null)
        {
            var parameters = new List<KeyValuePair>();
            parameters.Add(new KeyValuePair("recipeId", recipeId.ToString()));

            await WebClient.PostJSONWithQueryString(
                WebEndpoint.RecipeAddStocks,
                parameters,
                JsonConvert.SerializeObject(stockIds),
                (responseBody) =>
                {
                    // Same IsSuccess check as RemoveStocks. Both delegates are optional, so with a
                    // null failure a false flag passes silently.
                    var json = JObject.Parse(responseBody);
                    if (json["message"]["IsSuccess"].ToObject<bool>())
                        success?.Invoke();
                    else if (failure != null)
                        failure.Invoke();
                },
                async (response) =>
                {
                    // Shares code 923 in its toast and report with RemoveRecipes, so only the
                    // method name passed to SendError tells the two apart.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        if (failure != null)
                            failure.Invoke();
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again 923", ToastType.Error);
                        SendEmailRepository.SendError(923, "Recipe internet exception: " + e, "AddStocks"); 
                    }
                });
        }

        /// <summary>
        /// Each id in recipeIds becomes one RecipeAddRecipeItemRequest under the parent recipeId,
        /// in the same shape as RemoveRecipes. An empty array skips the loop and still posts the
        /// request.
        /// </summary>
        public static async Task AddRecipes(int recipeId, int[] recipeIds, Action success = null, Action failure = null)
        {
            var saveRecipe = new RecipeAddRecipeRequest();
            saveRecipe.RecipeId = recipeId;
            // The loop variable is named recipeId_ because C# does not allow a local to reuse the
            // recipeId parameter's name.
            foreach (var recipeId_ in recipeIds)
            {
                saveRecipe.Items.Add(new RecipeAddRecipeItemRequest
                {
                    RecipeId = recipeId_
                });
            }

            await WebClient.PostJSON(
                WebEndpoint.RecipeAddRecipes,
                JsonConvert.SerializeObject(saveRecipe),
                (responseBody) =>
                {
                    var json = JObject.Parse(responseBody);

                    if (json["message"]["IsSuccess"].ToObject<bool>())
                        success?.Invoke();
                    else if (failure != null)
                        failure.Invoke();
                },
                async (response) =>
                {
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        if (failure != null)
                            failure.Invoke();
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again 922", ToastType.Error);
                        SendEmailRepository.SendError(92, "Recipe internet exception: " + e, "AddRecipes"); 
                    }
                });
        }

        /// <summary>
        /// Each view model is flattened into a RecipeUpdateStockItemRequest that repeats the parent
        /// recipeId, and the list is posted as a JSON array. Only the fields copied here reach the
        /// server; other changes on the view model are not sent.
        /// </summary>
        public static async Task UpdateStocks(
            int recipeId,
            ICollection<RecipeIngredientFromStockViewModel> items,
            Action success = null,
            Action failure = null)
        {
            var updateStocks = new List<RecipeUpdateStockItemRequest>();
            foreach (var item in items)
            {
                updateStocks.Add(new RecipeUpdateStockItemRequest
                {
                    RecipeId = recipeId,
                    RecipeDetailId = item.RecipeDetailId,
                    StockSupplierId = item.StockSupplierId,
                    UnitOfMeasurementId = item.UnitOfMeasurementId,
                    CostPerUnit = item.CostPerUnit,
                    IngredientDescription = item.IngredientDescription,
                    PortionWeight = item.PortionWeight,
                    StockWastage = item.StockWastage
                });
            }

            // The body is an array of items, not an object, so an empty collection posts "[]".
            await WebClient.PostJSON(
                WebEndpoint.RecipeUpdateStocks,
                JsonConvert.SerializeObject(updateStocks),
                (responseBody) =>
                {
                    var json = JObject.Parse(responseBody);
                    if (json["message"]["IsSuccess"].ToObject<bool>())
                        success?.Invoke();
                    else if (failure != null)
                        failure.Invoke();
                },
                async (response) =>
                {
                    // Same toast, failure and report handling as the other writes, under code 921.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        if (failure != null)
                            failure.Invoke();
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again 921", ToastType.Error);
                        SendEmailRepository.SendError(921, "Recipe internet exception: " + e, "UpdateStocks"); 
                    }
                });
        }


        /// <summary>
        /// Each request item carries the parent recipeId, the RecipeAsIngredientId that identifies
        /// the row, and only the unit, description and portion weight. Cost fields on the view
        /// model are not sent.
        /// </summary>
        public static async Task UpdateRecipes(
            int recipeId,
            ICollection<RecipeIngredientFromRecipeViewModel> items, Action success = null, Action failure = null)
        {
            var updateRecipes = new List<RecipeUpdateRecipeItemRequest>();
            foreach (var item in items)
            {
                updateRecipes.Add(new RecipeUpdateRecipeItemRequest
                {
                    RecipeId = recipeId,
                    RecipeAsIngredientId = item.RecipeAsIngredientId,
                    UnitOfMeasurementId = item.UnitOfMeasurementId,
                    IngredientDescription = item.IngredientDescription,
                    PortionWeight = item.PortionWeight,
                });
            }

            // Posted as a JSON array, the same way as UpdateStocks.
            await WebClient.PostJSON(
                WebEndpoint.RecipeUpdateRecipes,
                JsonConvert.SerializeObject(updateRecipes),
                (responseBody) =>
                {
                    var json = JObject.Parse(responseBody);
                    if (json["message"]["IsSuccess"].ToObject<bool>())
                        success?.Invoke();
                    else if (failure != null)
                        failure.Invoke();
                },
                async (response) =>
                {
                    // Reported under code 920 when the reply cannot be read or parsed.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        if (failure != null)
                            failure.Invoke();
                    }
                    catch (Exception e)
                    {
                        Toaster.Toast("Internet interupted. Check Connection and try again: 920", ToastType.Error);
                        SendEmailRepository.SendError(920, "Recipe internet exception: " + e, "UpdateRecipes"); 
                    }
                });
        }

        /// <summary>
        /// Serializes the caller's request object unchanged into the body and adds no query
        /// parameters. The outcome is reported only through the delegates, by the message.IsSuccess
        /// rule.
        /// </summary>
        public static async Task SaveRecipeDetails(RecipeDetailSaveRequest recipeData, Action success = null, Action failure = null)
        {
            await WebClient.PostJSON(
                WebEndpoint.RecipeSaveDetails,
                JsonConvert.SerializeObject(recipeData),
                (responseBody) =>
                {
                    var json = JObject.Parse(responseBody);
                    if (json["message"]["IsSuccess"].ToObject<bool>())
                        success?.Invoke();
                    else if (failure != null)
                        failure.Invoke();
                },
                async (response) =>
                {
                    // Failure handling matches the other writes: read or parse errors are reported
                    // under code 919 without calling failure.
                    try
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        var result = JObject.Parse(json);
                        JToken message;
                        result.TryGetValue("Message", out message);
                        if (message != null)
                            Toaster.Toast(message.ToString(), ToastType.Error);
                        if (failure != null)
                            failure.Invoke();
                    }
                    catch (Exception e) {
                        Toaster.Toast("Internet interupted. Check Connection and try again: 919", ToastType.Error);
                        SendEmailRepository.SendError(919, "Recipe internet exception: " + e, "SaveRecipeDetails"); 
                    }
                });
        }
    }
}
