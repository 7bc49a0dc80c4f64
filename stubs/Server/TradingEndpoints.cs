// Stand-in for the trading service's HTTP API: the dashboard, the holdings and closing one.
namespace StandIn;

public static class TradingEndpoints
{
    public static void Map(RouteGroupBuilder user, Store store)
    {
        user.MapGet("/dashboard", (HttpContext context) =>
        {
            var caller = Store.Caller(context);
            var account = Store.Account(context);
            var scope = store.Scope(context);
            var ids = scope.Select(u => u.Id).ToHashSet();
            var all = store.Figures(ids);
            var own = store.Figures(new HashSet<int> { account.Id });
            var closes = store.Closes.Where(c => ids.Contains(c.UserId)).ToList();
            var wins = closes.Count(c => c.Profit > 0);
            var holdings = store.Holdings.Where(h => ids.Contains(h.UserId)).ToList();
            var states = scope.Select(u => store.AccountState(u.Id)).ToList();
            var summary = new
            {
                all.TotalValue, all.SpotBalance, all.SpotUsdt, SpotAssetMarket = all.AssetMarket, all.FuturesTotal, all.FuturesPnl,
                ClosedProfit = closes.Sum(c => c.Profit), all.HoldingValue, all.HoldingCost, HoldingProfit = all.HoldingPnl,
                SpotHoldingMarket = all.HoldingValue, SpotHoldingCost = all.HoldingCost, SpotHoldingPnl = all.HoldingPnl,
                ContractPnl = all.FuturesPnl, all.TotalHoldingPnl, TotalHoldingCost = all.HoldingCost,
                TotalProfit = closes.Sum(c => c.Profit), WinRate = closes.Count > 0 ? wins * 100.0 / closes.Count : 0,
                ClosedCount = closes.Count, WinCount = wins, PositionCount = holdings.Count, MaxPositions = states.Sum(s => s.MaxPositions),
                PositionByAccount = scope.Select(u => new
                {
                    UserId = u.Id, u.Username, u.Nickname,
                    Count = holdings.Count(h => h.UserId == u.Id), Max = store.AccountState(u.Id).MaxPositions,
                }),
                EngineAlive = store.Engine.Alive, LiveTrading = store.AccountState(account.Id).LiveTrading,
                store.Engine.EmergencyStop, ExchangeOk = states.All(s => s.ExchangeOk),
                AccountAsset = new
                {
                    own.TotalValue, own.SpotBalance, own.SpotUsdt, own.FuturesTotal, SpotHoldingMarket = own.HoldingValue,
                    ContractPnl = own.FuturesPnl, own.TotalHoldingPnl,
                },
                CacheTime = Store.Now(),
            };
            var since = DateTime.Now.AddDays(-30);
            return Api.Ok(context, new
            {
                Summary = summary,
                Config = new { store.AccountState(account.Id).MaxPositions, store.AccountState(account.Id).LiveTrading },
                Holdings = holdings.Select(h => Holding(store, caller, h)),
                RecentClosed = closes.Where(c => DateTime.Parse(c.ClosedTime) >= since).OrderByDescending(c => DateTime.Parse(c.ClosedTime)).Select(c => Close(store, caller, c)),
                RecentLogs = store.Logs.Where(l => ids.Contains(l.UserId)).OrderByDescending(l => DateTime.Parse(l.CreatedAt)).Take(10)
                    .Select(l => new { l.Id, l.Symbol, l.Level, l.Action, l.Message, AccountDisplay = store.AccountName(l.UserId), l.CreatedAt }),
                PendingCandidates = store.Candidates.Where(c => ids.Contains(c.UserId)).Select(c => new
                {
                    c.Symbol, c.EntryPrice, c.CurrentPrice, CumulativeDropPct = (c.EntryPrice - c.CurrentPrice) / c.EntryPrice * 100,
                    DistanceToReboundPct = (c.ReboundLine - c.CurrentPrice) / c.CurrentPrice * 100, c.ReboundLine,
                    PendingDays = (int)(DateTime.Now - DateTime.Parse(c.PendingSince)).TotalDays, c.PendingSince,
                }),
            });
        });
        user.MapGet("/positions", (HttpContext context) =>
        {
            var ids = store.Scope(context).Select(u => u.Id).ToHashSet();
            return Api.Ok(context, store.Holdings.Where(h => ids.Contains(h.UserId)).Select(h => Holding(store, Store.Caller(context), h)));
        });
        // Closes at the current price: the holding becomes a closed position, a sell and a log line.
        user.MapPost("/positions/{id:int}/close", (HttpContext context, int id) =>
        {
            var ids = store.Scope(context).Select(u => u.Id).ToHashSet();
            var h = store.Holdings.FirstOrDefault(x => x.Id == id && ids.Contains(x.UserId));
            if (h == null)
            {
                return Api.Fail("持仓不存在", 404);
            }
            if (!h.CanClose)
            {
                return Api.Fail(h.CloseBlockReason);
            }
            var profit = h.Amount * h.CurrentPrice - h.Cost;
            var close = new CloseRec
            {
                Id = store.NextId(store.Closes, c => c.Id), UserId = h.UserId, Symbol = h.Symbol, EntryPrice = h.EntryPrice,
                ClosedPrice = h.CurrentPrice, ClosedAmount = h.Amount, Cost = h.Cost, Profit = profit,
                ProfitPct = h.Cost > 0 ? profit / h.Cost * 100 : 0, Reason = "manual", EntryTime = h.EntryTime, ClosedTime = Store.Now(),
            };
            store.Holdings.Remove(h);
            if (store.AccountStates.FirstOrDefault(a => a.UserId == h.UserId) is { } state)
            {
                state.SpotUsdt += h.Amount * h.CurrentPrice;
            }
            store.Closes.Add(close);
            store.Trades.Add(new TradeRec
            {
                Id = store.NextId(store.Trades, t => t.Id), UserId = h.UserId, Symbol = h.Symbol, Side = "sell",
                Price = h.CurrentPrice, Amount = h.Amount, Profit = profit, Reason = "manual", Time = close.ClosedTime,
            });
            store.Logs.Add(new LogRec
            {
                Id = store.NextId(store.Logs, l => l.Id), UserId = h.UserId, Symbol = h.Symbol, Action = "manual_close",
                Message = $"手动平仓 {h.Symbol} {h.Amount} @ {h.CurrentPrice}，盈亏 {profit:F2} USDT", CreatedAt = close.ClosedTime,
            });
            return Api.Ok(context, Close(store, Store.Caller(context), close));
        });
    }

