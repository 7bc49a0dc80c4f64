namespace TalveRo.Models;

/// <summary>The client release that the service offers; its archive is fetched by Version.</summary>
public sealed class ClientReleaseData
{
    public string Version { get; set; } = "";
    public string PublishedAt { get; set; } = "";
}

/// <summary>A snapshot of ClientUpdateDownloadManager's state; Progress runs from 0 to 100.</summary>
public sealed record ClientUpdateDownloadState(
    ClientReleaseData? Release,
    bool IsDownloading,
    bool IsReady,
    double Progress,
    string Status,
    string? Error);
