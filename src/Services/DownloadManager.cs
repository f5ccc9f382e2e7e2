using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Persistence;

namespace GalriTo.Core.Services;

/// <summary>One offline copy of a channel, saved next to its metadata so it survives restarts.</summary>
public sealed class DownloadItem
{
    public string Id { get; set; } = "";
    public Channel Channel { get; set; } = new();
    public string Url { get; set; } = "";
    public string FilePath { get; set; } = "";
    public long BytesReceived { get; set; }
    public long TotalBytes { get; set; }
    public DownloadStatus Status { get; set; }
    public string? Error { get; set; }
    public double Progress => TotalBytes > 0 ? Math.Clamp(BytesReceived / (double)TotalBytes, 0, 1) : 0;
}

/// <summary>Downloads resume with an HTTP Range request after a pause.</summary>
public sealed class DownloadManager : IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<string, CancellationTokenSource> _tokens = [];
    private readonly string _storePath;
    private readonly string _folder;
    private bool _disposed;

    public List<DownloadItem> Items { get; private set; }
    public event Action? Changed;

    public DownloadManager(Guid profileId)
    {
        AppPaths.EnsureCreated();
        _folder = Path.Combine(AppPaths.Downloads, profileId.ToString("N"));
        Directory.CreateDirectory(_folder);
        _storePath = Path.Combine(AppPaths.Root, $"downloads.{profileId}.json");
        Items = JsonFile.Load<List<DownloadItem>>(_storePath, []);
        // Anything still running when the app closed comes back up paused.
        foreach (var item in Items.Where(i => i.Status is DownloadStatus.Running or DownloadStatus.Queued))
            item.Status = DownloadStatus.Paused;
    }

    public DownloadItem? Find(string id)
    { lock (_gate) return Items.FirstOrDefault(i => i.Id == id); }

    public Uri? LocalFileUri(string channelId)
    {
        var item = Find(channelId);
        // Only a completed item whose file is still on disk yields a playable URI. Otherwise the
        // caller falls back to streaming.
        if (item?.Status != DownloadStatus.Completed) return null;
        if (string.IsNullOrWhiteSpace(item.FilePath) || !File.Exists(item.FilePath)) return null;
        return new Uri(Path.GetFullPath(item.FilePath));
    }

    /// <summary>Adds a channel to the queue, or resumes it if it already exists.</summary>
    public DownloadItem Enqueue(Channel channel, Uri url)
    {
        DownloadItem item;
        bool created;
        lock (_gate)
        {
            var existing = Items.FirstOrDefault(i => i.Id == channel.Id);
            if (existing is not null) { item = existing; created = false; }
            else
            {
                // The extension and name are each stripped so that an empty result can fall back
                // to "mp4" or the channel Id before they are combined.
                var extension = StripInvalidFileNameChars(channel.ContainerExtension ?? "");
                if (string.IsNullOrWhiteSpace(extension)) extension = "mp4";
                var safeName = StripInvalidFileNameChars(channel.Name);
                if (string.IsNullOrWhiteSpace(safeName)) safeName = channel.Id;
                var fileName = StripInvalidFileNameChars($"{safeName}-{channel.StreamId}.{extension}");
                item = new DownloadItem
                {
                    Id = channel.Id, Channel = channel, Url = url.ToString(),
                    FilePath = Path.Combine(_folder, fileName),
                    Status = DownloadStatus.Queued,
                };
                Items.Add(item);
                created = true;
            }
        }
        // Persist and the event run outside the lock because Persist takes the lock itself and
        // handlers may call back into the manager.
        if (created) { Persist(); Changed?.Invoke(); _ = RunAsync(item); }
        else if (item.Status is DownloadStatus.Paused or DownloadStatus.Failed or DownloadStatus.Canceled) Resume(item.Id);
        return item;
    }

    private static string StripInvalidFileNameChars(string value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // The separators are listed explicitly because they are not guaranteed to be in the
        // invalid set on every platform. This keeps the name from escaping the profile folder.
        return string.Concat(value.Where(c => !invalid.Contains(c) && c != Path.DirectorySeparatorChar && c != Path.AltDirectorySeparatorChar));
    }

    public void Resume(string id)
    {
        DownloadItem? item;
        lock (_gate)
        {
            item = Items.FirstOrDefault(i => i.Id == id);
            if (item is null || item.Status is DownloadStatus.Queued or DownloadStatus.Running or DownloadStatus.Completed) return;
            item.Status = DownloadStatus.Queued;
            item.Error = null;
        }
        Persist(); Changed?.Invoke();
        _ = RunAsync(item);
    }

    public void Pause(string id)
    {
        lock (_gate)
        {
            var item = Items.FirstOrDefault(i => i.Id == id);
            if (item is null || item.Status is DownloadStatus.Paused or DownloadStatus.Completed) return;
            item.Status = DownloadStatus.Paused;
            CancelTokenLocked(id);
        }
        Persist(); Changed?.Invoke();
    }

    public void Cancel(string id)
    {
        lock (_gate)
        {
            var item = Items.FirstOrDefault(i => i.Id == id);
            if (item is null) return;
            // Cancelling a completed item leaves it Completed, so its file stays usable for
            // playback.
            if (item.Status != DownloadStatus.Completed) item.Status = DownloadStatus.Canceled;
            CancelTokenLocked(id);
        }
        Persist(); Changed?.Invoke();
    }

    private void CancelTokenLocked(string id)
    {
        // The source is only cancelled here. The worker that created it disposes it once it has
        // finished.
        if (_tokens.Remove(id, out var cts)) { try { cts.Cancel(); } catch { } }
    }

    public void Delete(string id)
    {
        DownloadItem? item;
        lock (_gate)
        {
            CancelTokenLocked(id);
            item = Items.FirstOrDefault(i => i.Id == id);
            // Mark it dead and drop it from the list while still holding the lock,
            // so the worker's status write always lands on an item no one else can
            // see any more. Otherwise it would resurrect the file on the next save.
            if (item is not null) { item.Status = DownloadStatus.Canceled; Items.Remove(item); }
        }
        Persist();
        if (item is not null) _ = DeleteFileAsync(item.FilePath);
        Changed?.Invoke();
    }

    // Windows holds the file for a moment after the transfer is cancelled,
    // so retry for a few seconds before giving up.
    private static async Task DeleteFileAsync(string path)
    {
        // Ten tries with 300 ms gaps give about three seconds. After that the file is left in
        // place without reporting an error.
        for (var attempt = 0; attempt < 10; attempt++)
        {
            try { if (File.Exists(path)) File.Delete(path); return; }
            catch { await Task.Delay(300).ConfigureAwait(false); }
        }
    }

    private async Task RunAsync(DownloadItem item)
    {
        var cts = new CancellationTokenSource();
        lock (_gate)
        {
            // Skip if the manager is gone, the item is no longer queued, a transfer
            // for it is already active, or it was deleted in the meantime.
            if (_disposed || item.Status != DownloadStatus.Queued || _tokens.ContainsKey(item.Id) || !Items.Contains(item)) { cts.Dispose(); return; }
            _tokens[item.Id] = cts;
            item.Status = DownloadStatus.Running;
        }
        Persist(); Changed?.Invoke();

        DownloadStatus finalStatus = DownloadStatus.Failed;
        string? error = null;

        try
        {
            long existing = File.Exists(item.FilePath) ? new FileInfo(item.FilePath).Length : 0;
            using var request = new HttpRequestMessage(HttpMethod.Get, item.Url);
            if (existing > 0) request.Headers.Range = new RangeHeaderValue(existing, null);

            using var response = await HttpClients.Files.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();

            // A 200 reply to a ranged request carries the whole body, so appending it would
            // duplicate the first bytes. Only 206 with a non-empty file counts as a resume.
            bool resuming = response.StatusCode == HttpStatusCode.PartialContent && existing > 0;
            if (!resuming) existing = 0; // server ignored the range, so start over

            long? length = response.Content.Headers.ContentLength;
            // Content-Length covers just the remainder on a resume. With 4,000,000 bytes on disk
            // and a length of 6,000,000, the total is 10,000,000. With no length header, the
            // larger of the old total and the bytes on disk is kept.
            item.TotalBytes = length.HasValue ? existing + length.Value : Math.Max(item.TotalBytes, existing);
            item.BytesReceived = existing;

            await using var source = await response.Content.ReadAsStreamAsync(cts.Token).ConfigureAwait(false);
            // Create truncates the partial file when the server sent the full body, which keeps
            // the file in line with BytesReceived, reset to zero above.
            await using (var target = new FileStream(item.FilePath, resuming ? FileMode.Append : FileMode.Create,
                                                     FileAccess.Write, FileShare.Read))
            {
                var buffer = new byte[64 * 1024];
                var lastTick = DateTime.UtcNow;
                int read;
                while ((read = await source.ReadAsync(buffer, cts.Token).ConfigureAwait(false)) > 0)
                {
                    await target.WriteAsync(buffer.AsMemory(0, read), cts.Token).ConfigureAwait(false);
                    item.BytesReceived += read;
                    // Progress is raised at most about every 400 ms so that 64 KB reads do not
                    // flood listeners. Persist is not called here, so the saved byte count only
                    // changes at state transitions.
                    if (DateTime.UtcNow - lastTick > TimeSpan.FromMilliseconds(400)) { lastTick = DateTime.UtcNow; Changed?.Invoke(); }
                }
                await target.FlushAsync().ConfigureAwait(false);
            }
            finalStatus = DownloadStatus.Completed;
        }
        catch (OperationCanceledException)
        {
            // A token cancelled by Pause, Cancel, Delete or Dispose ends up here. The write-back
            // below discards this value unless the token is still registered.
            finalStatus = DownloadStatus.Paused;
        }
        catch (Exception ex)
        {
            finalStatus = DownloadStatus.Failed;
            error = ex.Message;
        }

        // Only write the result back if the item is still ours. Otherwise it was
        // paused, cancelled or deleted mid-transfer and this would overwrite that state.
        bool ours = false;
        lock (_gate)
        {
            // Only the worker whose token is still registered may write back. Pause, Cancel,
            // Delete and Dispose all remove the token first, so a superseded worker finds no entry
            // or a different source and leaves the item alone.
            if (_tokens.TryGetValue(item.Id, out var current) && ReferenceEquals(current, cts))
            {
                _tokens.Remove(item.Id);
                ours = true;
                item.Status = finalStatus;
                item.Error = error;
                // When no length header arrived, the total may be short or zero. Raising it to the
                // received count makes Progress read 1 for a finished item.
                if (finalStatus == DownloadStatus.Completed && item.TotalBytes < item.BytesReceived)
                    item.TotalBytes = item.BytesReceived;
            }
        }
        cts.Dispose();
        // A worker that lost ownership still saves while the manager is alive, because Pause,
        // Cancel or Delete already changed the list and saving it again is harmless.
        if (ours || !_disposed)
        {
            Persist();
            Changed?.Invoke();
        }
        // Else Dispose() ran during the transfer and the live list is gone; writing
        // our in-memory snapshot would clobber whatever an active profile persisted.
    }

    private void Persist()
    {
        List<DownloadItem> snapshot;
        lock (_gate) snapshot = [.. Items];
        // A failed save is ignored, so the in-memory list stays authoritative until the next
        // successful save.
        try { JsonFile.Save(_storePath, snapshot); } catch { /* best effort */ }
    }

    /// <summary>Cancels every in-flight transfer so nothing is writing to this list when it is discarded.</summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            // Cancelling the sources makes every worker fail the ownership check, since the
            // dictionary is cleared.
            foreach (var cts in _tokens.Values) { try { cts.Cancel(); } catch { } }
            _tokens.Clear();
        }
    }
}
