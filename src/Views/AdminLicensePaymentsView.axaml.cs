/*
 * Shows an admin page of license payment orders, payment events, unmatched chain transactions and
 * watcher status, all read from App.AdminApi, with one list visible at a time. Attaching to the
 * visual tree, the refresh button and the status filter all go through LoadAsync, which allows one
 * load at a time and replays a request that arrived mid-load. LoadOnceAsync sends the four
 * requests together under a timeout linked to the page lifetime, keeps each result that arrives
 * and reports the failures together. Detaching cancels the lifetime, which stops the loop.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using SelneVo.Suki.Models;

namespace SelneVo.Suki.Views;

public partial class AdminLicensePaymentsView : UserControl
{
    /// <summary>
    /// The timeout covers the four requests of one load together, not each request on its own.
    /// </summary>
    private static readonly TimeSpan LoadTimeout = TimeSpan.FromSeconds(12);

    private readonly SemaphoreSlim _loadLock = new(1, 1);
    private CancellationTokenSource _lifetime = new();
    private AdminLicensePaymentListData? _data;
    private AdminLicensePaymentEventListData? _events;
    private AdminLicenseChainTransactionListData? _unmatched;
    /// <summary>
    /// A value of 1 means a load was asked for and not yet served; it is changed with Interlocked
    /// so a request made while a load runs is not lost.
    /// </summary>
    private int _reloadRequested;
    /// <summary>
    /// Set only after InitializeComponent, so selection handlers raised before then neither load
    /// nor render.
    /// </summary>
    private bool _ready;

    public AdminLicensePaymentsView()
    {
        InitializeComponent();
        _ready = true;
        AttachedToVisualTree += (_, _) =>
        {
            // A detach cancelled the last one; a page shown again needs a fresh lifetime to load.
            if (_lifetime.IsCancellationRequested) _lifetime = new();
            _ = LoadAsync();
        };
        DetachedFromVisualTree += (_, _) => _lifetime.Cancel();
    }

    private async Task LoadAsync()
    {
        if (_lifetime.IsCancellationRequested) return;

        // 记录一次“尚未消费的刷新请求”。正在加载时不并发发请求，但加载完成后会立即补一轮，
        // 避免筛选/手动刷新点击被遗弃。该循环不会在 UI 线程等待 HTTP。
        Interlocked.Exchange(ref _reloadRequested, 1);
        // WaitAsync(0) never waits: if a load already holds the lock this call returns, and the
        // flag set above makes the running loop go round once more.
        if (!await _loadLock.WaitAsync(0)) return;

        try
        {
            while (!_lifetime.IsCancellationRequested)
            {
                // Cleared before loading, so a request that arrives during LoadOnceAsync sets it
                // back to 1 and the check below repeats the load.
                Interlocked.Exchange(ref _reloadRequested, 0);
                await LoadOnceAsync(_lifetime.Token);
                if (Volatile.Read(ref _reloadRequested) == 0) break;
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception ex) { ShowLoadError(ex.Message); }
        finally
        {
            _loadLock.Release();
        }

        // Catches a request that set the flag after the last check in the loop, or while the loop
        // was left by an exception, so it still gets a load.
        if (!_lifetime.IsCancellationRequested && Volatile.Read(ref _reloadRequested) != 0)
            _ = LoadAsync();
    }

    private async Task LoadOnceAsync(CancellationToken lifetimeToken)
    {
        using var loadCts = CancellationTokenSource.CreateLinkedTokenSource(lifetimeToken);
        loadCts.CancelAfter(LoadTimeout);
        var token = loadCts.Token;

        RefreshButton.IsEnabled = false;
        WatcherText.Text = "正在读取支付数据...";
        WatcherText.Foreground = GetBrush("GARROREX.TextDim");
        WatcherDot.Fill = GetBrush("GARROREX.WarningText");

        var status = (StatusSelector.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        var orderTask = CaptureAsync(() => App.AdminApi.GetLicensePaymentsAsync(1, 100, status, token));
        var eventTask = CaptureAsync(() => App.AdminApi.GetLicensePaymentEventsAsync(token));
        var unmatchedTask = CaptureAsync(() => App.AdminApi.GetUnmatchedLicenseTransactionsAsync(token));
        var watcherTask = CaptureAsync(() => App.AdminApi.GetLicensePaymentWatcherAsync(token));
        await Task.WhenAll(orderTask, eventTask, unmatchedTask, watcherTask);
        // Only page cancellation throws here; a timeout has already become an error string through
        // CaptureAsync, so partial results are still shown.
        lifetimeToken.ThrowIfCancellationRequested();
        var (data, orderError) = await orderTask;
        var (events, eventError) = await eventTask;
        var (unmatched, unmatchedError) = await unmatchedTask;
        var (watcher, watcherError) = await watcherTask;
        var errors = new[] { orderError, eventError, unmatchedError, watcherError }
            .Where(error => !string.IsNullOrWhiteSpace(error))
            .ToArray();

        // A failed request leaves the earlier data on screen, since only a successful result
        // replaces it.
        if (data != null)
        {
            _data = data;
            // With no summary, the counters show the defaults of a new summary.
            var s = data.Summary ?? new AdminLicensePaymentSummary();
            TodayCountText.Text = s.TodayCount.ToString();
            TodayAmountText.Text = $"{s.TodayAmount} USDT";
            PendingText.Text = s.Pending.ToString();
            ExpiredText.Text = s.Expired.ToString();
            ReviewText.Text = s.Review.ToString();
            OrderItems.ItemsSource = data.List;
        }

        if (events != null)
        {
            _events = events;
            EventItems.ItemsSource = events.List;
        }

        if (unmatched != null)
        {
            _unmatched = unmatched;
            UnmatchedItems.ItemsSource = unmatched.List;
        }

        if (watcher != null)
        {
            WatcherText.Text = watcher.Status switch
            {
                "running" => $"监听运行中 · 待处理 {watcher.PendingOrders}",
                "waiting_config" => "监听等待配置",
                "error" => $"监听异常 · {watcher.Error}",
                _ => $"监听状态：{watcher.Status}"
            };
        }

        if (errors.Length > 0)
        {
            // When the timeout fires, several requests can report the same message, which Distinct
            // shows once.
            ShowLoadError(string.Join("；", errors.Distinct()));
        }
        else
        {
            WatcherText.Foreground = GetBrush("GARROREX.TextPrimary");
            WatcherDot.Fill = GetBrush("GARROREX.PositiveText");
        }
        RefreshButton.IsEnabled = true;
        RenderView();
    }

    private static async Task<(T? Data, string? Error)> CaptureAsync<T>(Func<Task<T?>> load)
    {
        // Catching each request here keeps one failure from faulting Task.WhenAll and hiding the
        // other results.
        try { return (await load(), null); }
        catch (OperationCanceledException) { return (default, "请求超时"); }
        catch (Exception ex) { return (default, ex.Message); }
    }

    private void ShowLoadError(string message)
    {
        WatcherText.Text = "加载失败：" + message;
        WatcherText.Foreground = GetBrush("GARROREX.LossText");
        WatcherDot.Fill = GetBrush("GARROREX.LossText");
        RefreshButton.IsEnabled = true;
    }

    private static IBrush? GetBrush(string key) => Services.ThemeManager.GetBrush(key);

    private void RenderView()
    {
        if (!_ready) return;
        // A tag other than "orders", "events" or "unmatched", or no selection, hides all three
        // lists.
        var view = (ViewSelector.SelectedItem as ComboBoxItem)?.Tag?.ToString();
        OrderItems.IsVisible = view == "orders";
        EventItems.IsVisible = view == "events";
        UnmatchedItems.IsVisible = view == "unmatched";
        OrderHeader.IsVisible = view == "orders";
    }

    private void View_Changed(object? sender, SelectionChangedEventArgs e) => RenderView();
    /// <summary>
    /// The status filter is sent to the server, so a change reloads, while a view change only
    /// re-renders.
    /// </summary>
    private void Filter_Changed(object? sender, SelectionChangedEventArgs e) { if (_ready) _ = LoadAsync(); }
    private void Refresh_Click(object? sender, RoutedEventArgs e) => _ = LoadAsync();
}
