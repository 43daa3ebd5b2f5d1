// Stand-in for the app's web API server: registration (company) details of the caller.
namespace BraneTro.Server
{
    public static class SettingApi
    {
        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/Setting");

            g.MapGet("/GetRegistrationInfo", (HttpContext http) =>
            {
                var user = http.Caller().User;
                return Api.Ok(new { user.RegistrationId, user.CompanyName, user.Address, user.Phone, user.FullName, user.Email });
            });
        }
    }
}
