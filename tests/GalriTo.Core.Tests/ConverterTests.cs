using System.Text.Json;
using GalriTo.Core.Json;
using GalriTo.Core.Models;

namespace GalriTo.Core.Tests;

public sealed class ConverterTests
{
    private static XtreamVodDetail Detail(string backdrop) =>
        JsonSerializer.Deserialize<XtreamVodDetail>($$"""{"backdrop_path": {{backdrop}}, "plot": "after"}""", JsonDefaults.Options)!;

    [Fact]
    public void Backdrop_list_skips_nested_values_whole_and_takes_single_or_odd_shapes()
    {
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
