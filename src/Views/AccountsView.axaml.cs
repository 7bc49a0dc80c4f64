using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using TalveRo.Helpers;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

/// <summary>A card per account of the login; clicking one switches the shell to that account.</summary>
public partial class AccountsView : UserControl
{
    public AccountsView()
    {
        InitializeComponent();
        // Runs on every attach, so returning to this page reloads it.
        AttachedToVisualTree += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var list = (await App.Api.GetAccountOverviewAsync()).List;
            // The login's own account is the main one, as in the account selector.
            list.ForEach(a => a.IsMainAccount = a.UserName == App.Api.Session.UserName);
            AccountCards.ItemsSource = list;
            SummaryText.Text = $"{list.Count} 个账户 · 总资产 {Format.Usdt(list.Sum(a => a.TotalValue), 2)} · 已平仓盈亏 {Format.Usdt(list.Sum(a => a.ClosedProfit), 2)}";
            ErrorPanel.IsVisible = false;
        }
        catch (Exception ex)
        {
            ErrorText.Text = ex.Message;
            ErrorPanel.IsVisible = true;
        }
    }

    private void Card_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: AccountOverview account })
        {
            this.FindAncestorOfType<ShellView>()?.SwitchAccount(account.IsMainAccount ? null : account.UserId);
        }
    }

    private async void Refresh_Click(object? sender, RoutedEventArgs e) => await LoadAsync();
}
