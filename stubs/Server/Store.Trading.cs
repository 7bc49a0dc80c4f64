// Stand-in for the trading service's HTTP API: holdings, closed positions, fund flows, logs and
// pending candidates per account (UserId), the accounts' balances and the engine's state.
namespace StandIn;

public sealed partial class Store
{
    public List<HoldingRec> Holdings { get; set; } = new();
    public List<CloseRec> Closes { get; set; } = new();
    public List<LogRec> Logs { get; set; } = new();
    public List<CandidateRec> Candidates { get; set; } = new();
    public List<FundFlowRec> FundFlows { get; set; } = new();
    /// <summary>Balances and trading state of each account; an account without one has none.</summary>
    public List<AccountStateRec> AccountStates { get; set; } = new();
    public EngineRec Engine { get; set; } = new();

    public AccountStateRec AccountState(int userId) => AccountStates.FirstOrDefault(a => a.UserId == userId) ?? new AccountStateRec { UserId = userId };

    public string AccountName(int userId) => FindUser(userId) is { } u ? (string.IsNullOrWhiteSpace(u.Nickname) ? u.Username : u.Nickname) : "";

    /// <summary>The accounts a user call covers: a chosen sub-account alone, else the caller and its sub-accounts.</summary>
    public List<UserRec> Scope(HttpContext context)
    {
        var account = Account(context);
        return account == Caller(context) ? Scope(account) : new() { account };
    }

    /// <summary>The accounts that a user's own login covers: it and its sub-accounts (what the admin pages show of it).</summary>
    public List<UserRec> Scope(UserRec account) => Users.Where(u => u.Id == account.Id || u.ParentId == account.Id).ToList();

    /// <summary>Balances of some accounts: the exchange balance of their coins at the current price, the strategy's holdings.</summary>
    public AccountFigures Figures(HashSet<int> ids)
    {
        var states = ids.Select(AccountState).ToList();
        var holdings = Holdings.Where(h => ids.Contains(h.UserId)).ToList();
        return new AccountFigures(states.Sum(s => s.SpotUsdt), holdings.Sum(h => h.ActualAmount * h.CurrentPrice), states.Sum(s => s.FuturesTotal),
            states.Sum(s => s.FuturesPnl), holdings.Sum(h => h.Amount * h.CurrentPrice), holdings.Sum(h => h.Cost));
    }

    public static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
}

public sealed record AccountFigures(double SpotUsdt, double AssetMarket, double FuturesTotal, double FuturesPnl, double HoldingValue, double HoldingCost)
{
    public double SpotBalance => SpotUsdt + AssetMarket;
    public double TotalValue => SpotBalance + FuturesTotal;
    public double HoldingPnl => HoldingValue - HoldingCost;
    public double TotalHoldingPnl => HoldingPnl + FuturesPnl;
}

/// <summary>An open spot position: Amount is what the strategy holds, ActualAmount the exchange balance.</summary>
public sealed class HoldingRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Symbol { get; set; } = "";
    public double EntryPrice { get; set; }
    public double Amount { get; set; }
    public double ActualAmount { get; set; }
    public double Cost { get; set; }
    public double CurrentPrice { get; set; }
    public int AddTimes { get; set; }
    public int MaxAddTimes { get; set; }
    public double LastAddPrice { get; set; }
    public double AddDropPct { get; set; }
    public bool TrailingActive { get; set; }
    public bool FixedSold { get; set; }
    public double StopLinePct { get; set; }
    public double PeakProfitPct { get; set; }
    public string EntryTime { get; set; } = "";
    public bool CanClose { get; set; } = true;
    public string CloseBlockReason { get; set; } = "";
}

public sealed class CloseRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Symbol { get; set; } = "";
    public double EntryPrice { get; set; }
    public double? ClosedPrice { get; set; }
    public double? ClosedAmount { get; set; }
    public double Cost { get; set; }
    public double Profit { get; set; }
    public double ProfitPct { get; set; }
    /// <summary>A reason code: manual, fixed_profit, trailing_stop, stop_loss, swap, max_holding_days.</summary>
    public string Reason { get; set; } = "";
    public string EntryTime { get; set; } = "";
    public string ClosedTime { get; set; } = "";
}

/// <summary>One exchange fund movement of an account (the client's FundFlowItem).</summary>
public sealed class FundFlowRec
{
    public string Id { get; set; } = "";
    public int UserId { get; set; }
    /// <summary>"in" or "out".</summary>
    public string Direction { get; set; } = "";
    public string Category { get; set; } = "";
    public string Type { get; set; } = "";
    public string Currency { get; set; } = "";
    public double Amount { get; set; }
    public string Status { get; set; } = "";
    public string Datetime { get; set; } = "";
    public double? BalanceAfter { get; set; }
    public string? ReferenceId { get; set; }
    public double? Fee { get; set; }
}

public sealed class LogRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string? Symbol { get; set; }
    /// <summary>info, warning, error or critical.</summary>
    public string Level { get; set; } = "info";
    public string Action { get; set; } = "";
    public string LevelLabel { get; set; } = "";
    public string ActionLabel { get; set; } = "";
    public string Message { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}

/// <summary>A coin the strategy watches after a drop from EntryPrice, waiting for the rebound line.</summary>
public sealed class CandidateRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Symbol { get; set; } = "";
    public double EntryPrice { get; set; }
    public double CurrentPrice { get; set; }
    public double CumulativeDropPct { get; set; }
    public double DistanceToReboundPct { get; set; }
    public double ReboundLine { get; set; }
    public int PendingDays { get; set; }
    public string PendingSince { get; set; } = "";
}

public sealed class AccountStateRec
{
    public int UserId { get; set; }
    public double SpotUsdt { get; set; }
    public double FuturesTotal { get; set; }
    public double FuturesPnl { get; set; }
    public int MaxPositions { get; set; }
    public bool LiveTrading { get; set; }
    public bool ExchangeOk { get; set; }
}

public sealed class EngineRec
{
    public bool Alive { get; set; } = true;
    public bool EmergencyStop { get; set; }
}
