using Avalonia.Controls;

namespace SelneVo.Suki.Views;

public partial class AdminUsersView : UserControl
{
}
