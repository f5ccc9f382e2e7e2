using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Persistence;
using GalriTo.Core.Services;

namespace GalriTo.Core.Tests;

public sealed class CatalogueTests : DataFolderTest
{
    [Fact]
    public void Counts_by_category_match_the_lists_shown_for_every_kind()
    {
        var profile = new PlaylistProfile { Id = Guid.NewGuid() };
        AppPaths.EnsureCreated();
        File.WriteAllText(Path.Combine(AppPaths.Catalogs, $"{profile.Id}.json"), """
            {"VodChannels": [{"Id": "movie-1", "CategoryId": "10"}, {"Id": "movie-2", "CategoryId": "11"}],
             "SeriesList": [{"series_id": 1, "category_id": "20"}, {"series_id": 2, "category_id": "20"},
                            {"series_id": 3, "category_id": "21"}]}
            """);
        var library = new LibraryService(new XtreamClient(profile, ""), profile, LiveStreamFormat.Ts);

        foreach (var category in new[] { null, " ", "20", "21", "99" })
            Assert.Equal(library.SeriesIn(category).Count(), library.ChannelCount(category, MediaKind.Series));
        Assert.Equal(3, library.ChannelCount(null, MediaKind.Series));
        Assert.Equal(2, library.ChannelCount("", MediaKind.Movie));
        Assert.Equal(1, library.ChannelCount("11", MediaKind.Movie));
    }
}
