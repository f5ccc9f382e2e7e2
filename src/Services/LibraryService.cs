/*
 * Holds one profile's live, movie and series catalogue fetched through XtreamClient, starting from
 * a per-profile JSON cache so that screens can show lists before any network call. Each loader
 * marks itself busy, clears LoadError and raises Changed. It then replaces its lists, saves the
 * whole catalogue to the cache and raises Changed again, keeping any exception message in
 * LoadError instead of throwing. The three loaders share LoadError, so whichever starts or fails
 * last decides its value.
 */
using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Persistence;

namespace GalriTo.Core.Services;

public sealed class LibraryService
{
    public List<XtreamCategory> LiveCategories { get; private set; } = new();
    public List<Channel> LiveChannels { get; private set; } = new();
    public List<XtreamCategory> VodCategories { get; private set; } = new();
    public List<Channel> VodChannels { get; private set; } = new();
    public List<XtreamCategory> SeriesCategories { get; private set; } = new();
    public List<XtreamSeries> SeriesList { get; private set; } = new();
    public List<Channel> RecentMovies { get; private set; } = new();
    public List<XtreamSeries> RecentSeries { get; private set; } = new();

    public bool IsLoadingLive { get; private set; }
    public bool IsLoadingVod { get; private set; }
    public bool IsLoadingSeries { get; private set; }
    public string? LoadError { get; private set; }

    public event Action? Changed;

    private readonly XtreamClient _client;
    private readonly PlaylistProfile _profile;
    /// <summary>
    /// Serialises cache saves when loaders finish concurrently, as they do during RefreshAllAsync.
    /// </summary>
    private readonly object _cacheGate = new();
    /// <summary>
    /// Read when building live channel extensions and stream URLs. SetLiveFormat changes it without
    /// rebuilding LiveChannels, so channels already loaded keep the extension they were built with
    /// until the next live load.
    /// </summary>
    private LiveStreamFormat _liveFormat;

    public LibraryService(XtreamClient client, PlaylistProfile profile, LiveStreamFormat liveFormat)
    {
        _client = client;
        _profile = profile;
        _liveFormat = liveFormat;
        // Only the disk cache is read here; nothing is fetched until a load method is called.
        TryLoadDiskCache();
    }

    public void SetLiveFormat(LiveStreamFormat format) => _liveFormat = format;

    /// <summary>
    /// Live channels do not count, so a cache holding only live data is not warm for the home
    /// screen.
    /// </summary>
    public bool HasWarmHomeCache => VodChannels.Count > 0 || SeriesList.Count > 0;

    public IEnumerable<Channel> ChannelsIn(string? categoryId, MediaKind kind)
    {
        // Any kind other than Live, Series included, reads the movie list, which is why
        // ChannelCount handles Series separately.
        var all = kind == MediaKind.Live ? LiveChannels : VodChannels;
        return string.IsNullOrWhiteSpace(categoryId) ? all : all.Where(c => c.CategoryId == categoryId);
    }

    public IEnumerable<XtreamSeries> SeriesIn(string? categoryId) =>
        string.IsNullOrWhiteSpace(categoryId) ? SeriesList : SeriesList.Where(s => s.CategoryId == categoryId);

    public int ChannelCount(string? categoryId, MediaKind kind)
    {
        // Series count what SeriesIn shows: a null or blank id counts the whole list.
        if (kind == MediaKind.Series)
            return SeriesIn(categoryId).Count();
        return ChannelsIn(categoryId, kind).Count();
    }

