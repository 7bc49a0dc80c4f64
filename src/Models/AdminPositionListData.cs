/*
 * Bundles a count, the position rows and a summary that starts as an empty object rather than
 * null.
 */
using System.Collections.Generic;

namespace SelneVo.Suki.Models;

public sealed class AdminPositionListData
{
    public int Total { get; set; }
    public List<AdminPositionItem> List { get; set; } = new();
    public AdminPositionSummary Summary { get; set; } = new();
}
