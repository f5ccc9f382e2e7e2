using System.Text.Json;
using GalriTo.Core.Json;
using GalriTo.Core.Models;

namespace GalriTo.Core.Tests;

public sealed class ConverterTests
{
    private static XtreamVodDetail Detail(string backdrop) =>
        JsonSerializer.Deserialize<XtreamVodDetail>($$"""{"backdrop_path": {{backdrop}}, "plot": "after"}""", JsonDefaults.Options)!;

    private static List<T> List<T>(string json) => JsonSerializer.Deserialize<List<T>>(json, JsonDefaults.Options)!;

    [Fact]
    public void Odd_shapes_are_skipped_whole_and_the_rest_of_the_item_and_list_still_reads()
    {
        var movies = List<XtreamVodStream>("""[{"rating": {"imdb": 7.2}, "name": "A"}, {"rating": 5, "name": "B"}]""");
        Assert.Equal([("", "A"), ("5", "B")], movies.Select(m => (m.Rating, m.Name)));
        var live = List<XtreamLiveStream>("""[{"num": [1, 2], "tv_archive": {"on": 1}, "stream_id": 7}, {"num": "3", "tv_archive": "yes"}]""");
        Assert.Equal([(0, false, 7), (3, true, 0)], live.Select(c => (c.Num, c.TvArchive, c.StreamId)));
        var series = List<XtreamSeries>("""[{"category_id": ["70"], "series_id": 9}]""");
        Assert.Equal(("", 9), (series[0].CategoryId, series[0].SeriesId));

        var nestedArray = Detail("""[["http://a/1.jpg"], "http://a/2.jpg"]""");
        Assert.Equal(["http://a/2.jpg"], nestedArray.BackdropPath);
        Assert.Equal("after", nestedArray.Plot);
        Assert.Equal(["http://a/2.jpg"], Detail("""[{"w": 500}, "http://a/2.jpg"]""").BackdropPath);
        Assert.Equal(["http://a/3.jpg"], Detail("\"http://a/3.jpg\"").BackdropPath);
        Assert.Equal("http://a/5.jpg", Detail("""["", "/relative.jpg", "http://a/5.jpg"]""").BackdropUrl);
        var odd = Detail("""{"url": "http://a/4.jpg"}""");
        Assert.Empty(odd.BackdropPath);
        Assert.Equal("after", odd.Plot);
    }
}
