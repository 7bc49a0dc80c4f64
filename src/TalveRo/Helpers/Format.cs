/*
 * Formats numbers and date strings as display text, fixing number grouping to the zh-CN culture so
 * output ignores the machine's settings.
 */
using System.Globalization;

namespace TalveRo.Helpers;

public static class Format
{
    public static string Usdt(double value, int digits = 2) => value.ToString($"N{digits}", CultureInfo.GetCultureInfo("zh-CN")) + " USDT";
    public static string Number(double value, int digits = 2) => value.ToString($"N{digits}", CultureInfo.GetCultureInfo("zh-CN"));
    public static string Percent(double value, int digits = 2) => value.ToString($"N{digits}", CultureInfo.GetCultureInfo("zh-CN")) + "%";
    public static string Date(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return "—";
        // Parsing uses the current culture; text that fails to parse is shown unchanged, and
        // parsed values drop the year.
        return DateTime.TryParse(value, out var d) ? d.ToString("MM-dd HH:mm") : value;
    }
    /// <summary>
    /// Removes every "/USDT", so "BTC/USDT" becomes "BTC"; other pairs are unchanged.
    /// </summary>
    public static string Symbol(string symbol) => symbol.Replace("/USDT", "");
}
