// Stand-in for the trading service's HTTP API: closed positions per account.
namespace StandIn;

public sealed partial class Store
{
    public List<CloseRec> Closes { get; set; } = new();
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
