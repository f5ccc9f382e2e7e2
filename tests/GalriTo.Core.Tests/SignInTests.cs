/*
 * Checks sign-in through AppSession. An activated account gets every per-account store, plus a
 * saved active profile with the panel's port and a stored password. An account the test did not
 * activate, and a wrong password, are each refused with their own message. Neither leaves an
 * active profile or a download manager.
 */
using GalriTo.Core.Services;

namespace GalriTo.Core.Tests;

public sealed class SignInTests : PanelTest
{
    [Fact]
    public async Task Activated_account_signs_in_and_gets_its_stores_and_saved_profile()
    {
        var session = await SignInAsync();

        Assert.Null(session.AuthError);
        Assert.Equal("Active", session.UserInfo!.Status);
        Assert.NotNull(session.Favorites);
        Assert.NotNull(session.HiddenCategories);
        Assert.NotNull(session.Progress);
        Assert.NotNull(session.Parental);
        Assert.NotNull(session.Downloads);
        Assert.NotNull(session.Library);
        Assert.Equal(Panel.Port, session.Profiles.ActiveProfile!.Port);
        Assert.Equal(Pass, session.Profiles.Password(session.Profiles.ActiveProfile));
        session.Logout();
    }

    [Fact]
    public async Task Unpaid_subscription_and_wrong_password_are_refused_with_their_messages()
    {
        var session = new AppSession();
        var profile = await ResolveProfileAsync();
        var language = session.Settings.Current.Language;

        // No Activate call is made here, so the panel refuses the subscription and the expiry text
        // is shown.
        await session.LoginAsync(profile, Pass);
        Assert.False(session.IsAuthenticated);
        Assert.Equal(L10n.T(L10nKey.ErrorSubscriptionExpired, language), session.AuthError);

        await session.LoginAsync(profile, "wrong");
        Assert.False(session.IsAuthenticated);
        Assert.Equal(L10n.T(L10nKey.ErrorLoginFailed, language), session.AuthError);
        // Failed sign-ins save no active profile and create no download manager.
        Assert.Null(session.Profiles.ActiveProfile);
        Assert.Null(session.Downloads);
    }
}
