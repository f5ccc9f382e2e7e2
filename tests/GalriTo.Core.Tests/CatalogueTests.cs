using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Persistence;
using GalriTo.Core.Services;

namespace GalriTo.Core.Tests;

public sealed class CatalogueTests : PanelTest
{
    [Fact]
    public void Counts_by_category_match_the_lists_shown_for_every_kind()
    {
        // The catalogue cache is one JSON file per profile id in AppPaths.Catalogs; this test
        // makes no load call, so every count comes only from this file.
        var profile = new PlaylistProfile { Id = Guid.NewGuid() };
        AppPaths.EnsureCreated();
        File.WriteAllText(Path.Combine(AppPaths.Catalogs, $"{profile.Id}.json"), """
            {"VodChannels": [{"Id": "movie-1", "CategoryId": "10"}, {"Id": "movie-2", "CategoryId": "11"}],
             "SeriesList": [{"series_id": 1, "category_id": "20"}, {"series_id": 2, "category_id": "20"},
                            {"series_id": 3, "category_id": "21"}]}
            """);
        var library = new LibraryService(new XtreamClient(profile, ""), profile, LiveStreamFormat.Ts);

        // Null, blank, known and unknown category ids must give the same number from counting as
        // from listing, so both read a missing or empty filter alike.
        foreach (var category in new[] { null, " ", "20", "21", "99" })
            Assert.Equal(library.SeriesIn(category).Count(), library.ChannelCount(category, MediaKind.Series));
        // A null filter counts all three series, and an empty string counts both movies.
        Assert.Equal(3, library.ChannelCount(null, MediaKind.Series));
        Assert.Equal(2, library.ChannelCount("", MediaKind.Movie));
        Assert.Equal(1, library.ChannelCount("11", MediaKind.Movie));
    }

    [Fact]
    public async Task Catalogue_loads_on_demand_is_read_back_from_the_disk_cache_and_refreshes()
    {
        var session = await SignInAsync();
        var library = session.Library!;
        // Loading movies alone leaves live channels empty, so each kind loads on its own.
        await library.LoadVodIfNeededAsync();
        Assert.Empty(library.LiveChannels);
        Assert.Equal(5, library.VodChannels.Count);
        await library.LoadLiveIfNeededAsync();
        await library.LoadSeriesIfNeededAsync();

        var profile = session.CurrentProfile!;
        // A second service for the same profile must find the cache warm and answer every check
        // below from what the first service saved.
        var cached = new LibraryService(new XtreamClient(profile, "unused"), profile, LiveStreamFormat.Ts);
        Assert.True(cached.HasWarmHomeCache);
        // A first refresh of an empty cache, as at a first sign-in, read back by a new service: the
        // three loads run at once, and a lost kind showed in only a few rounds, hence so many.
        for (var round = 0; round < 500; round++)
        {
            // A new profile id each round means every refresh starts with no cache file, and the
            // next service must read back all three kinds: 4 live, 5 movies, 2 series.
            var empty = new PlaylistProfile { Id = Guid.NewGuid() };
            await new LibraryService(session.Client!, empty, LiveStreamFormat.Ts).RefreshAllAsync();
            var fresh = new LibraryService(session.Client!, empty, LiveStreamFormat.Ts);
            Assert.Equal((4, 5, 2), (fresh.LiveChannels.Count, fresh.VodChannels.Count, fresh.SeriesList.Count));
        }
        // The expected order is neither ascending nor descending by id, so it is the service's own
        // ordering, kept through the cache.
        Assert.Equal([203, 202, 201, 205, 204], cached.RecentMovies.Select(m => m.StreamId));
        Assert.Equal([301, 302], cached.RecentSeries.Select(s => s.SeriesId));
        Assert.Equal(["Sports One", "Sports Two"], cached.ChannelsIn("2", MediaKind.Live).Select(c => c.Name));
        Assert.Equal(2, cached.ChannelCount("1", MediaKind.Live));
        Assert.Equal(3, cached.ChannelCount("10", MediaKind.Movie));
        Assert.Equal(["Office Hours"], cached.SeriesIn("21").Select(s => s.Name));

        // A refresh over a warm cache must end without a load error and give the same recent
        // movies the cache gave.
        await library.RefreshAllAsync();
        Assert.Null(library.LoadError);
        Assert.Equal(cached.RecentMovies.Select(m => m.Id), library.RecentMovies.Select(m => m.Id));
        // Asks the panel directly; its 3 movies in category 10 match the cached count above.
        Assert.Equal(3, (await session.Client!.VodStreamsAsync("10")).Count);
        session.Logout();
    }

    [Fact]
    public async Task Movie_and_series_details_come_from_the_panel_and_unknown_ids_give_null()
    {
        var library = (await SignInAsync()).Library!;

        // Details are fetched from the panel, and an unknown id gives null rather than an
        // exception.
        var movie = (await library.VodInfoAsync(202))!.Info!;
        Assert.Equal("Quiet Harbour", movie.Name);
        Assert.Equal("http://img.example/202-wide.jpg", movie.BackdropUrl);
        Assert.Null(await library.VodInfoAsync(999));

        var series = (await library.SeriesInfoAsync(301))!;
        Assert.Equal("Harbour Lights", series.Info!.Name);
        Assert.Equal([1, 2], series.Seasons.Select(s => s.SeasonNumber));
        // Episodes are keyed by the season number as text.
        Assert.Equal(["The Tide", "Low Water"], series.Episodes["1"].Select(e => e.Title));
        Assert.Equal("2", series.Episodes["2"][0].Season);
        Assert.Null(await library.SeriesInfoAsync(999));
    }

    [Fact]
    public async Task Stream_addresses_follow_the_live_format_setting_and_each_item_extension()
    {
        // The setting is saved before sign-in, so the library built at sign-in starts with M3U8;
        // SetLiveFormat then changes it on the same library.
        new SettingsStore().Update(s => s.LiveStreamFormat = LiveStreamFormat.M3U8);
        var library = (await SignInAsync()).Library!;
        await library.RefreshAllAsync();
        var live = library.LiveChannels.Single(c => c.StreamId == 101);
        var episode = new Channel { Kind = MediaKind.Series, StreamId = 3011, ContainerExtension = "mkv" };

        // Live addresses follow the chosen format, while movie and series addresses take each
        // item's ContainerExtension; every address is also fetched to show the panel serves it.
        await ServedAt(library.StreamUrl(live), "live/demo/demo-pass/101.m3u8");
        library.SetLiveFormat(LiveStreamFormat.Ts);
        await ServedAt(library.StreamUrl(live), "live/demo/demo-pass/101.ts");
        await ServedAt(library.StreamUrl(library.VodChannels.Single(c => c.StreamId == 202)), "movie/demo/demo-pass/202.mkv");
        await ServedAt(library.StreamUrl(episode), "series/demo/demo-pass/3011.mkv");

        // Compares the whole address string, then reads only the response headers so the file body
        // is not downloaded.
        async Task ServedAt(Uri address, string path)
        {
            Assert.Equal($"{Panel.Address}/{path}", address.ToString());
            using var response = await HttpClients.Files.GetAsync(address, HttpCompletionOption.ResponseHeadersRead);
            Assert.True(response.IsSuccessStatusCode, path);
        }
    }
}
