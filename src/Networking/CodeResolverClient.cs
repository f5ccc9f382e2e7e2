using System.Text.Json;
using System.Text.Json.Serialization;
using GalriTo.Core.Branding;
using GalriTo.Core.Json;
using GalriTo.Core.Models;

namespace GalriTo.Core.Networking;

/// <summary>
/// A refusal from the code resolver, carrying its own message.
/// </summary>
public sealed class CodeResolverException(string message) : Exception(message);

/// <summary>
/// The panel a subscription code points at.
/// </summary>
public sealed record ResolvedServer(string Host, int Port, bool UseHttps, LiveStreamFormat StreamFormat);

/// <summary>
/// Turns a subscription code into the panel address through the brand's resolver.
/// </summary>
public static class CodeResolverClient
{
    /// <summary>
    /// The resolver's base address; a setting, so it can point at another server.
    /// </summary>
    public static string BaseUrl { get; set; } = BrandConfig.ResolverBaseUrl;

    /// <summary>
    /// An unknown code throws CodeResolverException with the resolver's message; a failure without
    /// one surfaces as HttpRequestException.
    /// </summary>
    public static async Task<ResolvedServer> ResolveAsync(string code, CancellationToken cancellationToken = default)
    {
        var url = $"{BaseUrl.TrimEnd('/')}/resolve?code={Uri.EscapeDataString(code)}";
        using var response = await HttpClients.Api.GetAsync(url, cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            string? message = null;
            try
            {
                message = JsonSerializer.Deserialize<ResolverReply>(body, JsonDefaults.Options)?.Message;
            }
            catch (JsonException)
            {
            }

            if (!string.IsNullOrWhiteSpace(message))
                throw new CodeResolverException(message);
            response.EnsureSuccessStatusCode();
        }

        var reply = JsonSerializer.Deserialize<ResolverReply>(body, JsonDefaults.Options)
                    ?? throw new JsonException("The resolver sent no server.");
        var format = string.Equals(reply.StreamFormat, "m3u8", StringComparison.OrdinalIgnoreCase)
            ? LiveStreamFormat.M3U8
            : LiveStreamFormat.Ts;
        return new ResolvedServer(reply.Host, reply.Port, reply.Https, format);
    }

    private sealed class ResolverReply
    {
        [JsonConverter(typeof(FlexibleStringConverter))]
        public string Host { get; set; } = "";

        [JsonConverter(typeof(FlexibleIntConverter))]
        public int Port { get; set; }

        [JsonConverter(typeof(FlexibleBoolConverter))]
        public bool Https { get; set; }

        [JsonPropertyName("stream_format")]
        [JsonConverter(typeof(FlexibleStringConverter))]
        public string StreamFormat { get; set; } = "";

        [JsonConverter(typeof(FlexibleStringConverter))]
        public string Message { get; set; } = "";
    }
}
