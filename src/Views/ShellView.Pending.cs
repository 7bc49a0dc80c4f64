using Avalonia.Input;
using Avalonia.Interactivity;

namespace SelneVo.Suki.Views;

// Handlers that ShellView.cs wires and the trader-shell issue writes.
public partial class ShellView
{
    private void ThemeSelector_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e) { }
    private void AccountSelector_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e) { }
    private void Refresh_Click(object? sender, RoutedEventArgs e) { }
    private void CloseLicenseDialog_Click(object? sender, RoutedEventArgs e) { }
    private void LicensePlanSelector_SelectionChanged(object? sender, Avalonia.Controls.SelectionChangedEventArgs e) { }
    private void CreateLicenseOrder_Click(object? sender, RoutedEventArgs e) { }
    private void CopyLicenseAddress_Click(object? sender, RoutedEventArgs e) { }
    private void SecondaryLicenseAction_Click(object? sender, RoutedEventArgs e) { }
    private void LicenseCodeBox_KeyDown(object? sender, KeyEventArgs e) { }
    private void SubmitLicense_Click(object? sender, RoutedEventArgs e) { }
    /// <summary>Opens the licence dialog (DashboardView's RenewLicense_Click calls it).</summary>
    public void ShowLicenseDialog() { }
    /// <summary>Switches the account that user calls carry (null: the main account); the selector follows.</summary>
    public void SwitchAccount(int? subUserId) { }
}
