/*
 * Loads the account's full close history page by page, turns each close into an analytics trade
 * and derives period totals, a 30-day daily series and trade-quality figures from it. These
 * figures are then written into the page's named text blocks. The daily series is kept in a field
 * because the bar chart is redrawn from it both after each load and whenever the canvas resizes.
 * Rows of the recent-closes list are built in code, using reflection bindings whose colours come
 * from converters and style classes registered during the view's setup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using SelneVo.Suki.Models;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

public partial class AnalyticsView : UserControl
{
    /// <summary>
    /// Last 30-day series, oldest day first. It starts empty, so a resize before the first load
    /// only shows the chart's empty text, because All on an empty array is true.
    /// </summary>
    private AnalyticsDailyProfit[] _daily = [];

    /// <summary>
    /// Reads every close of the account (the summary covers all time), builds the summary and the
    /// trade quality from them and fills the page; a failure shows in the error banner.
    /// </summary>
    private async Task RefreshAsync()
    {
        try
        {
            // Pages of 100 are appended until a page comes back empty or the running count reaches
            // the reported total; the empty-page check also ends the loop if the total is never
            // reached.
            var closes = new List<ClosedPosition>();
            for (var page = 1; ; page++)
            {
                var data = await App.Api.GetHistoryAsync(page, 100);
                closes.AddRange(data.List);
                if (data.List.Count == 0 || closes.Count >= data.Total) break;
            }
            // The win-rate card and counts use every close, while profit factor, average trade and
            // best/worst trade use only the newest-100 set built below.
            var trades = closes.Select(ToTrade).ToArray();
            var summary = BuildSummaryFromTrades(trades);
            var quality = BuildTradeQualityFromTrades(trades);
            // Details come from the newest 100 closes, as the quality card's caption says.
            var recent = BuildTradeQualityFromTrades(trades.OrderByDescending(t => t.ClosedAt).Take(100).ToArray());
            _daily = summary.DailyProfit30d;

            AnalyticsUpdatedText.Text = $"更新于 {DateTime.Now:HH:mm:ss}";
            Profit7Text.Text = Signed(summary.Profit7dUsdt);
            Tone(Profit7Text, summary.Profit7dUsdt);
            Count7Text.Text = $"{summary.WinningTrades7d + summary.LosingTrades7d} 次平仓";
            Profit30Text.Text = Signed(summary.Profit30dUsdt);
            Tone(Profit30Text, summary.Profit30dUsdt);
            Count30Text.Text = $"{summary.WinningTrades30d + summary.LosingTrades30d} 次平仓";
            ProfitAllText.Text = Signed(summary.ProfitAllUsdt);
            CountAllText.Text = $"{summary.WinningTradesAll + summary.LosingTradesAll} 次平仓";
            // Break-even closes stay in the win rate's denominator but appear in neither count: 3
            // wins, 1 loss and 1 break-even give 60.0% with 盈利 3 次 · 亏损 1 次.
            WinRateSummaryText.Text = WinRateText.Text = quality.WinRatePct is { } rate ? $"{rate:N1}%" : "—";
            WinRateNoteText.Text = $"盈利 {quality.WinCount} 次 · 亏损 {quality.LossCount} 次";
            WinCountText.Text = $"盈利 {quality.WinCount} 次";
            LossCountText.Text = $"亏损 {quality.LossCount} 次";
            WinRateBar.Value = (double)(quality.WinRatePct ?? 0);
            ProfitFactorText.Text = recent.ProfitFactor?.ToString("N2") ?? "—";
            AverageTradeText.Text = recent.AverageTradeUsdt is { } average ? Signed(average) : "—";
            // BestTrade is non-null whenever BestTradeUsdt is, since both come from the same
            // non-empty set of wins; this is why the null-forgiving access holds.
            BestTradeText.Text = recent.BestTradeUsdt is { } best ? $"{Format.Symbol(recent.BestTrade!.Symbol)} {Signed(best)}" : "—";
            WorstTradeText.Text = recent.WorstTradeUsdt is { } worst ? $"{Format.Symbol(recent.WorstTrade!.Symbol)} {Signed(worst)}" : "—";

            // Only days with at least one close feed best/worst day, the day counts and the
            // streak; days without trades are skipped rather than treated as zero.
            var tradeDays = _daily.Where(d => d.TradeCount > 0).ToArray();
            BestDayText.Text = tradeDays.Length == 0 ? "—" : DayText(tradeDays.MaxBy(d => d.ProfitUsdt)!);
            WorstDayText.Text = tradeDays.Length == 0 ? "—" : DayText(tradeDays.MinBy(d => d.ProfitUsdt)!);
            PositiveDaysText.Text = $"{tradeDays.Count(d => d.ProfitUsdt > 0)} 天";
            NegativeDaysText.Text = $"{tradeDays.Count(d => d.ProfitUsdt < 0)} 天";
            var last = tradeDays.LastOrDefault();
            // Walks back from the latest trading day while the sign matches. For example, daily
            // profits +5, −2, +3, +1 give a streak of 2, shown as 盈利 2 天. A day netting exactly
            // zero has sign 0 and is labelled 盈利.
            var streak = last == null ? 0 : tradeDays.Reverse().TakeWhile(d => Math.Sign(d.ProfitUsdt) == Math.Sign(last.ProfitUsdt)).Count();
            StreakText.Text = last == null ? "—" : $"{(last.ProfitUsdt >= 0 ? "盈利" : "亏损")} {streak} 天";
            // Divides by all 30 calendar days, not by the days with trades, so 60 USDT over the
            // window shows +2 per day.
            AverageDayText.Text = Signed(summary.Profit30dUsdt / 30);
            ChartSummaryText.Text = $"净收益 {Signed(summary.Profit30dUsdt)}";
            Tone(ChartSummaryText, summary.Profit30dUsdt);

            // Ordered by ClosedTime as stored, not by the parsed ClosedAt used for the figures
            // above.
            RecentItems.ItemsSource = closes.OrderByDescending(c => c.ClosedTime).Take(6).ToList();
            RecentEmptyText.IsVisible = closes.Count == 0;
            ErrorPanel.IsVisible = false;
            // Redraws the bars from the new series now; otherwise the chart only redraws when the
            // canvas changes size.
            BarCanvas_SizeChanged(null, null);
        }
        catch (Exception error)
        {
            // A failure anywhere in loading or filling leaves the earlier figures on screen and
            // adds the message below them.
            ErrorText.Text = error.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    /// <summary>The 30 daily net-profit bars (up from a zero line, or down for a loss), each with its tooltip.</summary>
    private void BarCanvas_SizeChanged(object? sender, SizeChangedEventArgs? e)
    {
        BarCanvas.Children.Clear();
        ChartEmptyText.IsVisible = _daily.All(d => d.TradeCount == 0);
        var (width, height) = (BarCanvas.Bounds.Width, BarCanvas.Bounds.Height);
        if (ChartEmptyText.IsVisible || width <= 0 || height <= 0) return;

        // The largest magnitude scales every bar, floored at 0.01 so a window whose traded days
        // all net zero does not divide by zero.
        var max = Math.Max(_daily.Max(d => Math.Abs(d.ProfitUsdt)), 0.01m);
        // If any day lost money, the zero line sits at mid-height so bars can go both ways;
        // otherwise it sits at the bottom and gains use the full height.
        var baseline = _daily.Any(d => d.ProfitUsdt < 0) ? height / 2 : height;
        var slot = width / _daily.Length;
        var zeroLine = new Border { Width = width, Height = 1, Background = new ImmutableSolidColorBrush(0x40FFFFFF) };
        Canvas.SetTop(zeroLine, baseline);
        BarCanvas.Children.Add(zeroLine);
        for (var i = 0; i < _daily.Length; i++)
        {
            var day = _daily[i];
            // Height is the day's share of the largest magnitude times 90% of the space on its
            // side, at least 2 px if the day traded. With a canvas height of 300 and a loss
            // present, the baseline is 150, so a +50 day against a max of 100 gives 0.5 × 150 ×
            // 0.9 = 67.5 px.
            var bar = new Border
            {
                Width = slot * 0.6,
                Height = day.TradeCount == 0 ? 0 : Math.Max(2, (double)(Math.Abs(day.ProfitUsdt) / max) * baseline * 0.9),
                CornerRadius = new CornerRadius(3),
                Background = new ImmutableSolidColorBrush(day.ProfitUsdt < 0 ? 0xFFF87171 : 0xFF22C55E),
            };
            // Each bar takes 60% of its slot and is inset 20% so it sits centred: a 600 px canvas
            // gives 20 px slots, 12 px bars starting 4 px in.
            Canvas.SetLeft(bar, i * slot + slot * 0.2);
            // Gains end at the zero line; losses start at it and hang below.
            Canvas.SetTop(bar, day.ProfitUsdt < 0 ? baseline : baseline - bar.Height);
            ToolTip.SetTip(bar, $"{day.Day}\n净收益 {Signed(day.ProfitUsdt)} · {day.TradeCount} 笔");
            BarCanvas.Children.Add(bar);
        }
    }

    /// <summary>
    /// A ClosedTime that does not parse leaves ClosedAt null, and the builders later replace it
    /// with the open time or the current time.
    /// </summary>
    private static AnalyticsTrade ToTrade(ClosedPosition close) => new()
    {
        Id = close.Id?.ToString(),
        Symbol = close.Symbol,
        SettlementStrategy = close.Reason,
        SettlementStrategyLabel = close.ReasonText,
        ClosedAt = DateTimeOffset.TryParse(close.ClosedTime, out var closedAt) ? closedAt : null,
        NetRealizedPnl = (decimal)close.Profit,
    };

    private static string Signed(decimal value) => (value >= 0 ? "+" : "") + Format.Usdt((double)value);

    /// <summary>The day first, then its profit without the unit, so the whole text fits in its tile.</summary>
    private static string DayText(AnalyticsDailyProfit day) => $"{day.Day[5..]} {(day.ProfitUsdt >= 0 ? "+" : "")}{Format.Number((double)day.ProfitUsdt)}";

    private static void Tone(TextBlock text, decimal value)
        => text.Foreground = new ImmutableSolidColorBrush(value < 0 ? 0xFFFCA5A5 : 0xFF4ADE80);

    /// <summary>
    /// Builds one row of the recent-closes list. Every value is a reflection binding by property
    /// name against the row's data context, so a renamed property on the bound item shows up only
    /// at run time, not at compile time.
    /// </summary>
    private Control BuildClosedTradeRow()
    {
        // Looked up per row from the resources added during setup; if a key is missing, as yields
        // null and the binding runs without a converter.
        var assetBackground = this.FindResource("AssetBackground") as IValueConverter;
        var assetForeground = this.FindResource("AssetForeground") as IValueConverter;

        var row = new Border();
        row.Classes.Add("analytics-row");

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.3*,1.25*,0.8*,Auto"),
            ColumnSpacing = 12
        };
        row.Child = grid;

        // Asset column: coloured badge plus symbol and account
        var assetPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10
        };
        grid.Children.Add(assetPanel);

        var badge = new Border
        {
            Width = 38,
            Height = 38,
            CornerRadius = new CornerRadius(12)
        };
        badge.Bind(Border.BackgroundProperty, new ReflectionBinding("Symbol") { Converter = assetBackground });
        assetPanel.Children.Add(badge);

        var badgeText = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        badgeText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplaySymbol"));
        badgeText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("Symbol") { Converter = assetForeground });
        badge.Child = badgeText;

        var namePanel = new StackPanel
        {
            Spacing = 2,
            VerticalAlignment = VerticalAlignment.Center
        };
        assetPanel.Children.Add(namePanel);

        var symbolText = new TextBlock
        {
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        };
        symbolText.Bind(TextBlock.TextProperty, new ReflectionBinding("Symbol"));
        namePanel.Children.Add(symbolText);

        var accountText = new TextBlock
        {
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        accountText.Bind(TextBlock.TextProperty, new ReflectionBinding("AccountDisplay"));
        accountText.Bind(TextBlock.ForegroundProperty, accountText.GetResourceObservable("GARROREX.TextMuted"));
        namePanel.Children.Add(accountText);

        // Close reason column
        var reasonPanel = new StackPanel
        {
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(reasonPanel, 1);
        grid.Children.Add(reasonPanel);

        var reasonTag = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Left
        };
        reasonTag.Classes.Add("reason-tag");
        // Each flag toggles its own style class, and the reason-tag styles registered for these
        // classes pick the colours; with no flag set the neutral tag style applies.
        reasonTag.BindClass("fixed", new ReflectionBinding("IsFixedReason"), null);
        reasonTag.BindClass("trailing", new ReflectionBinding("IsTrailingReason"), null);
        reasonTag.BindClass("manual", new ReflectionBinding("IsManualReason"), null);
        reasonTag.BindClass("stop", new ReflectionBinding("IsStopReason"), null);
        reasonPanel.Children.Add(reasonTag);

        var reasonText = new TextBlock();
        reasonText.Bind(TextBlock.TextProperty, new ReflectionBinding("ReasonText"));
        reasonTag.Child = reasonText;

        var closedTimeText = new TextBlock
        {
            FontSize = 11
        };
        closedTimeText.Bind(TextBlock.TextProperty, new ReflectionBinding("ClosedTimeText"));
        closedTimeText.Bind(TextBlock.ForegroundProperty, closedTimeText.GetResourceObservable("GARROREX.TextMuted"));
        reasonPanel.Children.Add(closedTimeText);

        // Result percentage column
        var profitPctText = new TextBlock
        {
            TextAlignment = TextAlignment.Right,
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(profitPctText, 2);
        profitPctText.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfitPctText"));
        profitPctText.BindClass("value-profit", new ReflectionBinding("IsProfit"), null);
        profitPctText.BindClass("value-loss", new ReflectionBinding("IsLoss"), null);
        grid.Children.Add(profitPctText);

        // Profit chip column
        var profitChip = new Border
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(profitChip, 3);
        profitChip.Classes.Add("profit-chip");
        // The loss class switches the chip to the loss background and text brushes; without it the
        // chip keeps its positive defaults.
        profitChip.BindClass("loss", new ReflectionBinding("IsLoss"), null);
        grid.Children.Add(profitChip);

        var profitText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold
        };
        profitText.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfitText"));
        profitChip.Child = profitText;

        return row;
    }
}
