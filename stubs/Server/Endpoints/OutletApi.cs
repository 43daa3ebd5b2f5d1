// Stand-in for the app's web API server: the outlet hierarchy and the caller's current outlet.
namespace BraneTro.Server
{
    public static class OutletApi
    {
        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/OutletHierarchy");

            g.MapGet("/GetOutletsHierarchyData", (HttpContext http, ServerData data) =>
                Api.Ok(data.OutletsUnder(http.Caller().User.OutletId)));

            g.MapGet("/WhereIAm", (HttpContext http, ServerData data) =>
            {
                var outlet = data.FindOutlet(http.Caller().OutletId);
                return outlet == null ? Api.Fail("The current outlet was not found.") : Api.Ok(outlet.OutletName, returnId: outlet.OutletId);
            });

            g.MapGet("/ChangeOutletIdInSession", (HttpContext http, ServerData data, string outletId = null) =>
            {
                var session = http.Caller();
                var outlet = int.TryParse(outletId, out var id) ? data.OutletsUnder(session.User.OutletId).FirstOrDefault(o => o.OutletId == id) : null;
                if (outlet == null) return Api.Fail($"Outlet '{outletId}' is not available to {session.User.UserName}.");
                session.OutletId = outlet.OutletId;
                return Api.Ok(outlet.OutletName, $"Switched to {outlet.OutletName}", outlet.OutletId);
            });
        }
    }
}
