// Stand-in for the trading service's HTTP API: the exchange API key and push config of the account
// a user call acts for, and the caller's own profile.
namespace StandIn;

public static class SettingsEndpoints
{
    public sealed record ApiKeyBody(string? ApiKey, string? ApiSecret);
    public sealed record PushConfigBody(bool TelegramEnabled, string? TelegramUserId, bool BarkEnabled, string? BarkServer, string? BarkKey, Dictionary<string, PushFlags>? Events);
    public sealed record ChannelBody(string? Channel);
    public sealed record ProfileBody(string? Nickname, string? Username, string? Password);

    public static void Map(RouteGroupBuilder user, Store store)
    {
        UserApiKeyRec? KeyOf(HttpContext context) => store.UserApiKeys.FirstOrDefault(k => k.UserId == Store.Account(context).Id);
        UserPushConfigRec PushOf(HttpContext context)
        {
            var config = store.UserPushConfigs.FirstOrDefault(c => c.UserId == Store.Account(context).Id);
            if (config == null)
            {
                config = new UserPushConfigRec { UserId = Store.Account(context).Id };
                store.UserPushConfigs.Add(config);
            }
            return config;
        }

        user.MapGet("/user/api-key", (HttpContext context) => KeyOf(context) is { } key
            ? Api.Ok(context, new { configured = true, api_key = Store.Mask(key.ApiKey), updated_at = key.UpdatedAt })
            : Api.Ok(context, new { configured = false, api_key = "", updated_at = "" }));
        user.MapPut("/user/api-key", (HttpContext context, ApiKeyBody body) =>
        {
            if (string.IsNullOrWhiteSpace(body.ApiKey) || string.IsNullOrWhiteSpace(body.ApiSecret))
            {
                return Api.Fail("接口密钥和私钥都不能为空");
            }
            var key = KeyOf(context);
            if (key == null)
            {
                key = new UserApiKeyRec { UserId = Store.Account(context).Id };
                store.UserApiKeys.Add(key);
            }
            key.ApiKey = body.ApiKey;
            key.ApiSecret = body.ApiSecret;
            key.UpdatedAt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            return Api.Ok(context, null);
        });
        // Without a stored key nothing can be reached, so every permission fails.
        user.MapPost("/user/api-key/test", (HttpContext context) =>
        {
            var ok = KeyOf(context) != null;
            return Api.Ok(context, new
            {
                ok,
                permissions = new[] { "接口连接", "读取权限", "交易权限" }.Select(label => new { label, status = ok ? "ok" : "fail" }),
            });
        });

        user.MapGet("/user/push-config", (HttpContext context) =>
        {
            var c = PushOf(context);
            return Api.Ok(context, new { c.TelegramEnabled, c.TelegramUserId, c.BarkEnabled, c.BarkServer, bark_key = Store.Mask(c.BarkKey), bot_url = store.PushBotUrl, c.Events });
        });
        user.MapPut("/user/push-config", (HttpContext context, PushConfigBody body) =>
        {
            var c = PushOf(context);
            c.TelegramEnabled = body.TelegramEnabled;
            c.TelegramUserId = body.TelegramUserId ?? "";
            c.BarkEnabled = body.BarkEnabled;
            c.BarkServer = body.BarkServer ?? "";
            // A key is changed only when one is sent.
            if (!string.IsNullOrWhiteSpace(body.BarkKey))
            {
                c.BarkKey = body.BarkKey;
            }
            c.Events = body.Events ?? new();
            return Api.Ok(context, null);
        });
        // A channel passes only when it is enabled and has what it needs to send.
        user.MapPost("/user/push-config/test", (HttpContext context, ChannelBody body) =>
        {
            var c = PushOf(context);
            var sent = body.Channel switch
            {
                "telegram" => c.TelegramEnabled && c.TelegramUserId != "",
                "bark" => c.BarkEnabled && c.BarkServer != "" && c.BarkKey != "",
                _ => false,
            };
            return Api.Ok(context, new Dictionary<string, bool> { [body.Channel ?? ""] = sent });
        });

        user.MapGet("/user/profile", (HttpContext context) =>
        {
            var me = Store.Caller(context);
            return Api.Ok(context, new { username = me.Username, nickname = me.Nickname, role = me.Role, created_at = me.CreatedAt });
        });
        // A new user name needs the current password and a free name; it ends every session of the user.
        user.MapPut("/user/profile", (HttpContext context, ProfileBody body) =>
        {
            var me = Store.Caller(context);
            if (string.IsNullOrWhiteSpace(body.Nickname))
            {
                return Api.Fail("昵称不能为空");
            }
            var rename = !string.IsNullOrWhiteSpace(body.Username) && body.Username != me.Username;
            if (rename && body.Password != me.Password)
            {
                return Api.Fail("当前密码错误");
            }
            if (rename && store.Users.Any(u => u.Username == body.Username))
            {
                return Api.Fail("用户名已被占用");
            }
            me.Nickname = body.Nickname;
            if (rename)
            {
                me.Username = body.Username!;
                foreach (var token in store.Sessions.Where(s => s.Value == me.Id).Select(s => s.Key).ToList())
                {
                    store.Sessions.Remove(token);
                }
            }
            return Api.Ok(context, new { relogin_required = rename, nickname = me.Nickname, username = me.Username });
        });
    }
}
