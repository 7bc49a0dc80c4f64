// Stand-in for the trading service's HTTP API, which can't be had here. It keeps every record in
// memory, loaded at start from a JSON seed (seed.json beside it, or --seed PATH), answers in the
// service's envelope {code, msg, data, expire_at} and computes each answer from its store.
using System.Text.Json;

namespace StandIn;

public static class StandInServer
{
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
    };

    /// <summary>Builds the server; args take ASP.NET's --urls and this server's --seed PATH.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var seed = builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
        builder.Services.AddSingleton(Store.Load(seed));
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = Json.PropertyNamingPolicy;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
        });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();

        // Every call passes one at a time, so handlers read and change the store without locks.
        var open = app.MapGroup("/v1").AddEndpointFilter(async (context, next) =>
        {
            await store.Gate.WaitAsync();
            try { return await next(context); }
            finally { store.Gate.Release(); }
        });
        AuthEndpoints.Map(open, store);
        var user = open.MapGroup("").AddEndpointFilter(async (context, next) =>
            store.Authenticate(context.HttpContext, admin: false) is { } refusal ? refusal : await next(context));
        var admin = open.MapGroup("/admin").AddEndpointFilter(async (context, next) =>
            store.Authenticate(context.HttpContext, admin: true) is { } refusal ? refusal : await next(context));
        // Each part of the API maps its user endpoints on `user` and its admin endpoints on `admin`.
        UserEndpoints.Map(user, store);
        UpdateEndpoints.Map(user, store);
        HistoryEndpoints.Map(user, store);
        RecordsEndpoints.Map(user, store);
        LicenseEndpoints.Map(user, store);
        AlertEndpoints.Map(user, store);
        SettingsEndpoints.Map(user, store);
        MarketEndpoints.Map(user, store);
        AdminUserEndpoints.Map(admin, store);
        AdminOverviewEndpoints.Map(admin, store);
        AdminTradeEndpoints.Map(admin, store);
        AdminPaymentEndpoints.Map(admin, store);
        TradingEndpoints.Map(user, store);
        return app;
    }
}

/// <summary>The service's reply envelope.</summary>
public static class Api
{
    /// <summary>Success, with the caller's licence expiry at the top level ("" is permanent).</summary>
    public static IResult Ok(HttpContext context, object? data)
    {
        var caller = context.Items["caller"] as UserRec;
        return Results.Json(new { code = 0, msg = "ok", data, expire_at = caller?.ExpireAt }, StandInServer.Json);
    }

    public static IResult Fail(string msg, int code = 400, int status = 200)
        => Results.Json(new { code, msg, data = (object?)null }, StandInServer.Json, statusCode: status);
}
