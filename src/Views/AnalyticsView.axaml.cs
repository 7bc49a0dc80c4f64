using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace SelneVo.Suki.Views;

public partial class AnalyticsView : UserControl
{
    public AnalyticsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Builds one closed-trade row in code; every binding is a ReflectionBinding resolved by
    /// property name against the row's DataContext, so renaming a property on the trade item
    /// silently blanks that cell instead of failing to compile.
    /// </summary>
    private Control BuildClosedTradeRow()
    {
        // A missing resource or one that is not an IValueConverter yields null here, and the
        // bindings then pass the raw Symbol string through unconverted.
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
        // Bound as a resource observable rather than read once, so the muted colour follows theme
        // changes while the row is shown.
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
        // Each flag toggles one style class; more than one true at once applies several classes,
        // and the style defined last wins.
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
        // With both flags false, for a zero result, neither class applies and the text keeps the
        // default foreground.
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
        // The chip only switches to the loss look; with IsLoss false, including a zero result, it
        // keeps its base profit-chip style.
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
