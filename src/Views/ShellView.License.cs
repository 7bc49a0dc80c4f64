/*
 * Runs the licence dialog on the shell's overlay. It shows the current status, lists plans from
 * App.Api, creates a payment order and shows its amount, address and QR code, and accepts renewal
 * codes. A one-second DispatcherTimer counts down the order's remaining time and re-fetches the
 * order every third second, or every tick once the count reaches zero. ShowLicenseOrder stops the
 * timer when an order is applied, expired or under review, and writes an applied order's new
 * expiry into the session. Closing stops the timer; reopening resets the order state before
 * loading plans.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using QRCoder;
using TalveRo.Models;
using TalveRo.Services;

namespace SelneVo.Suki.Views;

/// <summary>
/// The licence dialog: status, plans, a payment order with its QR code, countdown and polling,
/// and renewal by code.
/// </summary>
public partial class ShellView
{
    /// <summary>
    /// Polling period in seconds; the tick handler polls when the remaining seconds are a multiple
    /// of this.
    /// </summary>
    private const int LicensePollSeconds = 3;
    private readonly DispatcherTimer _licenseTimer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// The order on screen; the tick handler compares it by reference to drop replies for an order
    /// that has since been replaced.
    /// </summary>
    private LicensePaymentOrderItem? _licenseOrder;
    private int _licenseSecondsLeft;

    /// <summary>Opens the licence dialog (DashboardView's RenewLicense_Click calls it).</summary>
    public void ShowLicenseDialog()
    {
        // Stopping the timer and clearing the order means a reopened dialog starts with no running
        // poll, and the QR code is rebuilt for the next order shown.
        _licenseTimer.Stop();
        _licenseOrder = null;
        UpdateLicenseStatus();
        this.Get<Border>("LicensePaymentPanel").IsVisible = false;
        this.Get<Border>("LicenseMessagePanel").IsVisible = false;
        this.Get<TextBox>("LicenseCodeBox").Text = "";
        this.Get<Grid>("LicenseOverlay").IsVisible = true;
        // Not awaited; LoadLicensePlansAsync shows any ApiException in the message panel itself.
        _ = LoadLicensePlansAsync();
    }

    private async Task LoadLicensePlansAsync()
    {
        try
        {
            var data = await App.Api.GetLicensePlansAsync();
            this.Get<ComboBox>("LicensePlanSelector").ItemsSource = data.Plans;
            // An order already open on the service is resumed, so reopening the dialog shows the
            // same payment.
            if (data.ActiveOrder != null)
            {
                ShowLicenseOrder(data.ActiveOrder);
            }
        }
        catch (ApiException ex)
        {
            ShowLicenseMessage(ex.Message);
        }
    }

    private void ShowLicenseMessage(string message)
    {
        this.Get<TextBlock>("LicenseMessageText").Text = message;
        this.Get<Border>("LicenseMessagePanel").IsVisible = true;
    }

    private void LicensePlanSelector_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var plan = (sender as ComboBox)?.SelectedItem as LicensePlanItem;
        // The create button shows only for an enabled plan; no selection hides it.
        this.Get<Button>("LicenseCreateOrderButton").IsVisible = plan?.Enabled == true;
        // The hint is empty with no plan, the disabled reason for a disabled plan, the day count
        // when DurationDays is set, and otherwise the permanent-licence text.
        this.Get<TextBlock>("LicensePurchaseHintText").Text = plan == null ? ""
            : !plan.Enabled ? plan.DisabledReason
            : plan.DurationDays is int days ? $"续期 {days} 天，支付确认后立即生效。" : "永久授权，支付确认后立即生效。";
    }

    private async void CreateLicenseOrder_Click(object? sender, RoutedEventArgs e)
    {
        if (this.Get<ComboBox>("LicensePlanSelector").SelectedItem is not LicensePlanItem plan)
        {
            return;
        }
        try
        {
            ShowLicenseOrder(await App.Api.CreateLicenseOrderAsync(plan.Code));
        }
        catch (ApiException ex)
        {
            ShowLicenseMessage(ex.Message);
        }
    }

    /// <summary>Shows an order and polls it until it ends; an applied order brings the new expiry into the session.</summary>
    private void ShowLicenseOrder(LicensePaymentOrderItem order)
    {
        // The QR image is rebuilt only when the order number changes, so repeated polls of the
        // same order reuse it; it uses error-correction level M and 10 pixels per module.
        if (_licenseOrder?.OrderNo != order.OrderNo)
        {
            using var png = new MemoryStream(PngByteQRCodeHelper.GetQRCode(order.QrPayload, QRCodeGenerator.ECCLevel.M, 10));
            this.Get<Image>("LicenseQrImage").Source = new Bitmap(png);
        }
        _licenseOrder = order;
        // The countdown is re-synced from the service's remaining seconds on every poll.
        _licenseSecondsLeft = order.RemainingSeconds;
        this.Get<Border>("LicensePaymentPanel").IsVisible = true;
        this.Get<TextBlock>("LicensePaymentAmountText").Text = $"{order.PayableAmount} USDT";
        this.Get<TextBox>("LicensePaymentAddressBox").Text = order.DepositAddress;
        this.Get<TextBlock>("LicensePaymentStatusText").Text = order.StatusText;
        // These three statuses end polling; any other status keeps the timer running.
        var ended = order.Status is "applied" or "expired" or "review";
        if (ended)
        {
            _licenseTimer.Stop();
            if (order.Status == "applied" && order.ResultExpireAt != null)
            {
                App.Api.SetExpireAt(order.ResultExpireAt);
                UpdateLicenseStatus();
            }
        }
        else
        {
            _licenseTimer.Start();
        }
        ShowLicenseCountdown(ended);
    }

    private void ShowLicenseCountdown(bool ended)
    {
        this.Get<TextBlock>("LicensePaymentCountdownText").Text = ended ? ""
            : $"剩余支付时间 {_licenseSecondsLeft / 60:00}:{_licenseSecondsLeft % 60:00}";
    }

    private async void LicenseTimer_Tick(object? sender, EventArgs e)
    {
        // Clamped at 0 so the countdown never goes negative.
        _licenseSecondsLeft = Math.Max(0, _licenseSecondsLeft - 1);
        ShowLicenseCountdown(false);
        // Counting down from 10, polls happen at 9, 6, 3 and 0, and then on every tick while the
        // count stays at 0.
        if (_licenseOrder is not { } order || (_licenseSecondsLeft % LicensePollSeconds != 0 && _licenseSecondsLeft > 0))
        {
            return;
        }
        try
        {
            var fresh = await App.Api.GetLicenseOrderAsync(order.OrderNo);
            // The dialog may have closed or moved to another order while the reply was on its way.
            if (_licenseTimer.IsEnabled && _licenseOrder == order)
            {
                ShowLicenseOrder(fresh);
            }
        }
        catch (ApiException ex)
        {
            ShowLicenseMessage(ex.Message);
        }
    }

    private async void CopyLicenseAddress_Click(object? sender, RoutedEventArgs e)
    {
        if (TopLevel.GetTopLevel(this)?.Clipboard is { } clipboard)
        {
            // A null address copies as an empty string.
            await clipboard.SetTextAsync(this.Get<TextBox>("LicensePaymentAddressBox").Text ?? "");
            this.Get<TextBlock>("LicensePurchaseHintText").Text = "收款地址已复制";
        }
    }

    private void LicenseCodeBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Marked handled so the Enter key does nothing further in the box.
            e.Handled = true;
            SubmitLicense_Click(sender, e);
        }
    }

    private async void SubmitLicense_Click(object? sender, RoutedEventArgs e)
    {
        var code = this.Get<TextBox>("LicenseCodeBox").Text?.Trim() ?? "";
        if (code.Length == 0)
        {
            ShowLicenseMessage("请输入授权码");
            return;
        }
        try
        {
            var result = await App.Api.RenewLicenseAsync(code);
            // The session expiry changes only when the result carries one; the status and message
            // refresh either way.
            if (result.ExpireAt != null)
            {
                App.Api.SetExpireAt(result.ExpireAt);
            }
            UpdateLicenseStatus();
            ShowLicenseMessage(result.Message);
        }
        catch (ApiException ex)
        {
            ShowLicenseMessage(ex.Message);
        }
    }

    private void CloseLicenseDialog_Click(object? sender, RoutedEventArgs e)
    {
        _licenseTimer.Stop();
        this.Get<Grid>("LicenseOverlay").IsVisible = false;
    }

    /// <summary>
    /// The secondary action acts exactly like close, which also stops any polling.
    /// </summary>
    private void SecondaryLicenseAction_Click(object? sender, RoutedEventArgs e) => CloseLicenseDialog_Click(sender, e);
}
