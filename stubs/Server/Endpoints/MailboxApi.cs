// Stand-in for the app's web API server: report e-mails, kept in memory and printed instead of sent.
namespace BraneTro.Server
{
    public static class MailboxApi
    {
        public static void Map(WebApplication app)
        {
            var g = app.MapGroup("/api/Mailbox");

            g.MapPost("/SendReportEmail", async (HttpContext http, ServerData data) =>
            {
                var request = await Api.ReadBody<SendEmailRequest>(http.Request);
                if (request == null) return Api.Error(400, "The request is invalid.");
                if (string.IsNullOrWhiteSpace(request.Recipients)) return Api.Fail("No recipients given.");
                var session = http.Caller();
                var mail = data.AddMail(new SentMail
                {
                    Recipients = request.Recipients,
                    Subject = request.Subject,
                    Body = request.Body,
                    StockOrderId = request.StockOrderId,
                    CreditNoteProformaInvoiceId = request.CreditNoteProformaInvoiceId,
                    ReportCode = request.ReportCode,
                    RecordId = request.RecordId,
                    UserName = session.User.UserName,
                    OutletId = session.OutletId,
                    SentAt = DateTime.UtcNow,
                });
                var body = (mail.Body ?? "").ReplaceLineEndings("\\n");
                Console.WriteLine($"[mail #{mail.MailId}] from {mail.UserName} to {mail.Recipients}: \"{mail.Subject}\" " +
                                  $"(report {mail.ReportCode}, order {mail.StockOrderId}, record {mail.RecordId}) {(body.Length > 200 ? body[..200] + "..." : body)}");
                return Api.Ok(info: $"Email sent to {mail.Recipients}", returnId: mail.MailId);
            });
        }
    }
}
