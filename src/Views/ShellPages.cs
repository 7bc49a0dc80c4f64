using Avalonia.Controls;
using Avalonia.LogicalTree;
using TalveRo.Services;

namespace SelneVo.Suki.Views;

/// <summary>What the trader's and the administrator's shells share: the user card, the page host
/// with one kept page per nav tag, and logout.</summary>
internal static class ShellPages
{
    public static void FillUserCard(Control shell)
    {
        var session = App.Api.Session;
        var name = string.IsNullOrWhiteSpace(session.DisplayName) ? session.UserName : session.DisplayName;
        shell.Get<TextBlock>("SidebarUserNameText").Text = name;
        shell.Get<TextBlock>("AvatarText").Text = name.Length > 0 ? name[..1].ToUpperInvariant() : "?";
    }

    /// <summary>Shows the page of a nav tag, marks its button active and sets the title from its label.</summary>
    public static void Show(Control shell, Dictionary<string, Control> pages, Dictionary<string, Func<Control>> factories, string tag)
    {
        foreach (var button in shell.GetLogicalDescendants().OfType<Button>().Where(b => b.Classes.Contains("nav-button")))
        {
            var active = Equals(button.Tag, tag);
            button.Classes.Set("active", active);
            if (active && button.Content is Grid grid && grid.Children.OfType<TextBlock>().FirstOrDefault() is { } label)
            {
                shell.Get<TextBlock>("PageTitleText").Text = label.Text;
            }
        }
        if (!pages.TryGetValue(tag, out var page) && factories.TryGetValue(tag, out var factory))
        {
            page = factory();
            pages[tag] = page;
        }
        shell.Get<ContentControl>("PageHost").Content = page;
    }

    public static async Task LogoutAsync(Control shell)
    {
        try
        {
            await App.Api.LogoutAsync();
        }
        catch (ApiException)
        {
        }
        (TopLevel.GetTopLevel(shell) as MainWindow)?.ShowLogin();
    }
}
