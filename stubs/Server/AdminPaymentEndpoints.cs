// Stand-in for the service's admin view of licence payments: orders, events, unmatched chain
// transactions and the watcher. It only reads: no call here marks an order paid.
using System.Globalization;

namespace StandIn;

public static class AdminPaymentEndpoints
{
    public static void Map(RouteGroupBuilder admin, Store store)
    {
        admin.MapGet("/license-payment-orders", (HttpContext context, int? page, int? page_size, string? status) =>
        {
            var orders = store.LicenseOrders;
            var today = orders.Where(o => o.State == "applied" && o.AppliedAt != "" && DateTime.Parse(o.AppliedAt) >= DateTime.Today).ToList();
            var rows = orders.Where(o => status == null || o.State == status).OrderByDescending(o => o.CreatedAt).ToList();
            var size = page_size ?? 100;
            return Api.Ok(context, new
            {
                total = rows.Count,
                list = rows.Skip(((page ?? 1) - 1) * size).Take(size).Select(o => new
                {
                    id = o.Id,
                    order_no = o.OrderNo,
                    buyer_username = store.FindUser(o.UserId)?.Username,
                    buyer_nickname = store.FindUser(o.UserId)?.Nickname,
                    target_username = store.FindUser(o.TargetUserId ?? o.UserId)?.Username,
                    target_nickname = store.FindUser(o.TargetUserId ?? o.UserId)?.Nickname,
                    plan_name = o.PlanName,
                    payable_amount = o.PayableAmount,
                    status = o.State,
                    tx_hash = o.TxHash,
                    created_at = o.CreatedAt,
                    applied_permanent = o.AppliedPermanent,
                    result_expire_at = o.ResultExpireAt,
                }),
                summary = new
                {
                    today_count = today.Count,
                    today_amount = today.Sum(o => decimal.Parse(o.PayableAmount, CultureInfo.InvariantCulture)).ToString("0.00", CultureInfo.InvariantCulture),
                    pending = orders.Count(o => o.State is "pending" or "grace" or "confirming"),
                    expired = orders.Count(o => o.State == "expired"),
                    review = orders.Count(o => o.State == "review"),
                },
            });
        });
        admin.MapGet("/license-payment-events", (HttpContext context, int? page, int? page_size) =>
        {
            var size = page_size ?? 100;
            return Api.Ok(context, new
            {
                total = store.PaymentEvents.Count,
                list = store.PaymentEvents.OrderByDescending(e => e.CreatedAt).Skip(((page ?? 1) - 1) * size).Take(size),
            });
        });
        admin.MapGet("/license-chain-transactions", (HttpContext context, int? page, int? page_size, string? status) =>
        {
            var rows = store.ChainTransactions.Where(t => status == null || t.Status == status).OrderByDescending(t => t.BlockTimestamp).ToList();
            var size = page_size ?? 100;
            return Api.Ok(context, new { total = rows.Count, list = rows.Skip(((page ?? 1) - 1) * size).Take(size) });
        });
        admin.MapGet("/license-payment-watcher", (HttpContext context) =>
        {
            var w = store.PaymentWatcher;
            return Api.Ok(context, new
            {
                enabled = w.Enabled,
                pending_orders = store.LicenseOrders.Count(o => o.State is "pending" or "grace" or "confirming"),
                wallet_address = w.WalletAddress,
                status = w.Status,
                last_scan = w.LastScan,
                error = w.Error,
            });
        });
    }
}
