/*
 * Carries a list of audit-log rows, each with the acting user id, action, IP, detail and creation
 * time kept as text, alongside a separate Total count.
 */
using System.Collections.Generic;

namespace SelneVo.Suki.Models;

public sealed class AdminAuditItem
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Action { get; set; } = "";
    public string Ip { get; set; } = "";
    public string Detail { get; set; } = "";
    public string CreatedAt { get; set; } = "";
}

public sealed class AdminAuditListData
{
    public List<AdminAuditItem> List { get; set; } = new();
    public int Total { get; set; }
}
