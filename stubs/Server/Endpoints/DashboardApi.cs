// Stand-in for the app's web API server: the dashboard web page the app shows in a web view.
using System.Net;

namespace BraneTro.Server
{
    public static class DashboardApi
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/Dashboard/GetDashboard", (ServerData data, string token = null) =>
            {
                var session = data.FindSession(token);
                if (session == null)
                    return Results.Content($"<!DOCTYPE html><html><body><h1>401</h1><p>{Api.AuthDenied}</p></body></html>", "text/html", statusCode: 401);
                var user = session.User;
                var outlet = data.FindOutlet(session.OutletId);
                string E(string s) => WebUtility.HtmlEncode(s ?? "");
                return Results.Content($"""
                    <!DOCTYPE html>
                    <html><head><meta charset="utf-8"><meta name="viewport" content="width=device-width"><title>Dashboard</title></head>
                    <body>
                    <h1>Dashboard</h1>
                    <p>Welcome, <span id="user">{E(user.FullName)}</span></p>
                    <p>Company: <span id="company">{E(user.CompanyName)}</span></p>
                    <p>Outlet: <span id="outlet">{E(outlet?.DisplayOutletName ?? outlet?.OutletName)}</span></p>
                    </body></html>
                    """, "text/html");
            });
        }
    }
}
