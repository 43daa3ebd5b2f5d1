// Stand-in for the app's web API server: units of measurement and their conversions.
namespace BraneTro.Server
{
    public static class UomApi
    {
        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/UOM");

            g.MapGet("/GetAllUOMs", (ServerData data) => Api.Ok(data.Uoms));

            g.MapGet("/GetAllMeasurementConversions", (ServerData data) => Api.Ok(data.MeasurementConversions));

            // The units suppliers sell in; the app reads this one as {success, data}.
            g.MapGet("/GetAllDistinctSupplierMeasurements", (ServerData data) =>
            {
                var used = data.StockSuppliers.Select(s => s.SupplierUOMId).ToHashSet();
                return Results.Json(new { success = true, data = data.Uoms.Where(u => used.Contains(u.UOMId)).ToList() }, Api.Json);
            });
        }
    }
}
