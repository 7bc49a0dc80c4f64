/*
 * Builds the whole account dashboard in code, so no markup file is involved. The constructor calls
 * InitializeComponent, which stacks six sections, from the hero banner down to the positions and
 * status row, inside one scroll viewer. Each Build method creates its controls and stores the ones
 * that change later in fields. It also registers them by name in the view's private NameScope,
 * which is attached and completed only after every section exists. Theme-dependent brushes are
 * bound to resources rather than set once. The page buttons carry a page key in Tag and share the
 * OpenPage_Click handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Material.Icons;
using Material.Icons.Avalonia;
using SukiUI.Controls;

namespace SelneVo.Suki.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// Icon kinds shared by several places. TotalValueIconKind marks the total-equity card and the
    /// spot tile, FuturesIconKind marks the futures card, the asset-structure header and the
    /// futures tile, and ProfitIconKind marks both the floating P&amp;L card and the
    /// realized-profit card.
    /// </summary>
    private const MaterialIconKind TotalValueIconKind = MaterialIconKind.WalletOutline;
    private const MaterialIconKind ProfitIconKind = MaterialIconKind.TrendingUp;
    private const MaterialIconKind FuturesIconKind = MaterialIconKind.ChartLine;

    /// <summary>
    /// A private name scope that Named fills while the sections are built. InitializeComponent then
    /// attaches it to this view, so name lookups from the view resolve to these elements.
    /// </summary>
    private readonly NameScope _nameScope = new();

    /// <summary>
    /// Each of these control references starts as null! and is assigned once by a Build method
    /// during InitializeComponent. Any code that touches them must run after the constructor has
    /// finished building the tree.
    /// </summary>
    private TextBlock AvatarText = null!;
    private TextBlock GreetingText = null!;
    private TextBlock ScopeText = null!;
    private Ellipse HeroEngineDot = null!;
    private TextBlock HeroEngineText = null!;
    private TextBlock HeroTradeText = null!;
    private TextBlock HeroExchangeText = null!;
    private TextBlock HeroPositionText = null!;
    private TextBlock LicenseRemainingText = null!;
    private TextBlock LicenseExpireText = null!;
    private Border ErrorPanel = null!;
    private TextBlock ErrorText = null!;
    private TextBlock TotalValueText = null!;
    private TextBlock TotalHoldingPnlText = null!;
    private TextBlock HoldingPnlHeroText = null!;
    private TextBlock HoldingPnlScopeText = null!;
    private TextBlock FuturesHeroText = null!;
    private TextBlock TotalProfitText = null!;
    private TextBlock ClosedCountText = null!;
    private TextBlock ChartProfitText = null!;
    private Canvas ChartCanvas = null!;
    private TextBlock AssetStructureNote = null!;
    private TextBlock CardTotalValueText = null!;
    private TextBlock CardTotalPnlText = null!;
    private TextBlock SpotUsdtLabel = null!;
    private TextBlock SpotUsdtText = null!;
    private TextBlock FuturesTotalText = null!;
    private TextBlock HoldingValueText = null!;
    private TextBlock FuturesPnlText = null!;
    private ItemsControl PositionItems = null!;
    private Ellipse EngineDot = null!;
    private TextBlock EngineText = null!;
    private Ellipse TradingDot = null!;
    private TextBlock TradingText = null!;
    private Ellipse ExchangeDot = null!;
    private TextBlock ExchangeText = null!;
    private TextBlock CacheTimeText = null!;
    private TextBlock TodoCountText = null!;
    private ItemsControl TodoItems = null!;
    private TextBlock TodoEmptyText = null!;

    public DashboardView()
    {
        // The tree and all field references must exist before the AttachedToVisualTree handler can
        // fire LoadAsync, so building comes first.
        InitializeComponent();
        // Loads when first shown and again each time the shell shows the page anew.
        AttachedToVisualTree += (_, _) => _ = LoadAsync();
    }

    /// <summary>
    /// The order of the Add calls is the top-to-bottom order on screen. The name scope is attached
    /// and completed only after every Build method has run, because every Named registration
    /// happens inside those methods. A new named element must therefore be created inside a Build
    /// method, not after Complete.
    /// </summary>
    private void InitializeComponent()
    {
        var root = new StackPanel { Margin = new Thickness(22), Spacing = 16 };
        Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = root };

        root.Children.Add(BuildHero());
        root.Children.Add(BuildErrorPanel());
        root.Children.Add(BuildMetricsHeader());
        root.Children.Add(BuildMetricCards());
        root.Children.Add(BuildAnalyticsRow());
        root.Children.Add(BuildOverviewRow());

        NameScope.SetNameScope(this, _nameScope);
        _nameScope.Complete();
    }

    /// <summary>
    /// Gives the element a Name and registers it in the shared scope under the same string, then
    /// returns the element so calls can wrap an initializer inline. Names must be unique within the
    /// scope.
    /// </summary>
    private T Named<T>(T element, string name) where T : StyledElement
    {
        element.Name = name;
        _nameScope.Register(name, element);
        return element;
    }

    /// <summary>
    /// Binds the property to the resource observable rather than copying the value once. The brush
    /// is resolved from wherever the element sits in the tree and updates when the resource
    /// changes, such as on a theme switch. It returns the same element, so calls can be nested to
    /// bind two different properties.
    /// </summary>
    private static T Themed<T>(T element, AvaloniaProperty property, string resourceKey) where T : StyledElement
    {
        element.Bind(property, element.GetResourceObservable(resourceKey));
        return element;
    }

    /// <summary>
    /// The value is packed as ARGB, with the high byte as alpha. The 0x18…, 0x20… and 0x28…
    /// prefixes used below therefore give translucent overlays on the gradient.
    /// </summary>
    private static IBrush Solid(uint argb) => new ImmutableSolidColorBrush(argb);

    /// <summary>
    /// Builds the gradient banner, with the identity and status chips on the left and the license
    /// box and page shortcuts on the right. It assigns the hero and license fields as it goes.
    /// </summary>
    private Border BuildHero()
    {
        AvatarText = Named(new TextBlock
        {
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFFFFFFFF),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        }, "AvatarText");
        GreetingText = Named(new TextBlock
        {
            FontSize = 27,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFFFFFFFF),
            VerticalAlignment = VerticalAlignment.Center,
        }, "GreetingText");
        // ScopeText gets no initial text here, so it stays empty until something else sets it.
        ScopeText = Named(new TextBlock { FontSize = 14, Foreground = Solid(0xFFCEDCFF) }, "ScopeText");
        HeroEngineDot = Named(new Ellipse { Width = 7, Height = 7, VerticalAlignment = VerticalAlignment.Center }, "HeroEngineDot");
        // Each chip starts out showing its caption as its text.
        HeroEngineText = Named(HeroChipText("引擎"), "HeroEngineText");
        HeroTradeText = Named(HeroChipText("交易模式"), "HeroTradeText");
        HeroExchangeText = Named(HeroChipText("交易所"), "HeroExchangeText");
        HeroPositionText = Named(HeroChipText("持仓额度"), "HeroPositionText");
        // Starts with a loading caption. LicenseExpireText starts with a dash placeholder.
        LicenseRemainingText = Named(new TextBlock
        {
            Text = "读取中",
            FontSize = 18,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFFFFFFFF),
        }, "LicenseRemainingText");
        LicenseExpireText = Named(new TextBlock { Text = "—", FontSize = 14, Foreground = Solid(0xFFCEDCFF) }, "LicenseExpireText");

        // The renew button sits in the Auto column of the license box's inner grid, so it keeps
        // its natural width while the text stack takes the rest.
        var renewButton = new Button
        {
            Content = "续期授权",
            Classes = { "Flat", "Rounded" },
            Background = Solid(0x28FFFFFF),
            Foreground = Solid(0xFFFFFFFF),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(renewButton, 1);
        // RenewLicense_Click is the only handler wired to this button.
        renewButton.Click += RenewLicense_Click;

        // The left column stacks a fixed caption, the avatar and greeting row, the scope line, and
        // a row of four chips. Only the engine chip carries a status dot next to its text.
        var identity = new StackPanel
        {
            Spacing = 7,
            Children =
            {
                new TextBlock
                {
                    Text = "ACCOUNT DASHBOARD",
                    FontSize = 12,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Solid(0xFFA9C4FF),
                    LetterSpacing = 1.8,
                },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 12,
                    Children =
                    {
                        new Border
                        {
                            Width = 46,
                            Height = 46,
                            CornerRadius = new CornerRadius(15),
                            Background = Solid(0x26FFFFFF),
                            VerticalAlignment = VerticalAlignment.Center,
                            Child = AvatarText,
                        },
                        GreetingText,
                    },
                },
                ScopeText,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Margin = new Thickness(0, 10, 0, 0),
                    Children =
                    {
                        HeroChip(new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 6,
                            Children = { HeroEngineDot, HeroEngineText },
                        }),
                        HeroChip(HeroTradeText),
                        HeroChip(HeroExchangeText),
                        HeroChip(HeroPositionText),
                    },
                },
            },
        };

        // A fixed 320-pixel column in the banner's Auto column, holding the license box and three
        // right-aligned page buttons.
        var license = new StackPanel
        {
            Width = 320,
            Spacing = 10,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
                new Border
                {
                    Background = Solid(0x20FFFFFF),
                    BorderBrush = Solid(0x35FFFFFF),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(14),
                    Padding = new Thickness(14),
                    Child = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new StackPanel
                            {
                                Spacing = 3,
                                Children =
                                {
                                    new TextBlock { Text = "授权状态", FontSize = 14, Foreground = Solid(0xFFCEDCFF) },
                                    LicenseRemainingText,
                                    LicenseExpireText,
                                },
                            },
                            renewButton,
                        },
                    },
                },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Children =
                    {
                        HeroPageButton("当前持仓", "positions"),
                        HeroPageButton("收益分析", "analytics"),
                        HeroPageButton("风控告警", "alerts"),
                    },
                },
            },
        };
        // Places the license stack in column 1 of the banner grid, so the identity stack fills the
        // remaining star width.
        Grid.SetColumn(license, 1);

        // The gradient runs diagonally from the top-left to the bottom-right corner in relative
        // units, with stops at 0, 0.58 and 1. It therefore scales with the banner's size.
        // ClipToBounds keeps content from drawing outside the border.
        return new Border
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
                    new GradientStop(Color.FromUInt32(0xFF0F172A), 0.00),
                    new GradientStop(Color.FromUInt32(0xFF1E3A8A), 0.58),
                    new GradientStop(Color.FromUInt32(0xFF2563EB), 1.00),
                },
            },
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                ColumnSpacing = 24,
                Children = { identity, license },
            },
        };
    }

    /// <summary>
    /// Shared text style for the four hero chips.
    /// </summary>
    private static TextBlock HeroChipText(string text) =>
        new TextBlock { Text = text, FontSize = 14, Foreground = Solid(0xFFFFFFFF) };

    /// <summary>
    /// A rounded translucent pill that wraps whatever content it is given, either a text block or
    /// the dot-and-text stack.
    /// </summary>
    private static Border HeroChip(Control content) => new Border
    {
        Background = Solid(0x18FFFFFF),
        BorderBrush = Solid(0x35FFFFFF),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(16),
        Padding = new Thickness(10, 5),
        Child = content,
    };

    /// <summary>
    /// The page key goes into Tag, and every such button shares OpenPage_Click. A new shortcut
    /// needs only a new key, not a new handler.
    /// </summary>
    private Button HeroPageButton(string content, string page)
    {
        var button = new Button
        {
            Content = content,
            Classes = { "Flat", "Rounded" },
            Background = Solid(0x18FFFFFF),
            Foreground = Solid(0xFFFFFFFF),
            Tag = page,
        };
        button.Click += OpenPage_Click;
        return button;
    }

    /// <summary>
    /// The panel starts hidden, and the text wraps so that long messages grow the panel's height
    /// instead of overflowing.
    /// </summary>
    private Border BuildErrorPanel()
    {
        ErrorText = Named(new TextBlock { Foreground = Solid(0xFFB33A3A), TextWrapping = TextWrapping.Wrap }, "ErrorText");
        ErrorPanel = Named(new Border
        {
            IsVisible = false,
            Background = Solid(0x12D14343),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14),
            Child = ErrorText,
        }, "ErrorPanel");
        return ErrorPanel;
    }

    /// <summary>
    /// Static because nothing in it is named or changed later.
    /// </summary>
    private static Grid BuildMetricsHeader()
    {
        var summary = Themed(new TextBlock { Text = "总权益 · 浮动盈亏 · 合约 · 收益", FontSize = 13 }, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        Grid.SetColumn(summary, 1);

        // The bottom margin of -4 pulls the metric cards up. The root's 16-pixel spacing then
        // leaves an effective gap of 12 below this header.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(2, 2, 2, -4),
            Children =
            {
                new TextBlock { Text = "核心指标", FontSize = 16, FontWeight = FontWeight.SemiBold },
                summary,
            },
        };
    }

    /// <summary>
    /// Four equal star columns with 12-pixel spacing, one card each. MetricCard places each card in
    /// its column from the index passed to it.
    /// </summary>
    private Grid BuildMetricCards()
    {
        TotalValueText = Named(MetricValue(), "TotalValueText");
        TotalHoldingPnlText = Named(MetricNote(), "TotalHoldingPnlText");
        HoldingPnlHeroText = Named(MetricValue(), "HoldingPnlHeroText");
        HoldingPnlScopeText = Named(MetricNote(), "HoldingPnlScopeText");
        FuturesHeroText = Named(MetricValue(), "FuturesHeroText");
        // The realized-profit value uses its own size and fixed foreground instead of the shared
        // MetricValue style.
        TotalProfitText = Named(new TextBlock
        {
            FontSize = 25,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF4ADE80),
        }, "TotalProfitText");
        ClosedCountText = Named(MetricNote(), "ClosedCountText");

        // This note has fixed text and no name, unlike the other three notes, which are named so
        // they can be updated.
        var futuresNote = MetricNote();
        futuresNote.Text = "合约账户可用权益";

        // Every card gets premium-card and hover-card. The first card also gets blue and the last
        // gets green, as extra style classes.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            ColumnSpacing = 12,
            Children =
            {
                MetricCard(0, "账户总权益", TotalValueText, TotalHoldingPnlText,
                    Themed(new MaterialIcon { Kind = TotalValueIconKind, Width = 21, Height = 21 }, TemplatedControl.ForegroundProperty, "GARROREX.AccentText"),
                    "premium-card", "blue", "hover-card"),
                MetricCard(1, "浮动盈亏", HoldingPnlHeroText, HoldingPnlScopeText,
                    new MaterialIcon { Kind = ProfitIconKind, Width = 21, Height = 21, Foreground = Solid(0xFF5EEAD4) },
                    "premium-card", "hover-card"),
                MetricCard(2, "合约权益", FuturesHeroText, futuresNote,
                    new MaterialIcon { Kind = FuturesIconKind, Width = 21, Height = 21, Foreground = Solid(0xFFC4B5FD) },
                    "premium-card", "hover-card"),
                MetricCard(3, "累计已实现收益", TotalProfitText, ClosedCountText,
                    new MaterialIcon { Kind = ProfitIconKind, Width = 21, Height = 21, Foreground = Solid(0xFF4ADE80) },
                    "premium-card", "green", "hover-card"),
            },
        };
    }

    /// <summary>
    /// The shared value style. Its look beyond size and weight comes from the premium-value style
    /// class.
    /// </summary>
    private static TextBlock MetricValue() =>
        new TextBlock { FontSize = 25, FontWeight = FontWeight.SemiBold, Classes = { "premium-value" } };

    /// <summary>
    /// The note style comes entirely from the premium-note class.
    /// </summary>
    private static TextBlock MetricNote() => new TextBlock { Classes = { "premium-note" } };

    /// <summary>
    /// Builds a card with the label, value and note stacked on the left and a 42×42 icon badge in
    /// the Auto column on the right. The caller's value and note blocks are inserted directly, so
    /// the named fields keep pointing at the displayed controls.
    /// </summary>
    private static Border MetricCard(int column, string label, TextBlock value, TextBlock note, MaterialIcon icon, params string[] classes)
    {
        var iconBadge = new Border { Width = 42, Height = 42, Classes = { "premium-icon" }, Child = icon };
        Grid.SetColumn(iconBadge, 1);

        var card = new Border
        {
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children =
                {
                    new StackPanel
                    {
                        Spacing = 7,
                        Children =
                        {
                            new TextBlock { Text = label, Classes = { "premium-label" } },
                            value,
                            note,
                        },
                    },
                    iconBadge,
                },
            },
        };
        // Classes come in as a params array, so they are added after construction rather than in
        // the initializer.
        card.Classes.AddRange(classes);
        // The column applies to the outer four-column grid in BuildMetricCards, not to the card's
        // own grid.
        Grid.SetColumn(card, column);
        return card;
    }

    /// <summary>
    /// Builds the chart card and the asset-structure card side by side. The chart column takes 1.6
    /// shares of the width.
    /// </summary>
    private Grid BuildAnalyticsRow()
    {
        ChartProfitText = Named(new TextBlock
        {
            FontSize = 20,
            FontWeight = FontWeight.SemiBold,
            Foreground = Solid(0xFF248A5A),
        }, "ChartProfitText");
        // Puts the profit figure in the Auto column of the chart header, right of the title stack.
        Grid.SetColumn(ChartProfitText, 1);

        // Row 1 of the card's Auto,* grid, so the canvas takes all height left under the header,
        // but never less than 230.
        ChartCanvas = Named(new Canvas { MinHeight = 230, Margin = new Thickness(0, 14, 0, 0) }, "ChartCanvas");
        Grid.SetRow(ChartCanvas, 1);
        // Every size change of the canvas runs ChartCanvas_SizeChanged, which includes the first
        // layout pass that gives it a size.
        ChartCanvas.SizeChanged += ChartCanvas_SizeChanged;

        // The chart card has a two-row grid, with the header in row 0 by default and the canvas in
        // row 1.
        var chartCard = new GlassCard
        {
            Padding = new Thickness(18),
            Classes = { "hover-card" },
            Content = new Grid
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
                                    new TextBlock { Text = "收益表现", FontSize = 16, FontWeight = FontWeight.SemiBold },
                                    Themed(new TextBlock { Text = "每日平仓净盈利走势（USDT）", FontSize = 14 }, TextBlock.ForegroundProperty, "GARROREX.TextDim"),
                                },
                            },
                            ChartProfitText,
                        },
                    },
                    ChartCanvas,
                },
            },
        };

        // Named wraps Themed here, so the registered element is the same one whose foreground is
        // bound.
        AssetStructureNote = Named(Themed(new TextBlock { FontSize = 13 }, TextBlock.ForegroundProperty, "GARROREX.TextDim"), "AssetStructureNote");
        CardTotalValueText = Named(Themed(new TextBlock
        {
            FontSize = 29,
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(0, 4, 0, 0),
        }, TextBlock.ForegroundProperty, "GARROREX.TextPrimary"), "CardTotalValueText");
        // Row 1 of the total panel's three Auto rows. The label above stays in row 0 by default
        // and pnlRow goes in row 2.
        Grid.SetRow(CardTotalValueText, 1);
        CardTotalPnlText = Named(Themed(new TextBlock { FontSize = 13 }, TextBlock.ForegroundProperty, "GARROREX.TextMuted"), "CardTotalPnlText");
        // The spot label is named and has no initial text, unlike the fixed futures label, so its
        // caption can be changed later.
        SpotUsdtLabel = Named(Themed(new TextBlock { FontSize = 13 }, TextBlock.ForegroundProperty, "GARROREX.NavText"), "SpotUsdtLabel");
        SpotUsdtText = Named(AssetValue(), "SpotUsdtText");
        FuturesTotalText = Named(AssetValue(), "FuturesTotalText");
        HoldingValueText = Named(AssetValue(), "HoldingValueText");
        FuturesPnlText = Named(AssetValue(), "FuturesPnlText");

        // Both the background and the icon colour are theme-bound, so the badge follows theme
        // changes.
        var assetIcon = Themed(new Border
        {
            Width = 36,
            Height = 36,
            CornerRadius = new CornerRadius(12),
            Child = Themed(new MaterialIcon { Kind = FuturesIconKind, Width = 19, Height = 19 }, TemplatedControl.ForegroundProperty, "GARROREX.AccentText"),
        }, Border.BackgroundProperty, "GARROREX.AccentSoft");
        Grid.SetColumn(assetIcon, 1);

        var unitBadge = Themed(new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(7, 2),
            Child = Themed(new TextBlock { Text = "USDT", FontSize = 10 }, TextBlock.ForegroundProperty, "GARROREX.AccentText"),
        }, Border.BackgroundProperty, "GARROREX.AccentSoft");
        Grid.SetColumn(unitBadge, 1);

        var pnlRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 9, 0, 0),
            Children = { CardTotalPnlText, unitBadge },
        };
        // Third row of the total panel, with the P&L text on the left and the USDT badge in its
        // Auto column.
        Grid.SetRow(pnlRow, 2);

        // Two nested Themed calls bind the border brush and the background. The order does not
        // matter, because they target different properties.
        var totalPanel = Themed(Themed(new Border
        {
            CornerRadius = new CornerRadius(16),
            Padding = new Thickness(18),
            BorderThickness = new Thickness(1),
            ClipToBounds = true,
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                Children =
                {
                    Themed(new TextBlock { Text = "账户总权益", FontSize = 13 }, TextBlock.ForegroundProperty, "GARROREX.TextPrimary"),
                    CardTotalValueText,
                    pnlRow,
                },
            },
        }, Border.BorderBrushProperty, "GARROREX.BorderStrong"), Border.BackgroundProperty, "GARROREX.SidebarGradient");

        // The futures tile uses a fixed label and goes in column 1. The spot tile stays in column
        // 0 of the same two-column grid.
        var futuresTile = AssetTile(AssetLabel("合约权益"), FuturesTotalText, FuturesIconKind);
        Grid.SetColumn(futuresTile, 1);

        // Two equal tiles with 10-pixel spacing between them.
        var tiles = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            ColumnSpacing = 10,
            Children = { AssetTile(SpotUsdtLabel, SpotUsdtText, TotalValueIconKind), futuresTile },
        };

        var futuresPnlColumn = new StackPanel { Spacing = 4, Children = { AssetLabel("合约浮盈亏"), FuturesPnlText } };
        Grid.SetColumn(futuresPnlColumn, 1);

        // Holding value and futures floating P&L split the panel into two equal columns.
        var holdingPanel = Themed(Themed(new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(13),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                Children =
                {
                    new StackPanel { Spacing = 4, Children = { AssetLabel("持仓市值"), HoldingValueText } },
                    futuresPnlColumn,
                },
            },
        }, Border.BackgroundProperty, "GARROREX.PanelSoft"), Border.BorderBrushProperty, "GARROREX.Border");

        var assetCard = new GlassCard
        {
            Padding = new Thickness(18),
            Classes = { "hover-card" },
            Content = new StackPanel
            {
                Spacing = 14,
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
                                    new TextBlock { Text = "资产结构", FontSize = 17, FontWeight = FontWeight.SemiBold },
                                    AssetStructureNote,
                                },
                            },
                            assetIcon,
                        },
                    },
                    totalPanel,
                    tiles,
                    holdingPanel,
                },
            },
        };
        // Column 1 of the row grid. The chart card stays in column 0.
        Grid.SetColumn(assetCard, 1);

        // With 1.6* and * columns, a row 1300 wide loses 14 to spacing. The remaining 1286 splits
        // into about 791 for the chart and 495 for the asset card.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.6*,*"),
            ColumnSpacing = 14,
            Children = { chartCard, assetCard },
        };
    }

    /// <summary>
    /// A plain value style without theme binding, so its foreground is inherited.
    /// </summary>
    private static TextBlock AssetValue() => new TextBlock { FontSize = 15, FontWeight = FontWeight.SemiBold };

    /// <summary>
    /// A static caption that is theme-bound to the navigation text colour.
    /// </summary>
    private static TextBlock AssetLabel(string text) =>
        Themed(new TextBlock { Text = text, FontSize = 13 }, TextBlock.ForegroundProperty, "GARROREX.NavText");

    /// <summary>
    /// A raised tile with the label and value stacked on the left and a theme-coloured icon in the
    /// Auto column.
    /// </summary>
    private static Border AssetTile(TextBlock label, TextBlock value, MaterialIconKind iconKind)
    {
        var icon = Themed(new MaterialIcon
        {
            Kind = iconKind,
            Width = 18,
            Height = 18,
            VerticalAlignment = VerticalAlignment.Center,
        }, TemplatedControl.ForegroundProperty, "GARROREX.AccentText");
        Grid.SetColumn(icon, 1);

        // The background and border brush both come from theme resources.
        return Themed(Themed(new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(13),
            Padding = new Thickness(13),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children =
                {
                    new StackPanel { Spacing = 4, Children = { label, value } },
                    icon,
                },
            },
        }, Border.BackgroundProperty, "GARROREX.PanelRaised"), Border.BorderBrushProperty, "GARROREX.Border");
    }

    /// <summary>
    /// Builds the positions snapshot and the runtime status card, including the to-do list, and
    /// assigns the related fields.
    /// </summary>
    private Grid BuildOverviewRow()
    {
        // Opens the same positions page key as the hero's first shortcut, through the shared
        // OpenPage_Click handler.
        var viewAllButton = new Button { Content = "查看全部", Classes = { "Flat", "Rounded" }, Tag = "positions" };
        Grid.SetColumn(viewAllButton, 1);
        viewAllButton.Click += OpenPage_Click;

        // The template ignores both the item and the name-scope arguments and calls
        // BuildPositionItem for each item. The item becomes the generated control's data context,
        // so any bindings inside it read from that item.
        PositionItems = Named(new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildPositionItem()),
        }, "PositionItems");

        // The header row uses its own 1.25*,*,*,* grid. Position rows only line up under these
        // headers if they use the same column proportions, spacing and right margin.
        var positionsCard = new GlassCard
        {
            Padding = new Thickness(18),
            Classes = { "hover-card" },
            Content = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new TextBlock { Text = "持仓快照", FontSize = 16, FontWeight = FontWeight.SemiBold },
                            viewAllButton,
                        },
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("1.25*,*,*,*"),
                        ColumnSpacing = 8,
                        Margin = new Thickness(0, 0, 4, 0),
                        Children =
                        {
                            ColumnHeader("币种 / 账户", 0),
                            ColumnHeader("当前价格", 1),
                            ColumnHeader("市值", 2),
                            ColumnHeader("浮动盈亏", 3),
                        },
                    },
                    PositionItems,
                },
            },
        };

        // Three dot and text pairs, one per status column, all 8×8 dots with no initial fill.
        EngineDot = Named(new Ellipse { Width = 8, Height = 8 }, "EngineDot");
        EngineText = Named(StatusValue(), "EngineText");
        TradingDot = Named(new Ellipse { Width = 8, Height = 8 }, "TradingDot");
        TradingText = Named(StatusValue(), "TradingText");
        ExchangeDot = Named(new Ellipse { Width = 8, Height = 8 }, "ExchangeDot");
        ExchangeText = Named(StatusValue(), "ExchangeText");
        CacheTimeText = Named(Themed(new TextBlock { FontSize = 14 }, TextBlock.ForegroundProperty, "GARROREX.TextDim"), "CacheTimeText");
        TodoCountText = Named(Themed(new TextBlock { Text = "0 项", FontSize = 12 }, TextBlock.ForegroundProperty, "GARROREX.Accent"), "TodoCountText");
        // Each to-do entry is produced by BuildTodoItem, in the same way as the positions
        // template.
        TodoItems = Named(new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildTodoItem()),
        }, "TodoItems");
        // Visible by default. It sits outside the scroll viewer, below the list.
        TodoEmptyText = Named(Themed(new TextBlock
        {
            Text = "一切正常，暂无待处理事项",
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 14),
            IsVisible = true,
        }, TextBlock.ForegroundProperty, "GARROREX.TextDim"), "TodoEmptyText");

        // The count badge sits in the Auto column next to the to-do heading.
        var todoBadge = new Border
        {
            Background = Solid(0x10007AFF),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(8, 3),
            Child = TodoCountText,
        };
        Grid.SetColumn(todoBadge, 1);

        // The status card holds three equal status columns, the cache time, a divider, the to-do
        // header, and the list. The list is capped at 260 pixels and scrolls past that.
        var statusCard = new GlassCard
        {
            Padding = new Thickness(18),
            Classes = { "hover-card" },
            Content = new StackPanel
            {
                Spacing = 13,
                Children =
                {
                    new TextBlock { Text = "运行状态", FontSize = 16, FontWeight = FontWeight.SemiBold },
                    new UniformGrid
                    {
                        Columns = 3,
                        Children =
                        {
                            StatusColumn(EngineDot, "引擎", EngineText),
                            StatusColumn(TradingDot, "交易模式", TradingText),
                            StatusColumn(ExchangeDot, "交易所", ExchangeText),
                        },
                    },
                    CacheTimeText,
                    new Border { Height = 1, Background = Solid(0xFFE5E5EA), Margin = new Thickness(0, 4) },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new TextBlock { Text = "待处理事项", FontSize = 15, FontWeight = FontWeight.SemiBold },
                            todoBadge,
                        },
                    },
                    new ScrollViewer
                    {
                        MaxHeight = 260,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        Content = TodoItems,
                    },
                    TodoEmptyText,
                },
            },
        };
        // Column 1 of the row grid. The positions card takes column 0.
        Grid.SetColumn(statusCard, 1);

        // The same split rule as the analytics row, with 1.65 shares for positions against one for
        // status.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.65*,*"),
            ColumnSpacing = 14,
            Children = { positionsCard, statusCard },
        };
    }

    /// <summary>
    /// The first header stays in column 0 and keeps default left alignment. Every later header is
    /// moved to its column and right-aligned, so the numeric columns read flush right.
    /// </summary>
    private static TextBlock ColumnHeader(string text, int column)
    {
        var header = Themed(new TextBlock { Text = text, FontSize = 14 }, TextBlock.ForegroundProperty, "GARROREX.TextDim");
        if (column > 0)
        {
            Grid.SetColumn(header, column);
            header.TextAlignment = TextAlignment.Right;
        }
        return header;
    }

    /// <summary>
    /// The shared style for the three status values, which have no theme binding.
    /// </summary>
    private static TextBlock StatusValue() => new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold };

    /// <summary>
    /// Stacks the dot, a dim caption and the value, centred within its UniformGrid cell.
    /// </summary>
    private static StackPanel StatusColumn(Ellipse dot, string caption, TextBlock value) => new StackPanel
    {
        Spacing = 5,
        HorizontalAlignment = HorizontalAlignment.Center,
        Children =
        {
            dot,
            Themed(new TextBlock { Text = caption, FontSize = 14 }, TextBlock.ForegroundProperty, "GARROREX.TextDim"),
            value,
        },
    };
}
