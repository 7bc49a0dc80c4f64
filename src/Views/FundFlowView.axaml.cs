/*
 * Pages through fund-flow records from App.Api, 20 per page, filtered by the currency text and by
 * the category, direction and day-range combo boxes. LoadAsync is the only fetch path: it
 * recomputes the page count from the returned total and refreshes the list, totals and pager.
 * Query goes back to page one. Previous and Next move only within 1.._pages, as set by the last
 * successful load.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

public partial class FundFlowView : UserControl
{
    private const int PageSize = 20;
    private int _page = 1;
    private int _pages = 1;

    public FundFlowView()
    {
        InitializeComponent();
        // Runs on every attach, so returning to this page reloads it.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    /// <summary>
    /// Each filter value comes from the selected ComboBoxItem's Tag; no selection or no tag gives
    /// null.
    /// </summary>
    private static string? Selected(ComboBox box) => (box.SelectedItem as ComboBoxItem)?.Tag?.ToString();

    private static string Totals(FundFlowTotal total)
        => $"转入 {Format.Number(total.InAmount, 8)} · 转出 {Format.Number(total.OutAmount, 8)} · 净额 {Format.Number(total.NetAmount, 8)} · {total.Count} 笔";

    private async Task LoadAsync()
    {
        try
        {
            // When no day range is selected, the request asks for 30 days.
            FundFlowData data = await App.Api.GetFundFlowAsync(_page, PageSize, CurrencyBox.Text?.Trim(), Selected(CategoryBox), Selected(DirectionBox), int.Parse(Selected(DaysBox) ?? "30"));
            // Never below one page, even with no records; 41 records at 20 per page gives
            // ceil(2.05) = 3 pages.
            _pages = Math.Max(1, (int)Math.Ceiling(data.Total / (double)PageSize));
            FlowItems.ItemsSource = data.Items;
            EmptyText.IsVisible = data.Items.Count == 0;
            SummaryText.Text = $"{data.AccountLabel} · 近 {data.Days} 天 · 共 {data.Total} 条";
            // The prefix appears only when the data is not available, and the suffix only when it
            // is read-only.
            NoticeText.Text = (data.Available ? "" : "暂不可用：") + data.Notice + (data.ReadOnly ? "（只读）" : "");
            TotalsText.Text = data.Summary == null ? "—" : "合计 " + Totals(data.Summary);
            CurrencyTotalsText.Text = string.Join("\n", data.CurrencyTotals.Select(pair => $"{pair.Key}：{Totals(pair.Value)}"));
            TotalText.Text = $"共 {data.Total} 条记录";
            PageText.Text = $"{_page} / {_pages}";
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private async void Query_Click(object? sender, RoutedEventArgs e) { _page = 1; await LoadAsync(); }
    private async void Refresh_Click(object? sender, RoutedEventArgs e) => await LoadAsync();
    private async void Previous_Click(object? sender, RoutedEventArgs e) { if (_page > 1) { _page--; await LoadAsync(); } }
    private async void Next_Click(object? sender, RoutedEventArgs e) { if (_page < _pages) { _page++; await LoadAsync(); } }
}
