/*
 * Loads one page of closed-trade history from App.Api using the current filter controls, groups
 * the rows by day and fills the list, the summary texts and the pager. The button handlers only
 * change _page and then call LoadAsync. Each load recomputes _pages, which the next-page handler
 * uses as its upper bound. Failures are shown in ErrorPanel and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TalveRo.Helpers;

namespace SelneVo.Suki.Views;

public partial class HistoryView : UserControl
{
    /// <summary>
    /// Refreshing and searching both go back to page 1, so a changed filter never keeps a page
    /// number beyond the new result.
    /// </summary>
    private async void Refresh_Click(object? sender, RoutedEventArgs e) { _page = 1; await LoadAsync(); }
    private async void Search_Click(object? sender, RoutedEventArgs e) { _page = 1; await LoadAsync(); }
    /// <summary>
    /// Paging is clamped to the range 1 to _pages, and nothing is reloaded when a button would go
    /// past either end.
    /// </summary>
    private async void PrevPage_Click(object? sender, RoutedEventArgs e) { if (_page > 1) { _page--; await LoadAsync(); } }
    private async void NextPage_Click(object? sender, RoutedEventArgs e) { if (_page < _pages) { _page++; await LoadAsync(); } }

    private async Task LoadAsync()
    {
        // Any exception from the API call or the formatting shows its message in ErrorPanel.
        // Controls updated before the failure keep their new values.
        try
        {
            // The selected item's Tag is the reason sent to the API. It is null when nothing is
            // selected or the item has no Tag.
            var reason = (ReasonBox.SelectedItem as ComboBoxItem)?.Tag?.ToString();
            // Unselected dates and an empty symbol box are passed as null. Selected dates are sent
            // as yyyy-MM-dd.
            var data = await App.Api.GetHistoryAsync(_page, PageSize, SymbolBox.Text?.Trim(), reason, FromDate.SelectedDate?.ToString("yyyy-MM-dd"), ToDate.SelectedDate?.ToString("yyyy-MM-dd"));
            // The page count uses PageSize rows per page, so a total of 45 gives 3 pages. Math.Max
            // keeps at least one page when the total is 0.
            _pages = Math.Max(1, (int)Math.Ceiling(data.Total / (double)PageSize));

            // Each group holds its rows newest first, and the groups are sorted by that newest
            // row. A profit of exactly 0 counts as a win.
            var groups = data.List
                .GroupBy(item => DayKey(item.ClosedTime))
                .Select(group =>
                {
                    var rows = group.OrderByDescending(item => item.ClosedTime).ToList();
                    var pnl = rows.Sum(item => item.Profit);
                    var wins = rows.Count(item => item.Profit >= 0);
                    return new HistoryDayGroup
                    {
                        DateText = FormatDay(group.Key), SummaryText = $"{rows.Count} 笔 · {wins} 盈 / {rows.Count - wins} 亏",
                        ProfitText = (pnl >= 0 ? "+" : "") + Format.Usdt(pnl, 2), IsProfit = pnl >= 0, IsLoss = pnl < 0, Rows = rows
                    };
                })
                .OrderByDescending(group => group.Rows.First().ClosedTime)
                .ToList();
            HistoryGroups.ItemsSource = groups;

            // These figures cover only the rows on this page, not the whole Total.
            var pagePnl = data.List.Sum(item => item.Profit);
            var pageWins = data.List.Count(item => item.Profit >= 0);
            HistorySummaryText.Text = $"{groups.Count} 个交易日 · 本页 {data.List.Count} 笔";
            HistoryPnlText.Text = $"本页收益 {(pagePnl >= 0 ? "+" : "")}{Format.Usdt(pagePnl, 2)}";
            HistoryPnlText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(pagePnl >= 0 ? "#16834E" : "#C43C3C"));
            // For example, 3 wins in 4 rows gives 75.0%. An empty page shows the no-records text,
            // which also avoids dividing by zero.
            HistoryWinRateText.Text = data.List.Count == 0 ? "暂无记录" : $"胜率 {pageWins * 100d / data.List.Count:N1}%";
            var reasonName = (ReasonBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "全部平仓原因";
            HistoryFilterText.Text = $"{reasonName} · {FromDate.SelectedDate?.ToString("MM-dd") ?? "不限"} 至 {ToDate.SelectedDate?.ToString("MM-dd") ?? "不限"}";
            EmptyPanel.IsVisible = data.List.Count == 0;
            TotalText.Text = $"共 {data.Total} 条记录";
            PageText.Text = $"{_page} / {_pages}";
            ErrorPanel.IsVisible = false;
        }
        catch (Exception error) { ErrorText.Text = error.Message; ErrorPanel.IsVisible = true; }
    }
}
