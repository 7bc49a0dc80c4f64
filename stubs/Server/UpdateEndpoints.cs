// Stand-in for the trading service's HTTP API: the update center's notes, latest release and archive.
using System.IO.Compression;

namespace StandIn;

public static class UpdateEndpoints
{
    public static void Map(RouteGroupBuilder user, Store store)
    {
        user.MapGet("/client/update-notes", (HttpContext context) =>
            Api.Ok(context, store.UpdateNotes.OrderByDescending(n => n.CreatedAt)));
        user.MapGet("/client/releases/latest", (HttpContext context) =>
        {
            var latest = store.ClientReleases.MaxBy(r => Version.TryParse(r.Version.Split('-')[0], out var v) ? v : new Version());
            return latest == null ? Api.Fail("暂无可用版本", 404) : Api.Ok(context, new { latest.Version, latest.PublishedAt });
        });
        user.MapGet("/client/releases/{version}/archive", (string version) =>
        {
            var release = store.ClientReleases.FirstOrDefault(r => string.Equals(r.Version, version, StringComparison.OrdinalIgnoreCase));
            var path = release == null ? "" : store.ArchivePath(release);
            if (File.Exists(path))
            {
                return Results.File(path, "application/zip", version + ".zip");
            }
            if (!Directory.Exists(path))
            {
                return Api.Fail("更新包不存在", 404, 404);
            }
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(path, zip);
            return Results.File(zip.ToArray(), "application/zip", version + ".zip");
        });
    }
}
