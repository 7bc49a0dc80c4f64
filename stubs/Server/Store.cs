// Stand-in for the trading service's HTTP API: its in-memory store, loaded from the JSON seed.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace StandIn;

/// <summary>
/// Every list of the service, as the seed holds them (snake_case keys). Each part of the API adds
/// its own lists in a partial file.
/// </summary>
public sealed partial class Store
{
    public List<UserRec> Users { get; set; } = new();

    /// <summary>Issued tokens and their user; not part of the seed.</summary>
    public Dictionary<string, int> Sessions { get; } = new();

    public SemaphoreSlim Gate { get; } = new(1, 1);

    private string _seedPath = "";

    public static Store Load(string seedPath)
    {
        // A seed time may be written relative to the start, "now-2.5d" or "now+30d", so the data
        // stays as recent as the seed meant it whenever it is loaded.
        var text = Regex.Replace(File.ReadAllText(seedPath), @"""now([+-]\d+(?:\.\d+)?)d""", m =>
            "\"" + DateTime.Now.AddDays(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToString("yyyy-MM-ddTHH:mm:ss") + "\"");
        var store = JsonSerializer.Deserialize<Store>(text, StandInServer.Json) ?? new Store();
        store._seedPath = seedPath;
        return store;
    }

    /// <summary>Loads the seed again in place and forgets every token.</summary>
    public void Reset()
    {
        var fresh = Load(_seedPath);
        foreach (var property in typeof(Store).GetProperties().Where(p => p.CanWrite))
        {
            property.SetValue(this, property.GetValue(fresh));
        }
        Sessions.Clear();
    }

    public int NextId<T>(IEnumerable<T> items, Func<T, int> id) => items.Select(id).DefaultIfEmpty(0).Max() + 1;

    public UserRec? FindUser(int id) => Users.FirstOrDefault(u => u.Id == id);

    /// <summary>
    /// Resolves the bearer token into ctx.Items["caller"]; a refusal is returned as the reply. For
    /// user calls, sub_user_id picks one of the caller's own sub-accounts as ctx.Items["account"].
    /// </summary>
    public IResult? Authenticate(HttpContext context, bool admin)
    {
        var header = context.Request.Headers.Authorization.ToString();
        var token = header.StartsWith("Bearer ", StringComparison.Ordinal) ? header[7..] : "";
        if (!Sessions.TryGetValue(token, out var userId) || FindUser(userId) is not { Enabled: true } caller)
        {
            return Api.Fail("登录已失效，请重新登录", 401, 401);
        }
        context.Items["caller"] = caller;
        if (admin && !caller.IsAdmin)
        {
            return Api.Fail("无管理员权限", 403, 403);
        }
        var account = caller;
        if (int.TryParse(context.Request.Query["sub_user_id"], out var subId))
        {
            account = Users.FirstOrDefault(u => u.Id == subId && u.ParentId == caller.Id);
            if (account == null)
            {
                return Api.Fail("子账户不存在", 404);
            }
        }
        context.Items["account"] = account;
        return null;
    }

    public static UserRec Caller(HttpContext context) => (UserRec)context.Items["caller"]!;

    /// <summary>The account that a user call acts for: the caller, or its chosen sub-account.</summary>
    public static UserRec Account(HttpContext context) => (UserRec)context.Items["account"]!;
}

public sealed partial class UserRec
{
    public int Id { get; set; }
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string Nickname { get; set; } = "";
    /// <summary>"admin" or "user".</summary>
    public string Role { get; set; } = "user";
    public int? ParentId { get; set; }
    public bool Enabled { get; set; } = true;
    /// <summary>Licence expiry; "" is permanent.</summary>
    public string ExpireAt { get; set; } = "";
    public List<string> Permissions { get; set; } = new();
    public string CreatedAt { get; set; } = "";

    public bool IsAdmin => Role == "admin";
}
