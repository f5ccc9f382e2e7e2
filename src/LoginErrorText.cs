/*
 * Turns a login failure into text for the user: resolver and Xtream errors keep their own message,
 * network, cancellation and timeout errors get the localized network message, and anything else
 * gets the generic login-failed text.
 */
using GalriTo.Core.Networking;
using GalriTo.Core.Models;

namespace GalriTo.Core;

public static class LoginErrorText
{
    public static string From(Exception ex, AppLanguage language)
    {
        // Strips every nested AggregateException layer, such as those from a blocking Wait, so the
        // switch below matches the real cause.
        while (ex is AggregateException ae && ae.InnerException != null)
            ex = ae.InnerException;

        return ex switch
        {
            CodeResolverException => ex.Message,
            XtreamException => ex.Message,
            HttpRequestException => L10n.T(L10nKey.ErrorNetwork, language),
            TaskCanceledException => L10n.T(L10nKey.ErrorNetwork, language),
            OperationCanceledException => L10n.T(L10nKey.ErrorNetwork, language),
            TimeoutException => L10n.T(L10nKey.ErrorNetwork, language),
            _ => L10n.T(L10nKey.ErrorLoginFailed, language),
        };
    }
}
