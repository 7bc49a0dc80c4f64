/*
 * Shows one month of trade counts and profit as a grid of day buttons, and lists the trades of the
 * selected day. LoadAsync fetches the month held in _month from App.Api, fills the header and
 * summary, then calls ShowDays, which rebuilds the whole grid from _data. Clicking a day only
 * changes _day and redraws from the cached data. The month arrows shift _month, clear the
 * selection and fetch again. A failed fetch shows its message in the error panel and leaves the
 * previous grid in place.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

/// <summary>A month of the account's buys and sells, day by day, and the trades of a chosen day.</summary>
public partial class CalendarView : UserControl
{
    /// <summary>
    /// Always the first of a month, so AddMonths never has to clamp a day such as the 31st, and
    /// Year and Month are what the fetch needs.
    /// </summary>
    private DateTime _month = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    /// <summary>
    /// Selected day of the month; 0 means nothing is selected, which ShowDays treats as out of
    /// range.
    /// </summary>
    private int _day = DateTime.Today.Day;
    /// <summary>
    /// Replaced as a whole on each successful load; Day_Click redraws from it without another
    /// request.
    /// </summary>
    private TradingCalendarData _data = new();

    public CalendarView()
    {
        InitializeComponent();
        // Runs on every attach, so returning to this page reloads it.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    /// <summary>
    /// Adds a plus sign only for zero and positive values, so negatives keep the minus from
    /// formatting; 12.5 becomes "+" followed by the formatted 12.5.
    /// </summary>
    private static string Signed(double value) => (value >= 0 ? "+" : "") + Format.Usdt(value, 2);

    private async Task LoadAsync()
    {
        try
        {
            _data = await App.Api.GetTradeCalendarAsync(_month.Year, _month.Month);
            var summary = _data.Summary;
            MonthText.Text = $"{_data.Year} 年 {_data.Month} 月";
            SummaryText.Text = $"本月买入 {summary.TotalBuy} 笔 · 卖出 {summary.TotalSell} 笔 · 盈亏 {Signed(summary.TotalProfit)} · 累计盈亏 {Signed(summary.AllTimeProfit)}";
            ShowDays();
            // Hidden only after a full successful fill, so an old error clears on the next good
            // load.
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    /// <summary>Lays out the month grid (empty cells before the first weekday) and the chosen day's trades.</summary>
    private void ShowDays()
    {
        DayGrid.Children.Clear();
        // Blank cells push day 1 under its weekday; with FirstWeekday 3, three empty Borders come
        // first and day 1 lands in the fourth cell.
        for (var i = 0; i < _data.FirstWeekday; i++)
        {
            DayGrid.Children.Add(new Border());
        }
        for (var day = 1; day <= _data.DaysInMonth; day++)
        {
            var cell = new StackPanel { Spacing = 2 };
            cell.Children.Add(new TextBlock { Text = day.ToString(), FontWeight = FontWeight.SemiBold });
            // Days is keyed by the day number as text, so day 7 is looked up as "7"; days with no
            // entry show only their number.
            if (_data.Days.TryGetValue(day.ToString(), out var entry))
            {
                cell.Children.Add(new TextBlock { Text = $"买 {entry.Buy} · 卖 {entry.Sell}", FontSize = 12 });
                // The profit line appears only when the day has at least one sell.
                if (entry.Sell > 0)
                {
                    cell.Children.Add(new TextBlock { Text = (entry.Profit >= 0 ? "+" : "") + Format.Number(entry.Profit, 2), FontSize = 12, Classes = { entry.Profit >= 0 ? "value-profit" : "value-loss" } });
                }
            }
            var button = new Button
            {
                Content = cell, Tag = day, Classes = { "Flat", "Rounded" }, MinHeight = 74, Margin = new(3),
                HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Top,
            };
            // The Tag carries the day number that Day_Click reads back; the primary class marks
            // the selected day.
            button.Classes.Set("primary", day == _day);
            button.Click += Day_Click;
            DayGrid.Children.Add(button);
        }
        // Null when the selected day has no entry, including _day 0 after a month change.
        var chosen = _data.Days.GetValueOrDefault(_day.ToString());
        // A day outside 1..DaysInMonth, such as 0, shows a prompt to pick a day instead of a date
        // title.
        DayTitle.Text = _day < 1 || _day > _data.DaysInMonth ? "选择一天查看当日交易"
            : $"{_data.Month} 月 {_day} 日 · " + (chosen == null ? "无交易" : $"买入 {chosen.Buy} 笔 · 卖出 {chosen.Sell} 笔 · 盈亏 {Signed(chosen.Profit)}");
        // An empty list rather than null clears trades left over from the previously selected day.
        DayTrades.ItemsSource = chosen?.Trades ?? new List<CalendarTrade>();
    }

    private void Day_Click(object? sender, RoutedEventArgs e)
    {
        // Depends on ShowDays having stored the day as a boxed int in Tag.
        _day = (int)((Button)sender!).Tag!;
        ShowDays();
    }

    /// <summary>
    /// Resets _day to 0 so the new month opens with no day selected, rather than carrying over a
    /// day that may not exist in it.
    /// </summary>
    private async void Previous_Click(object? sender, RoutedEventArgs e) { _month = _month.AddMonths(-1); _day = 0; await LoadAsync(); }
    private async void Next_Click(object? sender, RoutedEventArgs e) { _month = _month.AddMonths(1); _day = 0; await LoadAsync(); }
}
