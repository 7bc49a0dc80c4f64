/*
 * Checks the close history page: paging through 20-close pages, grouping rows by day, the per-page
 * profit and win rate, the reason and date filters, and reset. Expected values are recomputed from
 * user 2's closes in the Store, newest first as the page orders them. Count forces a layout pass
 * before counting styled borders, so realized rows are included.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using SelneVo.Suki.Views;
using StandIn;
using TalveRo.Helpers;

namespace SelneVo.Suki.Tests;

public class HistoryTests
{
    private static async Task<HistoryView> OpenAsync()
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        var shell = (ShellView)window.Content!;
        shell.NavigateTo("history");
        var view = (HistoryView)shell.Get<ContentControl>("PageHost").Content!;
        // TotalText stays null until the first page arrives.
        await Ui.WaitUntil(() => Text(view, "TotalText") != null);
        return view;
    }

    private static string? Text(HistoryView view, string name) => Ui.Find<TextBlock>(view, name).Text;

    private static Button ButtonOf(HistoryView view, string content)
        => Avalonia.LogicalTree.LogicalExtensions.GetLogicalDescendants(view).OfType<Button>().First(b => Equals(b.Content, content));

    /// <summary>
    /// Closes are ordered newest first by timestamp string, matching the page, so Take and Skip
    /// line up with its pages.
    /// </summary>
    private static List<CloseRec> Closes(Func<CloseRec, bool> filter)
        => TestApp.Store.Closes.Where(c => c.UserId == 2 && filter(c)).OrderByDescending(c => c.ClosedTime).ToList();

    private static int Count(HistoryView view, string cls)
    {
        view.UpdateLayout();
        return view.GetVisualDescendants().OfType<Border>().Count(b => b.Classes.Contains(cls));
    }

    [AvaloniaFact]
    public async Task Page_shows_newest_closes_grouped_by_day_with_profit_and_win_rate()
    {
        var view = await OpenAsync();

        var all = Closes(_ => true);
        // Pages hold 20 closes. "1 / 2" therefore requires the seed to have between 21 and 40
        // closes for user 2.
        var page = all.Take(20).ToList();
        var pnl = page.Sum(c => c.Profit);
        Assert.Equal($"共 {all.Count} 条记录", Text(view, "TotalText"));
        Assert.Equal("1 / 2", Text(view, "PageText"));
        Assert.Equal($"本页收益 {(pnl >= 0 ? "+" : "")}{Format.Usdt(pnl, 2)}", Text(view, "HistoryPnlText"));
        // Unlike the analytics page, zero-profit closes count as wins here, and the divisor is the
        // fixed page size. For example, 13 of 20 gives "65.0%".
        Assert.Equal($"胜率 {page.Count(c => c.Profit >= 0) * 100d / 20:N1}%", Text(view, "HistoryWinRateText"));
        // The first ten characters of ClosedTime are the yyyy-MM-dd date. Each distinct date
        // becomes one history-day group.
        var days = page.Select(c => c.ClosedTime[..10]).Distinct().Count();
        Assert.Equal($"{days} 个交易日 · 本页 20 笔", Text(view, "HistorySummaryText"));
        Assert.Equal(days, Count(view, "history-day"));
        Assert.Equal(20, Count(view, "history-row"));
    }

    [AvaloniaFact]
    public async Task Reason_and_date_range_narrow_the_list_and_reset_clears_them()
    {
        var view = await OpenAsync();
        var reasonBox = Ui.Find<ComboBox>(view, "ReasonBox");

        // Changing the reason reloads without pressing query. Index 2 is the choice the test pairs
        // with Reason "stop".
        reasonBox.SelectedIndex = 2;
        var stops = Closes(c => c.Reason == "stop");
        await Ui.WaitUntil(() => Text(view, "TotalText") == $"共 {stops.Count} 条记录");
        Assert.Equal(stops.Count, Count(view, "history-row"));

        var from = DateTime.Today.AddDays(-10);
        var to = DateTime.Today.AddDays(-2);
        Ui.Find<CalendarDatePicker>(view, "FromDate").SelectedDate = from;
        Ui.Find<CalendarDatePicker>(view, "ToDate").SelectedDate = to;
        // The date pickers take effect only when the query button is pressed. The expected count
        // treats both ends of the range as inclusive.
        Ui.Click(ButtonOf(view, "查询"));
        var narrowed = stops.Count(c => DateTime.Parse(c.ClosedTime).Date >= from && DateTime.Parse(c.ClosedTime).Date <= to);
        await Ui.WaitUntil(() => Text(view, "TotalText") == $"共 {narrowed} 条记录");
        // This guards that the chosen range actually drops some stop closes, so the filter is
        // exercised.
        Assert.True(narrowed < stops.Count);

        // The symbol is typed but never queried. Reset must still clear it along with the reason
        // and dates, and reload the full list.
        Ui.Find<TextBox>(view, "SymbolBox").Text = "btc";
        Ui.Click(ButtonOf(view, "重置"));
        await Ui.WaitUntil(() => Text(view, "TotalText") == $"共 {Closes(_ => true).Count} 条记录");
        Assert.Equal("", Ui.Find<TextBox>(view, "SymbolBox").Text);
        Assert.Equal(0, reasonBox.SelectedIndex);
        Assert.Null(Ui.Find<CalendarDatePicker>(view, "FromDate").SelectedDate);
        Assert.Null(Ui.Find<CalendarDatePicker>(view, "ToDate").SelectedDate);
    }

    [AvaloniaFact]
    public async Task Next_and_previous_move_between_pages_and_stop_at_the_ends()
    {
        var view = await OpenAsync();
        // Closes left for page 2 after the first 20.
        var rest = Closes(_ => true).Count - 20;

        Ui.Click(ButtonOf(view, "下一页"));
        await Ui.WaitUntil(() => Text(view, "PageText") == "2 / 2");
        Assert.Equal($"{Closes(_ => true).Skip(20).Select(c => c.ClosedTime[..10]).Distinct().Count()} 个交易日 · 本页 {rest} 笔", Text(view, "HistorySummaryText"));
        // A second Next on the last page changes nothing, so the page text is checked at once.
        Ui.Click(ButtonOf(view, "下一页"));
        Assert.Equal("2 / 2", Text(view, "PageText"));

        Ui.Click(ButtonOf(view, "上一页"));
        await Ui.WaitUntil(() => Text(view, "PageText") == "1 / 2");
        Ui.Click(ButtonOf(view, "上一页"));
        Assert.Equal("1 / 2", Text(view, "PageText"));
        Assert.Equal(20, Count(view, "history-row"));
    }
}
