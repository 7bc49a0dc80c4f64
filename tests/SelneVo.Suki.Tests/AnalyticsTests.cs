/*
 * Drives the analytics page through a headless login and checks its figures against numbers
 * rebuilt from the in-process server's Store. OpenAsync logs in as the trader and can remove user
 * 2's closes. It then navigates the shell and waits for the updated-at text, which marks the end
 * of loading. Closes, Signed and Text rebuild the expected strings from the same Store records the
 * page reads, so the tests follow the seed instead of fixed totals.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using SelneVo.Suki.Views;
using StandIn;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Tests;

public class AnalyticsTests
{
    private static async Task<AnalyticsView> OpenAsync(bool withCloses = true)
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        // This runs after LoginAsync because NewWindow resets the Store and would bring the closes
        // back. It also runs before NavigateTo, so the page's first load already sees no closes.
        if (!withCloses) TestApp.Store.Closes.RemoveAll(c => c.UserId == 2);
        var shell = (ShellView)window.Content!;
        shell.NavigateTo("analytics");
        var view = (AnalyticsView)shell.Get<ContentControl>("PageHost").Content!;
        // The text gains its prefix only once loading finishes. UpdateLayout then realizes the
        // items, so later visual-tree counts see the rows.
        await Ui.WaitUntil(() => Text(view, "AnalyticsUpdatedText")!.StartsWith("更新于"));
        view.UpdateLayout();
        return view;
    }

    private static string? Text(AnalyticsView view, string name) => Ui.Find<TextBlock>(view, name).Text;

    /// <summary>
    /// Keeps dates strictly after today minus days. For days 7 that is today plus the six days
    /// before it. The default of 100000 covers every seeded close.
    /// </summary>
    private static List<CloseRec> Closes(int days = 100000)
        => TestApp.Store.Closes.Where(c => c.UserId == 2 && DateTime.Parse(c.ClosedTime).Date > DateTime.Today.AddDays(-days)).ToList();

    /// <summary>
    /// Zero and positive sums get a leading "+". The decimal total is cast to double only for
    /// Format.Usdt.
    /// </summary>
    private static string Signed(decimal value) => (value >= 0 ? "+" : "") + Format.Usdt((double)value);

    [AvaloniaFact]
    public async Task Summary_cards_show_7_day_30_day_and_all_time_profit_and_counts()
    {
        var view = await OpenAsync();

        foreach (var (days, profit, count) in new[] { (7, "Profit7Text", "Count7Text"), (30, "Profit30Text", "Count30Text"), (100000, "ProfitAllText", "CountAllText") })
        {
            var closes = Closes(days);
            Assert.Equal(Signed(closes.Sum(c => (decimal)c.Profit)), Text(view, profit));
            // The sum includes every close, but the count skips closes whose profit is exactly 0.
            Assert.Equal($"{closes.Count(c => c.Profit != 0)} 次平仓", Text(view, count));
        }
        // The strict ordering proves the seed has closes in each window, so the three card checks
        // cannot pass by being equal.
        Assert.True(Closes(7).Count < Closes(30).Count && Closes(30).Count < Closes().Count);
        Assert.Equal(31, Ui.Find<Canvas>(view, "BarCanvas").Children.Count);
        Assert.False(Ui.Find<TextBlock>(view, "ChartEmptyText").IsVisible);
    }

    [AvaloniaFact]
    public async Task Quality_block_shows_win_rate_and_profit_factor_and_recent_list_the_newest_closes()
    {
        var view = await OpenAsync();

        var closes = Closes();
        var gain = closes.Where(c => c.Profit > 0).Sum(c => (decimal)c.Profit);
        var loss = -closes.Where(c => c.Profit < 0).Sum(c => (decimal)c.Profit);
        // The divisor is every close, including zero-profit ones. For example, 12 winners out of
        // 20 closes gives "60.0%".
        Assert.Equal($"{closes.Count(c => c.Profit > 0) * 100m / closes.Count:N1}%", Text(view, "WinRateText"));
        // Profit factor is gross gain over gross loss, rounded to two places. For example, 300
        // over 120 gives "2.50". The seed must hold a losing close, since decimal division by zero
        // throws.
        Assert.Equal(Math.Round(gain / loss, 2).ToString("N2"), Text(view, "ProfitFactorText"));
        // Closes are grouped by calendar day within the 30-day window, and the day with the
        // largest sum is picked. The "+" is written literally, so that best day must be positive.
        var best = Closes(30).GroupBy(c => DateTime.Parse(c.ClosedTime).Date).MaxBy(d => d.Sum(c => (decimal)c.Profit))!;
        Assert.Equal($"{best.Key:MM-dd} +{best.Sum(c => (decimal)c.Profit):N2}", Text(view, "BestDayText"));

        var recent = Ui.Find<ItemsControl>(view, "RecentItems");
        // ClosedTime strings are sorted; with fixed-width timestamps, string order is time order.
        // The Ids are cast to int? to match the page's ClosedPosition items.
        var newest = closes.OrderByDescending(c => c.ClosedTime).Take(6).Select(c => (int?)c.Id);
        Assert.Equal(newest, recent.ItemsSource!.Cast<ClosedPosition>().Select(c => c.Id));
        Assert.Equal(6, recent.GetVisualDescendants().OfType<Border>().Count(b => b.Classes.Contains("analytics-row")));
        Assert.False(Ui.Find<TextBlock>(view, "RecentEmptyText").IsVisible);
    }

    [AvaloniaFact]
    public async Task Without_closes_the_empty_texts_show()
    {
        var view = await OpenAsync(withCloses: false);

        Assert.True(Ui.Find<TextBlock>(view, "ChartEmptyText").IsVisible);
        Assert.True(Ui.Find<TextBlock>(view, "RecentEmptyText").IsVisible);
        // With no closes, the win rate shows a dash instead of dividing by zero.
        Assert.Equal("—", Text(view, "WinRateText"));
        Assert.Equal("0 次平仓", Text(view, "CountAllText"));
    }
}
