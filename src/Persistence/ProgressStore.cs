using GalriTo.Core.Models;

namespace GalriTo.Core.Persistence;

/// <summary>
/// Watch progress for one profile, one entry per channel id; ProfileStore.Remove deletes the file.
/// </summary>
public sealed class ProgressStore
{
    private readonly string _path;
    private readonly Dictionary<string, PlaybackProgress> _entries;

    public ProgressStore(Guid profileId)
    {
        _path = Path.Combine(AppPaths.Root, $"progress.{profileId}.json");
        _entries = JsonFile.Load(_path, new Dictionary<string, PlaybackProgress>());
    }

    /// <summary>
    /// The saved position for the resume prompt, or null when the item was never started.
    /// </summary>
    public PlaybackProgress? Get(Channel channel) => _entries.GetValueOrDefault(channel.Id);

    /// <summary>
    /// Replaces the entry of the channel, stamped now, and writes the whole map.
    /// </summary>
    public void Save(Channel channel, double positionSeconds, double durationSeconds)
    {
        _entries[channel.Id] = new PlaybackProgress
        {
            Channel = channel,
            PositionSeconds = positionSeconds,
            DurationSeconds = durationSeconds,
            UpdatedAt = DateTime.UtcNow,
        };
        JsonFile.Save(_path, _entries);
    }

    public void Remove(Channel channel)
    {
        if (_entries.Remove(channel.Id))
            JsonFile.Save(_path, _entries);
    }

    /// <summary>
    /// The Continue list: items not nearly finished, the most recently watched first.
    /// </summary>
    public List<PlaybackProgress> ContinueWatching() =>
        _entries.Values.Where(p => !p.IsNearlyFinished).OrderByDescending(p => p.UpdatedAt).ToList();
}
