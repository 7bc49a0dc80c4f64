/*
 * Lists the coins the service reports as having reached the first-drop threshold and now waiting
 * for rebound confirmation. The list reloads each time the view is attached or Refresh is clicked.
 * A failed fetch shows its message in the error panel and keeps the previous list.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SelneVo.Suki.Views;

public partial class CandidatesView : UserControl
{
    public CandidatesView()
    {
        InitializeComponent();
        // Runs on every attach, so returning to this page reloads it.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var list = await App.Api.GetCandidatesAsync();
            CandidateItems.ItemsSource = list;
            EmptyText.IsVisible = list.Count == 0;
            SummaryText.Text = $"{list.Count} 个币种已达首跌阈值，等待反弹确认";
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private async void Refresh_Click(object? sender, RoutedEventArgs e) => await LoadAsync();
}
