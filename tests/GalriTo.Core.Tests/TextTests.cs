/*
 * Checks L10n lookups in English and Arabic, and how LoginErrorText picks the message for a failed
 * sign-in from the exception type.
 */
using System.Security.Authentication;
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
        // No key may fall back to its enum name in Arabic.
        foreach (var key in Enum.GetValues<L10nKey>())
            Assert.NotEqual(key.ToString(), L10n.T(key, AppLanguage.Arabic));
    }

    [Fact]
    public void Login_errors_show_server_messages_or_the_network_or_login_failed_text()
    {
        var network = L10n.T(L10nKey.ErrorNetwork, AppLanguage.English);
        var failed = L10n.T(L10nKey.ErrorLoginFailed, AppLanguage.English);
        // Resolver and panel exceptions show their own message, HTTP, cancellation and timeout
        // errors show the network text, and other types show the login-failed text; nested
        // AggregateExceptions are unwrapped to the inner error, and an empty one gives login
        // failed.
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
}
