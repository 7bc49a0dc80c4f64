/*
 * Builds in code the visual tree for one day's group in the history list: a bordered header with
 * the date, a summary, a profit pill and a fixed label, followed by a list of rows. Every
 * displayed value comes from bindings on the DataContext the tree receives, which must expose
 * DateText, SummaryText, IsLoss, ProfitText and Rows. The service provider is only handed on to
 * BuildRow for each row.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace SelneVo.Suki.Views;

public partial class HistoryView : UserControl
{
    private partial class HistoryTemplates
    {
        public static Control BuildDayGroup(IServiceProvider serviceProvider)
        {
            var root = new StackPanel();

            var dayBorder = new Border();
            dayBorder.Classes.Add("history-day");
            root.Children.Add(dayBorder);

            // The title column takes the remaining width while the pill and label size to their
            // content; children default to column 0, so titlePanel needs no SetColumn call.
            var headerGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                ColumnSpacing = 12
            };
            dayBorder.Child = headerGrid;

            var titlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 9
            };
            headerGrid.Children.Add(titlePanel);

            var dateText = new TextBlock();
            titlePanel.Children.Add(dateText);
            dateText.Bind(TextBlock.TextProperty, new Binding("DateText"));
            dateText.FontSize = 14;
            dateText.FontWeight = FontWeight.SemiBold;
            // Foreground follows the resource observable, so the brush updates whenever that
            // resource's value changes instead of being read once.
            dateText.Bind(TextBlock.ForegroundProperty, dateText.GetResourceObservable("GARROREX.TextSecondary"));

            var summaryText = new TextBlock();
            titlePanel.Children.Add(summaryText);
            summaryText.Bind(TextBlock.TextProperty, new Binding("SummaryText"));
            summaryText.FontSize = 12;
            summaryText.Bind(TextBlock.ForegroundProperty, summaryText.GetResourceObservable("GARROREX.TextDim"));
            summaryText.VerticalAlignment = VerticalAlignment.Center;

            var profitPill = new Border();
            headerGrid.Children.Add(profitPill);
            Grid.SetColumn(profitPill, 1);
            profitPill.Classes.Add("profit-pill");
            // The "loss" class is added while IsLoss is true and removed when it is false, so
            // styles for that class can recolor the pill.
            profitPill.BindClass("loss", new Binding("IsLoss"), null);
            profitPill.Padding = new Thickness(8, 3, 8, 3);
            profitPill.VerticalAlignment = VerticalAlignment.Center;

            var profitText = new TextBlock();
            profitPill.Child = profitText;
            profitText.Bind(TextBlock.TextProperty, new Binding("ProfitText"));
            profitText.FontSize = 12;
            profitText.FontWeight = FontWeight.SemiBold;

            var totalLabel = new TextBlock();
            headerGrid.Children.Add(totalLabel);
            Grid.SetColumn(totalLabel, 2);
            totalLabel.Text = "当日合计";
            totalLabel.FontSize = 11;
            totalLabel.Bind(TextBlock.ForegroundProperty, totalLabel.GetResourceObservable("GARROREX.TextMuted"));
            totalLabel.VerticalAlignment = VerticalAlignment.Center;

            // Rows sit in the root stack below dayBorder rather than inside it, so the header
            // border wraps only the header.
            var rows = new ItemsControl();
            root.Children.Add(rows);
            rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
            // Each row gets a fresh tree from BuildRow and takes its entry as DataContext. The
            // template's own arguments are ignored, so one template serves every entry.
            rows.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildRow(serviceProvider));

            return root;
        }
    }
}
