/*
 * Holds a channel's playback position and length and derives how complete playback is.
 */
using GalriTo.Core.Models;

namespace GalriTo.Core.Persistence;

public sealed class PlaybackProgress
{
    public Channel Channel { get; set; } = new();
    public double PositionSeconds { get; set; }
    public double DurationSeconds { get; set; }
    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// A zero or negative duration gives 0. Over 6000 s, 5520 s is exactly 0.92 and so not nearly
    /// finished, while 5530 s is.
    /// </summary>
    public double FractionComplete =>
        DurationSeconds <= 0 ? 0 : Math.Clamp(PositionSeconds / DurationSeconds, 0, 1);

    public bool IsNearlyFinished => FractionComplete > 0.92;
}
