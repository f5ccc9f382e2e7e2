using System.Security.Authentication;
using System.Text.Json;
using GalriTo.Core.Json;
using GalriTo.Core.Models;

namespace GalriTo.Core.Networking;

/// <summary>
/// A refusal from the panel, carrying the text to show the user.
/// </summary>
public sealed class XtreamException(string message) : Exception(message);

/// <summary>
/// Talks to one Xtream-style panel with one account: player_api.php for the catalogue, and the
/// live/, movie/ and series/ paths for the streams. HTTP failures surface as HttpRequestException.
/// </summary>
public sealed class XtreamClient
{
    private readonly PlaylistProfile _profile;
    private readonly string _password;

    public XtreamClient(PlaylistProfile profile, string password)
    {
        _profile = profile;
        _password = password;
    }

    private string BaseUrl => $"{(_profile.UseHttps ? "https" : "http")}://{_profile.Host}:{_profile.Port}/";

    /// <summary>
    /// A refused account (auth not 1) throws XtreamException with the panel's message when it sent
    /// one; without a message it throws AuthenticationException, which LoginErrorText shows as the
    /// generic login-failed text.
    /// </summary>
    public async Task<XtreamLoginResponse> LoginAsync(CancellationToken cancellationToken = default)
    {
        var response = await GetObjectAsync<XtreamLoginResponse>(null, cancellationToken).ConfigureAwait(false)
                       ?? new XtreamLoginResponse();
        if (response.UserInfo.IsAuthenticated)
            return response;
        if (!string.IsNullOrWhiteSpace(response.UserInfo.Message))
            throw new XtreamException(response.UserInfo.Message);
        throw new AuthenticationException("The panel refused the account.");
    }

    public Task<List<XtreamCategory>> LiveCategoriesAsync(CancellationToken cancellationToken = default) =>
        GetListAsync<XtreamCategory>("get_live_categories", cancellationToken);

    public Task<List<XtreamCategory>> VodCategoriesAsync(CancellationToken cancellationToken = default) =>
        GetListAsync<XtreamCategory>("get_vod_categories", cancellationToken);

    public Task<List<XtreamCategory>> SeriesCategoriesAsync(CancellationToken cancellationToken = default) =>
        GetListAsync<XtreamCategory>("get_series_categories", cancellationToken);

    /// <summary>
    /// A null or blank category id lists every item of the kind.
    /// </summary>
    public Task<List<XtreamLiveStream>> LiveStreamsAsync(string? categoryId, CancellationToken cancellationToken = default) =>
        GetListAsync<XtreamLiveStream>("get_live_streams" + CategoryQuery(categoryId), cancellationToken);

    public Task<List<XtreamVodStream>> VodStreamsAsync(string? categoryId, CancellationToken cancellationToken = default) =>
        GetListAsync<XtreamVodStream>("get_vod_streams" + CategoryQuery(categoryId), cancellationToken);

    public Task<List<XtreamSeries>> SeriesAsync(string? categoryId, CancellationToken cancellationToken = default) =>
        GetListAsync<XtreamSeries>("get_series" + CategoryQuery(categoryId), cancellationToken);

    /// <summary>
    /// Null when the panel has no such movie (it answers with an empty array).
    /// </summary>
    public Task<XtreamVodInfo?> VodInfoAsync(int vodId, CancellationToken cancellationToken = default) =>
        GetObjectAsync<XtreamVodInfo>($"get_vod_info&vod_id={vodId}", cancellationToken);

    public Task<XtreamSeriesInfo?> SeriesInfoAsync(int seriesId, CancellationToken cancellationToken = default) =>
        GetObjectAsync<XtreamSeriesInfo>($"get_series_info&series_id={seriesId}", cancellationToken);

    /// <summary>
    /// Live channels use the given format; movies and episodes their container extension.
    /// </summary>
    public Uri StreamUrl(Channel channel, LiveStreamFormat liveFormat)
    {
        var folder = channel.Kind switch
        {
            MediaKind.Live => "live",
            MediaKind.Movie => "movie",
            _ => "series",
        };
        var extension = channel.Kind == MediaKind.Live ? liveFormat.FileExtension() : channel.ContainerExtension;
        var credentials = $"{Uri.EscapeDataString(_profile.Username)}/{Uri.EscapeDataString(_password)}";
        return new Uri($"{BaseUrl}{folder}/{credentials}/{channel.StreamId}.{extension}");
    }

    private static string CategoryQuery(string? categoryId) =>
        string.IsNullOrWhiteSpace(categoryId) ? "" : $"&category_id={Uri.EscapeDataString(categoryId)}";

    private async Task<List<T>> GetListAsync<T>(string action, CancellationToken cancellationToken)
    {
        var json = await GetJsonAsync(action, cancellationToken).ConfigureAwait(false);
        return JsonSerializer.Deserialize<List<T>>(json, JsonDefaults.Options) ?? [];
    }

    /// <summary>
    /// Null when the reply is not a JSON object, as panels answer unknown ids with [].
    /// </summary>
    private async Task<T?> GetObjectAsync<T>(string? action, CancellationToken cancellationToken) where T : class
    {
        var json = await GetJsonAsync(action, cancellationToken).ConfigureAwait(false);
        using var document = JsonDocument.Parse(json);
        return document.RootElement.ValueKind == JsonValueKind.Object
            ? document.RootElement.Deserialize<T>(JsonDefaults.Options)
            : null;
    }

    private async Task<string> GetJsonAsync(string? action, CancellationToken cancellationToken)
    {
        var url = $"{BaseUrl}player_api.php?username={Uri.EscapeDataString(_profile.Username)}" +
                  $"&password={Uri.EscapeDataString(_password)}" + (action is null ? "" : $"&action={action}");
        using var response = await HttpClients.Api.GetAsync(url, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
    }
}
