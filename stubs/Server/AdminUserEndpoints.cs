// Stand-in for the service's admin user management: list, create, update, reset password, bind an
// invite code, delete, sub-accounts and the user detail.
namespace StandIn;

public static class AdminUserEndpoints
{
    public sealed record CreateBody(string? Username, string? Password, string? Nickname, string? Role, int Days, string? InviteCode);
    public sealed record UpdateBody(bool? Enabled);
    public sealed record BindBody(string? Code);

    public static void Map(RouteGroupBuilder admin, Store store)
    {
        // A user's figures are those its own login's dashboard shows: it and its sub-accounts.
        HashSet<int> Ids(UserRec u) => store.Scope(u).Select(x => x.Id).ToHashSet();
        List<CloseRec> Closes(UserRec u) => store.Closes.Where(c => Ids(u).Contains(c.UserId)).ToList();
        int PositionCount(UserRec u) => store.Holdings.Count(h => Ids(u).Contains(h.UserId));
        admin.MapGet("/users", (HttpContext context, int? page, int? size, string? keyword, string? role, string? enabled, string? filter_mode, string? include_count) =>
        {
            var found = store.Users.Where(u => (filter_mode != "parent_only" || u.ParentId == null)
                && (string.IsNullOrEmpty(keyword) || u.Username.Contains(keyword, StringComparison.OrdinalIgnoreCase) || u.Nickname.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(role) || u.Role == role)
                && (string.IsNullOrEmpty(enabled) || u.Enabled.ToString().Equals(enabled, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(u => u.Id).ToList();
            int p = Math.Max(1, page ?? 1), s = Math.Max(1, size ?? 20);
            var parents = store.Users.Where(u => u.ParentId == null).ToList();
            return Api.Ok(context, new
            {
                total = include_count == "true" ? found.Count : (int?)null,
                list = found.Skip((p - 1) * s).Take(s).Select(u => new
                {
                    id = u.Id, username = u.Username, nickname = u.Nickname, role = u.Role, enabled = u.Enabled,
                    parent_user_id = u.ParentId, parent_username = store.FindUser(u.ParentId ?? 0)?.Username,
                    sub_count = store.Users.Count(c => c.ParentId == u.Id), position_count = PositionCount(u),
                    total_profit = Closes(u).Sum(c => c.Profit), total_value = store.Figures(Ids(u)).TotalValue,
                    expire_at = u.ExpireAt == "" ? null : u.ExpireAt, days_left = u.DaysLeft,
                    created_at = u.CreatedAt, last_login_at = u.LastLoginAt,
                }),
                summary = new
                {
                    parent_count = parents.Count, enabled_parent = parents.Count(u => u.Enabled),
                    sub_count = store.Users.Count - parents.Count, expired_parent = parents.Count(u => u.IsExpired),
                },
            });
        });
        admin.MapPost("/users", (HttpContext context, CreateBody body) =>
        {
            var name = body.Username?.Trim() ?? "";
            if (name.Length < 3)
            {
                return Api.Fail("用户名至少需要 3 位");
            }
            if (store.Users.Any(u => u.Username == name))
            {
                return Api.Fail("用户名已存在");
            }
            if (body.Days is < 1 or > 3650)
            {
                return Api.Fail("授权天数必须在 1 到 3650 之间");
            }
            InviteCodeRec? code = null;
            if (!string.IsNullOrWhiteSpace(body.InviteCode))
            {
                code = store.InviteCodes.FirstOrDefault(c => c.Code == body.InviteCode.Trim().ToUpperInvariant());
                if (code == null || code.UsedBy != null)
                {
                    return Api.Fail(code == null ? "邀请码不存在" : "邀请码已被使用");
                }
            }
            var user = new UserRec
            {
                Id = store.NextId(store.Users, u => u.Id),
                Username = name,
                Password = string.IsNullOrEmpty(body.Password) ? "123456" : body.Password,
                Nickname = body.Nickname?.Trim() ?? "",
                Role = body.Role == "admin" ? "admin" : "user",
                ExpireAt = DateTime.Now.AddDays(body.Days).ToString("yyyy-MM-ddTHH:mm:ss"),
                CreatedAt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
            };
            store.Users.Add(user);
            if (code != null)
            {
                code.UsedBy = user.Id;
            }
            return Api.Ok(context, new { id = user.Id, username = user.Username, password = user.Password });
        });
        admin.MapPut("/users/{id:int}", (HttpContext context, int id, UpdateBody body) =>
        {
            if (store.FindUser(id) is not { } user)
            {
                return Api.Fail("用户不存在", 404);
            }
            user.Enabled = body.Enabled ?? user.Enabled;
            return Api.Ok(context, null);
        });
        admin.MapPost("/users/{id:int}/reset-password", (HttpContext context, int id) =>
        {
            if (store.FindUser(id) is not { } user)
            {
                return Api.Fail("用户不存在", 404);
            }
            user.Password = Guid.NewGuid().ToString("N")[..10];
            return Api.Ok(context, new { password = user.Password });
        });
        admin.MapPost("/users/{id:int}/bind-invite", (HttpContext context, int id, BindBody body) =>
        {
            var code = store.InviteCodes.FirstOrDefault(c => c.Code == body.Code?.Trim().ToUpperInvariant());
            if (store.FindUser(id) == null || code == null || code.UsedBy != null)
            {
                return Api.Fail(store.FindUser(id) == null ? "用户不存在" : code == null ? "邀请码不存在" : "邀请码已被使用");
            }
            code.UsedBy = id;
            return Api.Ok(context, null);
        });
        admin.MapDelete("/users/{id:int}", (HttpContext context, int id) =>
        {
            if (store.FindUser(id) == null)
            {
                return Api.Fail("用户不存在", 404);
            }
            store.Users.RemoveAll(u => u.Id == id || u.ParentId == id);
            return Api.Ok(context, null);
        });
        admin.MapGet("/users/{id:int}/sub-accounts", (HttpContext context, int id) =>
        {
            if (store.FindUser(id) is not { } parent)
            {
                return Api.Fail("用户不存在", 404);
            }
            return Api.Ok(context, new
            {
                parent_id = parent.Id,
                parent_username = parent.Username,
                list = store.Users.Where(u => u.ParentId == id).Select(u => new
                {
                    id = u.Id, enabled = u.Enabled, position_count = PositionCount(u), closed_profit = Closes(u).Sum(c => c.Profit),
                    total_value = store.Figures(Ids(u)).TotalValue, username = u.Username, nickname = u.Nickname, created_at = u.CreatedAt, last_login_at = u.LastLoginAt,
                }),
            });
        });
        admin.MapGet("/users/{id:int}/detail", (HttpContext context, int id) =>
        {
            if (store.FindUser(id) is not { } u)
            {
                return Api.Fail("用户不存在", 404);
            }
            var ids = Ids(u);
            var closes = Closes(u);
            var wins = closes.Count(c => c.Profit > 0);
            return Api.Ok(context, new
            {
                basic = new
                {
                    id = u.Id, username = u.Username, nickname = u.Nickname, role = u.Role, enabled = u.Enabled,
                    invite_code = store.InviteCodes.LastOrDefault(c => c.UsedBy == u.Id)?.Code,
                    created_at = u.CreatedAt, last_login_at = u.LastLoginAt,
                },
                config = u.Config,
                // Whether a key is stored and which channels are on come from the user's own settings.
                api_key = new { configured = store.UserApiKeys.Any(k => k.UserId == u.Id), locked = u.ApiKey.Locked, locked_reason = u.ApiKey.LockedReason },
                push = new
                {
                    admin_id = u.Push.AdminId, channel_id = u.Push.ChannelId,
                    telegram_enabled = store.UserPushConfigs.Any(c => c.UserId == u.Id && c.TelegramEnabled),
                    bark_enabled = store.UserPushConfigs.Any(c => c.UserId == u.Id && c.BarkEnabled),
                },
                pnl = new
                {
                    total_profit = closes.Sum(c => c.Profit), total_closed = closes.Count, win_count = wins,
                    win_rate = closes.Count == 0 ? 0 : wins * 100.0 / closes.Count, total_assets = store.Figures(ids).TotalValue,
                },
                positions = store.Holdings.Where(h => ids.Contains(h.UserId)).Select(h => new { h.Symbol, h.EntryPrice, h.Amount, h.Cost, h.AddTimes, h.EntryTime }),
                logs = store.Logs.Where(l => ids.Contains(l.UserId)).OrderByDescending(l => DateTime.Parse(l.CreatedAt))
                    .Select(l => new { l.Id, l.Level, l.Action, l.Message, l.Symbol, l.CreatedAt }),
            });
        });
    }
}
