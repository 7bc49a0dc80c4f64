using Avalonia.Controls;
using izayoi.Services;
using SelneVo.Suki.Models;
using SelneVo.Suki.Services;

namespace SelneVo.Suki.Views;

public partial class AdminUsersView : UserControl
{
    /// <summary>
    /// Builds this control's tree from the AdminUsersView.axaml markup at runtime.
    /// </summary>
    private void InitializeComponent() =>
        Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
}
