// Stand-in store: each account's exchange API key and push config (seed keys user_api_keys,
// user_push_configs) and the link of the push bot (push_bot_url).
namespace StandIn;

public sealed partial class Store
{
    public List<UserApiKeyRec> UserApiKeys { get; set; } = new();
    public List<UserPushConfigRec> UserPushConfigs { get; set; } = new();
    public string PushBotUrl { get; set; } = "";

    /// <summary>First four and last four characters; a short value shows only stars.</summary>
    public static string Mask(string value) => value.Length <= 8 ? (value.Length == 0 ? "" : "****") : value[..4] + "****" + value[^4..];
}

public sealed class UserApiKeyRec
{
    public int UserId { get; set; }
    public string ApiKey { get; set; } = "";
    public string ApiSecret { get; set; } = "";
    public string UpdatedAt { get; set; } = "";
}

public sealed class UserPushConfigRec
{
    public int UserId { get; set; }
    public bool TelegramEnabled { get; set; }
    public string TelegramUserId { get; set; } = "";
    public bool BarkEnabled { get; set; }
    public string BarkServer { get; set; } = "https://api.day.app";
    public string BarkKey { get; set; } = "";
    /// <summary>Event tag -> the channels it is pushed to.</summary>
    public Dictionary<string, PushFlags> Events { get; set; } = new();
}

public sealed class PushFlags
{
    public bool Telegram { get; set; }
    public bool Bark { get; set; }
}
