/*
 * Shows the session's holdings as a two-column grid of cards built entirely in code, with a
 * summary line, an error banner and a details dialog that can close a position after a confirm
 * step. The constructor fills the page resources with three converters, adds the card styles,
 * builds the layout and then hooks loading to attachment, so the named controls exist before
 * LoadAsync writes to them. A card press stores its Holding in _selected, which the close and
 * confirm handlers re-check before calling the API and reloading. Theme colours come from resource
 * keys read through bindings or dynamic-resource setters, so they follow later resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;
using SelneVo.Suki.Services;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

public partial class PositionsView : UserControl
{
    /// <summary>
    /// Holds every control registered by Named; BuildLayout attaches it to this view and completes
    /// it, so registrations must all happen before that point.
    /// </summary>
    private readonly NameScope _nameScope = new();
    /// <summary>
    /// These fields are assigned once in BuildLayout; the null-forgiving initialisers only hold
    /// until then, and the event handlers rely on BuildLayout having run.
    /// </summary>
    private TextBlock SummaryText = null!;
    private Border ErrorPanel = null!;
    private TextBlock ErrorText = null!;
    private ItemsControl PositionList = null!;
    private TextBlock EmptyText = null!;
    private Grid DetailOverlay = null!;
    private TextBlock DetailTitleText = null!;
    private TextBlock DetailBalanceText = null!;
    private TextBlock DetailActualText = null!;
    private TextBlock DetailUntrackedText = null!;
    private TextBlock DetailEntryText = null!;
    private Button ClosePositionButton = null!;
    private StackPanel ConfirmPanel = null!;
    private TextBlock ConfirmText = null!;

    /// <summary>The holding whose details are open.</summary>
    private Holding? _selected;

    /// <summary>
    /// Order matters here: the converters must be in Resources before any card is built, because
    /// BuildPositionCard looks them up by key when the list materialises its items.
    /// </summary>
    public PositionsView()
    {
        // The card builder reads these converters from the page's resources.
        Resources["ProfitForeground"] = new FuncValueConverter<double, IBrush>(v => ThemeManager.GetBrush(v >= 0 ? "GARROREX.PositiveText" : "GARROREX.LossText"));
        // The asset converters take the Symbol value and give the card badge its background and
        // text colour.
        Resources["AssetBackground"] = new AssetBackgroundConverter();
        Resources["AssetForeground"] = new AssetForegroundConverter();
        // Styles go into this control's own Styles, so they reach only elements inside this view.
        AddViewStyles();
        BuildLayout();
        // Loads when first shown and again each time the shell shows the page anew.
        AttachedToVisualTree += (_, _) => _ = LoadAsync();
    }

    /// <summary>
    /// Sets the element's Name and registers it in the view's scope, then returns the same element
    /// so the call can wrap a constructor expression inline.
    /// </summary>
    private T Named<T>(T element, string name) where T : StyledElement
    {
        element.Name = name;
        // Registering the same name twice, or registering after the scope is completed, makes the
        // scope throw, so each name here is used once and only during BuildLayout.
        _nameScope.Register(name, element);
        return element;
    }

    /// <summary>
    /// Binds the property to a live resource lookup from the element itself, so the value resolves
    /// once the element sits in a tree that holds the key and updates if that resource changes.
    /// </summary>
    private static T Themed<T>(T element, AvaloniaProperty property, string resourceKey) where T : StyledElement
    {
        element.Bind(property, element.GetResourceObservable(resourceKey));
        return element;
    }

    /// <summary>
    /// A style setter that uses a dynamic resource reference, the style-side counterpart of Themed,
    /// so styled colours also follow resource changes.
    /// </summary>
    private static Setter ResourceSetter(AvaloniaProperty property, string key) => new(property, new DynamicResourceExtension(key));

    /// <summary>
    /// Builds one style from a selector function and its setters and appends it; later styles in
    /// the collection win over earlier ones when both set the same property.
    /// </summary>
    private void AddStyle(Func<Selector?, Selector> selector, params Setter[] setters)
    {
        var style = new Style(selector);
        foreach (var setter in setters)
            style.Setters.Add(setter);
        Styles.Add(style);
    }

    /// <summary>The style classes that the position card uses.</summary>
    private void AddViewStyles()
    {
        // Base card look; the hand cursor signals that the whole card is pressable, which
        // Card_PointerPressed handles.
        AddStyle(x => x.OfType<Border>().Class("position-card"),
            ResourceSetter(Border.BackgroundProperty, "GARROREX.PanelRaised"),
            ResourceSetter(Border.BorderBrushProperty, "GARROREX.Border"),
            new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(16)),
            new Setter(Visual.ClipToBoundsProperty, true),
            new Setter(Layoutable.MarginProperty, new Thickness(6)),
            new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        // Only the border brush changes on hover; the rest of the base card style stays in effect.
        AddStyle(x => x.OfType<Border>().Class("position-card").Class(":pointerover"),
            ResourceSetter(Border.BorderBrushProperty, "GARROREX.Accent"));
        AddStyle(x => x.OfType<Border>().Class("account-chip"), new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
        // Plain status-tag is the default tag colouring, used as is by the untracked-balance tag;
        // trailing and fixed below add a second class to recolour it.
        AddStyle(x => x.OfType<Border>().Class("status-tag"),
            ResourceSetter(Border.BackgroundProperty, "GARROREX.WarningBackground"),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
            new Setter(Border.PaddingProperty, new Thickness(6, 1)));
        // Descendant selectors colour the TextBlock inside each tag, since a Border itself has no
        // foreground.
        AddStyle(x => x.OfType<Border>().Class("status-tag").Descendant().OfType<TextBlock>(),
            ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.WarningText"),
            new Setter(TextBlock.FontSizeProperty, 11d));
        // These variant styles come after the base tag styles, so their background and text
        // colours override the base ones for the same property.
        AddStyle(x => x.OfType<Border>().Class("status-tag").Class("trailing"), ResourceSetter(Border.BackgroundProperty, "GARROREX.AccentSoft"));
        AddStyle(x => x.OfType<Border>().Class("status-tag").Class("trailing").Descendant().OfType<TextBlock>(), ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.AccentText"));
        AddStyle(x => x.OfType<Border>().Class("status-tag").Class("fixed"), ResourceSetter(Border.BackgroundProperty, "GARROREX.PositiveBackground"));
        AddStyle(x => x.OfType<Border>().Class("status-tag").Class("fixed").Descendant().OfType<TextBlock>(), ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.PositiveText"));
        AddStyle(x => x.OfType<TextBlock>().Class("card-label"),
            ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.TextDim"), new Setter(TextBlock.FontSizeProperty, 11.5));
        AddStyle(x => x.OfType<TextBlock>().Class("card-value"),
            ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.TextPrimary"), new Setter(TextBlock.FontSizeProperty, 14d),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold), new Setter(Layoutable.MarginProperty, new Thickness(0, 3, 0, 0)));
        AddStyle(x => x.OfType<TextBlock>().Class("card-footer-label"),
            ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.TextDim"), new Setter(TextBlock.FontSizeProperty, 10.5));
        AddStyle(x => x.OfType<TextBlock>().Class("card-footer-value"),
            ResourceSetter(TextBlock.ForegroundProperty, "GARROREX.TextSecondary"), new Setter(TextBlock.FontSizeProperty, 12.5),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
    }

    /// <summary>A summary line with refresh, the error banner, the cards and their empty text, and the details dialog over them.</summary>
    private void BuildLayout()
    {
        // The summary text stays empty until the first successful load fills it.
        SummaryText = Named(Themed(new TextBlock { FontSize = 13 }, TextBlock.ForegroundProperty, "GARROREX.TextDim"), "SummaryText");
        var refresh = new Button { Content = "刷新", Classes = { "Flat", "Rounded" }, VerticalAlignment = VerticalAlignment.Center };
        refresh.Click += Refresh_Click;
        Grid.SetColumn(refresh, 1);
        // The error banner uses fixed ARGB brushes rather than resource keys, so its colours do
        // not change with the theme resources.
        ErrorText = Named(new TextBlock { Foreground = new ImmutableSolidColorBrush(0xFFB33A3A), TextWrapping = TextWrapping.Wrap }, "ErrorText");
        ErrorPanel = Named(new Border
        {
            IsVisible = false,
            Background = new ImmutableSolidColorBrush(0x12D14343),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(14),
            Child = ErrorText,
        }, "ErrorPanel");
        // UniformGrid with two columns lays cards out two per row, filling left to right; each
        // item gets a fresh card from BuildPositionCard, and its DataContext is the Holding.
        PositionList = Named(new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 2 }),
            ItemTemplate = new FuncDataTemplate<Holding>((_, _) => BuildPositionCard()),
        }, "PositionList");
        // Shown only when a successful load returns no holdings.
        EmptyText = Named(Themed(new TextBlock
        {
            Text = "暂无持仓",
            FontSize = 14,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 40),
            IsVisible = false,
        }, TextBlock.ForegroundProperty, "GARROREX.TextDim"), "EmptyText");

        // The scrolling page holds the header grid, the banner, the card list and the empty text
        // in a vertical stack.
        var page = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Margin = new Thickness(22),
                Spacing = 14,
                Children =
                {
                    new Grid
                    {
                        // The star column gives the title and summary all width left after the
                        // refresh button's own width.
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new StackPanel
                            {
                                Spacing = 4,
                                Children = { new TextBlock { Text = "持仓明细", FontSize = 18, FontWeight = FontWeight.SemiBold }, SummaryText },
                            },
                            refresh,
                        },
                    },
                    ErrorPanel,
                    PositionList,
                    EmptyText,
                },
            },
        };

        // The detail fields are blank until Card_PointerPressed fills them for the pressed
        // holding.
        DetailTitleText = Named(new TextBlock { FontSize = 18, FontWeight = FontWeight.SemiBold }, "DetailTitleText");
        DetailBalanceText = Named(Themed(new TextBlock { FontSize = 13, TextWrapping = TextWrapping.Wrap }, TextBlock.ForegroundProperty, "GARROREX.WarningText"), "DetailBalanceText");
        DetailActualText = Named(new TextBlock { FontWeight = FontWeight.SemiBold }, "DetailActualText");
        DetailUntrackedText = Named(new TextBlock { FontWeight = FontWeight.SemiBold }, "DetailUntrackedText");
        DetailEntryText = Named(new TextBlock { FontWeight = FontWeight.SemiBold }, "DetailEntryText");
        // Its caption and enabled state are set per holding in Card_PointerPressed, so it is left
        // without content here.
        ClosePositionButton = Named(new Button { Classes = { "Flat", "Rounded", "danger" } }, "ClosePositionButton");
        ClosePositionButton.Click += ClosePosition_Click;
        var closeDetail = new Button { Content = "关闭", Classes = { "Flat", "Rounded" } };
        // Closing only hides the overlay; a confirm panel left open is reset when the next card is
        // pressed.
        closeDetail.Click += (_, _) => DetailOverlay.IsVisible = false;
        ConfirmText = Named(new TextBlock { TextWrapping = TextWrapping.Wrap }, "ConfirmText");
        var cancelClose = new Button { Content = "取消", Classes = { "Flat", "Rounded" } };
        // Cancel hides only the confirm step, leaving the details dialog open.
        cancelClose.Click += (_, _) => ConfirmPanel.IsVisible = false;
        var confirmClose = Named(new Button { Content = "确认平仓", Classes = { "Flat", "Rounded", "danger" } }, "ConfirmCloseButton");
        confirmClose.Click += ConfirmClose_Click;
        ConfirmPanel = Named(new StackPanel
        {
            Spacing = 10,
            IsVisible = false,
            Children =
            {
                ConfirmText,
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { cancelClose, confirmClose } },
            },
        }, "ConfirmPanel");

        // Local helper for one label/value row; the fixed 80-pixel label width keeps all value
        // columns aligned.
        StackPanel DetailRow(string label, TextBlock value) => new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Children = { Themed(new TextBlock { Text = label, Width = 80 }, TextBlock.ForegroundProperty, "GARROREX.TextDim"), value },
        };

        // The two nested Themed calls bind background and border brush of the same dialog border
        // to separate resource keys.
        var dialog = Themed(Themed(new Border
        {
            Width = 460,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(18),
            Padding = new Thickness(22),
            Child = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    DetailTitleText,
                    DetailBalanceText,
                    DetailRow("实际数量", DetailActualText),
                    DetailRow("未记账", DetailUntrackedText),
                    DetailRow("入场时间", DetailEntryText),
                    new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { closeDetail, ClosePositionButton } },
                    ConfirmPanel,
                },
            },
        }, Border.BackgroundProperty, "GARROREX.PanelBackground"), Border.BorderBrushProperty, "GARROREX.BorderStrong");
        // The overlay is the root grid's second child, so it stacks over the page; with a scrim
        // brush as its background it also takes pointer input over the whole page while visible.
        DetailOverlay = Named(Themed(new Grid { IsVisible = false, Children = { dialog } }, Panel.BackgroundProperty, "GARROREX.ModalScrim"), "DetailOverlay");

        Content = new Grid { Children = { page, DetailOverlay } };
        // Attaching the scope lets name lookups from this view find the registered controls;
        // completing it afterwards closes it to further registrations.
        NameScope.SetNameScope(this, _nameScope);
        _nameScope.Complete();
    }

    /// <summary>Reads the holdings of the account that the session selects.</summary>
    private async Task LoadAsync()
    {
        try
        {
            // The API call decides which account's holdings come back; this view only displays
            // them.
            var holdings = await App.Api.GetHoldingsAsync();
            // Profit and market value are summed over all returned holdings; with an empty list
            // both sums are zero.
            var profit = holdings.Sum(h => h.Profit);
            // Assigning ItemsSource replaces the whole card set, so each load rebuilds the cards
            // from the new list.
            PositionList.ItemsSource = holdings;
            EmptyText.IsVisible = holdings.Count == 0;
            // A zero or positive total gets an explicit plus sign, matching the converter, which
            // also treats zero as a gain; a total of 0 shows as "+" followed by the formatted
            // zero.
            SummaryText.Text = $"共 {holdings.Count} 个持仓 · 市值 {Format.Usdt(holdings.Sum(h => h.ValueUsdt))} · 浮动盈亏 {(profit >= 0 ? "+" : "")}{Format.Usdt(profit)}";
            // Hidden only after every assignment above succeeds, so a banner from an earlier
            // failure clears on the next good load.
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            // On failure the previous cards and summary stay as they were; only the banner
            // changes.
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private void Refresh_Click(object? sender, RoutedEventArgs e) => _ = LoadAsync();

    /// <summary>Shows the details of the clicked card's holding.</summary>
    private void Card_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The card's Tag is bound to its DataContext, so a pressed card carries its Holding; any
        // other sender is ignored.
        if (sender is not Control { Tag: Holding holding })
            return;
        _selected = holding;
        DetailTitleText.Text = $"{holding.Symbol} · {holding.AccountDisplay}";
        DetailBalanceText.Text = holding.BalanceNoteText;
        // An empty balance note hides its line entirely instead of leaving a blank gap in the
        // dialog.
        DetailBalanceText.IsVisible = holding.BalanceNoteText.Length > 0;
        DetailActualText.Text = holding.ActualAmountText;
        DetailUntrackedText.Text = holding.UntrackedDetailText;
        DetailEntryText.Text = Format.Date(holding.EntryTime);
        // A holding that may not be closed shows why on its disabled button.
        ClosePositionButton.Content = holding.CanClose ? "平仓" : holding.CloseBlockReason;
        ClosePositionButton.IsEnabled = holding.CanClose;
        // Hiding the confirm step keeps a confirmation opened for a previously shown holding from
        // carrying over.
        ConfirmPanel.IsVisible = false;
        DetailOverlay.IsVisible = true;
    }

    private void ClosePosition_Click(object? sender, RoutedEventArgs e)
    {
        // Re-checks CanClose on the stored holding, so the confirm step cannot open for a holding
        // that may not be closed, even if the button were enabled.
        if (_selected is not { CanClose: true } holding)
            return;
        // The amount is formatted to four places and the expected profit is the holding's own text
        // as shown on its card.
        ConfirmText.Text = $"确认按当前价格平仓 {holding.DisplaySymbol}（{Format.Number(holding.Amount, 4)}），预计盈亏 {holding.ProfitText}？";
        ConfirmPanel.IsVisible = true;
    }

    /// <summary>
    /// Async void is the event-handler form; the try block keeps close and reload failures from
    /// escaping the handler.
    /// </summary>
    private async void ConfirmClose_Click(object? sender, RoutedEventArgs e)
    {
        if (_selected is not { CanClose: true } holding)
            return;
        // The dialog closes before the call returns, so the result shows on the page: a reloaded
        // list on success or the error banner on failure.
        DetailOverlay.IsVisible = false;
        try
        {
            await App.Api.ClosePositionAsync(holding.Id);
            // Reloads only after the close call succeeds; LoadAsync reports its own failures, so
            // the catch below mainly receives errors from the close call.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    /// <summary>
    /// Builds one card for the Holding in its DataContext; every value comes through a string-path
    /// binding, so a property name that does not exist on the item leaves its field empty rather
    /// than failing here.
    /// </summary>
    private Control BuildPositionCard()
    {
        // The converters are looked up from this view each time a card is built; a missing key
        // gives null, and a null converter makes those bindings pass the raw value.
        var profitForeground = this.FindResource("ProfitForeground") as IValueConverter;
        var assetBackground = this.FindResource("AssetBackground") as IValueConverter;
        var assetForeground = this.FindResource("AssetForeground") as IValueConverter;

        // Local shorthand: a binding on the card's DataContext by property path, with an optional
        // converter.
        Binding Bound(string path, IValueConverter? converter = null) => new Binding(path) { Converter = converter };

        // Builds a label over a bound value and places it in the given grid cell; spacing is set
        // only when positive, so the default of zero leaves the panel's own spacing.
        StackPanel Field(int row, int column, string label, string valuePath, string labelClass, string valueClass, double spacing = 0, IValueConverter? valueForeground = null)
        {
            var field = new StackPanel();
            if (spacing > 0)
                field.Spacing = spacing;
            Grid.SetRow(field, row);
            Grid.SetColumn(field, column);

            var labelText = new TextBlock { Text = label };
            labelText.Classes.Add(labelClass);
            field.Children.Add(labelText);

            var valueText = new TextBlock();
            valueText.Bind(TextBlock.TextProperty, Bound(valuePath));
            valueText.Classes.Add(valueClass);
            // The value's colour always comes from Profit, not from valuePath, so a field such as
            // the stop line turns gain or loss coloured by the holding's profit sign.
            if (valueForeground != null)
                valueText.Bind(TextBlock.ForegroundProperty, Bound("Profit", valueForeground));
            field.Children.Add(valueText);

            return field;
        }

        var card = new Border();
        card.Classes.Add("position-card");
        // A Binding with no path binds to the DataContext itself, which stores the Holding in Tag
        // for Card_PointerPressed to read back.
        card.Bind(Control.TagProperty, new Binding());
        // Listening to bubbled presses as well as direct ones makes a press on any text or icon
        // inside the card reach this handler, with the card as sender.
        card.AddHandler(InputElement.PointerPressedEvent, Card_PointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // The first column is a fixed four-pixel strip for the profit colour; the rest holds the
        // card body.
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("4,*") };
        card.Child = layout;

        var profitStrip = new Border();
        // The strip reuses the profit converter as a background, so it shows the gain or loss
        // colour for the holding.
        profitStrip.Bind(Border.BackgroundProperty, Bound("Profit", profitForeground));
        layout.Children.Add(profitStrip);

        var body = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
            Margin = new Thickness(16),
            RowSpacing = 13
        };
        Grid.SetColumn(body, 1);
        layout.Children.Add(body);

        // Header: asset badge, symbol, tags and profit
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 10 };
        body.Children.Add(header);

        var identity = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 11 };
        header.Children.Add(identity);

        var badge = new Border { Width = 44, Height = 44, CornerRadius = new CornerRadius(14) };
        // Badge colours are chosen from Symbol, while the text inside shows DisplaySymbol.
        badge.Bind(Border.BackgroundProperty, Bound("Symbol", assetBackground));
        identity.Children.Add(badge);

        var badgeText = new TextBlock
        {
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        badgeText.Bind(TextBlock.TextProperty, Bound("DisplaySymbol"));
        badgeText.Bind(TextBlock.ForegroundProperty, Bound("Symbol", assetForeground));
        badge.Child = badgeText;

        var titles = new StackPanel { Spacing = 5, VerticalAlignment = VerticalAlignment.Center };
        identity.Children.Add(titles);

        var symbolText = new TextBlock { FontSize = 17, FontWeight = FontWeight.Bold };
        symbolText.Bind(TextBlock.TextProperty, Bound("Symbol"));
        titles.Children.Add(symbolText);

        var tags = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        titles.Children.Add(tags);

        var holdingText = new TextBlock { FontSize = 11, FontWeight = FontWeight.Normal, VerticalAlignment = VerticalAlignment.Center };
        holdingText.Bind(TextBlock.TextProperty, Bound("HoldingDaysText"));
        holdingText.Bind(TextBlock.ForegroundProperty, holdingText.GetResourceObservable("GARROREX.TextDim"));
        tags.Children.Add(holdingText);

        var trailingTag = new Border { Child = new TextBlock { Text = "移动止损" } };
        trailingTag.Classes.Add("status-tag");
        trailingTag.Classes.Add("trailing");
        // Each tag is shown only while its bound property is true.
        trailingTag.Bind(Visual.IsVisibleProperty, Bound("TrailingActive"));
        tags.Children.Add(trailingTag);

        var fixedTag = new Border { Child = new TextBlock { Text = "已止盈" } };
        fixedTag.Classes.Add("status-tag");
        fixedTag.Classes.Add("fixed");
        fixedTag.Bind(Visual.IsVisibleProperty, Bound("FixedSold"));
        tags.Children.Add(fixedTag);

        var untrackedText = new TextBlock();
        untrackedText.Bind(TextBlock.TextProperty, Bound("UntrackedAmountText"));
        var untrackedTag = new Border { Child = untrackedText };
        untrackedTag.Classes.Add("status-tag");
        // This tag has no extra class, so it keeps the base status-tag colours.
        untrackedTag.Bind(Visual.IsVisibleProperty, Bound("HasUntrackedBalance"));
        tags.Children.Add(untrackedTag);

        var profitPanel = new StackPanel { Spacing = 3, HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(profitPanel, 1);
        header.Children.Add(profitPanel);

        var profitText = new TextBlock { FontSize = 17, FontWeight = FontWeight.Bold, TextAlignment = TextAlignment.Right };
        profitText.Bind(TextBlock.TextProperty, Bound("ProfitText"));
        profitText.Bind(TextBlock.ForegroundProperty, Bound("Profit", profitForeground));
        profitPanel.Children.Add(profitText);

        var profitPctText = new TextBlock { FontSize = 12.5, FontWeight = FontWeight.Normal, TextAlignment = TextAlignment.Right };
        profitPctText.Bind(TextBlock.TextProperty, Bound("ProfitPctText"));
        profitPctText.Bind(TextBlock.ForegroundProperty, Bound("Profit", profitForeground));
        profitPanel.Children.Add(profitPctText);

        // Account chip and details link
        var accountRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetRow(accountRow, 1);
        body.Children.Add(accountRow);

        var accountText = new TextBlock { FontWeight = FontWeight.Normal, TextTrimming = TextTrimming.CharacterEllipsis };
        accountText.Bind(TextBlock.TextProperty, Bound("AccountDisplay"));
        var accountChip = new Border { MaxWidth = 180, Child = accountText };
        accountChip.Classes.Add("account-chip");
        accountRow.Children.Add(accountChip);

        var detailsLink = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(detailsLink, 1);
        accountRow.Children.Add(detailsLink);

        var detailsText = new TextBlock { Text = "详情", FontSize = 11 };
        detailsText.Bind(TextBlock.ForegroundProperty, detailsText.GetResourceObservable("GARROREX.AccentText"));
        detailsLink.Children.Add(detailsText);

        // The chevron has a fixed ARGB brush, while the text beside it takes its colour from a
        // resource.
        detailsLink.Children.Add(new MaterialIcon
        {
            Kind = MaterialIconKind.ChevronRight,
            Width = 13,
            Height = 13,
            Foreground = new ImmutableSolidColorBrush(0xFF1769D2)
        });

        // Price and holding metrics
        var metrics = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            ColumnSpacing = 10,
            RowSpacing = 11
        };
        // Metrics sit in a three-by-two grid; the Field calls below give each label and value its
        // cell.
        Grid.SetRow(metrics, 2);
        body.Children.Add(metrics);

        metrics.Children.Add(Field(0, 0, "均价", "EntryPriceUsdText", "card-label", "card-value"));
        metrics.Children.Add(Field(0, 1, "当前价", "CurrentPriceUsdText", "card-label", "card-value"));
        metrics.Children.Add(Field(0, 2, "市值", "ValueText", "card-label", "card-value"));
        metrics.Children.Add(Field(1, 0, "成本", "CostText", "card-label", "card-value"));
        metrics.Children.Add(Field(1, 1, "持有", "HoldingDaysText", "card-label", "card-value"));
        metrics.Children.Add(Field(1, 2, "加仓", "AddProgressText", "card-label", "card-value"));

        // Profit progress and footer
        var progressSection = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 11, 0, 0)
        };
        Grid.SetRow(progressSection, 3);
        progressSection.Bind(Border.BorderBrushProperty, progressSection.GetResourceObservable("GARROREX.BorderSubtle"));
        body.Children.Add(progressSection);

        var progressStack = new StackPanel { Spacing = 9 };
        progressSection.Child = progressStack;

        var progressHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        progressStack.Children.Add(progressHeader);

        var progressLabel = new TextBlock { Text = "盈亏进度" };
        progressLabel.Classes.Add("card-label");
        progressHeader.Children.Add(progressLabel);

        var progressPctText = new TextBlock { FontSize = 10.5, FontWeight = FontWeight.Normal };
        Grid.SetColumn(progressPctText, 1);
        progressPctText.Bind(TextBlock.TextProperty, Bound("ProfitPctText"));
        progressPctText.Bind(TextBlock.ForegroundProperty, Bound("Profit", profitForeground));
        progressHeader.Children.Add(progressPctText);

        // RangeBase keeps the value between Minimum and Maximum, so a ProfitProgress below 0 or
        // above 100 shows as an empty or full bar.
        var progressBar = new ProgressBar { Height = 6, Minimum = 0, Maximum = 100 };
        progressBar.Bind(RangeBase.ValueProperty, Bound("ProfitProgress"));
        // The bar fill follows the profit sign through the same converter as the strip and profit
        // texts.
        progressBar.Bind(TemplatedControl.ForegroundProperty, Bound("Profit", profitForeground));
        progressBar.Bind(TemplatedControl.BackgroundProperty, progressBar.GetResourceObservable("GARROREX.PanelSoft"));
        progressStack.Children.Add(progressBar);

        var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*"), ColumnSpacing = 8 };
        progressStack.Children.Add(footer);

        // The footer fields pass spacing 2 between label and value; stop line and peak gain are
        // coloured by the profit sign, the next add price uses its style colour only.
        footer.Children.Add(Field(0, 0, "止损线", "StopLineText", "card-footer-label", "card-footer-value", 2, profitForeground));
        footer.Children.Add(Field(0, 1, "下次加仓", "NextAddPriceText", "card-footer-label", "card-footer-value", 2));
        footer.Children.Add(Field(0, 2, "最高涨幅", "PeakProfitPctText", "card-footer-label", "card-footer-value", 2, profitForeground));

        return card;
    }
}
