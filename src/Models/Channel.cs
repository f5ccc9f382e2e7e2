namespace GalriTo.Core.Models;

/// <summary>
/// One playable catalogue item, saved as JSON in the catalogue cache, the download list and the
/// watch progress. Id carries the kind, so a live channel and a movie with the same stream id stay
/// apart as favourites and downloads.
/// </summary>
public sealed class Channel
{
    public string Id { get; set; } = "";
    public MediaKind Kind { get; set; }
    public string Name { get; set; } = "";
    public int StreamId { get; set; }
    public string CategoryId { get; set; } = "";
    public string? ContainerExtension { get; set; }

    /// <summary>
    /// When the panel added the movie, in UTC; null when it sent no positive Unix time.
    /// </summary>
    public DateTime? AddedAt { get; set; }

    public static Channel FromLive(XtreamLiveStream stream, string extension) => new()
    {
        Id = $"live-{stream.StreamId}",
        Kind = MediaKind.Live,
        Name = stream.Name,
        StreamId = stream.StreamId,
        CategoryId = stream.CategoryId,
        ContainerExtension = extension,
    };

    public static Channel FromMovie(XtreamVodStream stream) => new()
    {
        Id = $"movie-{stream.StreamId}",
        Kind = MediaKind.Movie,
        Name = stream.Name,
        StreamId = stream.StreamId,
        CategoryId = stream.CategoryId,
        ContainerExtension = stream.ContainerExtension,
        AddedAt = long.TryParse(stream.Added, out var seconds) && seconds > 0
            ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime
            : null,
    };
}
