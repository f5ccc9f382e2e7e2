namespace GalriTo.Core.Models;

public static class MediaPosterUrl
{
    /// <summary>
    /// The trimmed text when it is an absolute http or https address; null for blank or anything
    /// else, such as a relative path.
    /// </summary>
    public static string? Make(string raw)
    {
        var text = raw?.Trim();
        return Uri.TryCreate(text, UriKind.Absolute, out var uri)
               && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? text
            : null;
    }
}

public static class MediaBackdropUrl
{
    /// <summary>
    /// The first entry of the list that MediaPosterUrl.Make accepts, or null.
    /// </summary>
    public static string? First(List<string> candidates) =>
        candidates.Select(MediaPosterUrl.Make).FirstOrDefault(url => url != null);
}

public static class LiveStreamFormatExtensions
{
    /// <summary>
    /// The file extension of a live stream address in this format.
    /// </summary>
    public static string FileExtension(this LiveStreamFormat format) =>
        format == LiveStreamFormat.M3U8 ? "m3u8" : "ts";
}
