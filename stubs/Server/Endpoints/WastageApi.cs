// Stand-in for the app's web API server: wastage records (list, lines, save and delete), and the recipe and stock list calls the wastage page makes.
namespace BraneTro.Server
{
    public static class WastageApi
    {
        // What the real server answers when the caller's outlet is gone from the store.
        static IResult ErrorPage() => Results.Text("<html><body><h1>Server Error in '/' Application.</h1></body></html>", "text/html", statusCode: 500);

        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/WastageRecord");

            // The records of the caller's outlet and those under it. An outlet gone from the store fails the way
            // the real server does, with its HTML error page.
            g.MapGet("/SearchWastageRecords", (HttpContext http, ServerData data, int start = 0, int limit = 20) =>
            {
                if (data.FindOutlet(http.Caller().OutletId) == null)
                    return ErrorPage();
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
            // line. The total the app sends is not kept: it is worked out from the lines. A gone outlet gets the error page.
            g.MapPost("/SaveWastageRecords", async (HttpContext http, ServerData data) =>
            {
                if (data.FindOutlet(http.Caller().OutletId) == null)
                    return ErrorPage();
                var sent = await Api.ReadBody<List<WastageSaveRecord>>(http.Request);
                if (sent == null || sent.Count == 0)
                    return Api.Fail("No wastage record was sent.");
                var (error, id) = data.SaveWastageRecords(sent, http.Caller().OutletId);
                return error != null ? Api.Fail(error) : Api.Ok(info: "Wastage saved", returnId: id);
            });
        }
    }
}
