/*
 * Holds aggregate counts of positions and users, together with totals of cost, market value and
 * unrealized profit, as received.
 */
namespace SelneVo.Suki.Models;

public sealed class AdminPositionSummary
{
    public int PositionCount { get; set; }
    public int UserCount { get; set; }
    public double TotalCost { get; set; }
    public double TotalMarketValue { get; set; }
    public double TotalUnrealized { get; set; }
}
