using Avalonia.Controls;
using Avalonia.Interactivity;

namespace SelneVo.Suki.Views;

/// <summary>
/// The shell's start, its navigation and logout. Each nav tag names a page factory; a page is
/// made once and kept for re-use until the account changes.
/// </summary>
public partial class ShellView
{
    private static readonly Dictionary<string, Func<Control>> PageFactories = new()
    {
        ["updates"] = () => new UpdatesView(),
        ["history"] = () => new HistoryView(),
        ["analytics"] = () => new AnalyticsView(),
        ["calendar"] = () => new CalendarView(),
        ["fundflow"] = () => new FundFlowView(),
        ["candidates"] = () => new CandidatesView(),
        ["scanner"] = () => new ScannerView(),
        ["accounts"] = () => new AccountsView(),
        ["logs"] = () => new LogsView(),
        ["guide"] = () => new GuideView(),
        ["alerts"] = () => new AlertsView(),
        ["settings"] = () => new SettingsView(),
        ["dashboard"] = () => new DashboardView(),
        ["positions"] = () => new PositionsView(),
    };

    private readonly Dictionary<string, Control> _pages = new();

    public ShellView()
    {
        BuildLayout();
        WatchUpdates();
        ShellPages.FillUserCard(this);
        NavigateTo("dashboard");
        StartTopBar();
    }

    public string CurrentTag { get; private set; } = "";

    /// <summary>Shows the page of a nav tag, marks its button active and sets the title from its label.</summary>
    public void NavigateTo(string tag)
    {
        CurrentTag = tag;
        ShellPages.Show(this, _pages, PageFactories, tag);
    }

    /// <summary>Drops every kept page and shows the current one anew, so it loads again.</summary>
    public void ReloadPages()
    {
        _pages.Clear();
        this.Get<ContentControl>("PageHost").Content = null;
        NavigateTo(CurrentTag);
    }

    private void Nav_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string tag })
        {
            NavigateTo(tag);
        }
    }

    private async void Logout_Click(object? sender, RoutedEventArgs e) => await ShellPages.LogoutAsync(this);
}
