/*
 * Shows the real-time scanner's signals, flags the coins the account holds, and draws a
 * candlestick chart of the selected signal. LoadAsync fetches signals and holdings, keeps the
 * user's selection across reloads by matching symbols, and writes the summary. Selecting a signal
 * fetches its candles into _candles, which DrawChart renders on the canvas. A canvas resize
 * redraws from the same candles without fetching. Errors from either fetch go to the shared error
 * panel.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using SelneVo.Suki.Services;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

/// <summary>The scanner's signals, marked when the account holds the coin, and the chosen signal's candles.</summary>
public partial class ScannerView : UserControl
{
    /// <summary>
    /// Kept between draws so a resize can redraw without a new request.
    /// </summary>
    private List<KlineCandle> _candles = new();

    public ScannerView()
    {
        InitializeComponent();
        // Runs on every attach, so returning to this page reloads it.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            // Read before ItemsSource is replaced, because the new list drops the current
            // selection.
            var chosen = (SignalList.SelectedItem as RealtimeSignal)?.Symbol;
            var data = await App.Api.GetScannerAsync();
            // A set of held symbols makes each signal's lookup a single hash check.
            var held = (await App.Api.GetHoldingsAsync()).Select(h => h.Symbol).ToHashSet();
            data.Signals.ForEach(s => s.IsHeld = held.Contains(s.Symbol));
            SignalList.ItemsSource = data.Signals;
            // Null when the symbol is no longer in the new list, which leaves nothing selected.
            SignalList.SelectedItem = data.Signals.FirstOrDefault(s => s.Symbol == chosen);
            SummaryText.Text = $"{data.Count} 个币种 · {data.Signals.Count(s => s.Hit)} 个达到首跌阈值 {data.FirstDropPct:0.##}% · 更新于 {Format.Date(data.UpdatedAt)}";
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private async void SignalList_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // A cleared selection returns early, so the chart keeps showing the last candles drawn.
        if (SignalList.SelectedItem is not RealtimeSignal signal)
        {
            return;
        }
        try
        {
            var kline = await App.Api.GetKlinesAsync(signal.Symbol);
            _candles = kline.Candles;
            // [^1] is the last candle; its timestamp is shown as the chart's end time.
            ChartTitle.Text = $"{signal.DisplaySymbol} · {kline.Interval} K 线 · {_candles.Count} 根" + (_candles.Count > 0 ? $" · 截至 {_candles[^1].Timestamp:MM-dd HH:mm}" : "");
            DrawChart();
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private void ChartCanvas_SizeChanged(object? sender, SizeChangedEventArgs e) => DrawChart();

    /// <summary>Each candle as a wick from high to low and a body from open to close, green rising, red falling.</summary>
    private void DrawChart()
    {
        ChartCanvas.Children.Clear();
        double width = ChartCanvas.Bounds.Width, height = ChartCanvas.Bounds.Height;
        // Nothing is drawn until layout gives the canvas a size, or when there are no candles; the
        // canvas is already cleared by then.
        if (_candles.Count == 0 || width <= 0 || height <= 0)
            return;
        // Each candle gets an equal horizontal slot. Prices map linearly with the high at the top:
        // with high 110, low 100 and height 200, a price of 105 maps to y 100.
        double high = _candles.Max(c => c.High), low = _candles.Min(c => c.Low), slot = width / _candles.Count;
        // When every price is equal, the range is zero, so everything is drawn at mid-height
        // instead of dividing by zero.
        double Y(double price) => high == low ? height / 2 : (high - price) / (high - low) * height;
        for (var i = 0; i < _candles.Count; i++)
        {
            var candle = _candles[i];
            var brush = ThemeManager.GetBrush(candle.IsRising ? "GARROREX.PositiveText" : "GARROREX.LossText");
            var x = slot * (i + 0.5);
            ChartCanvas.Children.Add(new Line { StartPoint = new(x, Y(candle.High)), EndPoint = new(x, Y(candle.Low)), Stroke = brush, StrokeThickness = 1 });
            // The body is at least 1 pixel tall so a candle whose open equals its close still
            // shows; 60% of the slot width leaves gaps between candles.
            var body = new Rectangle { Width = slot * 0.6, Height = Math.Max(1, Math.Abs(Y(candle.Open) - Y(candle.Close))), Fill = brush };
            Canvas.SetLeft(body, x - body.Width / 2);
            Canvas.SetTop(body, Math.Min(Y(candle.Open), Y(candle.Close)));
            ChartCanvas.Children.Add(body);
        }
    }

    private async void Refresh_Click(object? sender, RoutedEventArgs e) => await LoadAsync();
}
