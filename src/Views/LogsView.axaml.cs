/*
 * Shows the account's operation log 20 entries per page, with the retention period, the total and
 * the page position. Attaching, Refresh, Previous and Next all end in LoadAsync, which also
 * recomputes _pages from the returned total. Previous and Next move only within 1.._pages and do
 * nothing at either end.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

public partial class LogsView : UserControl
{
    private const int PageSize = 20;
    private int _page = 1;
    private int _pages = 1;

    public LogsView()
    {
        InitializeComponent();
        // Runs on every attach, so returning to this page reloads it.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            LogsData data = await App.Api.GetLogsAsync(_page, PageSize);
            // Zero records still gives one page, so the pager reads 1 / 1; 45 records gives 3.
            _pages = Math.Max(1, (int)Math.Ceiling(data.Total / (double)PageSize));
            LogItems.ItemsSource = data.List;
            EmptyText.IsVisible = data.List.Count == 0;
            SummaryText.Text = $"保留最近 {data.RetentionDays} 天的操作记录";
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

    private async void Refresh_Click(object? sender, RoutedEventArgs e) => await LoadAsync();
    private async void Previous_Click(object? sender, RoutedEventArgs e) { if (_page > 1) { _page--; await LoadAsync(); } }
    private async void Next_Click(object? sender, RoutedEventArgs e) { if (_page < _pages) { _page++; await LoadAsync(); } }
}
