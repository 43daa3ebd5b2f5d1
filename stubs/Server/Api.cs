// Stand-in for the app's web API server: the answer envelope, body reading and the bearer-token check.
using System.Collections;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BraneTro.Server
{
    public static class Api
    {
        public const string AuthDenied = "Authorization has been denied for this request.";

        // Property names are written exactly as declared: the app's JObject look-ups are case-sensitive.
        public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = null };

        // Paths under /api that need no bearer token.
        public static readonly HashSet<string> Anonymous = new(StringComparer.OrdinalIgnoreCase) { "/api/Account/Login" };

        // {"data": ..., "message": {"IsSuccess", "Info", "ReturnId"}, "totalCount": n}
        public static IResult Ok(object data = null, string info = "", object returnId = null, int? totalCount = null) =>
            Envelope(data, true, info, returnId, totalCount);

        // A refusal the app handles itself: HTTP 200 with IsSuccess false.
        public static IResult Fail(string info, object returnId = null, object data = null) =>
            Envelope(data, false, info, returnId, null);

        static IResult Envelope(object data, bool ok, string info, object returnId, int? totalCount)
        {
            var message = new Dictionary<string, object> { ["IsSuccess"] = ok, ["Info"] = info ?? "", ["ReturnId"] = returnId };
            totalCount ??= data switch { null => 0, string => 1, ICollection c => c.Count, _ => 1 };
            return Results.Json(new Dictionary<string, object> { ["data"] = data, ["message"] = message, ["totalCount"] = totalCount }, Json);
        }

        // HTTP error with the {"Message": ...} body that the app's failure handlers read.
        public static IResult Error(int statusCode, string message) =>
            Results.Json(new Dictionary<string, object> { ["Message"] = message }, Json, statusCode: statusCode);

        public static IResult Denied() => Error(StatusCodes.Status401Unauthorized, AuthDenied);

        public static string BearerToken(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
        }

        // The caller's session, set by the token check for every /api request.
        public static Session Caller(this HttpContext http) => http.Items[typeof(Session)] as Session;

        public static async Task RequireToken(HttpContext http, Func<Task> next)
        {
            var path = http.Request.Path;
            if (path.StartsWithSegments("/api") && !Anonymous.Contains(path.Value!.TrimEnd('/')))
            {
                var session = http.RequestServices.GetRequiredService<ServerData>().FindSession(BearerToken(http.Request));
                if (session == null)
                {
                    await Denied().ExecuteAsync(http);
                    return;
                }
                http.Items[typeof(Session)] = session;
            }
            await next();
        }

        // Query, form and JSON-object fields by case-insensitive name; later sources win.
        public static async Task<Dictionary<string, string>> ReadFields(HttpRequest request)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var q in request.Query) fields[q.Key] = q.Value.ToString();
            if (request.HasFormContentType)
                foreach (var f in await request.ReadFormAsync()) fields[f.Key] = f.Value.ToString();
            else if (await ReadJson(request) is JsonObject obj)
                foreach (var p in obj) fields[p.Key] = p.Value is JsonValue v ? v.ToString() : p.Value?.ToJsonString();
            return fields;
        }

        // The body as T, whether the app sent JSON or a form; null when it cannot be read.
        public static async Task<T> ReadBody<T>(HttpRequest request) where T : class
        {
            JsonNode node;
            if (request.HasFormContentType)
            {
                var obj = new JsonObject();
                foreach (var f in await request.ReadFormAsync())
                    obj[f.Key] = bool.TryParse(f.Value, out var b) ? JsonValue.Create(b) : JsonValue.Create(f.Value.ToString());
                node = obj;
            }
            else node = await ReadJson(request);
            try { return node?.Deserialize<T>(Json); }
            catch (Exception e) when (e is JsonException or InvalidOperationException or FormatException) { return null; }
        }

        static async Task<JsonNode> ReadJson(HttpRequest request)
        {
            try { return await JsonNode.ParseAsync(request.Body); }
            catch (JsonException) { return null; }
        }
    }
}
