using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Services;

namespace GalriTo.Core.Tests;

public sealed class DownloadTests : PanelTest
{
    /// <summary>
    /// Set by StartAsync so each test can log the session out at its end.
    /// </summary>
    private AppSession _session = null!;

    private async Task<(DownloadManager Downloads, Channel Item, Uri Url)> StartAsync(int streamId, MediaKind kind = MediaKind.Movie)
    {
        _session = await SignInAsync();
        var library = _session.Library!;
        await library.RefreshAllAsync();
        // Live items are looked up among live channels and every other kind among movies.
        var item = (kind == MediaKind.Live ? library.LiveChannels : library.VodChannels).Single(c => c.StreamId == streamId);
        return (_session.Downloads!, item, library.StreamUrl(item));
    }

    /// <summary>Enqueues over a slow link and returns once the first bytes arrived.</summary>
    private async Task<DownloadItem> EnqueueSlowAsync(DownloadManager downloads, Channel channel, Uri url)
    {
        // A delay per chunk keeps the transfer running long enough to pause, cancel or reread it;
        // tests that resume set it back to 0 first.
        Panel.ChunkDelayMilliseconds = 40;
        var item = downloads.Enqueue(channel, url);
        await WaitAsync(() => item.BytesReceived > 0);
        return item;
    }

    [Fact]
    public async Task Download_completes_and_plays_from_the_local_file()
    {
        var (downloads, movie, url) = await StartAsync(202);
        var item = downloads.Enqueue(movie, url);
        await WaitAsync(() => item.Status == DownloadStatus.Completed);

        Assert.Equal(1, item.Progress);
        Assert.Equal(await HttpClients.Files.GetByteArrayAsync(url), File.ReadAllBytes(item.FilePath));
        Assert.Equal(new Uri(item.FilePath), downloads.LocalFileUri(movie.Id));
        _session.Logout();
    }

    [Fact]
    public async Task Paused_download_resumes_with_a_range_request_for_the_rest()
    {
        var (downloads, movie, url) = await StartAsync(205);
        var item = await EnqueueSlowAsync(downloads, movie, url);
        downloads.Pause(movie.Id);
        // Gives the stopped transfer time to finish writing before the file length is read.
        await Task.Delay(300);
        var kept = new FileInfo(item.FilePath).Length;
        // The partial file must hold some bytes but not all of them, and a paused item offers no
        // local file address.
        Assert.InRange(kept, 1, 449_999);
        Assert.Null(downloads.LocalFileUri(movie.Id));

        Panel.ChunkDelayMilliseconds = 0;
        // Enqueuing the same item again resumes it, and the panel must have seen a range that
        // starts at the kept length.
        downloads.Enqueue(movie, url);
        await WaitAsync(() => item.Status == DownloadStatus.Completed);
        Assert.Contains($"bytes={kept}-", Panel.RangeRequests);
        Assert.Equal(await HttpClients.Files.GetByteArrayAsync(url), File.ReadAllBytes(item.FilePath));
        _session.Logout();
    }

    [Fact]
    public async Task A_full_reply_to_a_range_request_starts_the_file_over()
    {
        // The test expects the panel to answer this live stream's range request with the whole
        // body, so TotalBytes of 200000 and equal bytes show the file was rewritten rather than
        // appended to.
        var (downloads, channel, url) = await StartAsync(101, MediaKind.Live);
        var item = await EnqueueSlowAsync(downloads, channel, url);
        downloads.Pause(channel.Id);
        await Task.Delay(300);

        Panel.ChunkDelayMilliseconds = 0;
        downloads.Resume(channel.Id);
        await WaitAsync(() => item.Status == DownloadStatus.Completed);
        Assert.NotEmpty(Panel.RangeRequests);
        Assert.Equal(200_000, item.TotalBytes);
        Assert.Equal(await HttpClients.Files.GetByteArrayAsync(url), File.ReadAllBytes(item.FilePath));
        _session.Logout();
    }

    [Fact]
    public async Task Cancelled_download_stays_cancelled_and_delete_removes_it_and_its_file()
    {
        var (downloads, movie, url) = await StartAsync(201);
        var item = await EnqueueSlowAsync(downloads, movie, url);
        // Cancel stops the transfer and keeps the partial file; only Delete removes the entry and
        // then the file, which is awaited because removal is not immediate.
        downloads.Cancel(movie.Id);
        await Task.Delay(300);
        Assert.Equal(DownloadStatus.Canceled, item.Status);
        Assert.True(File.Exists(item.FilePath));

        downloads.Delete(movie.Id);
        Assert.Null(downloads.Find(movie.Id));
        await WaitAsync(() => !File.Exists(item.FilePath));
        // A new manager for the same profile finds no items, so the deletion was saved.
        Assert.Empty(new DownloadManager(_session.CurrentProfile!.Id).Items);
        _session.Logout();
    }

    [Fact]
    public async Task Running_download_comes_back_paused_in_a_new_manager()
    {
        var (downloads, movie, url) = await StartAsync(203);
        var item = await EnqueueSlowAsync(downloads, movie, url);

        // A second manager reads the saved list while the first still runs, and must show the item
        // as Paused.
        using var next = new DownloadManager(_session.CurrentProfile!.Id);
        Assert.Equal(DownloadStatus.Running, item.Status);
        Assert.Equal(DownloadStatus.Paused, next.Find(movie.Id)!.Status);
        _session.Logout();
    }
}
