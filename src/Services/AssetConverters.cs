/*
 * Two Avalonia value converters turn an asset symbol into brushes, one for the foreground and one
 * for the background. The symbol is upper-cased first, so matching ignores case, and a null value
 * becomes an empty string that falls through to the default brush. Only one-way conversion is
 * supported.
 */
using System;
using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace SelneVo.Suki.Services;

public class AssetForegroundConverter : Avalonia.Data.Converters.IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        (value?.ToString() ?? "").ToUpperInvariant() == "BTC" ? new SolidColorBrush(Color.Parse("#15191F")) : new SolidColorBrush(Colors.White);
    /// <summary>
    /// Converting back always throws NotSupportedException, so bindings that use this converter
    /// must stay one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

public class AssetBackgroundConverter : Avalonia.Data.Converters.IValueConverter
{
    /// <summary>
    /// For example, "eth" becomes "ETH" and gets its own brush, while an unlisted symbol such as
    /// "SOL" gets the default brush.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        (value?.ToString() ?? "").ToUpperInvariant() switch
        {
            "BNB" => new SolidColorBrush(Color.Parse("#D97706")),
            "BTC" => new SolidColorBrush(Color.Parse("#F2B908")),
            "ETH" => new SolidColorBrush(Color.Parse("#6275DF")),
            _ => new SolidColorBrush(Color.Parse("#627EEA"))
        };
    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
