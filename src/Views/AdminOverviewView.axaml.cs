/*
 * Builds an admin dashboard page in code, fills it from four admin API calls and redraws a bar
 * chart of recent closed profit. The constructor reads two row templates from the markup, then
 * replaces the markup content with a layout built by PopulateLayout, which registers every named
 * element in a fresh name scope. LoadAsync looks those elements up by name through SetText and
 * this.Get, so every name it uses must be registered by PopulateLayout. A DispatcherTimer and the
 * attach and detach events decide when loading runs, and a busy flag keeps two loads from
 * overlapping. DrawChart reads the profit points that LoadAsync stores in a field and redraws them
 * whenever the canvas changes size.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Controls.Shapes;
using Avalonia.Threading;
using Material.Icons;
using Material.Icons.Avalonia;
using SelneVo.Suki.Models;
using SelneVo.Suki.Services;
using TalveRo.Helpers;
using TalveRo.Services;

namespace SelneVo.Suki.Views;

public partial class AdminOverviewView : UserControl
{
    /// <summary>
    /// Started when the view is attached to the visual tree and stopped when it is detached, so a
    /// hidden page does not poll the API.
    /// </summary>
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(60) };
    /// <summary>
    /// Starts empty so DrawChart draws nothing if the canvas is resized before the first successful
    /// load.
    /// </summary>
    private List<AdminPnlPoint> _pnl = new();
    /// <summary>
    /// Set while a load is running; the timer tick, the attach event and the refresh button all
    /// call LoadAsync, and later calls return at once instead of running a second load alongside.
    /// </summary>
    private bool _loading;

    /// <summary>
    /// The .axaml holds the two row templates; the page itself is PopulateLayout's. It loads each
    /// time it is shown and every 60 seconds while shown.
    /// </summary>
    public AdminOverviewView()
    {
        // Must run first, because the next line reads the markup's root StackPanel before
        // PopulateLayout replaces Content.
        InitializeComponent();
        // Only the first instance fills the shared array, taking the ItemTemplate of each
        // ItemsControl that is a direct child of the markup root, in document order. Index 0 must
        // be the leaderboard row and index 1 the alert row, and the root must be a StackPanel or
        // the cast throws.
        AdminOverviewTemplates.Templates ??= ((StackPanel)Content!).Children.OfType<ItemsControl>().Select(i => i.ItemTemplate!).ToArray();
        // Passes no service provider; the row builders it reaches discard that argument.
        PopulateLayout(null!, this);
        _timer.Tick += async (_, _) => await LoadAsync();
        // Attaching both starts polling and loads at once, so the page shows fresh data each time
        // it is shown rather than waiting 60 seconds.
        AttachedToVisualTree += async (_, _) =>
        {
            _timer.Start();
            await LoadAsync();
        };
        DetachedFromVisualTree += (_, _) => _timer.Stop();
    }

    private async void Refresh_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await LoadAsync();

    /// <summary>
    /// Awaits all four requests before touching the UI. If any of them throws ApiException, no
    /// field is updated, the previous values stay on screen and only the error panel appears. The
    /// finally block clears the busy flag in every case, so a failed load does not block the next
    /// one.
    /// </summary>
    private async Task LoadAsync()
    {
        if (_loading)
            return;
        _loading = true;
        try
        {
            // The requests run one after another; each must finish before the next is sent.
            var stats = await App.AdminApi.GetOverviewStatsAsync();
            var status = await App.AdminApi.GetSystemStatusAsync();
            var trades = await App.AdminApi.GetTodayTradesAsync();
            var alerts = await App.AdminApi.GetAlertsAsync(1, 5, "unhandled");
            // The colour comes from a single constant and does not change with the theme, so the
            // status texts stay legible on the header's fixed gradient.
            var white = new ImmutableSolidColorBrush(uint.MaxValue);
            SetText("ScannerStatusText", status.ScannerRunning ? "● 扫描器运行中" : "● 扫描器已停止").Foreground = white;
            SetText("TradingStatusText", status.LiveTrading ? "● 实盘交易" : "● 模拟交易").Foreground = white;
            SetText("GateStatusText", status.GateOk ? $"● 交易所正常 {status.GateLatencyMs} ms" : "● 交易所异常").Foreground = white;
            SetText("UpdatedText", "更新于 " + DateTime.Now.ToString("HH:mm:ss"));
            // The warning banner stays visible for as long as the server reports the emergency
            // stop.
            this.Get<Border>("EmergencyPanel").IsVisible = status.EmergencyStop;

            SetText("TotalUsersText", stats.TotalUsers.ToString());
            SetText("TotalUsersNote", $"+{stats.TodayNew} 今日");
            SetText("TodayNewText", stats.TodayNew.ToString());
            SetText("ActiveTodayText", stats.ActiveToday.ToString());
            SetText("PositionCountText", stats.TotalPositions.ToString());
            SetText("TodayClosedText", stats.TodayClosedCount.ToString());
            // Guards the division when there are no users. For example, 30 active out of 120 users
            // gives 30 × 100.0 / 120 = 25.0, which is passed to Format.Percent with one decimal;
            // with 0 users the dash placeholder is shown instead.
            SetText("ActiveRateText", stats.TotalUsers > 0 ? Format.Percent(stats.ActiveToday * 100.0 / stats.TotalUsers, 1) : "—");
            // The number arrives already formatted as text, while the colour is chosen from the
            // raw value, so the two fields must describe the same figure.
            SetText("TodayProfitText", stats.TodayProfitText).Foreground = ProfitBrush(stats.TodayProfit);
            SetText("AllProfitText", stats.TotalProfitText).Foreground = ProfitBrush(stats.TotalProfit);
            SetText("AllProfitCountText", $"{stats.TotalProfitCount} 笔平仓 · {stats.TotalProfitUsers} 位用户");
            SetText("AllAssetsText", stats.TotalAssetsText);
            SetText("CodesText", $"{stats.UsedCodes}/{stats.TotalCodes}");
            // Remaining codes are derived here. For example, 50 used of 80 shows "50/80" above and
            // 30 remaining in this note.
            SetText("CodesNoteText", $"剩余 {stats.TotalCodes - stats.UsedCodes} 个可用");

            SetText("HealthScannerText", status.ScannerRunning ? "运行中" : "已停止");
            SetText("HealthScannerNote", status.EmergencyStop ? "紧急停止" : "正常扫描");
            SetText("HealthWorkerText", status.WorkerCount.ToString());
            SetText("HealthGateText", status.GateOk ? $"{status.GateLatencyMs} ms" : "异常");
            SetText("HealthMemoryText", Format.Number(status.MemoryMb, 0) + " MB");
            SetText("HealthMemoryNote", "服务进程占用");
            SetText("HealthCpuText", Format.Percent(status.CpuPct, 1));
            SetText("HealthDiskText", Format.Percent(status.DiskPct, 1));
            SetText("HealthDiskNote", $"剩余 {Format.Number(status.DiskFreeGb, 1)} GB");
            SetText("HealthUptimeText", status.UptimeText);
            SetText("CpuUsageText", Format.Percent(status.CpuPct, 1));
            SetText("MemoryUsageText", Format.Percent(status.MemPct, 1));
            SetText("DiskUsageText", Format.Percent(status.DiskPct, 1));

            // Keeps at most five users and numbers them from #1 by their position in the list, so
            // the server's order decides the ranking. A blank or whitespace nickname falls back to
            // the username, which is also always shown in the second line with the sub-account
            // count.
            var leaders = stats.TopUsers.Take(5).Select((u, i) => new AdminLeaderboardRow($"#{i + 1}",
                string.IsNullOrWhiteSpace(u.NickName) ? u.Username : u.NickName,
                $"{u.Username} · {u.SubCount} 个子账户", u.ProfitText, ProfitBrush(u.Profit))).ToList();
            this.Get<ItemsControl>("LeaderboardItems").ItemsSource = leaders;
            // The empty-state text replaces the list only when the server returned no top users.
            this.Get<TextBlock>("LeaderboardEmptyText").IsVisible = leaders.Count == 0;
            SetText("AlertSummaryText", $"{alerts.Total} 条未处理");
            // The request above asks for page 1 with up to 5 unhandled alerts. The summary shows
            // the server's total, which can be larger than the number of rows listed.
            this.Get<ItemsControl>("AlertItems").ItemsSource = alerts.List;
            SetText("TodayBuyText", trades.Buy.ToString());
            SetText("TodayAddText", trades.Add.ToString());
            SetText("TodaySellText", trades.Sell.ToString());

            // The points are stored before drawing so that later resize redraws reuse the last
            // successful data.
            _pnl = stats.PnlTrend;
            DrawChart();
            // Hidden again after a successful load, so an earlier failure message does not stay on
            // screen.
            this.Get<Border>("ErrorPanel").IsVisible = false;
        }
        catch (ApiException ex)
        {
            SetText("ErrorText", "加载失败：" + ex.Message);
            this.Get<Border>("ErrorPanel").IsVisible = true;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Returns the block so callers can set further properties, such as Foreground, in the same
    /// statement.
    /// </summary>
    private TextBlock SetText(string name, string text)
    {
        var block = this.Get<TextBlock>(name);
        block.Text = text;
        return block;
    }

    /// <summary>
    /// A value of exactly zero counts as positive and gets the positive colour; both brushes are
    /// looked up through ThemeManager by key.
    /// </summary>
    private static IBrush ProfitBrush(double value) => ThemeManager.GetBrush(value >= 0 ? "GARROREX.AdminPositiveText" : "GARROREX.LossText");

    /// <summary>
    /// Bounds are zero before the first layout pass, so the chart is first drawn here once the
    /// canvas has a real size, and redrawn on every later resize.
    /// </summary>
    private void Chart_SizeChanged(object? sender, SizeChangedEventArgs e) => DrawChart();

    /// <summary>The 7-day closed PnL as bars around a zero line, each with its figure and date.</summary>
    private void DrawChart()
    {
        var canvas = this.Get<Canvas>("PnlCanvas");
        // Everything is rebuilt from scratch on every call; without clearing, each resize or
        // reload would stack new bars on top of the old ones.
        canvas.Children.Clear();
        double width = canvas.Bounds.Width, height = canvas.Bounds.Height;
        // An empty list or an unmeasured canvas leaves the canvas cleared and draws nothing.
        if (_pnl.Count == 0 || width <= 0 || height <= 0)
            return;
        // The tallest bar is scaled to the largest absolute profit. The small floor keeps the
        // scale finite when every point is zero, and those bars then fall back to their 1-pixel
        // minimum height.
        var max = Math.Max(_pnl.Max(p => Math.Abs(p.Profit)), 1e-9);
        var hasLoss = _pnl.Any(p => p.Profit < 0);
        // 40 pixels are reserved: 18 at the top for value labels and 22 at the bottom for the date
        // row. With a height of 235 and any loss present, zero = 195 / 2 + 18 = 115.5, so bars
        // grow both up and down. With no losses, zero = 235 − 22 = 213, and bars only grow upward.
        var zero = hasLoss ? (height - 40) / 2 + 18 : height - 22;
        // With a loss, each half of the 195-pixel band holds the largest value; with none, the
        // full 195 pixels do. For a maximum of 300 this gives 97.5 / 300 and 195 / 300 pixels per
        // unit.
        var scale = (hasLoss ? (height - 40) / 2 : height - 40) / max;
        // Each point gets an equal column. For example, a width of 700 with 7 points gives slot =
        // 100, so each bar is 50 wide and its left edge is at 25 + 100 × i, centred in its column.
        var slot = width / _pnl.Count;
        var axis = new Line { StartPoint = new Point(0, zero), EndPoint = new Point(width, zero), StrokeThickness = 1 };
        // The axis colour is bound to a theme resource, so it changes with the theme without a
        // redraw.
        canvas.Children.Add(WithResource(axis, Shape.StrokeProperty, "GARROREX.BorderSubtle"));
        for (var i = 0; i < _pnl.Count; i++)
        {
            var point = _pnl[i];
            // The height is at least 1 pixel, so a zero day still shows a visible sliver on the
            // axis.
            var bar = new Rectangle { Width = slot * 0.5, Height = Math.Max(1, Math.Abs(point.Profit) * scale), Fill = ProfitBrush(point.Profit), RadiusX = 3, RadiusY = 3 };
            Canvas.SetLeft(bar, slot * (i + 0.25));
            // Positive bars end at the axis and extend upward; negative bars start at the axis and
            // extend downward.
            Canvas.SetTop(bar, point.Profit >= 0 ? zero - bar.Height : zero);
            canvas.Children.Add(bar);
            var figure = new TextBlock { Text = Format.Number(point.Profit, 2), FontSize = 11, Width = slot, TextAlignment = TextAlignment.Center };
            Canvas.SetLeft(figure, slot * i);
            // Labels sit 16 pixels above a positive bar or 2 pixels below a negative one, which is
            // what the 18 pixels reserved at the top allow for.
            Canvas.SetTop(figure, point.Profit >= 0 ? zero - bar.Height - 16 : zero + bar.Height + 2);
            canvas.Children.Add(figure);
            // A string of at least 10 characters keeps only characters 5 to 9, which for a
            // yyyy-MM-dd value is the month and day; shorter strings are shown unchanged.
            var date = new TextBlock { Text = point.Date.Length >= 10 ? point.Date[5..10] : point.Date, FontSize = 11, Width = slot, TextAlignment = TextAlignment.Center, Classes = { "premium-note" } };
            Canvas.SetLeft(date, slot * i);
            // All dates share one row 16 pixels above the bottom edge, inside the 22 pixels
            // reserved below the axis.
            Canvas.SetTop(date, height - 16);
            canvas.Children.Add(date);
        }
    }

    /// <summary>
    /// Builds the whole page as one tree and assigns it to view.Content. Every element that
    /// LoadAsync or DrawChart looks up is registered under its name in a new scope, and that scope
    /// is attached to the view only at the end.
    /// </summary>
    private static void PopulateLayout(IServiceProvider serviceProvider, AdminOverviewView view)
    {
        var nameScope = new NameScope();

        // Sets the element's Name and registers it in the local scope in one step, returning the
        // element so the call can sit inline in an initializer.
        T Named<T>(T element, string name) where T : StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        var refreshButton = new Button
        {
            Content = "刷新全部数据",
            Classes = { "Flat", "Rounded" },
            Background = new ImmutableSolidColorBrush(687865855u),
            BorderBrush = new ImmutableSolidColorBrush(905969663u),
            Foreground = new ImmutableSolidColorBrush(uint.MaxValue)
        };
        // The handler is wired here because this button exists only in code and not in the markup.
        refreshButton.Click += view.Refresh_Click;

        // The gradient and the text colours in this header are fixed constants and do not follow
        // the theme.
        var header = new Border
        {
            CornerRadius = new CornerRadius(18),
            Padding = new Thickness(22),
            ClipToBounds = true,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                GradientStops =
                {
                    new GradientStop(Color.FromUInt32(4279179050u), 0),
                    new GradientStop(Color.FromUInt32(4280171146u), 0.58),
                    new GradientStop(Color.FromUInt32(4280640491u), 1)
                }
            },
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 20,
                Children =
                {
                    new StackPanel
                    {
                        Spacing = 5,
                        Children =
                        {
                            new TextBlock
                            {
                                Text = "全局监控中心",
                                FontSize = 25,
                                FontWeight = FontWeight.SemiBold,
                                Foreground = new ImmutableSolidColorBrush(uint.MaxValue)
                            },
                            new TextBlock
                            {
                                Text = "全站用户、资产、交易与系统健康度 · 每 60 秒自动刷新",
                                FontSize = 14,
                                Foreground = new ImmutableSolidColorBrush(4291747071u)
                            },
                            new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 18,
                                Margin = new Thickness(0, 10, 0, 0),
                                Children =
                                {
                                    Named(new TextBlock { Text = "扫描器读取中", FontSize = 14 }, "ScannerStatusText"),
                                    Named(new TextBlock { Text = "交易模式读取中", FontSize = 14 }, "TradingStatusText"),
                                    Named(new TextBlock { Text = "交易所读取中", FontSize = 14 }, "GateStatusText")
                                }
                            }
                        }
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Spacing = 7,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            Named(new TextBlock
                            {
                                Text = "等待刷新",
                                FontSize = 14,
                                Foreground = new ImmutableSolidColorBrush(4291747071u),
                                HorizontalAlignment = HorizontalAlignment.Right
                            }, "UpdatedText"),
                            refreshButton
                        }
                    }
                }
            }
        };

        // Hidden until code-behind shows it; the border and text colours come from the
        // "GARROREX.LossText" resource so they follow the active theme instead of a fixed colour.
        var emergencyPanel = Named(WithResource(new Border
        {
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(16777215u),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(13),
            Child = WithResource(new TextBlock
            {
                Text = "紧急停止已开启：所有买入和加仓会被拒绝，卖出和平仓不受影响。",
                FontWeight = FontWeight.SemiBold
            }, TextBlock.ForegroundProperty, "GARROREX.LossText")
        }, Border.BorderBrushProperty, "GARROREX.LossText"), "EmergencyPanel");

        // The unequal star widths give the left card slightly more room than the right one; At
        // moves the second card to column 1.
        var overviewRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.15*,*"),
            ColumnSpacing = 14,
            Children =
            {
                Card(20, new StackPanel
                {
                    Spacing = 16,
                    Children =
                    {
                        CardHeader("平台概览", "用户、活跃度与当前持仓", AccentIcon(MaterialIconKind.ChartLine)),
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                            RowDefinitions = new RowDefinitions("Auto,Auto"),
                            RowSpacing = 18,
                            Children =
                            {
                                At(Stat(5, "总用户数", Named(Value("0", 27), "TotalUsersText"), Named(Note("+0 今日"), "TotalUsersNote")), 0, 0),
                                At(Stat(5, "今日新增", Named(Value("0", 27), "TodayNewText"), Note("新注册账号")), 0, 1),
                                At(Stat(5, "今日活跃", Named(Value("0", 27), "ActiveTodayText"), Note("有操作记录的账号")), 0, 2),
                                At(Stat(5, "全站持仓", Named(Value("0", 27), "PositionCountText"), Note("当前持有仓位")), 1, 0),
                                At(Stat(5, "今日平仓", Named(Value("0", 27), "TodayClosedText"), Note("已实现平仓笔数")), 1, 1),
                                At(Stat(5, "今日活跃率", Named(Value("—", 27), "ActiveRateText"), Note("活跃用户 / 总用户")), 1, 2)
                            }
                        }
                    }
                }),
                At(Card(20, new StackPanel
                {
                    Spacing = 13,
                    Children =
                    {
                        CardHeader("资金与收益", "今日、累计与账户资产", AccentIcon(MaterialIconKind.WalletOutline)),
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            Margin = new Thickness(0, 2, 0, 0),
                            Children =
                            {
                                Stat(3, "今日盈亏", Named(Value("—", 21), "TodayProfitText")),
                                new TextBlock
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Text = "USDT",
                                    VerticalAlignment = VerticalAlignment.Bottom,
                                    Classes = { "premium-note" }
                                }
                            }
                        },
                        Divider(),
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            Children =
                            {
                                Stat(3, "全站累计盈亏", Named(Value("—", 21), "AllProfitText"), Named(Note(), "AllProfitCountText"))
                            }
                        },
                        Divider(),
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,*"),
                            ColumnSpacing = 18,
                            Children =
                            {
                                Stat(3, "全站总资产", Named(Value("—", 18), "AllAssetsText")),
                                At(Stat(3, "授权码使用", Named(Value("0/0", 18), "CodesText"), Named(Note(), "CodesNoteText")), 0, 1)
                            }
                        }
                    }
                }), 0, 1)
            }
        };

        // The seven value blocks start with no text until the first load, while the usage row
        // below repeats CPU, memory and disk as percentages.
        var healthCard = Card(20, new StackPanel
        {
            Spacing = 15,
            Children =
            {
                CardHeader("系统健康度", "扫描器、Worker、交易所与服务器资源", AccentText("实时状态", 13)),
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*,*,*"),
                    ColumnSpacing = 14,
                    Children =
                    {
                        At(Stat(4, "Scanner", Named(Value(null, 16), "HealthScannerText"), Named(Note(), "HealthScannerNote")), 0, 0),
                        At(Stat(4, "Worker", Named(Value(null, 16), "HealthWorkerText"), Note("运行数量")), 0, 1),
                        At(Stat(4, "Gate.io", Named(Value(null, 16), "HealthGateText"), Note("交易所连接")), 0, 2),
                        At(Stat(4, "服务内存", Named(Value(null, 16), "HealthMemoryText"), Named(Note(), "HealthMemoryNote")), 0, 3),
                        At(Stat(4, "整机 CPU", Named(Value(null, 16), "HealthCpuText"), Note("整机负载")), 0, 4),
                        At(Stat(4, "磁盘", Named(Value(null, 16), "HealthDiskText"), Named(Note(), "HealthDiskNote")), 0, 5),
                        At(Stat(4, "运行时长", Named(Value(null, 16), "HealthUptimeText"), Note("服务进程")), 0, 6)
                    }
                },
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*,*"),
                    ColumnSpacing = 16,
                    Children =
                    {
                        At(Usage("整机 CPU 使用率", Named(UsageValue(), "CpuUsageText")), 0, 0),
                        At(Usage("整机内存使用率", Named(UsageValue(), "MemoryUsageText")), 0, 1),
                        At(Usage("根分区磁盘使用率", Named(UsageValue(), "DiskUsageText")), 0, 2)
                    }
                }
            }
        });

        // The canvas sits in row 1 of the card grid, below the Auto-sized header, and MinHeight
        // gives DrawChart a usable height even when the card is squeezed.
        var pnlCanvas = Named(new Canvas
        {
            [Grid.RowProperty] = 1,
            MinHeight = 235,
            Margin = new Thickness(0, 12, 0, 0)
        }, "PnlCanvas");
        // Connects resizing to DrawChart.
        pnlCanvas.SizeChanged += view.Chart_SizeChanged;

        // Each ItemTemplate ignores the item it is given and builds a fresh control from the
        // shared markup templates; the row's bindings then read the item through the DataContext
        // that the ItemsControl assigns.
        var chartRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.55*,*"),
            ColumnSpacing = 14,
            Children =
            {
                Card(18, new Grid
                {
                    RowDefinitions = new RowDefinitions("Auto,*"),
                    Children =
                    {
                        CardHeader("近 7 天盈亏", "全站已平仓净收益", AccentText("USDT", 12)),
                        pnlCanvas
                    }
                }),
                At(Card(18, new StackPanel
                {
                    Spacing = 10,
                    Children =
                    {
                        CardHeader("收益排行榜", "主账户合并全部子账户累计收益", AccentText("TOP 5", 12)),
                        Named(new ItemsControl
                        {
                            ItemTemplate = new FuncDataTemplate<object>((_, _) => AdminOverviewTemplates.BuildLeaderboardRow(serviceProvider))
                        }, "LeaderboardItems"),
                        Named(new TextBlock
                        {
                            Text = "暂无收益排行数据",
                            Classes = { "premium-note" },
                            IsVisible = false
                        }, "LeaderboardEmptyText")
                    }
                }), 0, 1)
            }
        };

        // The alert summary is placed in the card header's trailing slot and is filled in by
        // LoadAsync.
        var alertRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.15*,*"),
            ColumnSpacing = 14,
            Children =
            {
                Card(18, new StackPanel
                {
                    Spacing = 10,
                    Children =
                    {
                        CardHeader("待处理告警", "全站异常与运行风险",
                            Named(WithResource(new TextBlock(), TextBlock.ForegroundProperty, "GARROREX.TextMuted"), "AlertSummaryText")),
                        Named(new ItemsControl
                        {
                            ItemTemplate = new FuncDataTemplate<object>((_, _) => AdminOverviewTemplates.BuildAlertRow(serviceProvider))
                        }, "AlertItems")
                    }
                }),
                At(Card(18, new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new StackPanel
                        {
                            Spacing = 5,
                            Children = { Title("今日交易分布"), Note("买入 / 加仓 / 卖出") }
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Orientation = Orientation.Horizontal,
                            Spacing = 28,
                            Children =
                            {
                                new StackPanel { Spacing = 2, Children = { Named(Value("0", 25), "TodayBuyText"), Note("买入") } },
                                new StackPanel { Spacing = 2, Children = { Named(Value("0", 25), "TodayAddText"), Note("加仓") } },
                                new StackPanel { Spacing = 2, Children = { Named(Value("0", 25), "TodaySellText"), Note("卖出") } }
                            }
                        }
                    }
                }), 0, 1)
            }
        };

        // Built like the emergency banner: hidden at first, with its border and text colours bound
        // to the theme's loss colour. LoadAsync shows it only after an ApiException.
        var errorPanel = Named(WithResource(new Border
        {
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(16777215u),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(11),
            Child = Named(WithResource(new TextBlock { TextWrapping = TextWrapping.Wrap },
                TextBlock.ForegroundProperty, "GARROREX.LossText"), "ErrorText")
        }, Border.BorderBrushProperty, "GARROREX.LossText"), "ErrorPanel");

        // Replaces the markup content read in the constructor; from here on the ItemsControls
        // built from the markup are no longer displayed.
        view.Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Margin = new Thickness(22),
                Spacing = 14,
                Children = { header, emergencyPanel, overviewRow, healthCard, chartRow, alertRow, errorPanel }
            }
        };

        // The scope is attached only after every element has been registered, so the name lookups
        // in LoadAsync and DrawChart resolve against this tree.
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Binds the property to a resource observable rather than copying the resource's current
    /// value, so the value updates when the control joins the tree or the theme's resources change.
    /// </summary>
    private static T WithResource<T>(T control, AvaloniaProperty property, string key) where T : Control
    {
        control.Bind(property, control.GetResourceObservable(key));
        return control;
    }

    /// <summary>
    /// Sets both attached properties on one control; for example, At(x, 0, 1) places x in the
    /// second column of the first row.
    /// </summary>
    private static T At<T>(T control, int row, int column) where T : Control
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        return control;
    }

    private static Border Card(double padding, Control child) =>
        new Border
        {
            Classes = { "premium-card" },
            Padding = new Thickness(padding),
            Child = child
        };

    /// <summary>
    /// Places the trailing control in column 1 before adding it, so it lines up on the right of the
    /// title and note.
    /// </summary>
    private static Grid CardHeader(string title, string note, Control trailing)
    {
        Grid.SetColumn(trailing, 1);
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new StackPanel { Spacing = 2, Children = { Title(title), Note(note) } },
                trailing
            }
        };
    }

    private static TextBlock Title(string text) =>
        new TextBlock { Text = text, FontSize = 17, FontWeight = FontWeight.SemiBold };

    private static TextBlock Label(string text) =>
        new TextBlock { Text = text, Classes = { "premium-label" } };

    private static TextBlock Note(string? text = null) =>
        new TextBlock { Text = text, Classes = { "premium-note" } };

    private static TextBlock Value(string? text, double fontSize) =>
        new TextBlock { Text = text, FontSize = fontSize, FontWeight = FontWeight.SemiBold };

    /// <summary>
    /// The note is optional; without it the panel holds only the label and the value.
    /// </summary>
    private static StackPanel Stat(double spacing, string label, TextBlock value, TextBlock? note = null)
    {
        var panel = new StackPanel { Spacing = spacing, Children = { Label(label), value } };
        if (note != null)
            panel.Children.Add(note);
        return panel;
    }

    private static TextBlock AccentText(string text, double fontSize) =>
        WithResource(new TextBlock { Text = text, FontSize = fontSize }, TextBlock.ForegroundProperty, "GARROREX.AccentText");

    private static MaterialIcon AccentIcon(MaterialIconKind kind) =>
        WithResource(new MaterialIcon { Kind = kind, Width = 21, Height = 21 }, TemplatedControl.ForegroundProperty, "GARROREX.AccentText");

    private static Border Divider() =>
        WithResource(new Border { Height = 1 }, Border.BackgroundProperty, "GARROREX.BorderSubtle");

    private static TextBlock UsageValue() =>
        WithResource(new TextBlock { FontSize = 12, FontWeight = FontWeight.SemiBold }, TextBlock.ForegroundProperty, "GARROREX.AdminPositiveText");

    /// <summary>
    /// Lays out the label and its value side by side rather than stacked.
    /// </summary>
    private static StackPanel Usage(string label, TextBlock value) =>
        new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { Note(label), value }
        };
}

/// <summary>Hands out the overview's two row templates, read from its .axaml: the leaderboard row, then the alert row.</summary>
internal static class AdminOverviewTemplates
{
    /// <summary>
    /// Static and shared by every instance, filled once by the first constructor. The two builders
    /// below index it without a null check, so they must not run before a constructor has set it.
    /// </summary>
    internal static Avalonia.Controls.Templates.IDataTemplate[]? Templates;

    /// <summary>
    /// Builds the row with no data; the service-provider argument is ignored.
    /// </summary>
    public static Control BuildLeaderboardRow(IServiceProvider _) => Templates![0].Build(null)!;

    /// <summary>
    /// Uses the second template, so the markup must contain at least two ItemsControls.
    /// </summary>
    public static Control BuildAlertRow(IServiceProvider _) => Templates![1].Build(null)!;
}
