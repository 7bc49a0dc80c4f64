/*
 * Keeps the login session between runs as indented JSON in a file under the user's local
 * application data folder. Save overwrites the whole file, Load reads it back, and Clear deletes
 * it. Load and Clear swallow errors, but Save lets I/O exceptions reach the caller.
 */
using System.Text.Json;

namespace TalveRo.Services;

public sealed class SessionState
{
    public string AccessToken { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string UserName { get; set; } = "";
    // 当前策略运行账户ID；为空表示主账户。
    public int? SubUserId { get; set; }
    public string Role { get; set; } = "";
    public int? AdminRoleId { get; set; }
    public List<string> Permissions { get; set; } = new();
    public string? ExpireAt { get; set; }
}

public static class SessionStore
{
    /// <summary>
    /// The folder path is fixed when the class is first used and is built from the current user's
    /// local application data location.
    /// </summary>
    private static readonly string Folder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelneVo");
    private static readonly string FilePath = Path.Combine(Folder, "session.json");
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
    };

    public static SessionState Load()
    {
        try
        {
            if (!File.Exists(FilePath))
            {
                return new SessionState();
            }

            // A file whose JSON is the literal null deserializes to null, and this line turns that
            // into an empty state.
            return JsonSerializer.Deserialize<SessionState>(File.ReadAllText(FilePath), Options)
                   ?? new SessionState();
        }
        catch
        {
            // A missing, unreadable or malformed file all produce the same empty state, so callers
            // cannot tell these cases apart.
            return new SessionState();
        }
    }

    public static void Save(SessionState state)
    {
        // The folder is created before writing so the first save succeeds; CreateDirectory does
        // nothing if the folder already exists.
        Directory.CreateDirectory(Folder);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(state, Options));
    }

    public static void Clear()
    {
        // Delete failures are ignored, so the file may remain after Clear returns.
        try
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
        catch
        {
        }
    }
}
