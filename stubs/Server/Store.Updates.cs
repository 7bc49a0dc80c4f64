// Stand-in for the trading service's HTTP API: client releases and release notes.
namespace StandIn;

public sealed partial class Store
{
    public List<ClientReleaseRec> ClientReleases { get; set; } = new();
    public List<UpdateNoteRec> UpdateNotes { get; set; } = new();

    /// <summary>A release's archive path: absolute, or relative to the seed file's folder.</summary>
    public string ArchivePath(ClientReleaseRec release) => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_seedPath))!, release.Archive);
}

public sealed class ClientReleaseRec
{
    public string Version { get; set; } = "";
    public string PublishedAt { get; set; } = "";
    /// <summary>A zip file, or a folder that is zipped when asked for.</summary>
    public string Archive { get; set; } = "";
}

public sealed class UpdateNoteRec
{
    public int Id { get; set; }
    public string Version { get; set; } = "";
    public string Title { get; set; } = "";
    public string Summary { get; set; } = "";
    public string Content { get; set; } = "";
    public List<string> Highlights { get; set; } = new();
    public string CreatedAt { get; set; } = "";
}
