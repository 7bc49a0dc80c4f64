/*
 * Covers the fund flow, log, candidate and guide pages after a trader login. Fund flows are
 * checked with and without the outflow filter, including the totals lines. Logs are checked for
 * their first entry and for paging over 23 entries. Candidates are checked for the main account
 * and again after switching to sub-account 3. OpenAsync returns both window and shell, since some
 * tests look up controls and others reload or search the shell. Items yields an empty list until
 * the ItemsSource is a List of the asked type, so Count polls can run before loading ends.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using SelneVo.Suki.Views;
using TalveRo.Models;

namespace SelneVo.Suki.Tests;

public class RecordsTests
{
    private static async Task<(MainWindow Window, ShellView Shell)> OpenAsync(string tag)
    {
        var window = await Ui.LoginAsync("trader", "trader123");
        var shell = (ShellView)window.Content!;
        shell.NavigateTo(tag);
        return (window, shell);
    }

    private static List<T> Items<T>(MainWindow window, string name)
        => Ui.Find<ItemsControl>(window, name).ItemsSource as List<T> ?? new();

    [AvaloniaFact]
    public async Task Fund_flow_page_shows_the_account_flows_of_the_last_30_days()
    {
        var (window, _) = await OpenAsync("fundflow");
        await Ui.WaitUntil(() => Items<FundFlowItem>(window, "FlowItems").Count > 0);

        var items = Items<FundFlowItem>(window, "FlowItems");
        Assert.Equal(8, items.Count);
        // Amounts carry eight decimals and a sign. The first, newest-listed item is an outflow.
        Assert.Equal("-500.00000000 USDT", items[0].AmountText);
        Assert.Equal("链上提现", items[0].TypeLabel);
        Assert.Equal("张三 · 近 30 天 · 共 8 条", Ui.Find<TextBlock>(window, "SummaryText").Text);
        Assert.Equal("资金流水来自交易所账单，仅供查看（只读）", Ui.Find<TextBlock>(window, "NoticeText").Text);
    }

    [AvaloniaFact]
    public async Task Fund_flow_direction_filter_narrows_the_items_and_the_totals()
    {
        var (window, _) = await OpenAsync("fundflow");
        await Ui.WaitUntil(() => Items<FundFlowItem>(window, "FlowItems").Count == 8);

        // Index 2 of the direction box selects outflows. The filter applies only once the query
        // button is pressed.
        Ui.Find<ComboBox>(window, "DirectionBox").SelectedIndex = 2;
        Ui.Click(Ui.Find<Button>(window, "QueryButton"));
        await Ui.WaitUntil(() => Items<FundFlowItem>(window, "FlowItems").Count == 4);

        Assert.All(Items<FundFlowItem>(window, "FlowItems"), item => Assert.True(item.IsOutflow));
        // With only outflows left, inflow is zero and net is inflow minus outflow: 0 − 3,701.84 =
        // −3,701.84 over 4 items. The per-currency line repeats this because all four are USDT.
        Assert.Equal("合计 转入 0.00000000 · 转出 3,701.84000000 · 净额 -3,701.84000000 · 4 笔", Ui.Find<TextBlock>(window, "TotalsText").Text);
        Assert.Equal("USDT：转入 0.00000000 · 转出 3,701.84000000 · 净额 -3,701.84000000 · 4 笔", Ui.Find<TextBlock>(window, "CurrencyTotalsText").Text);
    }

    [AvaloniaFact]
    public async Task Logs_page_shows_the_log_kept_within_the_retention_days()
    {
        var (window, _) = await OpenAsync("logs");
        await Ui.WaitUntil(() => Items<UserLog>(window, "LogItems").Count > 0);

        var first = Items<UserLog>(window, "LogItems")[0];
        Assert.Equal(("信息", "手动扫描", "张三"), (first.DisplayLevel, first.ActionText, first.AccountDisplay));
        Assert.Equal("保留最近 30 天的操作记录", Ui.Find<TextBlock>(window, "SummaryText").Text);
        // 23 entries with a page size of 20 give two pages.
        Assert.Equal("共 23 条记录", Ui.Find<TextBlock>(window, "TotalText").Text);
    }

    [AvaloniaFact]
    public async Task Log_paging_moves_to_the_last_page_and_stops_there()
    {
        var (window, _) = await OpenAsync("logs");
        await Ui.WaitUntil(() => Items<UserLog>(window, "LogItems").Count == 20);
        Assert.Equal("1 / 2", Ui.Find<TextBlock>(window, "PageText").Text);

        Ui.Click(Ui.Find<Button>(window, "NextButton"));
        // The second page holds the remaining 23 − 20 = 3 entries.
        await Ui.WaitUntil(() => Items<UserLog>(window, "LogItems").Count == 3);
        Ui.Click(Ui.Find<Button>(window, "NextButton"));
        // A fixed delay is used instead of WaitUntil because the expected outcome is that nothing
        // changes on the last page.
        await Task.Delay(200);

        Assert.Equal("2 / 2", Ui.Find<TextBlock>(window, "PageText").Text);
        // The last entry on the final page has Id 23.
        Assert.Equal(23, Items<UserLog>(window, "LogItems")[^1].Id);
    }

    [AvaloniaFact]
    public async Task Candidates_page_shows_the_candidates_of_the_chosen_account()
    {
        var (window, shell) = await OpenAsync("candidates");
        await Ui.WaitUntil(() => Items<PendingCandidate>(window, "CandidateItems").Count > 0);
        // The main account's candidates appear in this order, with the first showing its drop as a
        // signed percentage.
        Assert.Equal(new[] { "ARB", "AVAX", "LINK" }, Items<PendingCandidate>(window, "CandidateItems").Select(c => c.DisplaySymbol));
        Assert.Equal("-22.04%", Items<PendingCandidate>(window, "CandidateItems")[0].DropText);

        // Setting the sub-account and calling ReloadPages makes the page fetch again for account
        // 3, which has a single candidate.
        App.Api.Session.SubUserId = 3;
        shell.ReloadPages();
        await Ui.WaitUntil(() => Items<PendingCandidate>(window, "CandidateItems").Count == 1);
        Assert.Equal("OP", Items<PendingCandidate>(window, "CandidateItems")[0].DisplaySymbol);
    }

    [AvaloniaFact]
    public async Task Guide_page_names_the_sidebar_pages()
    {
        var (window, shell) = await OpenAsync("guide");

        // Gathers the text of every TextBlock under the shell.
        var texts = Avalonia.LogicalTree.LogicalExtensions.GetLogicalDescendants(shell).OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("资金流水", texts);
        Assert.Contains("候选机会", texts);
        Assert.Contains("操作日志", texts);
    }
}
