/*
 * Builds the analytics view's whole layout in code and holds the calculations behind it: summary
 * cards, a daily bar chart, trade-quality and profit-structure tiles, and a recent-closes list.
 * Each trade becomes either a daily record, for period totals and the 30-day series, or a trade
 * record, for win rate, profit factor and best/worst trade. The view refreshes once on
 * construction and again on each later reattach. Colours are bound as dynamic resources, so theme
 * changes reach controls that are already built.
 */
using System;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;
using SukiUI.Controls;
using SelneVo.Suki.Models;
using SelneVo.Suki.Services;

namespace SelneVo.Suki.Views;

/// <summary>
/// One close reduced to a date, a profit and a count, so window and per-day figures are plain sums;
/// the summary builder sets TradeCount to 1 for each trade.
/// </summary>
public sealed record AnalyticsDailyRecord
{
    public DateTimeOffset ClosedAt { get; init; }

    public decimal RealizedPnl { get; init; }

    public int TradeCount { get; init; }
}

public sealed record AnalyticsTradeRecord
{
    public string Id { get; init; } = string.Empty;

    public string Symbol { get; init; } = string.Empty;

    public string Side { get; init; } = string.Empty;

    public string ReasonCode { get; init; } = string.Empty;

    public string ReasonText { get; init; } = string.Empty;

    public DateTimeOffset OpenedAt { get; init; }

    public DateTimeOffset ClosedAt { get; init; }

    public decimal RealizedPnl { get; init; }

    /// <summary>
    /// A close of exactly zero is not a win, and the builders count losses with &lt; 0, so it is
    /// neither.
    /// </summary>
    public bool IsWin => RealizedPnl > 0;
}

public partial class AnalyticsView : UserControl
{
    private static readonly Uri BackendUri = new("http://127.0.0.1:8001/");

    /// <summary>
    /// Assigned in InitializeComponent, which the constructor runs before the first refresh; the
    /// null-forgiving initialisers only silence nullable warnings.
    /// </summary>
    private TextBlock AnalyticsUpdatedText = null!;
    private TextBlock Profit7Text = null!;
    private TextBlock Count7Text = null!;
    private TextBlock Profit30Text = null!;
    private TextBlock Count30Text = null!;
    private TextBlock ProfitAllText = null!;
    private TextBlock CountAllText = null!;
    private TextBlock WinRateSummaryText = null!;
    private TextBlock WinRateNoteText = null!;
    private TextBlock ChartSummaryText = null!;
    private Canvas BarCanvas = null!;
    private TextBlock ChartEmptyText = null!;
    private TextBlock WinRateText = null!;
    private TextBlock WinCountText = null!;
    private TextBlock LossCountText = null!;
    private ProgressBar WinRateBar = null!;
    private TextBlock ProfitFactorText = null!;
    private TextBlock AverageTradeText = null!;
    private TextBlock BestDayText = null!;
    private TextBlock WorstDayText = null!;
    private ItemsControl RecentItems = null!;
    private TextBlock RecentEmptyText = null!;
    private TextBlock PositiveDaysText = null!;
    private TextBlock NegativeDaysText = null!;
    private TextBlock StreakText = null!;
    private TextBlock AverageDayText = null!;
    private TextBlock BestTradeText = null!;
    private TextBlock WorstTradeText = null!;
    private Border ErrorPanel = null!;
    private TextBlock ErrorText = null!;

    /// <summary>
    /// The first refresh starts without being awaited. The attach handler skips the first attach,
    /// which that refresh already covers, and reloads on every later reattach.
    /// </summary>
    public AnalyticsView()
    {
        InitializeComponent();

        _ = RefreshAsync();
        var shown = false;
        AttachedToVisualTree += (_, _) =>
        {
            if (shown) _ = RefreshAsync();
            shown = true;
        };
    }

    /// <summary>
    /// Awaiting is enough here because RefreshAsync catches its own failures and shows them in the
    /// error banner.
    /// </summary>
    public async void Refresh_Click(object? sender, RoutedEventArgs e)
    {
        await RefreshAsync();
    }

