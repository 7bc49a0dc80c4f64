using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace SelneVo.Suki.Services;

/// <summary>
/// Applies the two palettes under App.axaml's brush keys, so every DynamicResource restyles in
/// place, and keeps the choice in a file beside the session. "ocean" is App.axaml's own dark
/// palette, captured at start; "pearl" is the light palette below.
/// </summary>
public static class ThemeManager
{
    public const string Pearl = "pearl";
    public const string Ocean = "ocean";

    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelneVo", "theme.txt");

    private static readonly Dictionary<string, string> PearlColors = new()
    {
        ["GARROREX.WindowBackground"] = "#EEF2F7",
        ["GARROREX.ContentBackground"] = "#F7F9FC",
        ["GARROREX.ContentDeep"] = "#EDF1F6",
        ["GARROREX.PanelBackground"] = "#FFFFFF",
        ["GARROREX.PanelRaised"] = "#F3F6FA",
        ["GARROREX.PanelSoft"] = "#F5F7FB",
        ["GARROREX.InputBackground"] = "#FFFFFF",
        ["GARROREX.Border"] = "#D9E1EC",
        ["GARROREX.BorderStrong"] = "#C9D4E2",
        ["GARROREX.BorderSubtle"] = "#E3E9F1",
        ["GARROREX.NavText"] = "#52647A",
        ["GARROREX.TextPrimary"] = "#0F172A",
        ["GARROREX.TextSecondary"] = "#1E293B",
        ["GARROREX.TextMuted"] = "#64748B",
        ["GARROREX.TextDim"] = "#7A8BA0",
        ["GARROREX.Accent"] = "#1769D2",
        ["GARROREX.AccentHover"] = "#0F5DBE",
        ["GARROREX.AccentText"] = "#1560C0",
        ["GARROREX.AccentSoft"] = "#E2EDFB",
        ["GARROREX.ActiveNav"] = "#DCE9FA",
        ["GARROREX.TableHeader"] = "#F1F4F9",
        ["GARROREX.TableRow"] = "#FFFFFF",
        ["GARROREX.TableRowHover"] = "#F0F5FC",
        ["GARROREX.PanelGlass"] = "#EEFFFFFF",
        ["GARROREX.DialogBackground"] = "#FFFFFF",
        ["GARROREX.ModalScrim"] = "#80000000",
        ["GARROREX.PremiumBlue"] = "#E8F1FD",
        ["GARROREX.PremiumGreen"] = "#E6F6EE",
        ["GARROREX.PremiumViolet"] = "#EFEBFB",
        ["GARROREX.PremiumAmber"] = "#FBF3E4",
        ["GARROREX.PositiveBackground"] = "#DDF5E8",
        ["GARROREX.PositiveText"] = "#15803D",
        ["GARROREX.AdminPositiveText"] = "#15803D",
        ["GARROREX.LossBackground"] = "#FBE3E6",
        ["GARROREX.LossText"] = "#B91C1C",
        ["GARROREX.WarningBackground"] = "#FDF0D8",
        ["GARROREX.WarningText"] = "#A16207",
        ["GARROREX.NeutralTagBackground"] = "#E5EEF8",
        ["GARROREX.NeutralTagText"] = "#2F5E8F",
    };

    private static readonly Dictionary<string, object?> OceanBrushes = new();

    public static string Current { get; private set; } = Ocean;

    /// <summary>Captures App.axaml's dark palette and applies the saved theme.</summary>
    public static void Initialize()
    {
        var resources = Application.Current!.Resources;
        OceanBrushes.Clear();
        foreach (var key in PearlColors.Keys.Append("GARROREX.SidebarGradient"))
        {
            resources.TryGetValue(key, out var value);
            OceanBrushes[key] = value;
        }
        string saved;
        try
        {
            saved = File.Exists(FilePath) ? File.ReadAllText(FilePath).Trim() : Ocean;
        }
        catch (IOException)
        {
            saved = Ocean;
        }
        Apply(saved == Pearl ? Pearl : Ocean, save: false);
    }

    /// <summary>Puts the theme's brushes under the same keys and, unless told not to, saves the choice.</summary>
    public static void Apply(string theme, bool save = true)
    {
        var app = Application.Current!;
        var resources = app.Resources;
        if (theme == Pearl)
        {
            foreach (var (key, color) in PearlColors)
            {
                resources[key] = new SolidColorBrush(Color.Parse(color));
            }
            resources["GARROREX.SidebarGradient"] = new SolidColorBrush(Color.Parse("#FFFFFF"));
            app.RequestedThemeVariant = ThemeVariant.Light;
        }
        else
        {
            foreach (var (key, brush) in OceanBrushes)
            {
                resources[key] = brush;
            }
            app.RequestedThemeVariant = ThemeVariant.Dark;
        }
        Current = theme == Pearl ? Pearl : Ocean;
        if (save)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, Current);
        }
    }

    /// <summary>The brush under a key of the current theme; never null (transparent when the key is unknown).</summary>
    public static IBrush GetBrush(string key)
    {
        if (Application.Current?.Resources.TryGetValue(key, out var value) == true && value is IBrush brush)
        {
            return brush;
        }
        return new ImmutableSolidColorBrush(Colors.Transparent);
    }
}