    public async Task LoadLiveIfNeededAsync(CancellationToken cancellationToken = default)
    {
        // A nonempty list, whether it came from the disk cache or an earlier load, skips the
        // fetch; only RefreshAllAsync reloads data that is already present.
        if (LiveChannels.Count > 0 || IsLoadingLive)
            return;
        await LoadLiveAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task LoadVodIfNeededAsync(CancellationToken cancellationToken = default)
    {
        if (VodChannels.Count > 0 || IsLoadingVod)
            return;
        await LoadVodAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task LoadSeriesIfNeededAsync(CancellationToken cancellationToken = default)
    {
        if (SeriesList.Count > 0 || IsLoadingSeries)
            return;
        await LoadSeriesAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task RefreshAllAsync(CancellationToken cancellationToken = default)
    {
        // The three loads run concurrently and each catches its own exceptions, cancellation
        // included, so this task completes normally and failures show only in LoadError.
        await Task.WhenAll(
                LoadLiveAsync(cancellationToken),
                LoadVodAsync(cancellationToken),
                LoadSeriesAsync(cancellationToken))
            .ConfigureAwait(false);
    }

    public Task<XtreamVodInfo?> VodInfoAsync(int streamId, CancellationToken ct = default) =>
        _client.VodInfoAsync(streamId, ct);

    public Task<XtreamSeriesInfo?> SeriesInfoAsync(int seriesId, CancellationToken ct = default) =>
        _client.SeriesInfoAsync(seriesId, ct);

    public Uri StreamUrl(Channel channel) => _client.StreamUrl(channel, _liveFormat);

    private async Task LoadLiveAsync(CancellationToken cancellationToken)
    {
        IsLoadingLive = true;
        LoadError = null;
        Raise();
        try
        {
            // Categories are replaced before streams are fetched, so a failure while fetching
            // streams leaves the new categories next to the previous channel list.
            LiveCategories = await _client.LiveCategoriesAsync(cancellationToken).ConfigureAwait(false);
            var streams = await _client.LiveStreamsAsync(null, cancellationToken).ConfigureAwait(false);
            var ext = _liveFormat.FileExtension();
            LiveChannels = streams.Select(s => Channel.FromLive(s, ext)).ToList();
            SaveDiskCache();
        }
        catch (Exception ex)
        {
            LoadError = ex.Message;
        }
        finally
        {
            IsLoadingLive = false;
            Raise();
        }
    }

    private async Task LoadVodAsync(CancellationToken cancellationToken)
    {
        IsLoadingVod = true;
        LoadError = null;
        Raise();
        try
        {
            VodCategories = await _client.VodCategoriesAsync(cancellationToken).ConfigureAwait(false);
            var streams = await _client.VodStreamsAsync(null, cancellationToken).ConfigureAwait(false);
            VodChannels = streams.Select(Channel.FromMovie).ToList();
            // Keeps the newest 24 movies by added date, with undated ones last and ties broken by
            // the higher stream id. For example, three movies with the same added date and ids 10,
            // 12 and 11 come out as 12, 11, 10.
            RecentMovies = VodChannels
                .OrderByDescending(c => c.AddedAt ?? DateTime.MinValue)
                .ThenByDescending(c => c.StreamId)
                .Take(24)
                .ToList();
            SaveDiskCache();
        }
        catch (Exception ex)
        {
            LoadError = ex.Message;
        }
        finally
        {
            IsLoadingVod = false;
            Raise();
        }
    }

    private async Task LoadSeriesAsync(CancellationToken cancellationToken)
    {
        IsLoadingSeries = true;
        LoadError = null;
        Raise();
        try
        {
            SeriesCategories = await _client.SeriesCategoriesAsync(cancellationToken).ConfigureAwait(false);
            var series = await _client.SeriesAsync(null, cancellationToken).ConfigureAwait(false);
            SeriesList = series;
            // Applies the same newest-24 rule as for movies, ordered by PanelRecency and then by
            // the higher series id.
            RecentSeries = series
                .OrderByDescending(s => s.PanelRecency)
                .ThenByDescending(s => s.SeriesId)
                .Take(24)
                .ToList();
            SaveDiskCache();
        }
        catch (Exception ex)
        {
            LoadError = ex.Message;
        }
        finally
        {
            IsLoadingSeries = false;
            Raise();
        }
    }

    private void TryLoadDiskCache()
    {
        // A missing or unreadable cache and backup give null, which leaves every list empty until
        // a load runs.
        var snap = JsonFile.Load(CachePath(), (LibraryDiskCache?)null);
        if (snap == null)
            return;
        LiveCategories = snap.LiveCategories;
        LiveChannels = snap.LiveChannels;
        VodCategories = snap.VodCategories;
        VodChannels = snap.VodChannels;
        SeriesCategories = snap.SeriesCategories;
        SeriesList = snap.SeriesList;
        RecentMovies = snap.RecentMovies;
        RecentSeries = snap.RecentSeries;
    }

    private void SaveDiskCache()
    {
        // The snapshot and its write are one step, so a load that saves later never writes older
        // lists.
        lock (_cacheGate)
        {
            JsonFile.Save(
                CachePath(),
                new LibraryDiskCache
                {
                    LiveCategories = LiveCategories,
                    LiveChannels = LiveChannels,
                    VodCategories = VodCategories,
                    VodChannels = VodChannels,
                    SeriesCategories = SeriesCategories,
                    SeriesList = SeriesList,
                    RecentMovies = RecentMovies,
                    RecentSeries = RecentSeries
                });
        }
    }

    /// <summary>
    /// Uses one file per profile under the catalogs folder, named by profile id, which is the file
    /// ProfileStore.Remove deletes.
    /// </summary>
    private string CachePath() => Path.Combine(AppPaths.Catalogs, $"{_profile.Id}.json");

    /// <summary>
    /// Handler exceptions are swallowed so that the first Raise in a loader, which runs before its
    /// try, cannot leave the busy flag set, and no handler exception reaches the awaiting caller. A
    /// throwing handler still skips the remaining handlers for that raise. After
    /// ConfigureAwait(false), handlers may run on a thread-pool thread.
    /// </summary>
    private void Raise()
    {
        try
        {
            Changed?.Invoke();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Gives the shape of the cache file; the initialisers leave empty lists for any property the
    /// JSON lacks.
    /// </summary>
    private sealed class LibraryDiskCache
    {
        public List<XtreamCategory> LiveCategories { get; set; } = new();
        public List<Channel> LiveChannels { get; set; } = new();
        public List<XtreamCategory> VodCategories { get; set; } = new();
        public List<Channel> VodChannels { get; set; } = new();
        public List<XtreamCategory> SeriesCategories { get; set; } = new();
        public List<XtreamSeries> SeriesList { get; set; } = new();
        public List<Channel> RecentMovies { get; set; } = new();
        public List<XtreamSeries> RecentSeries { get; set; } = new();
    }
}
