/*
 * Declares the partial admin overview control and a record holding one leaderboard row's display
 * strings and profit brush.
 */
namespace SelneVo.Suki.Views;

public partial class AdminOverviewView : Avalonia.Controls.UserControl
{
}

public sealed record AdminLeaderboardRow(
    string RankText,
    string DisplayName,
    string DetailText,
    string ProfitText,
    Avalonia.Media.IBrush ProfitBrush);
