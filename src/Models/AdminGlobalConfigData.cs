/*
 * Reads the global configuration, whose top-level JSON properties each map a group name to an
 * array of setting items. Every property is first kept as raw JSON, and ReadGroups later turns
 * each array into typed items keyed by group name.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelneVo.Suki.Models;

public sealed class AdminConfigItem
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Desc { get; set; } = "";
    public string Type { get; set; } = "text";
    public string Effect { get; set; } = "";
    public string Value { get; set; } = "";
    public string? UpdatedAt { get; set; }
}

public sealed class AdminGlobalConfigData
{
    /// <summary>
    /// The class maps no other properties, so every top-level JSON property lands here unparsed.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement> Groups { get; set; } = new();

    private static readonly JsonSerializerOptions GroupJsonOptions = new(JsonSerializerDefaults.Web)
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
    };

    public Dictionary<string, List<AdminConfigItem>> ReadGroups()
    {
        var result = new Dictionary<string, List<AdminConfigItem>>();
        foreach (var kvp in Groups)
        {
            // Non-array values, such as a scalar beside the groups, are skipped. An object holding
            // a trade array and a numeric v yields only the trade group.
            if (kvp.Value.ValueKind != JsonValueKind.Array)
                continue;
            try
            {
                // Items are read with snake_case names, so an updated_at field fills UpdatedAt.
                var items = JsonSerializer.Deserialize<List<AdminConfigItem>>(kvp.Value.GetRawText(), GroupJsonOptions)
                            ?? new List<AdminConfigItem>();
                result[kvp.Key] = items;
            }
            catch (JsonException ex)
            {
                // A group that can't be read is reported, not shown as an empty group.
                throw new JsonException($"配置分组 {kvp.Key} 无法读取：{ex.Message}", ex);
            }
        }
        return result;
    }
}
