// Stand-in for the trading service's HTTP API: the trading calendar, the scanner and its candles,
// and the accounts overview.
using System.Text.Json.Serialization;

namespace StandIn;

/// <summary>The account's trading calendar; the scanner's signals and their candles; the caller's accounts side by side.</summary>
public static class MarketEndpoints
{
    public static void Map(RouteGroupBuilder user, Store store)
    {
        user.MapGet("/trade-calendar", (HttpContext context, int? year, int? month) =>
        {
            var account = Store.Account(context);
            var first = new DateTime(year ?? DateTime.Now.Year, month ?? DateTime.Now.Month, 1);
            var sub = account.ParentId != null ? account.Nickname : "";
            // Buys come from the account's trades, sells and their profit from its closed positions.
            var closes = store.Closes.Where(c => c.UserId == account.Id).ToList();
            var entries = store.Trades.Where(t => t.UserId == account.Id && t.Side == "buy")
                .Select(t => new Entry(t.At, "buy", sub, t.Symbol, t.Amount, t.Price, 0, 0, t.Reason))
                .Concat(closes.Select(c => new Entry(DateTime.Parse(c.ClosedTime), "sell", sub, c.Symbol, c.ClosedAmount ?? 0, c.ClosedPrice ?? 0, c.Profit, c.ProfitPct, c.Reason)))
                .Where(e => e.At.Year == first.Year && e.At.Month == first.Month).OrderBy(e => e.At).ToList();
            return Api.Ok(context, new
            {
                first.Year,
                first.Month,
                FirstWeekday = ((int)first.DayOfWeek + 6) % 7,
                DaysInMonth = DateTime.DaysInMonth(first.Year, first.Month),
                Days = entries.GroupBy(e => e.At.Day.ToString()).ToDictionary(g => g.Key, g => new
                {
                    Buy = g.Count(e => e.Type == "buy"),
                    Sell = g.Count(e => e.Type == "sell"),
                    Profit = Math.Round(g.Sum(e => e.Profit), 2),
                    Trades = g.ToList(),
                }),
                Summary = new
                {
                    TotalBuy = entries.Count(e => e.Type == "buy"),
                    TotalSell = entries.Count(e => e.Type == "sell"),
                    TotalProfit = Math.Round(entries.Sum(e => e.Profit), 2),
                    AllTimeProfit = Math.Round(closes.Sum(c => c.Profit), 2),
                },
            });
        });
        user.MapGet("/scanner", (HttpContext context) =>
        {
            var scanner = store.Scanner;
            var signals = store.Klines.Select(k =>
            {
                var change = Math.Round((k.Candles[^1][3] / k.Candles[0][0] - 1) * 100, 2);
                return new { k.Symbol, Price = k.Candles[^1][3], ChangePct = change, QuoteVolume = Math.Round(k.Candles.Sum(c => c[3] * c[4]), 2), Hit = change <= -scanner.FirstDropPct };
            }).OrderBy(s => s.ChangePct).ToList();
            return Api.Ok(context, new { scanner.Version, scanner.UpdatedAt, signals.Count, scanner.FirstDropPct, Signals = signals });
        });
        user.MapGet("/klines", (HttpContext context, string? symbol) =>
        {
            if (store.Klines.FirstOrDefault(k => k.Symbol == symbol) is not { } kline)
                return Api.Fail("没有该币种的K线");
            var now = DateTimeOffset.Now;
            var hour = new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, 0, 0, now.Offset);
            return Api.Ok(context, new
            {
                Cached = false, kline.Symbol, Interval = "1h", store.Scanner.UpdatedAt,
                Candles = kline.Candles.Select((c, i) => new
                {
                    Time = hour.AddHours(i - kline.Candles.Count + 1).ToUnixTimeMilliseconds(),
                    Open = c[0], High = c[1], Low = c[2], Close = c[3], Volume = c[4],
                }),
            });
        });
        user.MapGet("/accounts/overview", (HttpContext context) =>
        {
            var (caller, account) = (Store.Caller(context), Store.Account(context));
            return Api.Ok(context, new
            {
                List = store.Users.Where(u => u.Id == caller.Id || u.ParentId == caller.Id).Select(u =>
                {
                    var figures = store.Figures(new HashSet<int> { u.Id });
                    return new
                    {
                        UserId = u.Id, u.Username, IsCurrent = u.Id == account.Id, figures.TotalValue, figures.SpotUsdt,
                        SpotAssetMarket = figures.AssetMarket, figures.HoldingCost, figures.HoldingPnl,
                        ClosedProfit = Math.Round(store.Closes.Where(c => c.UserId == u.Id).Sum(c => c.Profit), 2),
                        PositionCount = store.Holdings.Count(h => h.UserId == u.Id), store.AccountState(u.Id).MaxPositions,
                    };
                }),
            });
        });
    }

    /// <summary>One buy or sell of a calendar day (the client's CalendarTrade).</summary>
    private sealed record Entry([property: JsonIgnore] DateTime At, string Type, string SubUsername, string Symbol,
        double Amount, double Price, double Profit, double ProfitPct, string Reason)
    {
        public string Time => At.ToString("HH:mm:ss");
    }
}
