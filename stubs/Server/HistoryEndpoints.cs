// Stand-in for the trading service's HTTP API: the account's closed-positions history.
namespace StandIn;

public static class HistoryEndpoints
{
    public static void Map(RouteGroupBuilder user, Store store)
    {
        user.MapGet("/trading/history", (HttpContext context, int? page, int? page_size, string? symbol, string? reason, string? date_from, string? date_to) =>
        {
            var account = Store.Account(context);
            var size = Math.Max(1, page_size ?? 20);
            var closes = store.Closes.Where(c => c.UserId == account.Id
                    && (string.IsNullOrWhiteSpace(symbol) || c.Symbol.Contains(symbol.Trim(), StringComparison.OrdinalIgnoreCase))
                    && (string.IsNullOrWhiteSpace(reason) || c.Reason == reason)
                    && (date_from == null || string.CompareOrdinal(c.ClosedTime[..10], date_from) >= 0)
                    && (date_to == null || string.CompareOrdinal(c.ClosedTime[..10], date_to) <= 0))
                .OrderByDescending(c => c.ClosedTime).ToList();
            return Api.Ok(context, new
            {
                total = closes.Count,
                list = closes.Skip((Math.Max(1, page ?? 1) - 1) * size).Take(size).Select(c => new
                {
                    c.Id, sub_user_id = account.ParentId == null ? 0 : account.Id, account_display = account.Nickname,
                    c.Symbol, c.Profit, c.ProfitPct, c.Reason, c.ClosedTime, c.ClosedPrice, c.ClosedAmount,
                }),
            });
        });
    }
}
