// Stand-in for the SukiUI library, which no package registry here serves. It holds only the
// members this client uses: SukiTheme (an empty style set carrying Locale and ThemeColor) and
// GlassCard (a plain bordered content control; App.axaml styles it).
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;

namespace SukiUI
{
    public class SukiTheme : Styles
    {
        public string Locale { get; set; } = "";
        public string ThemeColor { get; set; } = "";
    }
}

namespace SukiUI.Controls
{
    public class GlassCard : ContentControl
    {
        public static readonly StyledProperty<bool> IsOpaqueProperty =
            AvaloniaProperty.Register<GlassCard, bool>(nameof(IsOpaque));

        public bool IsOpaque
        {
            get => GetValue(IsOpaqueProperty);
            set => SetValue(IsOpaqueProperty, value);
        }
    }
}
