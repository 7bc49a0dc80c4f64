using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using SelneVo.Suki.Models;
using SelneVo.Suki.Services;
using SukiUI.Toasts;

namespace SelneVo.Suki.Views
{
    public partial class HistoryView : UserControl
    {
        /// <summary>
        /// Sent as the page size on every request and echoed in the summary line, so both always
        /// agree.
        /// </summary>
        private const int PageSize = 20;
        private int _page = 1;
        private int _pages = 1;
        /// <summary>
        /// Set right after InitializeComponent. Until then the filter controls may not exist and
        /// LoadAsync must send null filters. Filter_Changed ignores events raised during
        /// initialization.
        /// </summary>
        private readonly bool _ready;

        public HistoryView()
        {
            InitializeComponent(true);
            _ready = true;
            // Loads again each time the view re-enters the visual tree, keeping the current page
            // and filters.
            AttachedToVisualTree += async (_, _) => await LoadAsync();
        }

        private async Task LoadAsync()
        {
            var from = _ready && FromDate.SelectedDate.HasValue ? FromDate.SelectedDate.Value.ToString("yyyy-MM-dd") : null;
            var to = _ready && ToDate.SelectedDate.HasValue ? ToDate.SelectedDate.Value.ToString("yyyy-MM-dd") : null;
            var resp = await ApiService.GetHistoryAsync(_page, PageSize, _ready ? SymbolBox.Text : null, _ready ? (ReasonBox.SelectedItem as ComboBoxItem)?.Tag?.ToString() : null, from, to);
            if (!resp.Ok || resp.Data == null)
            {
                ErrorPanel.IsVisible = true;
                ErrorText.Text = resp.Error ?? "加载失败";
                // On failure the old list is cleared and the empty panel is shown. The pager keeps
                // the last known page count, so it still shows the page that was requested.
                HistoryGroups.ItemsSource = null;
                EmptyPanel.IsVisible = true;
                TotalText.Text = "接口异常";
                PageText.Text = $"第 {_page} / {_pages} 页";
                return;
            }

            ErrorPanel.IsVisible = false;
            // A missing list is treated as empty, so the summary shows 0 items, and every
            // page-local figure covers only this page.
            var items = resp.Data.Data ?? [];
            HistorySummaryText.Text = $"已加载 {items.Count} 条 · 每页 {PageSize} 条";
            HistoryWinRateText.Text = $"胜率 {items.Percent(x => (x.Pnl ?? 0) > 0):P1}";
            HistoryPnlText.Text = $"盈亏合计 {items.Sum(x => x.Pnl ?? 0):F2}";
            HistoryFilterText.Text = $"按 {(string.IsNullOrWhiteSpace(SymbolBox.Text) ? "全部币种" : SymbolBox.Text)} · {(ReasonBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "全部原因"} 查看";
            // Trades are grouped on the day of EntryDate, falling back to CreatedAt. Values that
            // fail to parse all share the unknown-date group.
            HistoryGroups.ItemsSource = items
                .GroupBy(x => DayKey(x.EntryDate ?? x.CreatedAt), StringComparer.CurrentCulture)
                .Select(g =>
                {
                    var total = g.Sum(x => x.Pnl ?? 0);
                    return new HistoryDayViewModel(FormatDay(g.Key), $"{g.Count()} 笔 · 合计 {total:F2}", g);
                })
                .ToList();
            EmptyPanel.IsVisible = items.Count == 0;
            TotalText.Text = $"共 {resp.Data.Total} 条";
            // Zero pages from the server still gives one page. A page outside that range is pulled
            // back, e.g. page 5 of 3 becomes 3.
            _pages = Math.Max(1, resp.Data.Pages);
            _page = Math.Clamp(resp.Data.Page, 1, _pages);
            PageText.Text = $"第 {_page} / {_pages} 页";
        }

        private async void Filter_Click(object sender, RoutedEventArgs e)
        {
            _page = 1;
            await LoadAsync();
        }

        private async void Refresh_Click(object sender, RoutedEventArgs e) => await LoadAsync();

        private async void Filter_Changed(object? sender, SelectionChangedEventArgs e)
        {
            if (!_ready)
                return;

            _page = 1;
            await LoadAsync();
        }

        private async void Previous_Click(object sender, RoutedEventArgs e)
        {
            if (_page <= 1) return;
            _page--;
            await LoadAsync();
        }

        private async void Next_Click(object sender, RoutedEventArgs e)
        {
            if (_page >= _pages) return;
            _page++;
            await LoadAsync();
        }

        private async void Reset_Click(object sender, RoutedEventArgs e)
        {
            SymbolBox.Text = "";
            ReasonBox.SelectedIndex = 0;
            FromDate.SelectedDate = null;
            ToDate.SelectedDate = null;
            _page = 1;
            await LoadAsync();
        }

        private static string DayKey(string? value)
            => DateTime.TryParse(value, out var t) ? t.ToString("yyyy-MM-dd") : "未知日期";

        private static string FormatDay(string value)
        {
            // Keys that don't parse, such as the unknown-date key, are shown as they are.
            if (!DateTime.TryParse(value, out var t)) return value;
            return t.Date == DateTime.Today ? $"今天 · {t:MM月dd日}" : t.Date == DateTime.Today.AddDays(-1) ? $"昨天 · {t:MM月dd日}" : t.ToString("yyyy年MM月dd日");
        }
    }
}
