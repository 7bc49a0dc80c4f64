namespace TalveRo.Models;

/// <summary>The exchange API key stored for the account; the service sends the key masked.</summary>
public sealed class ApiKeyData
{
    public bool Configured { get; set; }
    public string ApiKey { get; set; } = "";
    public string UpdatedAt { get; set; } = "";
}

public sealed class ApiKeyTestResult
{
    public bool Ok { get; set; }
    public List<ApiPermissionItem> Permissions { get; set; } = new();
}

/// <summary>One permission tile of a key test; Status is "ok" or "fail".</summary>
public sealed class ApiPermissionItem
{
    public string Label { get; set; } = "";
    public string Status { get; set; } = "";
    public string StatusText => Status == "ok" ? "正常" : "未通过";
    public string StatusSymbol => Status == "ok" ? "✓" : "✕";
}

/// <summary>Push channels and per-event flags; BarkKey comes masked and is never sent back.</summary>
public sealed class PushConfigData
{
    public bool TelegramEnabled { get; set; }
    public string TelegramUserId { get; set; } = "";
    public bool BarkEnabled { get; set; }
    public string BarkServer { get; set; } = "";
    public string BarkKey { get; set; } = "";
    public string BotUrl { get; set; } = "";
    public Dictionary<string, PushEventFlags> Events { get; set; } = new();
}

public sealed class PushEventFlags
{
    public bool Telegram { get; set; }
    public bool Bark { get; set; }
}
