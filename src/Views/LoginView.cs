/*
 * Builds the sign-in card entirely in code: user name and password boxes, a login button and a
 * message line, each coloured through dynamic theme resources. Both the button and Enter in the
 * password box start LoginAsync without awaiting it. LoginAsync checks the inputs and disables the
 * button while App.Api.LoginAsync runs. On success it asks the owning MainWindow to show the
 * shell; an ApiException's message appears on the message line.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using TalveRo.Services;

namespace SelneVo.Suki.Views;

/// <summary>The login screen: user name, password, a button and a message line.</summary>
public sealed class LoginView : UserControl
{
    private readonly TextBox _userNameBox;
    private readonly TextBox _passwordBox;
    private readonly Button _loginButton;
    private readonly TextBlock _messageText;

    public LoginView()
    {
        // A dynamic resource binding lets the background follow theme changes while the view is
        // open.
        this.Bind(BackgroundProperty, new DynamicResourceExtension("GARROREX.WindowBackground"));
        _userNameBox = new TextBox { Name = "UserNameBox", PlaceholderText = "用户名", Height = 42 };
        // PasswordChar only masks what is shown; LoginAsync reads the text exactly as typed.
        _passwordBox = new TextBox { Name = "PasswordBox", PlaceholderText = "密码", PasswordChar = '•', Height = 42 };
        _passwordBox.KeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                // The task is not awaited; LoginAsync reports ApiException on the message line
                // itself.
                _ = LoginAsync();
            }
        };
        _loginButton = new Button { Name = "LoginButton", Content = "登录", Height = 42, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center };
        _loginButton.Classes.Add("Flat");
        _loginButton.Classes.Add("Rounded");
        _loginButton.Classes.Add("primary");
        _loginButton.Click += Login_Click;
        _messageText = new TextBlock { Name = "LoginMessageText", TextWrapping = TextWrapping.Wrap };
        _messageText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GARROREX.LossText"));

        var title = new TextBlock { Text = "GARROREX Quant", FontSize = 24, FontWeight = FontWeight.SemiBold };
        var subtitle = new TextBlock { Text = "登录交易终端", FontSize = 14 };
        subtitle.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("GARROREX.TextDim"));
        var card = new Border
        {
            Width = 380,
            Padding = new Thickness(28),
            CornerRadius = new CornerRadius(22),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = new StackPanel
            {
                Spacing = 14,
                Children = { title, subtitle, _userNameBox, _passwordBox, _loginButton, _messageText }
            }
        };
        card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("GARROREX.PanelBackground"));
        card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("GARROREX.BorderStrong"));
        Content = card;
    }

    private void Login_Click(object? sender, RoutedEventArgs e) => _ = LoginAsync();

    private async Task LoginAsync()
    {
        // The user name is trimmed but the password is not, so spaces in a password are kept.
        var userName = _userNameBox.Text?.Trim() ?? "";
        var password = _passwordBox.Text ?? "";
        // Empty input stops here, without calling the service or touching the button.
        if (userName.Length == 0 || password.Length == 0)
        {
            _messageText.Text = "请输入用户名和密码";
            return;
        }
        // Disabled so a second request cannot start while one is running; the finally block
        // re-enables it whatever the outcome.
        _loginButton.IsEnabled = false;
        // Clears any message from an earlier attempt before the new one.
        _messageText.Text = "";
        try
        {
            var user = await App.Api.LoginAsync(userName, password);
            (TopLevel.GetTopLevel(this) as MainWindow)?.ShowShell(user);
        }
        catch (ApiException ex)
        {
            _messageText.Text = ex.Message;
        }
        finally
        {
            _loginButton.IsEnabled = true;
        }
    }
}
