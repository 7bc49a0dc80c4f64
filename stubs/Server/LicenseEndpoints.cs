// Stand-in for the trading service's HTTP API: the licence plans, payment orders and renewal
// codes of the logged-in user. A billing stand-in: orders stay unpaid, codes are refused.
using System.Globalization;

namespace StandIn;

public static class LicenseEndpoints
{
    public sealed record OrderBody(string? PlanCode);

    private const int OrderMinutes = 30;

    public static void Map(RouteGroupBuilder user, Store store)
    {
        // A pending order whose time has run out becomes expired when it is next read.
        LicenseOrderRec Current(LicenseOrderRec order)
        {
            if (order.Status == "pending" && order.RemainingSeconds == 0)
            {
                order.Status = "expired";
            }
            return order;
        }

        user.MapGet("/license/plans", (HttpContext context) =>
        {
            var me = Store.Caller(context);
            var active = store.LicenseOrders.Where(o => o.UserId == me.Id).Select(Current).LastOrDefault(o => o.Status == "pending");
            return Api.Ok(context, new { plans = store.LicensePlans, active_order = active });
        });
        user.MapPost("/license/orders", (HttpContext context, OrderBody body) =>
        {
            var plan = store.LicensePlans.FirstOrDefault(p => p.Code == body.PlanCode);
            if (plan == null)
            {
                return Api.Fail("套餐不存在", 404);
            }
            if (!plan.Enabled)
            {
                return Api.Fail(plan.DisabledReason);
            }
            // A few ten-thousandths on top of the price tell the payments to one address apart.
            var number = store.LicenseOrders.Count + 1;
            var order = new LicenseOrderRec
            {
                Id = store.NextId(store.LicenseOrders, o => o.Id),
                CreatedAt = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                OrderNo = $"LP{DateTime.Now:yyyyMMddHHmmss}{number:0000}",
                UserId = Store.Caller(context).Id,
                PlanCode = plan.Code,
                PlanName = plan.Name,
                PayableAmount = (decimal.Parse(plan.Price, CultureInfo.InvariantCulture) + number % 10000 / 10000m).ToString("0.0000", CultureInfo.InvariantCulture),
                DepositAddress = store.LicenseDepositAddress,
                ExpiresAt = DateTime.Now.AddMinutes(OrderMinutes).ToString("yyyy-MM-ddTHH:mm:ss"),
            };
            store.LicenseOrders.Add(order);
            return Api.Ok(context, order);
        });
        user.MapGet("/license/orders/{orderNo}", (HttpContext context, string orderNo) =>
        {
            var order = store.LicenseOrders.FirstOrDefault(o => o.OrderNo == orderNo && o.UserId == Store.Caller(context).Id);
            return order == null ? Api.Fail("订单不存在", 404) : Api.Ok(context, Current(order));
        });
        // The licence stand-in issues no codes, so every code is refused.
        user.MapPost("/license/renew", () => Api.Fail("授权码无效或已被使用"));
    }
}