    /// <summary>A holding as the client reads it, valued at its current price.</summary>
    public static object Holding(Store store, UserRec caller, HoldingRec h)
    {
        var value = h.Amount * h.CurrentPrice;
        var nextAdd = h.AddTimes < h.MaxAddTimes ? h.LastAddPrice * (1 - h.AddDropPct / 100) : 0;
        return new
        {
            h.Id, SubUserId = h.UserId == caller.Id ? 0 : h.UserId, AccountDisplay = store.AccountName(h.UserId),
            h.CanClose, h.CloseBlockReason, h.Symbol, h.EntryPrice, h.Amount, h.ActualAmount,
            UntrackedAmount = Math.Max(0, h.ActualAmount - h.Amount), UntrackedValue = Math.Max(0, h.ActualAmount - h.Amount) * h.CurrentPrice,
            BalanceShortfallAmount = Math.Max(0, h.Amount - h.ActualAmount),
            h.Cost, h.CurrentPrice, ValueUsdt = value, Profit = value - h.Cost, ProfitPct = h.Cost > 0 ? (value - h.Cost) / h.Cost * 100 : 0,
            HoldingDays = (int)(DateTime.Now - DateTime.Parse(h.EntryTime)).TotalDays,
            h.AddTimes, h.MaxAddTimes, h.LastAddPrice, h.AddDropPct, h.TrailingActive, h.FixedSold, h.StopLinePct,
            NextAddPrice = nextAdd, NextAddPct = nextAdd > 0 ? (nextAdd - h.CurrentPrice) / h.CurrentPrice * 100 : 0,
            NextAddGap = nextAdd > 0 ? h.CurrentPrice - nextAdd : 0, h.PeakProfitPct, h.EntryTime,
        };
    }

    public static object Close(Store store, UserRec caller, CloseRec c) => new
    {
        c.Id, SubUserId = c.UserId == caller.Id ? 0 : c.UserId, AccountDisplay = store.AccountName(c.UserId), c.Symbol,
        c.Profit, c.ProfitPct, c.Reason, c.ClosedTime, c.ClosedPrice, c.ClosedAmount,
    };
}
