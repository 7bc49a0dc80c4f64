/*
 * Holds one day's display texts, profit and loss flags and closed positions, all set only during
 * object initialization.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using TalveRo.Models;

namespace SelneVo.Suki.Views
{
    internal sealed class HistoryDayGroup
    {
        public string DateText { get; init; } = "";
        public string SummaryText { get; init; } = "";
        public string ProfitText { get; init; } = "";
        /// <summary>
        /// These are separate flags that default to false, and nothing here stops both being true.
        /// </summary>
        public bool IsProfit { get; init; }
        public bool IsLoss { get; init; }
        public List<ClosedPosition> Rows { get; init; } = new();
    }
}
