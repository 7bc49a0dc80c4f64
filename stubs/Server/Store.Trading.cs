// Stand-in for the trading service's HTTP API: each account's trading records.
namespace StandIn;

public sealed partial class Store
{
    public List<CloseRec> Closes { get; set; } = new();
    public List<FundFlowRec> FundFlows { get; set; } = new();
    public List<LogRec> Logs { get; set; } = new();
    public List<CandidateRec> Candidates { get; set; } = new();
}

/// <summary>One closed position of an account (the client's ClosedPosition).</summary>
public sealed class CloseRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Symbol { get; set; } = "";
    public double Profit { get; set; }
    public double ProfitPct { get; set; }
    /// <summary>trailing, stop, manual, day, fixed_profit, swap...</summary>
    public string Reason { get; set; } = "";
    public string ClosedTime { get; set; } = "";
    public double? ClosedPrice { get; set; }
    public double? ClosedAmount { get; set; }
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

/// <summary>One operation-log line of an account (the client's UserLog).</summary>
public sealed class LogRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string? Symbol { get; set; }
    public string Level { get; set; } = "info";
    public string Action { get; set; } = "";
    public string LevelLabel { get; set; } = "";
    public string ActionLabel { get; set; } = "";
    public string Message { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}

/// <summary>A coin that dropped far enough and waits for its rebound (the client's PendingCandidate).</summary>
public sealed class CandidateRec
{
    public int UserId { get; set; }
    public string Symbol { get; set; } = "";
    public double EntryPrice { get; set; }
    public double CurrentPrice { get; set; }
    public double CumulativeDropPct { get; set; }
    public double DistanceToReboundPct { get; set; }
    public double ReboundLine { get; set; }
    public int PendingDays { get; set; }
    public string? PendingSince { get; set; }
}
