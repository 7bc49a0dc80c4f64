/*
 * Shows an admin's filtered, paged list of trades fetched through App.AdminApi, with page totals,
 * and exports the same filtered set to a CSV file. The filter controls feed both LoadAsync and
 * Export_Click. _page and _pages are shared between the navigation handlers and LoadAsync, which
 * recomputes _pages from the server total on each successful load.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelneVo.Suki.Views;

public partial class AdminTradesView : UserControl
{
    /// <summary>
    /// Page size is sent to the API and also used to derive the page count.
    /// </summary>
    private const int PageSize = 50;
    private int _page = 1;
    private int _pages = 1;

    public AdminTradesView()
    {
        InitializeComponent();
        // Each attach to the visual tree refetches, using the current filters and page.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // Combo filters pass the selected item's Tag rather than its shown text, and null when
            // nothing is selected.
            var data = await App.AdminApi.GetTradesAsync(
                _page, PageSize,
                UserIdBox.Text?.Trim(), SymbolBox.Text?.Trim(),
                (SideBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(),
                (ReasonBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(),
                DateFromBox.Text?.Trim(), DateToBox.Text?.Trim());
            // Example: a Total of 120 gives ceil(2.4) = 3 pages, while a Total of 0 still gives 1,
            // so "1 / 1" is shown.
            _pages = Math.Max(1, (int)Math.Ceiling(data.Total / (double)PageSize));
            TradeItems.ItemsSource = data.List;
            EmptyPanel.IsVisible = data.List.Count == 0;
            TotalText.Text = $"共 {data.Total} 条交易流水";
            PageText.Text = $"{_page} / {_pages}";
            TradeCountText.Text = data.List.Count.ToString();
            TradeCountNoteText.Text = $"第 {_page} 页 · 全部 {data.Total} 条";
            BuySellText.Text = $"{data.List.Count(item => item.IsBuy)} 买 / {data.List.Count(item => item.IsSell)} 卖";
            // Trades with no profit count as zero, and the sum covers only the current page.
            var pageProfit = data.List.Sum(item => item.Profit ?? 0);
            // The plus sign is added only for strictly positive values, so zero shows unsigned.
            TradeProfitText.Text = $"{(pageProfit > 0 ? "+" : "")}{TalveRo.Helpers.Format.Usdt(pageProfit)}";
            // Zero takes the positive brush, and losses get a fixed color brush.
            TradeProfitText.Foreground = pageProfit >= 0 ? SelneVo.Suki.Services.ThemeManager.GetBrush("GARROREX.AdminPositiveText") : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F87171"));
            TradeProfitNoteText.Text = $"{data.List.Count(item => item.HasProfit)} 笔含盈亏数据";
            var sideText = (SideBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "全部方向";
            var reasonText = (ReasonBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "全部原因";
            TradeFilterText.Text = $"{(!string.IsNullOrWhiteSpace(SymbolBox.Text) ? SymbolBox.Text.Trim() : "全部资产")} · {sideText} · {reasonText}";
            TradeUpdatedText.Text = $"更新于 {DateTime.Now:HH:mm}";
            // The error is hidden only on success; on failure the previous list and texts stay.
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    /// <summary>
    /// Goes back to page 1 because new filters may yield fewer pages.
    /// </summary>
    private async void Search_Click(object sender, RoutedEventArgs e) { _page = 1; await LoadAsync(); }

    private async void Reset_Click(object sender, RoutedEventArgs e)
    {
        UserIdBox.Text = SymbolBox.Text = DateFromBox.Text = DateToBox.Text = "";
        SideBox.SelectedIndex = ReasonBox.SelectedIndex = 0;
        _page = 1;
        await LoadAsync();
    }

    private async void Previous_Click(object sender, RoutedEventArgs e) { if (_page > 1) { _page--; await LoadAsync(); } }

    /// <summary>
    /// The bound is the _pages value from the last successful load.
    /// </summary>
    private async void Next_Click(object sender, RoutedEventArgs e) { if (_page < _pages) { _page++; await LoadAsync(); } }

    private async void Export_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The export is not paged and uses the same filters as the list.
            var data = await App.AdminApi.ExportTradesAsync(
                UserIdBox.Text?.Trim(), SymbolBox.Text?.Trim(),
                (SideBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(),
                (ReasonBox.SelectedItem as ComboBoxItem)?.Tag?.ToString(),
                DateFromBox.Text?.Trim(), DateToBox.Text?.Trim());
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloads);
            // The name has one-second resolution, so two exports within the same second write to
            // the same path.
            var path = Path.Combine(downloads, $"交易流水_{DateTime.Now:yyyyMMdd_HHmmss}.csv");
            await File.WriteAllBytesAsync(path, data);
            // The next load overwrites this message.
            TotalText.Text = $"已导出：{path}";
        }
        catch (Exception ex) { ErrorText.Text = ex.Message; ErrorPanel.IsVisible = true; }
    }
}
