using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using SelneVo.Suki.Services;
using SelneVo.Suki.Services.Scene;
using Symbol = Material.Icons.MaterialIconKind;

namespace SelneVo.Suki.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// Builds one card whose bindings have no explicit source, so every value resolves against the
    /// DataContext the card inherits, normally the alert or insight entry it is templated for. The
    /// same control tree can therefore serve any entry.
    /// </summary>
    private static Control BuildSignalCard()
    {
        var card = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10),
            Margin = new Thickness(0, 0, 0, 7)
        };
        card.Bind(Border.BackgroundProperty, new Binding("BackgroundBrush"));

        // Columns are icon, body and badge; the middle star column takes the remaining width, so
        // the detail text wraps there, not past the badge.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            ColumnSpacing = 9
        };
        card.Child = grid;

        var icon = new TextBlock
        {
            FontSize = 16,
            VerticalAlignment = VerticalAlignment.Top
        };
        icon.Bind(TextBlock.TextProperty, new Binding("Icon"));
        grid.Children.Add(icon);

        var body = new StackPanel { Spacing = 2 };
        Grid.SetColumn(body, 1);
        grid.Children.Add(body);

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        body.Children.Add(header);

        // Despite its name, this text block shows the entry's bold title, bound to the entry's
        // Symbol property.
        var symbol = new TextBlock { FontWeight = FontWeight.SemiBold };
        symbol.Bind(TextBlock.TextProperty, new Binding("Symbol"));
        symbol.Bind(TextBlock.ForegroundProperty, new Binding("AccentBrush"));
        header.Children.Add(symbol);

        var description = new TextBlock { FontSize = 13 };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        // GetResourceObservable re-reads the theme resource whenever it changes, so the colour
        // follows theme switches, unlike a one-time resource lookup.
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("L5B.TextSecondary"));
        header.Children.Add(description);

        var detail = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        detail.Bind(TextBlock.ForegroundProperty, detail.GetResourceObservable("L5B.NavText"));
        body.Children.Add(detail);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(7),
            Padding = new Thickness(6, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Top
        };
        // The badge background comes from the theme, while its text colour comes from the entry's
        // AccentBrush.
        Grid.SetColumn(badge, 2);
        badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("L5B.AccentSoft"));
        grid.Children.Add(badge);

        var level = new TextBlock { FontSize = 10 };
        level.Bind(TextBlock.TextProperty, new Binding("LevelText"));
        level.Bind(TextBlock.ForegroundProperty, new Binding("AccentBrush"));
        badge.Child = level;

        return card;
    }
}
