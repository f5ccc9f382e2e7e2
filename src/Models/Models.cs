/*
 * Describes the JSON payloads for account state, server details, categories, live, movie and
 * series listings, series seasons and episodes, and programme-guide entries. Nearly every scalar
 * property carries a flexible converter, so a field sent as a number, string or boolean still
 * binds, and unreadable values fall back to empty text, zero or false instead of failing.
 * Timestamps and counts are kept as raw text and interpreted only in computed properties, which
 * read Unix seconds and treat missing, zero or non-numeric values as absent. Image links are
 * derived through MediaPosterUrl and MediaBackdropUrl.
 */
using System.Text.Json.Serialization;
using GalriTo.Core.Json;

namespace GalriTo.Core.Models;

/// <summary>
/// Every field but IsTrial stays text, so a numeric count such as active_cons 2 reads as "2".
/// </summary>
public sealed class XtreamUserInfo
{
    [JsonPropertyName("is_trial")]
    [JsonConverter(typeof(FlexibleBoolConverter))]
    public bool IsTrial { get; set; }

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Username { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Password { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Message { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Auth { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Status { get; set; } = "";

    [JsonPropertyName("exp_date")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ExpDate { get; set; } = "";

    [JsonPropertyName("active_cons")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ActiveConnections { get; set; } = "";

    [JsonPropertyName("created_at")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string CreatedAt { get; set; } = "";

    [JsonPropertyName("max_connections")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string MaxConnections { get; set; } = "";

    /// <summary>
    /// Compares the converted text, so auth sent as 1, "1" or true all become "1" and count, while
    /// the string "true" stays "true" and does not.
    /// </summary>
    public bool IsAuthenticated => Auth == "1";

    /// <summary>
    /// Reads exp_date as Unix seconds in local time; empty, non-numeric, zero or negative values
    /// give null, so "0" is treated the same as a missing field.
    /// </summary>
    public DateTime? ExpirationDate
    {
        get
        {
            return long.TryParse(ExpDate, out var ts) && ts > 0
                ? DateTimeOffset.FromUnixTimeSeconds(ts).LocalDateTime
                : null;
        }
    }

    /// <summary>
    /// Same conversion for created_at, also local time, unlike PanelRecency on XtreamSeries, which
    /// reports UTC.
    /// </summary>
    public DateTime? CreatedDate
    {
        get
        {
            return long.TryParse(CreatedAt, out var ts) && ts > 0
                ? DateTimeOffset.FromUnixTimeSeconds(ts).LocalDateTime
                : null;
        }
    }
}

/// <summary>
/// Ports stay strings, so 8080 sent as a number reads as "8080".
/// </summary>
public sealed class XtreamServerInfo
{
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Url { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Port { get; set; } = "";

    [JsonPropertyName("https_port")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string HttpsPort { get; set; } = "";

    [JsonPropertyName("server_protocol")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ServerProtocol { get; set; } = "";
}

/// <summary>
/// Identifiers are text even when sent as numbers, so category_id 7 reads as "7"; a missing
/// parent_id stays empty.
/// </summary>
public sealed class XtreamCategory
{
    [JsonPropertyName("category_id")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string CategoryId { get; set; } = "";

    [JsonPropertyName("category_name")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string CategoryName { get; set; } = "";

    [JsonPropertyName("parent_id")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ParentId { get; set; } = "";
}

/// <summary>
/// Num and StreamId fall back to 0 when absent or unreadable, so 0 cannot tell a missing id from a
/// real zero; tv_archive counts 1, "1", true or "yes" as true.
/// </summary>
public sealed class XtreamLiveStream
{
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int Num { get; set; }

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Name { get; set; } = "";

    [JsonPropertyName("stream_id")]
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int StreamId { get; set; }

    [JsonPropertyName("stream_icon")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string StreamIcon { get; set; } = "";

    [JsonPropertyName("epg_channel_id")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string EpgChannelId { get; set; } = "";

    [JsonPropertyName("category_id")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string CategoryId { get; set; } = "";

    [JsonPropertyName("tv_archive")]
    [JsonConverter(typeof(FlexibleBoolConverter))]
    public bool TvArchive { get; set; }
}

/// <summary>
/// Rating and Added stay text; a fractional rating such as 7.5 reads as "7.5" with a dot under any
/// culture.
/// </summary>
public sealed class XtreamVodStream
{
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int Num { get; set; }

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Name { get; set; } = "";

    [JsonPropertyName("stream_id")]
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int StreamId { get; set; }

    [JsonPropertyName("stream_icon")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string StreamIcon { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Rating { get; set; } = "";

    [JsonPropertyName("category_id")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string CategoryId { get; set; } = "";

    [JsonPropertyName("container_extension")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ContainerExtension { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Added { get; set; } = "";
}

/// <summary>
/// Info has no converter, so it is null when the key is absent or null and must otherwise be a JSON
/// object.
/// </summary>
public sealed class XtreamVodInfo
{
    public XtreamVodDetail? Info { get; set; }
}

public sealed class XtreamVodDetail
{
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Name { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Plot { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Cast { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Director { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Genre { get; set; } = "";

    [JsonPropertyName("release_date")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ReleaseDate { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Duration { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Rating { get; set; } = "";

    [JsonPropertyName("movie_image")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string MovieImage { get; set; } = "";

    [JsonPropertyName("youtube_trailer")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string YoutubeTrailer { get; set; } = "";

    /// <summary>
    /// backdrop_path may arrive as an array or a single string; blank entries are dropped, so the
    /// list can end up empty.
    /// </summary>
    [JsonPropertyName("backdrop_path")]
    [JsonConverter(typeof(FlexibleStringArrayConverter))]
    public List<string> BackdropPath { get; set; } = [];

    public string? BackdropUrl => MediaBackdropUrl.First(BackdropPath);

    public string? PosterUrl => MediaPosterUrl.Make(MovieImage);
}

public sealed class XtreamSeries
{
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int Num { get; set; }

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Name { get; set; } = "";

    [JsonPropertyName("series_id")]
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int SeriesId { get; set; }

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Cover { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Plot { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Genre { get; set; } = "";

    /// <summary>
    /// This key is camel case, releaseDate, unlike the snake-case keys around it.
    /// </summary>
    [JsonPropertyName("releaseDate")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ReleaseDate { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Rating { get; set; } = "";

    [JsonPropertyName("category_id")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string CategoryId { get; set; } = "";

    [JsonPropertyName("last_modified")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string LastModified { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Added { get; set; } = "";

    [JsonPropertyName("backdrop_path")]
    [JsonConverter(typeof(FlexibleStringArrayConverter))]
    public List<string> BackdropPath { get; set; } = [];

    public string? CoverUrl => MediaPosterUrl.Make(Cover);

    public string? BackdropUrl => MediaBackdropUrl.First(BackdropPath);

    /// Uses last_modified, then added; neither set yields DateTime.MinValue.
    public DateTime PanelRecency
    {
        // Any last_modified that fails TryEpoch, such as "0" or "", falls through to added, so
        // added "60" gives one minute after the Unix epoch with DateTimeKind.Utc.
        get
        {
            if (TryEpoch(LastModified, out var modified))
            {
                return modified;
            }

            if (TryEpoch(Added, out var added))
            {
                return added;
            }

            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Succeeds only for a positive whole number of seconds; "", "abc", "0" and "-5" all fail and
    /// leave date at its default.
    /// </summary>
    private static bool TryEpoch(string raw, out DateTime date)
    {
        date = default;
        if (!long.TryParse(raw, out var seconds) || seconds <= 0)
        {
            return false;
        }

        date = DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        return true;
    }
}

/// <summary>
/// None of these members has a flexible converter, so seasons must be an array, info an object or
/// null, and episodes an object whose property names, kept as text, map to episode arrays.
/// </summary>
public sealed class XtreamSeriesInfo
{
    public List<XtreamSeason> Seasons { get; set; } = [];
    public XtreamSeriesDetail? Info { get; set; }
    public Dictionary<string, List<XtreamEpisode>> Episodes { get; set; } = new();
}

/// <summary>
/// season_number sent as "3" or 3.0 reads as 3; an unreadable value gives 0.
/// </summary>
public sealed class XtreamSeason
{
    [JsonPropertyName("season_number")]
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int SeasonNumber { get; set; }

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Name { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Cover { get; set; } = "";
}

public sealed class XtreamSeriesDetail
{
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Name { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Plot { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Cast { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Genre { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Cover { get; set; } = "";

    [JsonPropertyName("backdrop_path")]
    [JsonConverter(typeof(FlexibleStringArrayConverter))]
    public List<string> BackdropPath { get; set; } = [];

    public string? BackdropUrl => MediaBackdropUrl.First(BackdropPath);

    public string CoverUrl => MediaPosterUrl.Make(Cover)!;
}

/// <summary>
/// Id and Season stay text while EpisodeNum is numeric, so "5" and 5 both give episode 5, and a
/// season of 2 reads as "2".
/// </summary>
public sealed class XtreamEpisode
{
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Id { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Title { get; set; } = "";

    [JsonPropertyName("container_extension")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string ContainerExtension { get; set; } = "";

    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Season { get; set; } = "";

    [JsonPropertyName("episode_num")]
    [JsonConverter(typeof(FlexibleIntConverter))]
    public int EpisodeNum { get; set; }
}

/// <summary>
/// epg_listings has no converter and must be an array; a missing key leaves the empty default list.
/// </summary>
public sealed class XtreamEpgResponse
{
    [JsonPropertyName("epg_listings")]
    public List<XtreamEpgListing> EpgListings { get; set; } = [];
}

public sealed class XtreamEpgListing
{
    [JsonPropertyName("title")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Title { get; set; } = "";

    [JsonPropertyName("description")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Description { get; set; } = "";

    /// <summary>
    /// Start and End are kept as the server's text without parsing; a numeric value is stored as
    /// its digits.
    /// </summary>
    [JsonPropertyName("start")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string Start { get; set; } = "";

    [JsonPropertyName("end")]
    [JsonConverter(typeof(FlexibleStringConverter))]
    public string End { get; set; } = "";
}
