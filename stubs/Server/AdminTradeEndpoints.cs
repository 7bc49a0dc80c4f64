// Stand-in for the service's admin trade list: every account's trades, filtered and paged, and as CSV.
using System.Globalization;
using System.Text;

namespace StandIn;

public static class AdminTradeEndpoints
{
    public static void Map(RouteGroupBuilder admin, Store store)
    {
        admin.MapGet("/trades", (HttpContext context, int? page, int? page_size) =>
        {
            if (Filter(context, store) is not { } rows)
                return Api.Fail("日期格式应为 YYYY-MM-DD");
            var size = page_size ?? 50;
            return Api.Ok(context, new
            {
                total = rows.Count,
                list = rows.Skip(((page ?? 1) - 1) * size).Take(size).Select(t => new
                {
                    id = t.Id,
                    user_id = t.UserId,
                    display_name = Name(store, t.UserId),
                    symbol = t.Symbol,
                    side = t.Side,
                    price = t.Price,
                    amount = t.Amount,
                    quote_amount = Math.Round(t.Price * t.Amount, 2),
                    profit = Money(t.Profit),
                    reason = t.Reason,
                    status = t.Status,
                    created_at = t.At.ToString("yyyy-MM-dd HH:mm:ss"),
                }),
            });
        });
        admin.MapGet("/trades/export", (HttpContext context) =>
        {
            if (Filter(context, store) is not { } rows)
                return Api.Fail("日期格式应为 YYYY-MM-DD");
            var csv = new StringBuilder("id,user_id,user,symbol,side,price,amount,quote_amount,profit,reason,status,time\n");
            foreach (var t in rows)
            {
                csv.AppendLine(string.Join(",", t.Id, t.UserId, store.FindUser(t.UserId)?.Username, t.Symbol, t.Side,
                    t.Price.ToString(CultureInfo.InvariantCulture), t.Amount.ToString(CultureInfo.InvariantCulture),
                    Math.Round(t.Price * t.Amount, 2).ToString(CultureInfo.InvariantCulture),
                    Money(t.Profit)?.ToString(CultureInfo.InvariantCulture), t.Reason, t.Status, t.At.ToString("yyyy-MM-dd HH:mm:ss")));
            }
            return Results.File(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(csv.ToString())).ToArray(), "text/csv", "trades.csv");
        });
    }

    /// <summary>A profit rounded to two places, as the service's other money figures are.</summary>
    private static double? Money(double? value) => value is { } v ? Math.Round(v, 2) : null;

    private static string Name(Store store, int id) => store.FindUser(id) is { } u ? (u.Nickname != "" ? u.Nickname : u.Username) : $"#{id}";

    /// <summary>The trades that the query's filters let through, newest first; null when a date cannot be read.</summary>
    private static List<TradeRec>? Filter(HttpContext context, Store store)
    {
        var q = context.Request.Query;
        string? Get(string key) => string.IsNullOrWhiteSpace(q[key]) ? null : q[key].ToString().Trim();
        var (from, to) = (Get("date_from"), Get("date_to"));
        DateTime fromDate = default, toDate = default;
        if (from != null && !DateTime.TryParse(from, out fromDate) || to != null && !DateTime.TryParse(to, out toDate))
            return null;
        return store.Trades.Where(x =>
                (Get("user_id") is not { } user || x.UserId.ToString() == user) &&
                (Get("symbol") is not { } symbol || x.Symbol.Contains(symbol, StringComparison.OrdinalIgnoreCase)) &&
                (Get("side") is not { } side || x.Side == side) &&
                (Get("reason") is not { } reason || x.Reason == reason) &&
                (from == null || x.At.Date >= fromDate.Date) && (to == null || x.At.Date <= toDate.Date))
            .OrderByDescending(x => x.At).ToList();
    }
}
