// Stand-in for the app's web API server: log-in and the user's features.
namespace BraneTro.Server
{
    public static class AccountApi
    {
        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/Account");

            g.MapPost("/Login", async (HttpRequest request, ServerData data) =>
            {
                var f = await Api.ReadFields(request);
                if (f.TryGetValue("grant_type", out var grant) && grant != "password")
                    return Api.Error(400, "The grant type is not supported.");
                var user = data.FindUser(f.GetValueOrDefault("username"), f.GetValueOrDefault("password"));
                if (user == null)
                    return Api.Error(400, "The user name or password is incorrect.");
                var session = data.StartSession(user);
                return Results.Json(new
                {
                    user.UserName,
                    AccessToken = session.Token,
                    user.FirstName,
                    user.LastName,
                    UserId = user.UserId.ToString(),
                    user.DataBaseName,
                }, Api.Json);
            });

            g.MapGet("/GetFeaturesForCurrentUser", (HttpContext http) => Results.Json(http.Caller().User.Features, Api.Json));
        }
    }
}
