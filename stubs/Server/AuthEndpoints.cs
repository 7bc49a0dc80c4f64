// Stand-in for the trading service's HTTP API: login, logout, the user and its sub-accounts.
namespace StandIn;

public static class AuthEndpoints
{
    public sealed record LoginBody(string? Username, string? Password);

    public static void Map(RouteGroupBuilder open, Store store)
    {
        open.MapPost("/auth/login", (LoginBody body) =>
        {
            var user = store.Users.FirstOrDefault(u => u.Username == body.Username);
            if (user == null || user.Password != body.Password)
            {
                return Api.Fail("用户名或密码错误", 401);
            }
            if (!user.Enabled)
            {
                return Api.Fail("账户已被禁用", 403);
            }
            var token = Guid.NewGuid().ToString("N");
            store.Sessions[token] = user.Id;
            return Results.Json(new { code = 0, msg = "ok", data = new { access_token = token, role = user.Role } }, StandInServer.Json);
        });
        open.MapPost("/auth/logout", (HttpContext context) =>
        {
            var header = context.Request.Headers.Authorization.ToString();
            store.Sessions.Remove(header.StartsWith("Bearer ") ? header[7..] : "");
            return Results.Json(new { code = 0, msg = "ok" }, StandInServer.Json);
        });
    }
}

public static class UserEndpoints
{
    public static void Map(RouteGroupBuilder user, Store store)
    {
        user.MapGet("/user/info", (HttpContext context) =>
        {
            var me = Store.Caller(context);
            // This reply keeps the service's camelCase names, so it is written as a dictionary.
            return Api.Ok(context, new Dictionary<string, object?>
            {
                ["userId"] = me.Id,
                ["userName"] = me.Username,
                ["nickName"] = me.Nickname,
                ["roles"] = new[] { me.Role },
                ["permissions"] = me.Permissions,
                ["admin_role_id"] = me.IsAdmin ? 1 : null,
                ["expire_at"] = me.ExpireAt,
            });
        });
        user.MapGet("/user/sub-accounts", (HttpContext context) =>
        {
            var me = Store.Caller(context);
            return Api.Ok(context, store.Users.Where(u => u.ParentId == me.Id)
                .Select(u => new { id = u.Id, username = u.Username, nickname = u.Nickname, enabled = u.Enabled }));
        });
    }
}