    /// <summary>
    /// Builds the full visual tree and registers each named control in a name scope that is
    /// completed at the end. The converters go into resources before any recent-close row is
    /// templated, since rows look them up by key. From top to bottom the page holds the header,
    /// four summary cards, the chart beside trade quality, recent closes beside profit structure,
    /// and the error banner. Placeholders such as — and 0 次平仓 remain until a refresh succeeds.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();
        var positiveBrush = new ImmutableSolidColorBrush(0xFF4ADE80);
        var lossBrush = new ImmutableSolidColorBrush(0xFFFCA5A5);

        T Named<T>(T control, string name) where T : Control
        {
            control.Name = name;
            nameScope.Register(name, control);
            return control;
        }

        AddViewStyles();
        Resources.Add("AssetBackground", new AssetBackgroundConverter());
        Resources.Add("AssetForeground", new AssetForegroundConverter());

        // Header
        AnalyticsUpdatedText = Named(
            ThemedText("等待更新", 12, "GARROREX.NavText"),
            "AnalyticsUpdatedText");

        var refreshButton = new Button { Content = "刷新", Classes = { "Flat", "Rounded" } };
        refreshButton.Click += Refresh_Click;

        var updatedBadge = WithResource(WithResource(new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 6),
            Child = AnalyticsUpdatedText,
        }, Border.BackgroundProperty, "GARROREX.PanelSoft"), Border.BorderBrushProperty, "GARROREX.Border");

        var headerActions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 9,
            VerticalAlignment = VerticalAlignment.Center,
            Children = { updatedBadge, refreshButton },
        };
        Grid.SetColumn(headerActions, 1);

        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 4,
                    Children =
                    {
                        new TextBlock { Text = "收益分析", FontSize = 30, FontWeight = FontWeight.SemiBold },
                        ThemedText("从周期表现、每日收益和交易质量三个维度回顾策略", 14, "GARROREX.TextDim"),
                    },
                },
                headerActions,
            },
        };

        // Summary cards
        Profit7Text = Named(
            new TextBlock { Text = "—", FontSize = 24, FontWeight = FontWeight.SemiBold, Foreground = positiveBrush },
            "Profit7Text");
        Count7Text = Named(new TextBlock { Text = "0 次平仓", Classes = { "premium-note" } }, "Count7Text");
        var profit7Card = new Border
        {
            Classes = { "premium-card", "blue", "hover-card" },
            Child = CardBody(
                "近 7 天收益",
                Profit7Text,
                Count7Text,
                PremiumIcon(WithResource(CardIcon(MaterialIconKind.CalendarWeek), TemplatedControl.ForegroundProperty, "GARROREX.AccentText"))),
        };

        Profit30Text = Named(
            new TextBlock { Text = "—", FontSize = 24, FontWeight = FontWeight.SemiBold, Foreground = positiveBrush },
            "Profit30Text");
        Count30Text = Named(new TextBlock { Text = "0 次平仓", Classes = { "premium-note" } }, "Count30Text");
        var profit30Icon = CardIcon(MaterialIconKind.CalendarMonth);
        profit30Icon.Foreground = new ImmutableSolidColorBrush(0xFF7DD3FC);
        var profit30Card = new Border
        {
            Classes = { "premium-card", "hover-card" },
            Child = CardBody("近 30 天收益", Profit30Text, Count30Text, PremiumIcon(profit30Icon)),
        };
        Grid.SetColumn(profit30Card, 1);

        ProfitAllText = Named(
            WithResource(new TextBlock { Text = "—", FontSize = 25, FontWeight = FontWeight.SemiBold }, TextBlock.ForegroundProperty, "GARROREX.TextPrimary"),
            "ProfitAllText");
        CountAllText = Named(new TextBlock { Text = "0 次平仓", Classes = { "premium-note" } }, "CountAllText");
        var profitAllIcon = WithResource(new Border
        {
            Width = 40,
            Height = 40,
            CornerRadius = new CornerRadius(13),
            Child = WithResource(CardIcon(MaterialIconKind.Wallet), TemplatedControl.ForegroundProperty, "GARROREX.AccentText"),
        }, Border.BackgroundProperty, "GARROREX.AccentSoft");
        var profitAllCard = WithResource(new Border
        {
            Classes = { "premium-card", "hover-card" },
            ClipToBounds = true,
            Child = CardBody("累计已实现收益", ProfitAllText, CountAllText, profitAllIcon),
        }, Border.BackgroundProperty, "GARROREX.SidebarGradient");
        Grid.SetColumn(profitAllCard, 2);

        WinRateSummaryText = Named(
            new TextBlock { Text = "—", FontSize = 24, FontWeight = FontWeight.SemiBold, Foreground = positiveBrush },
            "WinRateSummaryText");
        WinRateNoteText = Named(new TextBlock { Text = "等待统计数据", Classes = { "premium-note" } }, "WinRateNoteText");
        var winRateIcon = CardIcon(MaterialIconKind.Trophy);
        winRateIcon.Foreground = positiveBrush;
        var winRateCard = new Border
        {
            Classes = { "premium-card", "green", "hover-card" },
            Child = CardBody("累计胜率", WinRateSummaryText, WinRateNoteText, PremiumIcon(winRateIcon)),
        };
        Grid.SetColumn(winRateCard, 3);

        var summaryGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,1.08*,*"),
            ColumnSpacing = 12,
            Children = { profit7Card, profit30Card, profitAllCard, winRateCard },
        };

        // Daily profit chart
        ChartSummaryText = Named(new TextBlock
        {
            Text = "净收益 —",
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = positiveBrush,
            VerticalAlignment = VerticalAlignment.Center,
        }, "ChartSummaryText");
        Grid.SetColumn(ChartSummaryText, 1);

        BarCanvas = Named(new Canvas(), "BarCanvas");
        BarCanvas.SizeChanged += BarCanvas_SizeChanged;

        ChartEmptyText = Named(WithResource(new TextBlock
        {
            Text = "近 30 天暂无平仓记录",
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsVisible = false,
        }, TextBlock.ForegroundProperty, "GARROREX.NavText"), "ChartEmptyText");

        var chartArea = new Grid
        {
            MinHeight = 330,
            Margin = new Thickness(0, 14, 0, 0),
            Children = { BarCanvas, ChartEmptyText },
        };
        Grid.SetRow(chartArea, 1);

        var chartCard = new Border
        {
            Classes = { "premium-card" },
            Padding = new Thickness(18),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new StackPanel
                            {
                                Spacing = 3,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        Text = "近 30 天每日平仓收益",
                                        FontSize = 16,
                                        FontWeight = FontWeight.SemiBold,
                                        Foreground = Brushes.White,
                                    },
                                    new TextBlock { Text = "柱高代表当日净收益，悬停可查看金额与交易次数", Classes = { "premium-note" } },
                                },
                            },
                            ChartSummaryText,
                        },
                    },
                    chartArea,
                },
            },
        };

        // Trade quality
        WinRateText = Named(
            new TextBlock { Text = "—", FontSize = 36, FontWeight = FontWeight.SemiBold, Foreground = positiveBrush },
            "WinRateText");
        WinCountText = Named(
            new TextBlock { Text = "盈利 0 次", Foreground = new ImmutableSolidColorBrush(0xFF6EE7A0), FontSize = 12 },
            "WinCountText");
        LossCountText = Named(
            new TextBlock { Text = "亏损 0 次", Foreground = lossBrush, FontSize = 12 },
            "LossCountText");
        WinRateBar = Named(WithResource(new ProgressBar
        {
            Minimum = 0,
            Maximum = 100,
            Height = 8,
            CornerRadius = new CornerRadius(4),
            Foreground = new ImmutableSolidColorBrush(0xFF22C55E),
        }, TemplatedControl.BackgroundProperty, "GARROREX.Border"), "WinRateBar");
        ProfitFactorText = Named(
            new TextBlock { Text = "—", FontSize = 17, FontWeight = FontWeight.SemiBold },
            "ProfitFactorText");
        AverageTradeText = Named(
            new TextBlock { Text = "—", FontSize = 15, FontWeight = FontWeight.SemiBold },
            "AverageTradeText");
        BestDayText = Named(
            new TextBlock { Text = "—", FontSize = 14, FontWeight = FontWeight.SemiBold, Foreground = positiveBrush },
            "BestDayText");
        WorstDayText = Named(
            new TextBlock { Text = "—", FontSize = 14, FontWeight = FontWeight.SemiBold, Foreground = lossBrush },
            "WorstDayText");

        var winLossChips = new StackPanel
        {
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                CountChip("GARROREX.PositiveBackground", WinCountText),
                CountChip("GARROREX.LossBackground", LossCountText),
            },
        };
        Grid.SetColumn(winLossChips, 1);

        var qualityCard = new GlassCard
        {
            Padding = new Thickness(18),
            Classes = { "hover-card" },
            Content = new StackPanel
            {
                Spacing = 13,
                Children =
                {
                    new StackPanel
                    {
                        Spacing = 2,
                        Children =
                        {
                            SectionTitle("交易质量"),
                            ThemedText("胜率来自全部记录，明细取最近 100 笔", 13, "GARROREX.TextDim"),
                        },
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new StackPanel
                            {
                                Spacing = 4,
                                Children = { ThemedText("胜率", 13, "GARROREX.TextDim"), WinRateText },
                            },
                            winLossChips,
                        },
                    },
                    WinRateBar,
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,*"),
                        RowDefinitions = new RowDefinitions("Auto,Auto"),
                        ColumnSpacing = 9,
                        RowSpacing = 9,
                        Children =
                        {
                            MetricTile(0, 0, "盈亏比", ProfitFactorText),
                            MetricTile(0, 1, "平均每笔", AverageTradeText),
                            MetricTile(1, 0, "最佳收益日", BestDayText),
                            MetricTile(1, 1, "最大亏损日", WorstDayText),
                        },
                    },
                },
            },
        };
        Grid.SetColumn(qualityCard, 1);

        var chartRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.85*,*"),
            ColumnSpacing = 14,
            Children = { chartCard, qualityCard },
        };

        // Recent closes
        RecentItems = Named(new ItemsControl(), "RecentItems");
        RecentItems.ItemTemplate = new Avalonia.Controls.Templates.FuncDataTemplate<TalveRo.Models.ClosedPosition>((_, _) => BuildClosedTradeRow());
        RecentEmptyText = Named(WithResource(new TextBlock
        {
            Text = "暂无平仓记录",
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsVisible = false,
        }, TextBlock.ForegroundProperty, "GARROREX.TextDim"), "RecentEmptyText");

        var sortNote = ThemedText("按平仓时间倒序", 12, "GARROREX.TextMuted");
        sortNote.VerticalAlignment = VerticalAlignment.Center;
        Grid.SetColumn(sortNote, 1);

        var recentCard = new GlassCard
        {
            Padding = new Thickness(18),
            Classes = { "hover-card" },
            Content = new StackPanel
            {
                Spacing = 10,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new StackPanel
                            {
                                Spacing = 2,
                                Children =
                                {
                                    SectionTitle("近期平仓"),
                                    ThemedText("最近 6 笔已实现收益", 13, "GARROREX.TextDim"),
                                },
                            },
                            sortNote,
                        },
                    },
                    new Border
                    {
                        BorderBrush = new ImmutableSolidColorBrush(0xFFE8EEF5),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(13),
                        ClipToBounds = true,
                        Child = new Grid { Children = { RecentItems, RecentEmptyText } },
                    },
                },
            },
        };

        // Profit structure
        PositiveDaysText = Named(
            new TextBlock { Text = "—", FontSize = 17, FontWeight = FontWeight.SemiBold, Foreground = positiveBrush },
            "PositiveDaysText");
        NegativeDaysText = Named(
            new TextBlock { Text = "—", FontSize = 17, FontWeight = FontWeight.SemiBold, Foreground = lossBrush },
            "NegativeDaysText");
        StreakText = Named(
            new TextBlock { Text = "—", FontSize = 15, FontWeight = FontWeight.SemiBold },
            "StreakText");
        AverageDayText = Named(
            new TextBlock { Text = "—", FontSize = 15, FontWeight = FontWeight.SemiBold },
            "AverageDayText");
        BestTradeText = Named(
            new TextBlock { Text = "—", FontSize = 13, FontWeight = FontWeight.SemiBold, Foreground = positiveBrush },
            "BestTradeText");
        Grid.SetColumn(BestTradeText, 1);
        WorstTradeText = Named(
            new TextBlock { Text = "—", FontSize = 13, FontWeight = FontWeight.SemiBold, Foreground = lossBrush },
            "WorstTradeText");
        Grid.SetColumn(WorstTradeText, 1);

        var extremesPanel = WithResource(WithResource(new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12),
            Child = new StackPanel
            {
                Spacing = 7,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children = { ThemedText("最近 100 笔最佳", 12, "GARROREX.TextDim"), BestTradeText },
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children = { ThemedText("最近 100 笔最大亏损", 12, "GARROREX.TextDim"), WorstTradeText },
                    },
                },
            },
        }, Border.BackgroundProperty, "GARROREX.PanelRaised"), Border.BorderBrushProperty, "GARROREX.Border");

        var structureCard = new GlassCard
        {
            Padding = new Thickness(18),
            Classes = { "hover-card" },
            Content = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new StackPanel
                    {
                        Spacing = 2,
                        Children =
                        {
                            SectionTitle("收益结构"),
                            ThemedText("观察收益稳定性与近期节奏", 13, "GARROREX.TextDim"),
                        },
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,*"),
                        RowDefinitions = new RowDefinitions("Auto,Auto"),
                        ColumnSpacing = 9,
                        RowSpacing = 9,
                        Children =
                        {
                            MetricTile(0, 0, "盈利交易日", PositiveDaysText),
                            MetricTile(0, 1, "亏损交易日", NegativeDaysText),
                            MetricTile(1, 0, "最近连续", StreakText),
                            MetricTile(1, 1, "近 30 天日均", AverageDayText),
                        },
                    },
                    extremesPanel,
                },
            },
        };
        Grid.SetColumn(structureCard, 1);

        var recentRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.55*,*"),
            ColumnSpacing = 14,
            Children = { recentCard, structureCard },
        };

        // Error panel
        ErrorText = Named(new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFFB33A3A),
            TextWrapping = TextWrapping.Wrap,
        }, "ErrorText");
        ErrorPanel = Named(new Border
        {
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0x12D14343),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(12),
            Child = ErrorText,
        }, "ErrorPanel");

        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Margin = new Thickness(22),
                Spacing = 15,
                Children = { header, summaryGrid, chartRow, recentRow, ErrorPanel },
            },
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Registers the class-based styles that rows, chips, tiles and tags opt into. When two styles
    /// match, the later one sets the value, which is how loss and the per-reason classes replace
    /// the defaults registered before them.
    /// </summary>
    private void AddViewStyles()
    {
        Styles.Add(new Style(x => x.OfType<Border>().Class("analytics-row"))
        {
            Setters =
            {
                ResourceSetter(Border.BackgroundProperty, "GARROREX.TableRow"),
                ResourceSetter(Border.BorderBrushProperty, "GARROREX.BorderSubtle"),
                new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                new Setter(Border.PaddingProperty, new Thickness(16, 12)),
                new Setter(Layoutable.MinHeightProperty, 66d),
            },
        });
        // pointerover is a pseudo-class, so this background applies only while the pointer is over
        // the row.
        Styles.Add(new Style(x => x.OfType<Border>().Class("analytics-row").Class(":pointerover"))
        {
            Setters = { ResourceSetter(Border.BackgroundProperty, "GARROREX.TableRowHover") },
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("profit-chip"))
        {
            Setters =
            {
                ResourceSetter(Border.BackgroundProperty, "GARROREX.PositiveBackground"),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(9)),
                new Setter(Border.PaddingProperty, new Thickness(9, 5)),
            },
        });
        // Text inside a chip takes the positive brush by default; the loss rule below replaces it.
        Styles.Add(new Style(x => x.OfType<Border>().Class("profit-chip").Descendant().OfType<TextBlock>())
        {
            Setters = { ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.PositiveText") },
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("profit-chip").Class("loss"))
        {
            Setters = { ResourceSetter(Border.BackgroundProperty, "GARROREX.LossBackground") },
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("profit-chip").Class("loss").Descendant().OfType<TextBlock>())
        {
            Setters = { ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.LossText") },
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("metric-tile"))
        {
            Setters =
            {
                ResourceSetter(Border.BackgroundProperty, "GARROREX.PanelRaised"),
                ResourceSetter(Border.BorderBrushProperty, "GARROREX.Border"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                new Setter(Border.PaddingProperty, new Thickness(12)),
            },
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("reason-tag"))
        {
            Setters =
            {
                ResourceSetter(Border.BackgroundProperty, "GARROREX.NeutralTagBackground"),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(7)),
                new Setter(Border.PaddingProperty, new Thickness(7, 3)),
            },
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("reason-tag").Descendant().OfType<TextBlock>())
        {
            Setters =
            {
                ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.NeutralTagText"),
                new Setter(TextBlock.FontSizeProperty, 11d),
            },
        });
        // Registered after the neutral tag rules so a reason class overrides them; if several
        // flags were set at once, the last registered class would win.
        AddReasonTagStyles("fixed", "GARROREX.PositiveBackground", "GARROREX.PositiveText");
        AddReasonTagStyles("trailing", "GARROREX.WarningBackground", "GARROREX.WarningText");
        AddReasonTagStyles("manual", "GARROREX.AccentSoft", "GARROREX.AccentText");
        AddReasonTagStyles("stop", "GARROREX.LossBackground", "GARROREX.LossText");
    }

    /// <summary>
    /// Adds a background rule for the tag and a foreground rule for any text inside it, both keyed
    /// to the same class.
    /// </summary>
    private void AddReasonTagStyles(string tagClass, string backgroundKey, string textKey)
    {
        Styles.Add(new Style(x => x.OfType<Border>().Class("reason-tag").Class(tagClass))
        {
            Setters = { ResourceSetter(Border.BackgroundProperty, backgroundKey) },
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("reason-tag").Class(tagClass).Descendant().OfType<TextBlock>())
        {
            Setters = { ResourceSetter(TextBlock.ForegroundProperty, textKey) },
        });
    }

    /// <summary>
    /// A dynamic resource resolves when the style applies and follows later changes to that key,
    /// such as a theme switch.
    /// </summary>
    private static Setter ResourceSetter(AvaloniaProperty property, string key) =>
        new(property, new DynamicResourceExtension(key));

    /// <summary>
    /// Indexing with !property binds the property to the resource instead of setting a fixed value;
    /// returning the target lets calls nest.
    /// </summary>
    private static T WithResource<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        target[!property] = new DynamicResourceExtension(key);
        return target;
    }

    private static TextBlock ThemedText(string text, double fontSize, string brushKey) =>
        WithResource(new TextBlock { Text = text, FontSize = fontSize }, TextBlock.ForegroundProperty, brushKey);

    private static TextBlock SectionTitle(string text) =>
        new() { Text = text, FontSize = 16, FontWeight = FontWeight.SemiBold };

    private static MaterialIcon CardIcon(MaterialIconKind kind) =>
        new()
        {
            Kind = kind,
            Width = 20,
            Height = 20,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };

    private static Border PremiumIcon(Control icon) =>
        new() { Width = 40, Height = 40, Classes = { "premium-icon" }, Child = icon };

    /// <summary>
    /// Moving the icon host into the auto-sized second column changes the caller's control as a
    /// side effect.
    /// </summary>
    private static Grid CardBody(string label, TextBlock value, TextBlock note, Border iconHost)
    {
        Grid.SetColumn(iconHost, 1);
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new StackPanel
                {
                    Spacing = 5,
                    Children =
                    {
                        new TextBlock { Text = label, Classes = { "premium-label" } },
                        value,
                        note,
                    },
                },
                iconHost,
            },
        };
    }

    private static Border CountChip(string backgroundKey, TextBlock text) =>
        WithResource(new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(9, 4),
            Child = text,
        }, Border.BackgroundProperty, backgroundKey);

    /// <summary>
    /// Row and column are set on the tile itself, so callers can list tiles in any order.
    /// </summary>
    private static Border MetricTile(int row, int column, string caption, TextBlock value)
    {
        var tile = new Border
        {
            Classes = { "metric-tile" },
            Child = new StackPanel
            {
                Spacing = 3,
                Children = { ThemedText(caption, 12, "GARROREX.TextDim"), value },
            },
        };
        Grid.SetRow(tile, row);
        Grid.SetColumn(tile, column);
        return tile;
    }

    private AnalyticsSummary BuildSummaryFromTrades(AnalyticsTrade[] trades)
    {
        var now = DateTimeOffset.Now;
        // Midnight at the start of the window's first day, as SumByDays counts the profits.
        var cutoff7 = now.Date.AddDays(-6);
        var cutoff30 = now.Date.AddDays(-29);
        // A trade without a close or open time lands on today. One without any profit figure
        // counts as 0, so it is neither a win nor a loss.
        var dailyRecords = trades
            .Select(item => new AnalyticsDailyRecord
            {
                ClosedAt = item.ClosedAt ?? item.OpenedAt ?? now,
                RealizedPnl = item.NetRealizedPnl ?? item.RealizedPnlFromAllQty ?? 0,
                TradeCount = 1,
            })
            .ToArray();

        // Wins and losses use > 0 and < 0, so break-even trades appear only in totals; the date
        // test matches SumByDays, so counts and sums cover the same trades.
        return new AnalyticsSummary
        {
            Profit7dUsdt = SumByDays(dailyRecords, 7),
            Profit30dUsdt = SumByDays(dailyRecords, 30),
            ProfitAllUsdt = dailyRecords.Sum(item => item.RealizedPnl),
            WinningTrades7d = dailyRecords.Where(item => item.RealizedPnl > 0 && item.ClosedAt.Date >= cutoff7).Sum(item => item.TradeCount),
            LosingTrades7d = dailyRecords.Where(item => item.RealizedPnl < 0 && item.ClosedAt.Date >= cutoff7).Sum(item => item.TradeCount),
            WinningTrades30d = dailyRecords.Where(item => item.RealizedPnl > 0 && item.ClosedAt.Date >= cutoff30).Sum(item => item.TradeCount),
            LosingTrades30d = dailyRecords.Where(item => item.RealizedPnl < 0 && item.ClosedAt.Date >= cutoff30).Sum(item => item.TradeCount),
            WinningTradesAll = dailyRecords.Where(item => item.RealizedPnl > 0).Sum(item => item.TradeCount),
            LosingTradesAll = dailyRecords.Where(item => item.RealizedPnl < 0).Sum(item => item.TradeCount),
            DailyProfit30d = BuildDailyProfitListByDays(dailyRecords, 30),
        };
    }

    /// <summary>
    /// Every figure comes from the trades passed in, which is why RefreshAsync calls this twice:
    /// once with all closes and once with the newest 100.
    /// </summary>
    private AnalyticsTradeQuality BuildTradeQualityFromTrades(AnalyticsTrade[] trades)
    {
        var records = trades
            .Select(item => new AnalyticsTradeRecord
            {
                Id = item.Id ?? string.Empty,
                Symbol = item.Symbol ?? string.Empty,
                Side = item.Side ?? string.Empty,
                ReasonCode = StringOrEmpty(item.SettlementStrategy),
                ReasonText = StringOrEmpty(item.SettlementStrategyLabel),
                ClosedAt = item.ClosedAt ?? item.OpenedAt ?? DateTimeOffset.Now,
                RealizedPnl = item.NetRealizedPnl ?? item.RealizedPnlFromAllQty ?? 0,
            })
            .ToArray();

        // A zero trade is in neither array but stays in records, so it lowers the win rate: 3 wins
        // out of 4 trades give 75%.
        var wins = records.Where(item => item.RealizedPnl > 0).ToArray();
        var losses = records.Where(item => item.RealizedPnl < 0).ToArray();
        // Ties for best or worst break toward the latest close. With no wins or no losses, the
        // entry is a placeholder carrying the given message rather than null.
        return new AnalyticsTradeQuality
        {
            TradeCount = records.Length,
            WinCount = wins.Length,
            LossCount = losses.Length,
            WinRatePct = records.Length == 0 ? null : wins.Length * 100m / records.Length,
            AverageWinUsdt = wins.Length == 0 ? null : wins.Average(item => item.RealizedPnl),
            AverageLossUsdt = losses.Length == 0 ? null : losses.Average(item => item.RealizedPnl),
            ProfitFactor = CalculateProfitFactorFromTrades(records),
            AverageTradeUsdt = records.Length == 0 ? null : records.Average(item => item.RealizedPnl),
            BestTradeUsdt = wins.Length == 0 ? null : wins.Max(item => item.RealizedPnl),
            WorstTradeUsdt = losses.Length == 0 ? null : losses.Min(item => item.RealizedPnl),
            BestTrade = ReasonTrade(wins.OrderByDescending(item => item.RealizedPnl).ThenByDescending(item => item.ClosedAt).FirstOrDefault(), "还没有可展示的盈利平仓记录。"),
            WorstTrade = ReasonTrade(losses.OrderBy(item => item.RealizedPnl).ThenByDescending(item => item.ClosedAt).FirstOrDefault(), "还没有可展示的亏损平仓记录。"),
            RecentTrades = records
                .OrderByDescending(item => item.ClosedAt)
                .Take(6)
                .Select(item => ReasonTrade(item, null)!)
                .ToArray(),
        };
    }

    /// <summary>
    /// Returns exactly days entries, oldest first and ending today, with zero entries for days
    /// without trades. For a 30-day window, index 0 is 29 days ago and index 29 is today.
    /// </summary>
    private AnalyticsDailyProfit[] BuildDailyProfitListByDays(AnalyticsDailyRecord[] records, int days)
    {
        var today = DateTimeOffset.Now.Date;
        var cutoff = today.AddDays(-(days - 1));
        // Keys are calendar dates of each close in its own offset, and the lookup below must
        // produce the same date value to find them.
        var byDay = records
            .Where(item => item.ClosedAt.Date >= cutoff)
            .GroupBy(item => item.ClosedAt.Date)
            .ToDictionary(group => group.Key, group => new AnalyticsDailyProfit
            {
                Day = group.Key.ToString("yyyy-MM-dd"),
                ProfitUsdt = group.Sum(item => item.RealizedPnl),
                TradeCount = group.Sum(item => item.TradeCount),
            });

        return Enumerable.Range(0, days)
            .Select(index =>
            {
                var day = today.AddDays(-(days - 1 - index));
                return byDay.TryGetValue(day, out var value)
                    ? value
                    : new AnalyticsDailyProfit
                    {
                        Day = day.ToString("yyyy-MM-dd"),
                        ProfitUsdt = 0,
                        TradeCount = 0,
                    };
            })
            .ToArray();
    }

    /// <summary>
    /// Covers the last days calendar days including today: with days set to 7 and today the 10th,
    /// closes from midnight of the 4th onward count.
    /// </summary>
    private decimal SumByDays(AnalyticsDailyRecord[] items, int days)
    {
        var cutoff = DateTimeOffset.Now.Date.AddDays(-(days - 1));
        return items.Where(item => item.ClosedAt.Date >= cutoff).Sum(item => item.RealizedPnl);
    }

    /// <summary>
    /// Gross profit divided by absolute gross loss, rounded to two places: wins of 30 and 20
    /// against losses of −10 and −15 give 50 / 25 = 2.00. With no losses it returns 999.99 if
    /// anything was won and null otherwise, which the card shows as —.
    /// </summary>
    private static decimal? CalculateProfitFactorFromTrades(AnalyticsTradeRecord[] trades)
    {
        var grossProfit = trades.Where(item => item.RealizedPnl > 0).Sum(item => item.RealizedPnl);
        var grossLossAbs = Math.Abs(trades.Where(item => item.RealizedPnl < 0).Sum(item => item.RealizedPnl));
        if (grossLossAbs <= 0)
        {
            return grossProfit > 0 ? 999.99m : null;
        }

        return Math.Round(grossProfit / grossLossAbs, 2);
    }

    private static string StringOrEmpty(string? value) => value ?? string.Empty;

    /// <summary>
    /// With no trade it returns null when no empty text is given, or a placeholder otherwise; a
    /// blank reason text falls back to the reason code.
    /// </summary>
    private static AnalyticsTradeReason? ReasonTrade(AnalyticsTradeRecord? item, string? emptyText)
    {
        if (item is null)
        {
            return emptyText is null
                ? null
                : new AnalyticsTradeReason { Symbol = "暂无数据", ReasonText = emptyText };
        }

        return new AnalyticsTradeReason
        {
            Id = item.Id,
            Symbol = item.Symbol,
            Side = item.Side,
            ReasonCode = item.ReasonCode,
            ReasonText = string.IsNullOrWhiteSpace(item.ReasonText) ? item.ReasonCode : item.ReasonText,
            ClosedAt = item.ClosedAt,
            RealizedPnl = item.RealizedPnl,
        };
    }

}
