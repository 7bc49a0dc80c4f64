using System;
using System.Globalization;

namespace SelneVo.Suki.Services;

/// <summary>Tile background of an API permission: "ok" is positive, anything else a loss.</summary>
public class PermissionBackgroundConverter : Avalonia.Data.Converters.IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        ThemeManager.GetBrush(value as string == "ok" ? "GARROREX.PositiveBackground" : "GARROREX.LossBackground");
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Tile text and border of an API permission, as the background converter.</summary>
public class PermissionForegroundConverter : Avalonia.Data.Converters.IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        ThemeManager.GetBrush(value as string == "ok" ? "GARROREX.PositiveText" : "GARROREX.LossText");
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
