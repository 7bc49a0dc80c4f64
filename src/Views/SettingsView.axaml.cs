/*
 * Code-behind for a settings page that reads the exchange API key status, the push notification
 * config and the user profile from App.Api into its controls, and sends edits back. The field
 * _pushConfig keeps the last fetched push config, which the bot button uses. The field _pushEvents
 * holds the event rows bound to the list, and the save handler turns their flags into the events
 * map. Each save reads the data again and refills the controls, so the page shows what the service
 * returns after the change. Failures go to the message panel, and successes hide it and show an
 * overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

public partial class SettingsView : UserControl
{
    /// <summary>
    /// Stays null until FillPushConfig first runs, so OpenPushBot_Click returns with no message
    /// before a config has loaded.
    /// </summary>
    private PushConfigData? _pushConfig;
    /// <summary>
    /// This list is the ItemsSource of PushEventItems, so toggles in the rows change these objects,
    /// which SavePushConfig_Click then reads; each refill replaces it with a new list.
    /// </summary>
    private List<PushEventSetting> _pushEvents = new();
    /// <summary>
    /// Keeps the user name as loaded, apart from UserNameBox, which the user may edit.
    /// </summary>
    private string _loadedUsername = "";

    /// <summary>Reads the API key state, the push config and the profile into the page.</summary>
    private async Task LoadAsync()
    {
        // The three reads run in sequence, and a failure stops the rest: if the push config read
        // fails, the profile boxes stay unfilled and only the exception text is shown.
        try
        {
            FillApiKey(await App.Api.GetApiKeyAsync());
            FillPushConfig(await App.Api.GetPushConfigAsync());
            var profile = await App.Api.GetProfileAsync();
            _loadedUsername = profile.UserName;
            UserNameBox.Text = profile.UserName;
            NicknameBox.Text = profile.NickName;
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }

    private void FillApiKey(ApiKeyData data)
    {
        // When a key is configured, the key as the service returns it and its update time are
        // shown.
        ApiKeyStatusText.Text = data.Configured ? $"已配置：{data.ApiKey}（更新于 {data.UpdatedAt}）" : "尚未配置交易所接口密钥。";
    }

    private void FillApiTestResult(ApiKeyTestResult result)
    {
        ApiPermissionItems.ItemsSource = result.Permissions;
    }

    /// <summary>
    /// One event row per entry of the PushEvents table, with the flags the service holds for its
    /// tag. The Bark key box stays empty; the stored key shows masked as its placeholder.
    /// </summary>
    private void FillPushConfig(PushConfigData config)
    {
        _pushConfig = config;
        PushTelegramSwitch.IsChecked = config.TelegramEnabled;
        PushTelegramIdBox.Text = config.TelegramUserId;
        PushBarkSwitch.IsChecked = config.BarkEnabled;
        PushBarkServerBox.Text = config.BarkServer;
        // Clearing the box means a save without typing sends no bark_key entry; the stored key
        // only appears as placeholder.
        PushBarkKeyBox.Text = "";
        PushBarkKeyBox.PlaceholderText = string.IsNullOrEmpty(config.BarkKey) ? "Bark Key" : config.BarkKey;
        // Rows follow PushEvents in order; a tag missing from config.Events yields null, and null
        // == true is false, so both flags start off. Tags only present in config.Events get no
        // row.
        _pushEvents = PushEvents.Select(item => new PushEventSetting
        {
            Key = item.Tag,
            Label = item.Label,
            Description = item.Description,
            Telegram = config.Events.GetValueOrDefault(item.Tag)?.Telegram == true,
            Bark = config.Events.GetValueOrDefault(item.Tag)?.Bark == true,
        }).ToList();
        PushEventItems.ItemsSource = _pushEvents;
    }

    private async void SaveApiKey_Click(object? sender, RoutedEventArgs e)
    {
        // Whitespace-only input counts as empty, and both fields are required.
        if (string.IsNullOrWhiteSpace(ApiKeyBox.Text) || string.IsNullOrWhiteSpace(ApiSecretBox.Text))
        {
            ShowMessage("接口密钥和私钥都不能为空。");
            return;
        }

        try
        {
            await App.Api.SaveApiKeyAsync(ApiKeyBox.Text.Trim(), ApiSecretBox.Text.Trim());
            ApiKeyBox.Text = ApiSecretBox.Text = "";
            FillApiKey(await App.Api.GetApiKeyAsync());
            ShowSuccess("交易所接口密钥已保存。");
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }

    private async void TestApiKey_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            var result = await App.Api.TestApiKeyAsync();
            // The permissions list is filled whether Ok is true or false.
            ApiKeyStatusText.Text = result.Ok ? "检测完成：接口连接正常。" : "检测完成：部分权限需要检查。";
            FillApiTestResult(result);
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }

    private void OpenPushBot_Click(object? sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(_pushConfig?.BotUrl))
            return;

        try
        {
            // UseShellExecute lets the operating system open the URL in its default handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_pushConfig.BotUrl)
            {
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }

    private async void SavePushConfig_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Keys are the row tags; if two rows shared a tag, ToDictionary would throw, and the
            // catch below would show the error.
            var events = _pushEvents.ToDictionary(item => item.Key, item => (object)new
            {
                telegram = item.Telegram,
                bark = item.Bark
            });
            // A blank Bark server is replaced by a fixed default; a null Telegram ID becomes an
            // empty string.
            var payload = new Dictionary<string, object?>
            {
                ["telegram_enabled"] = PushTelegramSwitch.IsChecked == true,
                ["telegram_user_id"] = PushTelegramIdBox.Text?.Trim() ?? "",
                ["bark_enabled"] = PushBarkSwitch.IsChecked == true,
                ["bark_server"] = string.IsNullOrWhiteSpace(PushBarkServerBox.Text) ? "https://api.day.app" : PushBarkServerBox.Text.Trim(),
                ["events"] = events
            };
            // The key is added only when something was typed, so an empty box leaves bark_key out
            // of the payload.
            if (!string.IsNullOrWhiteSpace(PushBarkKeyBox.Text))
                payload["bark_key"] = PushBarkKeyBox.Text.Trim();

            await App.Api.UpdatePushConfigAsync(payload);
            FillPushConfig(await App.Api.GetPushConfigAsync());
            ShowSuccess("推送配置已保存并立即生效。");
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }

    private async void TestTelegram_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            var data = await App.Api.TestPushAsync("telegram");
            // Success needs a "telegram" entry equal to true; a missing, false or null entry gives
            // the failure hint.
            ShowMessage(data.TryGetValue("telegram", out var ok) && ok == true
                ? "Telegram 测试消息已发送。"
                : "Telegram 未发送成功，请检查 User ID、机器人和启用状态。");
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }

    private async void TestBark_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            var data = await App.Api.TestPushAsync("bark");
            // Same check as the Telegram test, on the "bark" entry.
            ShowMessage(data.TryGetValue("bark", out var ok) && ok == true
                ? "Bark 测试消息已发送。"
                : "Bark 未发送成功，请检查 Key、服务器和设备通知权限。");
        }
        catch (Exception ex)
        {
            ShowMessage(ex.Message);
        }
    }

    private static double ParseNumber(string? text)
    {
        // Null or unparsable text throws, with a message meant for the user; parsing follows the
        // current culture.
        if (!double.TryParse(text, out var value))
            throw new InvalidOperationException("策略参数中存在无效数字。");
        return value;
    }

    private static List<double> ParseNumbers(string text)
    {
        // Splits on ASCII and full-width commas and semicolons, for example "1, 2；3" gives [1, 2,
        // 3]; a non-numeric item makes double.Parse throw.
        return text
            .Split(new[] { ',', '，', ';', '；' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(item => item.Trim())
            .Where(item => item.Length > 0)
            .Select(item => double.Parse(item))
            .ToList();
    }

    private static List<string> ParseList(string text)
    {
        // Same separators, then duplicates are dropped case-insensitively, keeping the first
        // spelling: "BTC, btc；ETH" gives ["BTC", "ETH"].
        return text
            .Split(new[] { ',', '，', ';', '；' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(item => item.Trim())
            .Where(item => item.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private void ShowMessage(string message)
    {
        MessageText.Text = message;
        // The panel stays visible until ShowSuccess hides it.
        MessagePanel.IsVisible = true;
    }

    private void ShowSuccess(string message)
    {
        // Hiding the error panel keeps a stale error from showing beside the success overlay.
        MessagePanel.IsVisible = false;
        SuccessMessageText.Text = message;
        SuccessOverlay.IsVisible = true;
    }

    private void SuccessClose_Click(object? sender, RoutedEventArgs e)
    {
        SuccessOverlay.IsVisible = false;
    }
}
