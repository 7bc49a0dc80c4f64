using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Material.Icons;
using Material.Icons.Avalonia;

namespace SelneVo.Suki.Views;

public partial class AdminOverviewView : UserControl
{
    /// <summary>
    /// Builds the whole overview tree in code and registers every control that code-behind looks up
    /// by name; the names passed to Named are the lookup keys, so renaming one here breaks any
    /// lookup that uses the old string.
    /// </summary>
    private static void PopulateLayout(IServiceProvider serviceProvider, AdminOverviewView view)
    {
        var nameScope = new NameScope();

        // Sets Name and registers in the shared scope in one step, so a control can't end up named
        // but unfindable; registering the same name twice in one NameScope throws, so each name
        // must stay unique.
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
        // The handler is attached before the button is placed in the tree; it fires only once the
        // view is shown and clicked.
        refreshButton.Click += view.Refresh_Click;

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

        // Two columns weighted 1.15 to 1, so the platform card gets about 53% of the width left
        // after the 14 spacing, for example 535 of 1014.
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
                        CardHeader("平台概览", "用户、活跃度与当前持仓", AccentIcon((MaterialIconKind)1624)),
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
                        CardHeader("资金与收益", "今日、累计与账户资产", AccentIcon((MaterialIconKind)7204)),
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

        // Seven equal columns, one per health metric; each At call puts its Stat in row 0 and
        // moves it one column to the right, so adding a metric needs another "*" column.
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

        // Row 1 of the chart card's grid sits under the Auto-sized header and takes the remaining
        // height, with at least 235.
        var pnlCanvas = Named(new Canvas
        {
            [Grid.RowProperty] = 1,
            MinHeight = 235,
            Margin = new Thickness(0, 12, 0, 0)
        }, "PnlCanvas");
        // The chart is drawn by hand on a Canvas, so it has to be redrawn whenever the canvas size
        // changes; without this handler the plot keeps its old dimensions after a resize.
        pnlCanvas.SizeChanged += view.Chart_SizeChanged;

        // Chart and leaderboard split 1.55 to 1, so the chart gets about 61% of the row.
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
                            ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_11.Build_1(serviceProvider))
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

        // Uses the same 1.15 to 1 split as the overview row, so the card edges in the two rows
        // line up.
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
                            ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_11.Build_2(serviceProvider))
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

        // Hidden until an error is set; TextWrapping lets a long message grow taller instead of
        // being clipped.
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

        // Every section sits in a single vertical stack inside a ScrollViewer, so on small windows
        // the page scrolls instead of squashing the cards.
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

        // The scope is attached only after the whole tree is built, and Complete seals it; any
        // later Register call on this scope would throw.
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Binds to the resource observable instead of reading the value once, so the property updates
    /// when the resource changes, for example on a theme switch. The lookup runs from this control,
    /// so the value resolves only once the control is in a tree that holds the key.
    /// </summary>
    private static T WithResource<T>(T control, AvaloniaProperty property, string key) where T : Control
    {
        control.Bind(property, control.GetResourceObservable(key));
        return control;
    }

    /// <summary>
    /// Sets attached Grid.Row and Grid.Column; these only take effect when the control's parent is
    /// a Grid.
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
    /// The trailing control is pushed into column 1 of an "*,Auto" grid, so it stays right-aligned
    /// at its natural width while the title takes the rest. The caller's control is changed in
    /// place.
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

    /// <summary>
    /// A null text leaves the TextBlock empty; these notes are meant to be filled in later by name.
    /// </summary>
    private static TextBlock Note(string? text = null) =>
        new TextBlock { Text = text, Classes = { "premium-note" } };

    private static TextBlock Value(string? text, double fontSize) =>
        new TextBlock { Text = text, FontSize = fontSize, FontWeight = FontWeight.SemiBold };

    /// <summary>
    /// The note line is optional; when it is null the stat has only a label and a value, so its
    /// height is shorter than stats that have one.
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

    /// <summary>
    /// MaterialIcon is a templated control, so its foreground is bound through
    /// TemplatedControl.ForegroundProperty instead of TextBlock's.
    /// </summary>
    private static MaterialIcon AccentIcon(MaterialIconKind kind) =>
        WithResource(new MaterialIcon { Kind = kind, Width = 21, Height = 21 }, TemplatedControl.ForegroundProperty, "GARROREX.AccentText");

    /// <summary>
    /// A 1-pixel-high border whose background is the theme's subtle border colour works as a
    /// horizontal rule.
    /// </summary>
    private static Border Divider() =>
        WithResource(new Border { Height = 1 }, Border.BackgroundProperty, "GARROREX.BorderSubtle");

    private static TextBlock UsageValue() =>
        WithResource(new TextBlock { FontSize = 12, FontWeight = FontWeight.SemiBold }, TextBlock.ForegroundProperty, "GARROREX.AdminPositiveText");

    private static StackPanel Usage(string label, TextBlock value) =>
        new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children = { Note(label), value }
        };
}
