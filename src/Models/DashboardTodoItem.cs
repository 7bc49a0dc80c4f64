/*
 * Display model for a dashboard to-do entry. Level picks a label, an accent brush and a background
 * brush through three parallel switches, and the brushes are fetched by resource key from
 * ThemeManager on every read.
 */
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
    /// Levels 0, 1 and 2 each get their own label and brushes; any other value, negatives included,
    /// takes the fallback arm in all three switches.
    /// </summary>
    public required int Level { get; init; }
    public string LevelText => Level switch
    {
        0 => "紧急",
        1 => "重要",
        2 => "提醒",
        _ => "观察",
    };

    public IBrush AccentBrush => ThemeManager.GetBrush(Level switch
    {
        0 => "GARROREX.LossText",
        1 => "GARROREX.WarningText",
        2 => "GARROREX.AccentText",
        _ => "GARROREX.PositiveText",
    });

    public IBrush BackgroundBrush => ThemeManager.GetBrush(Level switch
    {
        0 => "GARROREX.LossBackground",
        1 => "GARROREX.WarningBackground",
        2 => "GARROREX.NeutralTagBackground",
        _ => "GARROREX.PositiveBackground",
    });
}
