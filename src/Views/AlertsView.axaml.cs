/*
 * Lists alerts from App.Api, filtered by the status chosen in StatusBox, and lets each one be
 * acknowledged. Loads run on attach, on status change, on refresh and after an ack, and any
 * failure shows its message in ErrorPanel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

public partial class AlertsView : UserControl
{
    private readonly bool _ready;

    public AlertsView()
    {
        InitializeComponent();
        // Set only after InitializeComponent, so a SelectionChanged raised while the markup loads
        // does not start a fetch.
        _ready = true;
        // Runs on every attach, so the list reloads each time the view re-enters the visual tree.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Null when nothing is selected or the item has no Tag.
        string? status = (StatusBox.SelectedItem as ComboBoxItem)?.Tag?.ToString();

        try
        {
            AlertsData data = await App.Api.GetAlertsAsync(status);
            AlertItems.ItemsSource = data.List;
            EmptyText.IsVisible = data.List.Count == 0;
            SummaryText.Text = $"未处理 {data.Counts.Unhandled} 条 · 已确认 {data.Counts.Acked} 条";
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private async void Ack_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button || button.Tag is not AlertItem alert)
        {
            return;
        }

        try
        {
            await App.Api.AckAlertAsync(alert.Id);
            // Reloads so the list and counts show the acknowledged state.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private async void Status_Changed(object? sender, SelectionChangedEventArgs e)
    {
        if (_ready)
        {
            await LoadAsync();
        }
    }

    private async void Refresh_Click(object? sender, RoutedEventArgs e)
    {
        await LoadAsync();
    }
}
