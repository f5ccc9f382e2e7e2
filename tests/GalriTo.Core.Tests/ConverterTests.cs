/*
 * Checks the lenient converters in JsonDefaults.Options that read panel replies. A field may
 * arrive as a number, text, boolean, array or object, and must read to a usable value or to the
 * default. A bad field must not stop the rest of the object or list from reading. No panel or data
 * folder is used.
 */
using System.Text.Json;
using GalriTo.Core.Json;
using GalriTo.Core.Models;

namespace GalriTo.Core.Tests;

public sealed class ConverterTests
{
    /// <summary>
    /// Places the given raw JSON as backdrop_path, followed by plot, so each check also shows the
    /// reader moved past the whole backdrop value.
    /// </summary>
    private static XtreamVodDetail Detail(string backdrop) =>
        JsonSerializer.Deserialize<XtreamVodDetail>($$"""{"backdrop_path": {{backdrop}}, "plot": "after"}""", JsonDefaults.Options)!;

    [Fact]
    public void Backdrop_list_skips_nested_values_whole_and_takes_single_or_odd_shapes()
    {
        // The inner array is skipped whole, only the plain string beside it is kept, and plot
        // after it still reads.
        var nestedArray = Detail("""[["http://a/1.jpg"], "http://a/2.jpg"]""");
        Assert.Equal(["http://a/2.jpg"], nestedArray.BackdropPath);
        Assert.Equal("after", nestedArray.Plot);
        Assert.Equal(["http://a/2.jpg"], Detail("""[{"w": 500}, "http://a/2.jpg"]""").BackdropPath);
        Assert.Equal(["http://a/3.jpg"], Detail("\"http://a/3.jpg\"").BackdropPath);
        // BackdropUrl passes over the empty and the relative entry and takes the first absolute
        // address.
        Assert.Equal("http://a/5.jpg", Detail("""["", "/relative.jpg", "http://a/5.jpg"]""").BackdropUrl);
        // An object in place of the list gives an empty list, and the fields after it still read.
        var odd = Detail("""{"url": "http://a/4.jpg"}""");
        Assert.Empty(odd.BackdropPath);
        Assert.Equal("after", odd.Plot);
    }

    [Fact]
    public void Lenient_converters_read_numbers_text_and_booleans_alike_and_skip_objects_and_arrays()
    {
        // Numbers, text and booleans are all accepted: status 0 reads as "0", exp_date is Unix
        // seconds turned to local time, max_connections 1.5 stays as "1.5" and "yes" marks a
        // trial.
        var info = JsonSerializer.Deserialize<XtreamUserInfo>(
            """{"auth": true, "status": 0, "exp_date": 1700000000, "max_connections": 1.5, "is_trial": "yes"}""",
            JsonDefaults.Options)!;
        Assert.True(info.IsAuthenticated);
        Assert.Equal("0", info.Status);
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime, info.ExpirationDate);
        Assert.Equal("1.5", info.MaxConnections);
        Assert.True(info.IsTrial);
        // The string "true" for auth does not count as authenticated.
        Assert.False(JsonSerializer.Deserialize<XtreamUserInfo>("""{"auth": "true", "exp_date": "0"}""", JsonDefaults.Options)!.IsAuthenticated);

        var streams = JsonSerializer.Deserialize<List<XtreamLiveStream>>(
            """[{"stream_id": "12", "num": "3.7", "tv_archive": 2}, {"num": [1, 2], "tv_archive": {"on": 1}, "stream_id": 7}, {"stream_id": 12.9, "num": "x", "tv_archive": "no"}, {"stream_id": true, "tv_archive": "0"}]""",
            JsonDefaults.Options)!;
        // stream_id: "12" gives 12, 12.9 gives 12 and true gives 1; num: "3.7" gives 3 while an
        // array or "x" gives 0; tv_archive: only the number 2 reads true, and an object, "no" and
        // "0" read false.
        Assert.Equal([12, 7, 12, 1], streams.Select(s => s.StreamId));
        Assert.Equal([3, 0, 0, 0], streams.Select(s => s.Num));
        Assert.Equal([true, false, false, false], streams.Select(s => s.TvArchive));

        // An object or array in a scalar field reads as the default; the rest of the list still reads.
        var movies = JsonSerializer.Deserialize<List<XtreamVodStream>>("""[{"rating": {"imdb": 7.2}, "name": "A"}, {"rating": 5, "name": "B"}]""", JsonDefaults.Options)!;
        Assert.Equal([("", "A"), ("5", "B")], movies.Select(m => (m.Rating, m.Name)));
        var series = JsonSerializer.Deserialize<List<XtreamSeries>>("""[{"category_id": ["70"], "series_id": 9}]""", JsonDefaults.Options)!;
        Assert.Equal(("", 9), (series[0].CategoryId, series[0].SeriesId));
    }
}
