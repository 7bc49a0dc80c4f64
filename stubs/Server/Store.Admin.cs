// Stand-in store: what the admin pages read (seed keys trades, admin_alerts, system_status,
// payment_events, chain_transactions, payment_watcher).
namespace StandIn;

public sealed partial class Store
{
    /// <summary>Every account's trades: buys (reason "first" or "add") and sells with their profit.</summary>
    public List<TradeRec> Trades { get; set; } = new();
    public List<AdminAlertRec> AdminAlerts { get; set; } = new();
    public SystemStateRec SystemStatus { get; set; } = new();
    public List<PaymentEventRec> PaymentEvents { get; set; } = new();
    public List<ChainTransactionRec> ChainTransactions { get; set; } = new();
    public PaymentWatcherRec PaymentWatcher { get; set; } = new();
}

public sealed class TradeRec
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Symbol { get; set; } = "";
    /// <summary>"buy" or "sell"; an add is a buy with reason "add".</summary>
    public string Side { get; set; } = "buy";
    public double Price { get; set; }
    public double Amount { get; set; }
    public double? Profit { get; set; }
    public string Reason { get; set; } = "";
    public string Status { get; set; } = "filled";
    public string Time { get; set; } = "";

    public DateTime At => DateTime.Parse(Time);
}

public sealed class AdminAlertRec
{
    public int Id { get; set; }
    public string Level { get; set; } = "info";
    public string Type { get; set; } = "";
    public string Title { get; set; } = "";
    public string Detail { get; set; } = "";
    /// <summary>"unhandled", "acked" or "resolved".</summary>
    public string Status { get; set; } = "unhandled";
    public string CreatedAt { get; set; } = "";
}

/// <summary>The trading engine's state as the admin sees it; process figures come from the stand-in itself.</summary>
public sealed class SystemStateRec
{
    public bool ScannerRunning { get; set; }
    public bool LiveTrading { get; set; }
    public bool GateOk { get; set; }
    public int GateLatencyMs { get; set; }
    public bool EmergencyStop { get; set; }
    public int WorkerCount { get; set; }
}

/// <summary>A step in a licence payment order's history, as the admin's payments page lists it.</summary>
public sealed class PaymentEventRec
{
    public long Id { get; set; }
    public long? OrderId { get; set; }
    public string EventType { get; set; } = "";
    public string StatusBefore { get; set; } = "";
    public string StatusAfter { get; set; } = "";
    public string Message { get; set; } = "";
    public string TxHash { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}

public sealed class ChainTransactionRec
{
    public long Id { get; set; }
    public string TxHash { get; set; } = "";
    public string FromAddress { get; set; } = "";
    public string Amount { get; set; } = "";
    public string BlockTimestamp { get; set; } = "";
    /// <summary>matched or unmatched.</summary>
    public string Status { get; set; } = "unmatched";
    public int Confirmations { get; set; }
}

public sealed class PaymentWatcherRec
{
    public bool Enabled { get; set; }
    public string WalletAddress { get; set; } = "";
    /// <summary>running, waiting_config or error.</summary>
    public string Status { get; set; } = "";
    public string LastScan { get; set; } = "";
    public string Error { get; set; } = "";
}
