// Stand-in for the trading service's HTTP API: the fund flow, operation log and candidates.
namespace StandIn;

/// <summary>The account's fund flow, operation log and pending candidates.</summary>
public static class RecordsEndpoints
{
    /// <summary>Operation-log lines older than this are no longer served.</summary>
    public const int LogRetentionDays = 30;

    private static readonly Dictionary<string, string> Labels = new()
    {
        ["in"] = "转入", ["out"] = "转出",
        ["transfer"] = "划转", ["deposit"] = "充值", ["withdraw"] = "提现", ["trade"] = "交易", ["fee"] = "手续费",
        ["spot_to_futures"] = "现货转合约", ["futures_to_spot"] = "合约转现货", ["onchain_deposit"] = "链上充值",
        ["onchain_withdraw"] = "链上提现", ["buy"] = "买入", ["sell"] = "卖出", ["commission"] = "交易手续费",
    };

    public static void Map(RouteGroupBuilder user, Store store)
    {
        user.MapGet("/fund-flow", (HttpContext context) =>
        {
            var account = Store.Account(context);
            var q = context.Request.Query;
            int page = Number(q["page"], 1), size = Number(q["page_size"], 20), days = Number(q["days"], 30);
            string currency = q["currency"].ToString(), category = q["category"].ToString(), direction = q["direction"].ToString();
            var since = DateTime.Now.AddDays(-days);
            var mine = store.FundFlows.Where(f => f.UserId == account.Id).ToList();
            var rows = mine.Where(f => DateTime.Parse(f.Datetime) >= since
                    && (currency == "" || string.Equals(f.Currency, currency, StringComparison.OrdinalIgnoreCase))
                    && (category == "" || f.Category == category) && (direction == "" || f.Direction == direction))
                .OrderByDescending(f => DateTime.Parse(f.Datetime)).ToList();
            return Api.Ok(context, new Dictionary<string, object?>
            {
                ["total"] = rows.Count, ["page"] = page, ["page_size"] = size, ["currency"] = currency,
                ["category"] = category, ["direction"] = direction, ["days"] = days,
                ["summary"] = Totals(rows),
                ["currency_totals"] = rows.GroupBy(f => f.Currency).ToDictionary(g => g.Key, g => Totals(g)),
                ["available"] = mine.Count > 0,
                ["read_only"] = true,
                ["notice"] = mine.Count > 0 ? "资金流水来自交易所账单，仅供查看" : "该账户暂未同步到交易所资金流水",
                ["account_label"] = account.Nickname,
                ["items"] = rows.Skip((page - 1) * size).Take(size).Select(f => new
                {
                    f.Id, f.Direction, DirectionLabel = Label(f.Direction), f.Category, CategoryLabel = Label(f.Category),
                    f.Type, TypeLabel = Label(f.Type), f.Currency, f.Amount, f.Status,
                    Timestamp = new DateTimeOffset(DateTime.Parse(f.Datetime)).ToUnixTimeMilliseconds(),
                    f.Datetime, f.BalanceAfter, f.ReferenceId, f.Fee,
                }),
            });
        });
        user.MapGet("/logs", (HttpContext context) =>
        {
            var account = Store.Account(context);
            int page = Number(context.Request.Query["page"], 1), size = Number(context.Request.Query["page_size"], 20);
            var since = DateTime.Now.AddDays(-LogRetentionDays);
            var rows = store.Logs.Where(l => l.UserId == account.Id && DateTime.Parse(l.CreatedAt) >= since)
                .OrderByDescending(l => DateTime.Parse(l.CreatedAt)).ToList();
            return Api.Ok(context, new
            {
                Total = rows.Count,
                RetentionDays = LogRetentionDays,
                List = rows.Skip((page - 1) * size).Take(size).Select(l => new
                {
                    l.Id, l.Symbol, l.Level, l.Action, l.LevelLabel, l.ActionLabel, l.Message,
                    AccountDisplay = account.Nickname, l.CreatedAt,
                }),
            });
        });
        user.MapGet("/candidates", (HttpContext context) =>
            Api.Ok(context, store.Candidates.Where(c => c.UserId == Store.Account(context).Id).OrderByDescending(c => c.PendingDays)));
    }

    private static int Number(string? text, int fallback) => int.TryParse(text, out var value) && value > 0 ? value : fallback;

    private static string Label(string code) => Labels.TryGetValue(code, out var label) ? label : code;

    private static object Totals(IEnumerable<FundFlowRec> rows)
    {
        double inAmount = rows.Where(f => f.Direction == "in").Sum(f => f.Amount), outAmount = rows.Where(f => f.Direction == "out").Sum(f => f.Amount);
        return new { InAmount = inAmount, OutAmount = outAmount, NetAmount = inAmount - outAmount, Count = rows.Count() };
    }
}
