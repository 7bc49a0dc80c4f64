// Stand-in for the service's admin overview: platform figures, system status, today's trades, alerts.
using System.Diagnostics;

namespace StandIn;

public static class AdminOverviewEndpoints
{
    public static void Map(RouteGroupBuilder admin, Store store)
    {
        admin.MapGet("/overview-stats", (HttpContext context) =>
        {
            var today = DateTime.Today;
            var traders = store.Users.Where(u => !u.IsAdmin).ToList();
            // Closed positions and holdings as the traders see them; Trades is the admin trade list.
            var closes = store.Closes.Where(c => traders.Any(u => u.Id == c.UserId)).ToList();
            var todayCloses = closes.Where(c => DateTime.Parse(c.ClosedTime) >= today).ToList();
            // A main account's profit takes in all its sub-accounts', as its dashboard does.
            var top = traders.Where(u => u.ParentId == null).Select(u => new
            {
                user_id = u.Id,
                username = u.Username,
                nickname = u.Nickname,
                profit = Math.Round(closes.Where(c => store.Scope(u).Any(s => s.Id == c.UserId)).Sum(c => c.Profit), 2),
                sub_count = store.Users.Count(s => s.ParentId == u.Id),
            }).OrderByDescending(u => u.profit).Take(5);
            return Api.Ok(context, new
            {
                total_users = traders.Count,
                today_new = traders.Count(u => u.CreatedAt != "" && DateTime.Parse(u.CreatedAt) >= today),
                active_today = store.Trades.Where(t => t.At >= today).Select(t => t.UserId).Distinct().Count(),
                total_positions = store.Holdings.Count(h => traders.Any(u => u.Id == h.UserId)),
                today_closed_count = todayCloses.Count,
                today_profit = Math.Round(todayCloses.Sum(c => c.Profit), 2),
                total_assets = Math.Round(store.Figures(traders.Select(u => u.Id).ToHashSet()).TotalValue, 2),
                total_codes = store.InviteCodes.Count,
                used_codes = store.InviteCodes.Count(c => c.UsedBy != null),
                total_profit = Math.Round(closes.Sum(c => c.Profit), 2),
                total_profit_count = closes.Count,
                total_profit_users = closes.Select(c => c.UserId).Distinct().Count(),
                user_trend = Enumerable.Range(0, 7).Select(i => today.AddDays(i - 6)).Select(d => new
                {
                    date = d.ToString("yyyy-MM-dd"),
                    count = traders.Count(u => u.CreatedAt != "" && DateTime.Parse(u.CreatedAt).Date == d),
                }),
                pnl_trend = Enumerable.Range(0, 7).Select(i => today.AddDays(i - 6)).Select(d => new
                {
                    date = d.ToString("yyyy-MM-dd"),
                    profit = Math.Round(closes.Where(c => DateTime.Parse(c.ClosedTime).Date == d).Sum(c => c.Profit), 2),
                }),
                top_users = top,
            });
        });
        admin.MapGet("/system-status", (HttpContext context) =>
        {
            var s = store.SystemStatus;
            var process = Process.GetCurrentProcess();
            var uptime = DateTime.Now - process.StartTime;
            var memory = GC.GetGCMemoryInfo();
            var disk = new DriveInfo(Path.GetPathRoot(AppContext.BaseDirectory) ?? "/");
            return Api.Ok(context, new
            {
                scanner_running = s.ScannerRunning,
                live_trading = s.LiveTrading,
                gate_ok = s.GateOk,
                gate_latency_ms = s.GateLatencyMs,
                emergency_stop = s.EmergencyStop,
                worker_count = s.WorkerCount,
                memory_mb = Math.Round(process.WorkingSet64 / 1048576.0, 1),
                mem_pct = Math.Round(memory.MemoryLoadBytes * 100.0 / Math.Max(1, memory.TotalAvailableMemoryBytes), 1),
                cpu_pct = Math.Round(process.TotalProcessorTime.TotalSeconds * 100 / Math.Max(1, uptime.TotalSeconds) / Environment.ProcessorCount, 1),
                disk_pct = Math.Round((disk.TotalSize - disk.AvailableFreeSpace) * 100.0 / disk.TotalSize, 1),
                disk_free_gb = Math.Round(disk.AvailableFreeSpace / 1073741824.0, 1),
                uptime_sec = (long)uptime.TotalSeconds,
            });
        });
        admin.MapGet("/today-trades", (HttpContext context) =>
        {
            var today = store.Trades.Where(t => t.At >= DateTime.Today).ToList();
            return Api.Ok(context, new
            {
                buy = today.Count(t => t.Side == "buy" && t.Reason != "add"),
                add = today.Count(t => t.Side == "buy" && t.Reason == "add"),
                sell = today.Count(t => t.Side == "sell"),
                reasons = today.Where(t => t.Side == "sell").GroupBy(t => t.Reason).ToDictionary(g => g.Key, g => g.Count()),
            });
        });
        admin.MapGet("/alerts", (HttpContext context, int? page, int? page_size, string? status, string? level) =>
        {
            var rows = store.AdminAlerts.Where(a => (status == null || a.Status == status) && (level == null || a.Level == level))
                .OrderByDescending(a => a.CreatedAt).ToList();
            var size = page_size ?? 20;
            return Api.Ok(context, new
            {
                total = rows.Count,
                list = rows.Skip(((page ?? 1) - 1) * size).Take(size),
                status_counts = store.AdminAlerts.GroupBy(a => a.Status).ToDictionary(g => g.Key, g => g.Count()),
            });
        });
    }
}
