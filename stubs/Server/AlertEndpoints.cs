// Stand-in for the trading service's HTTP API: the risk alerts of the account a user call acts for.
namespace StandIn;

public static class AlertEndpoints
{
    public static void Map(RouteGroupBuilder user, Store store)
    {
        user.MapGet("/user/alerts", (HttpContext context, string? status) =>
        {
            var mine = store.UserAlerts.Where(a => a.UserId == Store.Account(context).Id).ToList();
            return Api.Ok(context, new
            {
                list = mine.Where(a => string.IsNullOrEmpty(status) || a.Status == status).OrderByDescending(a => a.CreatedAt)
                    .Select(a => new { a.Id, a.Type, a.Level, a.Title, a.TargetId, a.Detail, a.Status, a.CreatedAt }),
                counts = new { unhandled = mine.Count(a => a.Status == "unhandled"), acked = mine.Count(a => a.Status == "acked") },
            });
        });
        user.MapPost("/user/alerts/{id:int}/ack", (HttpContext context, int id) =>
        {
            var alert = store.UserAlerts.FirstOrDefault(a => a.Id == id && a.UserId == Store.Account(context).Id);
            if (alert == null)
            {
                return Api.Fail("告警不存在", 404);
            }
            alert.Status = "acked";
            return Api.Ok(context, null);
        });
    }
}
