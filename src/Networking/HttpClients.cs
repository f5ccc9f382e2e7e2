namespace GalriTo.Core.Networking;

/// <summary>
/// Shared HTTP clients, so connections are reused across calls.
/// </summary>
public static class HttpClients
{
    /// <summary>
    /// Panel and resolver calls: short JSON replies, so a stalled server fails within 30 seconds.
    /// </summary>
    public static HttpClient Api { get; } = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// File transfers have no overall timeout, since a whole film can take hours; they end through
    /// their cancellation token.
    /// </summary>
    public static HttpClient Files { get; } = new() { Timeout = Timeout.InfiniteTimeSpan };
}
