/*
 * Checks AppSession across starts. A saved sign-in is restored, and when the saved port no longer
 * answers the code is resolved again and the new port saved. Switching accounts swaps the
 * per-account stores and needs a stored password. Logout clears the account state. A subscription
 * is refused by a status word or a past expiry, and the server's message is shown when one is
 * given.
 */
using GalriTo.Core.Models;
using GalriTo.Core.Persistence;
using GalriTo.Core.Services;

namespace GalriTo.Core.Tests;

public sealed class SessionTests : PanelTest
{
    [Fact]
    public async Task Saved_session_is_restored_at_start_and_re_resolved_when_its_server_moved()
    {
        await SignInAsync();

        var restored = new AppSession();
        // Before restoring, the UI holds the login screen; a successful restore releases it.
        Assert.True(restored.ShouldHoldLoginUi);
        await restored.RestoreLastSessionAsync();
        Assert.True(restored.IsAuthenticated);
        Assert.False(restored.ShouldHoldLoginUi);

        var store = new ProfileStore();
        var moved = store.ActiveProfile!;
        // Port 1 makes the saved address wrong, so restoring must resolve the code again and save
        // the panel's real port.
        moved.Port = 1;
        store.AddOrUpdate(moved, Pass);

        var next = new AppSession();
        await next.RestoreLastSessionAsync();
        Assert.True(next.IsAuthenticated, next.AuthError);
        Assert.Equal(Panel.Port, new ProfileStore().ActiveProfile!.Port);
        next.Logout();
    }

    [Fact]
    public async Task Switching_account_swaps_its_favourites_and_needs_a_saved_password()
    {
        var session = await SignInAsync();
        var first = session.CurrentProfile!;
        var movie = new Channel { Id = "movie-202" };
        session.Favorites!.Toggle(movie);
        // The second account shares host, port and user with the first, so only its id differs,
        // and its favourites must start empty.
        var second = new PlaylistProfile { Id = Guid.NewGuid(), DisplayName = "orbit-2026", Host = first.Host, Port = first.Port, Username = User };
        session.Profiles.AddOrUpdate(second, Pass);

        await session.SwitchProfileAsync(second);
        Assert.Equal(second.Id, session.CurrentProfile!.Id);
        Assert.False(session.Favorites!.IsFavorite(movie));
        Assert.True(new FavoritesStore(first.Id).IsFavorite(movie));

        // A profile with no saved password is refused with the password-missing text, and the
        // session stays on the second account.
        await session.SwitchProfileAsync(new PlaylistProfile { Id = Guid.NewGuid() });
        Assert.Equal(L10n.T(L10nKey.ErrorPasswordMissing, session.Settings.Current.Language), session.AuthError);
        Assert.Equal(second.Id, session.CurrentProfile!.Id);
        session.Logout();
    }

    [Fact]
    public async Task Logout_drops_the_account_state_and_nothing_is_restored_next_start()
    {
        var session = await SignInAsync();
        session.Logout();
        Assert.False(session.IsAuthenticated);
        Assert.Null(session.Client);
        Assert.Null(session.Favorites);
        Assert.Null(session.Downloads);

        var next = new AppSession();
        // After logout there is no saved session and restoring signs no one in, yet the profile
        // itself stays in the list.
        Assert.False(next.HasSavedSession);
        await next.RestoreLastSessionAsync();
        Assert.False(next.IsAuthenticated);
        Assert.Single(next.Profiles.Profiles);
    }

    [Fact]
    public async Task Subscription_is_blocked_by_status_word_or_past_expiry_and_not_without_expiry()
    {
        var session = new AppSession();
        var profile = await ResolveProfileAsync();
        var expired = L10n.T(L10nKey.ErrorSubscriptionExpired, session.Settings.Current.Language);

        // A status word blocks even with 30 days left; when a message is also given, that message
        // is shown instead of the expiry text.
        Panel.Activate(User, DateTime.Now.AddDays(30), "Account Disabled");
        await session.LoginAsync(profile, Pass);
        Assert.Equal(expired, session.AuthError);

        Panel.Activate(User, DateTime.Now.AddDays(30), "الحساب موقوف", "Call support");
        await session.LoginAsync(profile, Pass);
        Assert.Equal("Call support", session.AuthError);

        // An expiry an hour ago blocks, while no expiry at all lets the account in.
        Panel.Activate(User, DateTime.Now.AddHours(-1));
        await session.LoginAsync(profile, Pass);
        Assert.Equal(expired, session.AuthError);
        Assert.False(session.IsAuthenticated);

        Panel.Activate(User, null);
        await session.LoginAsync(profile, Pass);
        Assert.True(session.IsAuthenticated);
        session.Logout();
    }
}
