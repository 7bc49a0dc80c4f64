using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Material.Icons;
using Material.Icons.Avalonia;

namespace SelneVo.Suki.Views;

public partial class PositionsView : UserControl
{
    /// <summary>
    /// Builds one open-position card entirely in code. Every binding has no explicit source, so
    /// values resolve against the card's inherited DataContext (one position item); the same
    /// control tree re-renders whenever that context changes.
    /// </summary>
    private Control BuildPositionCard()
    {
        // Converters are looked up once per card build. A missing resource or one that is not an
        // IValueConverter yields null, and the bindings below then pass the raw value through
        // unconverted instead of failing.
        var profitForeground = this.FindResource("ProfitForeground") as IValueConverter;
        var assetBackground = this.FindResource("AssetBackground") as IValueConverter;
        var assetForeground = this.FindResource("AssetForeground") as IValueConverter;

        Binding Bound(string path, IValueConverter? converter = null) => new Binding(path) { Converter = converter };

        // Builds a label/value pair placed at a grid cell. The optional valueForeground always
        // colors the value from the "Profit" path, not from valuePath, so the stop line and peak
        // gain take the sign color of the current profit.
        StackPanel Field(int row, int column, string label, string valuePath, string labelClass, string valueClass, double spacing = 0, IValueConverter? valueForeground = null)
        {
            var field = new StackPanel();
            // Spacing is only set when positive, leaving the StackPanel default (and any style
            // setter) untouched for the metrics grid, which passes zero.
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
            if (valueForeground != null)
                valueText.Bind(TextBlock.ForegroundProperty, Bound("Profit", valueForeground));
            field.Children.Add(valueText);

            return field;
        }

        var card = new Border();
        card.Classes.Add("position-card");
        // An empty Binding binds Tag to the DataContext itself, so the pointer handler can recover
        // the position item from the card it was raised on.
        card.Bind(Control.TagProperty, new Binding());
        // Registered for both Direct and Bubble so presses on any child element (text, badge,
        // progress bar) still reach the handler after bubbling up to the card.
        card.AddHandler(InputElement.PointerPressedEvent, Row_PointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // The fixed 4-pixel first column holds the profit-colored strip along the card's left
        // edge; the body sits in the star column.
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("4,*") };
        card.Child = layout;

        var profitStrip = new Border();
        // Background is colored from the same converter and Profit path as the profit text, so the
        // strip and numbers always agree in color.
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
        // Badge colors are keyed on Symbol while its text shows DisplaySymbol, so two positions
        // with the same symbol always share a color.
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
        // GetResourceObservable keeps the color following resource changes (such as a theme
        // switch) instead of capturing a brush once at build time.
        holdingText.Bind(TextBlock.ForegroundProperty, holdingText.GetResourceObservable("GARROREX.TextDim"));
        tags.Children.Add(holdingText);

        var trailingTag = new Border { Child = new TextBlock { Text = "移动止损" } };
        trailingTag.Classes.Add("status-tag");
        trailingTag.Classes.Add("trailing");
        // Status tags stay in the StackPanel when hidden; IsVisible false removes them from layout
        // so the remaining tags close up without gaps.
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
        // MaxWidth caps the chip so long account names are cut by the inner CharacterEllipsis
        // trimming rather than pushing the details link off the row.
        var accountChip = new Border { MaxWidth = 180, Child = accountText };
        accountChip.Classes.Add("account-chip");
        accountRow.Children.Add(accountChip);

        var detailsLink = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 3, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(detailsLink, 1);
        accountRow.Children.Add(detailsLink);

        var detailsText = new TextBlock { Text = "详情", FontSize = 11 };
        detailsText.Bind(TextBlock.ForegroundProperty, detailsText.GetResourceObservable("GARROREX.AccentText"));
        detailsLink.Children.Add(detailsText);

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
        Grid.SetRow(metrics, 2);
        body.Children.Add(metrics);

        metrics.Children.Add(Field(0, 0, "均价", "EntryPriceUsdText", "card-label", "card-value"));
        metrics.Children.Add(Field(0, 1, "当前价", "CurrentPriceUsdText", "card-label", "card-value"));
        metrics.Children.Add(Field(0, 2, "市值", "ValueText", "card-label", "card-value"));
        metrics.Children.Add(Field(1, 0, "成本", "CostText", "card-label", "card-value"));
        // Holding days appear here and also as the small tag under the symbol; both read
        // HoldingDaysText.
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

        // The bar's range is fixed at 0–100, so ProfitProgress is read as a percentage of the bar;
        // values outside that range are clamped by RangeBase.
        var progressBar = new ProgressBar { Height = 6, Minimum = 0, Maximum = 100 };
        progressBar.Bind(RangeBase.ValueProperty, Bound("ProfitProgress"));
        // Foreground and Background are bound on the control, so the template's fill and track
        // take the profit sign color and the soft panel resource respectively.
        progressBar.Bind(TemplatedControl.ForegroundProperty, Bound("Profit", profitForeground));
        progressBar.Bind(TemplatedControl.BackgroundProperty, progressBar.GetResourceObservable("GARROREX.PanelSoft"));
        progressStack.Children.Add(progressBar);

        var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*"), ColumnSpacing = 8 };
        progressStack.Children.Add(footer);

        footer.Children.Add(Field(0, 0, "止损线", "StopLineText", "card-footer-label", "card-footer-value", 2, profitForeground));
        footer.Children.Add(Field(0, 1, "下次加仓", "NextAddPriceText", "card-footer-label", "card-footer-value", 2));
        footer.Children.Add(Field(0, 2, "最高涨幅", "PeakProfitPctText", "card-footer-label", "card-footer-value", 2, profitForeground));

        return card;
    }
}
