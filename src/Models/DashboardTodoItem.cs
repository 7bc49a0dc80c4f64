using Avalonia.Media;
using SelneVo.Suki.Services;

namespace SelneVo.Suki.Models;

public sealed class DashboardTodoItem
{
    public required string Icon { get; init; }
    public required string Symbol { get; init; }
    public required string Description { get; init; }
    public required string Detail { get; init; }
    /// <summary>
    /// Lower numbers are more urgent: 0 is most urgent, and any value above 2 (or below 0) is
    /// treated as watch-only.
    /// </summary>
    public required int Level { get; init; }
    public string LevelText => Level switch
    {
        0 => "紧急",
        1 => "重要",
        2 => "提醒",
        _ => "观察",
    };

    /// <summary>
    /// Brush keys follow the same level order as the text, so colour and label always agree.
    /// </summary>
    public IBrush AccentBrush => ThemeManager.GetBrush(Level switch
    {
        0 => "L5B.LossText",
        1 => "L5B.WarningText",
        2 => "L5B.AccentText",
        _ => "L5B.PositiveText",
    });

    public IBrush BackgroundBrush => ThemeManager.GetBrush(Level switch
    {
        0 => "L5B.LossBackground",
        1 => "L5B.WarningBackground",
        2 => "L5B.NeutralTagBackground",
        _ => "L5B.PositiveBackground",
    });
}
