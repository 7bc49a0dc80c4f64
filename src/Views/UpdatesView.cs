using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using SelneVo.Suki.Services;
using SukiUI.Controls;
using TalveRo.Models;

namespace SelneVo.Suki.Views;

/// <summary>
/// The update center: the running version, the latest release with its background download and
/// install, and the release notes. It loads each time it is shown; the download manager's events
/// come from other threads and are handed to the UI thread.
/// </summary>
public sealed class UpdatesView : UserControl
{
    private readonly TextBlock CurrentVersionText;
    private readonly TextBlock LatestVersionText;
    private readonly TextBlock UpdateStatusText;
    private readonly ProgressBar DownloadProgress;
    private readonly Button DownloadButton;
    private readonly Button InstallButton;
    private readonly TextBlock UpdateMessageText;
    private readonly StackPanel NotesPanel;
    private ClientReleaseData? _latest;

    public UpdatesView()
    {
        var nameScope = new NameScope();
        T Named<T>(T control, string name) where T : Control
        {
            control.Name = name;
            nameScope.Register(name, control);
            return control;
        }

        CurrentVersionText = Named(new TextBlock { Text = ClientUpdateService.CurrentVersionText, FontSize = 22, FontWeight = FontWeight.SemiBold }, "CurrentVersionText");
        LatestVersionText = Named(new TextBlock { Text = "—", FontSize = 22, FontWeight = FontWeight.SemiBold }, "LatestVersionText");
        UpdateStatusText = Named(ThemedText("", 13, "GARROREX.TextSecondary"), "UpdateStatusText");
        UpdateStatusText.TextWrapping = TextWrapping.Wrap;
        DownloadProgress = Named(new ProgressBar { Minimum = 0, Maximum = 100, Height = 6, IsVisible = false }, "DownloadProgress");
        DownloadButton = Named(new Button { Content = "下载更新", IsEnabled = false, Classes = { "Flat", "Rounded" } }, "DownloadButton");
        DownloadButton.Click += Download_Click;
        InstallButton = Named(new Button { Content = "安装并重启", IsVisible = false, Classes = { "Flat", "Rounded" } }, "InstallButton");
        InstallButton.Click += Install_Click;
        UpdateMessageText = Named(ThemedText("", 13, "GARROREX.LossText"), "UpdateMessageText");
        UpdateMessageText.TextWrapping = TextWrapping.Wrap;
        NotesPanel = Named(new StackPanel { Spacing = 10 }, "NotesPanel");

        var versions = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Children =
            {
                new StackPanel { Spacing = 4, Children = { ThemedText("当前版本", 13, "GARROREX.TextDim"), CurrentVersionText } },
            },
        };
        var latest = new StackPanel { Spacing = 4, Children = { ThemedText("最新版本", 13, "GARROREX.TextDim"), LatestVersionText } };
        Grid.SetColumn(latest, 1);
        versions.Children.Add(latest);

        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new StackPanel
            {
                Margin = new Thickness(22),
                Spacing = 15,
                Children =
                {
                    new GlassCard
                    {
                        Padding = new Thickness(18),
                        Content = new StackPanel
                        {
                            Spacing = 12,
                            Children =
                            {
                                SectionTitle("客户端版本"),
                                versions,
                                UpdateStatusText,
                                DownloadProgress,
                                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, Children = { DownloadButton, InstallButton } },
                                UpdateMessageText,
                            },
                        },
                    },
                    new GlassCard
                    {
                        Padding = new Thickness(18),
                        Content = new StackPanel { Spacing = 12, Children = { SectionTitle("更新日志"), NotesPanel } },
                    },
                },
            },
        };
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();

        AttachedToVisualTree += (_, _) =>
        {
            App.ClientUpdates.StateChanged += ClientUpdates_StateChanged;
            _ = LoadAsync();
        };
        DetachedFromVisualTree += (_, _) => App.ClientUpdates.StateChanged -= ClientUpdates_StateChanged;
    }

    private async Task LoadAsync()
    {
        UpdateMessageText.Text = "";
        try
        {
            _latest = await App.Api.GetLatestClientReleaseAsync();
            LatestVersionText.Text = _latest.Version + "  ·  " + TalveRo.Helpers.Format.Date(_latest.PublishedAt);
            ShowState(App.ClientUpdates.State);
            NotesPanel.Children.Clear();
            foreach (var note in await App.Api.GetUpdateNotesAsync())
            {
                NotesPanel.Children.Add(BuildNoteItem(note));
            }
        }
        catch (Exception ex)
        {
            UpdateMessageText.Text = ex.Message;
        }
    }

    private void ClientUpdates_StateChanged(object? sender, ClientUpdateDownloadState state)
        => Dispatcher.UIThread.Post(() => ShowState(state));

    private void ShowState(ClientUpdateDownloadState state)
    {
        var newer = ClientUpdateService.IsNewer(_latest);
        UpdateStatusText.Text = state.Status.Length > 0 ? state.Status : newer ? "发现新版本，可在后台下载。" : "当前已是最新版本。";
        DownloadProgress.IsVisible = state.IsDownloading || state.IsReady;
        DownloadProgress.Value = state.Progress;
        DownloadButton.IsEnabled = newer && !state.IsDownloading && !App.ClientUpdates.IsReadyFor(_latest!);
        InstallButton.IsVisible = _latest != null && App.ClientUpdates.IsReadyFor(_latest);
    }

    private void Download_Click(object? sender, RoutedEventArgs e)
    {
        UpdateMessageText.Text = "";
        if (_latest != null)
        {
            _ = App.ClientUpdates.StartDownloadAsync(_latest);
        }
    }

    private void Install_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            App.ClientUpdates.LaunchReadyUpdate();
        }
        catch (Exception ex)
        {
            UpdateMessageText.Text = ex.Message;
        }
    }

    private static Border BuildNoteItem(UpdateNote note)
    {
        var date = ThemedText(note.CreatedAtText, 12, "GARROREX.TextDim");
        Grid.SetColumn(date, 1);
        var item = new StackPanel
        {
            Spacing = 5,
            Children =
            {
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = { new TextBlock { Text = note.VersionText + "  " + note.Title, FontSize = 15, FontWeight = FontWeight.SemiBold }, date },
                },
                WithResource(new TextBlock { Text = note.Summary, FontSize = 13, TextWrapping = TextWrapping.Wrap }, TextBlock.ForegroundProperty, "GARROREX.TextSecondary"),
            },
        };
        if (note.HighlightText.Length > 0)
        {
            item.Children.Add(ThemedText(note.HighlightText, 12, "GARROREX.AccentText"));
        }
        var border = new Border { Padding = new Thickness(14), CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1), Child = item };
        WithResource(border, Border.BackgroundProperty, "GARROREX.PanelRaised");
        return WithResource(border, Border.BorderBrushProperty, "GARROREX.Border");
    }

    private static T WithResource<T>(T target, AvaloniaProperty property, string key) where T : AvaloniaObject
    {
        target[!property] = new DynamicResourceExtension(key);
        return target;
    }

    private static TextBlock ThemedText(string text, double fontSize, string brushKey) =>
        WithResource(new TextBlock { Text = text, FontSize = fontSize }, TextBlock.ForegroundProperty, brushKey);

    private static TextBlock SectionTitle(string text) =>
        new() { Text = text, FontSize = 16, FontWeight = FontWeight.SemiBold };
}
