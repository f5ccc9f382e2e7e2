using System.Security.Authentication;
using System.Text.Json;
using GalriTo.Core.Json;
using GalriTo.Core.Models;
using GalriTo.Core.Networking;

namespace GalriTo.Core.Tests;

public sealed class TextTests
{
    [Fact]
    public void Text_comes_in_both_languages_and_every_key_has_arabic()
    {
        Assert.Equal("Downloads", L10n.T(L10nKey.TabDownloads, AppLanguage.English));
        Assert.Equal("التحميلات", L10n.T(L10nKey.TabDownloads, AppLanguage.Arabic));
        Assert.Equal("The default PIN is 0000.", L10n.T(L10nKey.ParentalDefaultHint, AppLanguage.English));
        foreach (var key in Enum.GetValues<L10nKey>())
            Assert.NotEqual(key.ToString(), L10n.T(key, AppLanguage.Arabic));
    }

    [Fact]
    public void Login_errors_show_server_messages_or_the_network_or_login_failed_text()
    {
        var network = L10n.T(L10nKey.ErrorNetwork, AppLanguage.English);
        var failed = L10n.T(L10nKey.ErrorLoginFailed, AppLanguage.English);
        var cases = new Dictionary<Exception, string>
        {
            [new CodeResolverException("Unknown code")] = "Unknown code",
            [new XtreamException("Banned")] = "Banned",
            [new HttpRequestException("refused")] = network,
            [new TaskCanceledException()] = network,
            [new OperationCanceledException()] = network,
            [new TimeoutException()] = network,
            [new AuthenticationException()] = failed,
            [new AggregateException(new AggregateException(new XtreamException("Banned")))] = "Banned",
            [new AggregateException()] = failed,
        };
        foreach (var (exception, text) in cases)
            Assert.Equal(text, LoginErrorText.From(exception, AppLanguage.English));
    }

    [Fact]
    public void Lenient_converters_read_numbers_text_and_booleans_alike()
    {
        var info = JsonSerializer.Deserialize<XtreamUserInfo>(
            """{"auth": true, "status": 0, "exp_date": 1700000000, "max_connections": 1.5, "is_trial": "yes"}""",
            JsonDefaults.Options)!;
        Assert.True(info.IsAuthenticated);
        Assert.Equal("0", info.Status);
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1700000000).LocalDateTime, info.ExpirationDate);
        Assert.Equal("1.5", info.MaxConnections);
        Assert.True(info.IsTrial);
        Assert.False(JsonSerializer.Deserialize<XtreamUserInfo>("""{"auth": "true", "exp_date": "0"}""", JsonDefaults.Options)!.IsAuthenticated);

        var streams = JsonSerializer.Deserialize<List<XtreamLiveStream>>(
            """[{"stream_id": "12", "num": "3.7", "tv_archive": 2}, {"stream_id": 12.9, "num": "x", "tv_archive": "no"}, {"stream_id": true, "tv_archive": "0"}]""",
            JsonDefaults.Options)!;
        Assert.Equal([12, 12, 1], streams.Select(s => s.StreamId));
        Assert.Equal([3, 0, 0], streams.Select(s => s.Num));
        Assert.Equal([true, false, false], streams.Select(s => s.TvArchive));
    }
}
