using System.Security.Cryptography;
using System.Text;

namespace GalriTo.Core.Models;

/// <summary>
/// A saved account: the subscription code as typed, the server it resolved to and the username.
/// The password is kept apart, in SecretStore.
/// </summary>
public sealed class PlaylistProfile
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = "";
    public string Host { get; set; } = "";
    public int Port { get; set; }
    public bool UseHttps { get; set; }
    public string Username { get; set; } = "";
    public LiveStreamFormat StreamFormat { get; set; }
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// The same code and username always give the same id, so signing in again updates the saved
    /// account instead of adding a second one.
    /// </summary>
    public static Guid StableId(string code, string username)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{code}\n{username}"));
        return new Guid(hash.AsSpan(0, 16));
    }
}
