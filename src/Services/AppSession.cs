/*
 * Holds the signed-in state for one profile and tells listeners through StateChanged when it
 * changes. LoginAsync checks the credentials and the subscription, then swaps in the client and
 * all per-profile stores together; Logout clears them. RestoreLastSessionAsync replays the saved
 * profile at start-up and, if that fails, resolves the profile's display name again to retry with
 * fresh server details. PendingSessionRestore and IsRestoringSession let the UI hold the login
 * screen until that restore ends.
 */
using GalriTo.Core.Branding;
using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Persistence;

namespace GalriTo.Core.Services;

public sealed class AppSession
{
    public ProfileStore Profiles { get; } = new ProfileStore();
    public SettingsStore Settings { get; } = new SettingsStore();

    public bool IsAuthenticated { get; private set; }

    public bool IsAuthenticating { get; private set; }

    public bool IsRestoringSession { get; private set; }

    /// <summary>True while a stored session is waiting to be restored (cold start / restore).</summary>
    public bool PendingSessionRestore { get; private set; }

    public string? AuthError { get; set; }

    public AppSession()
    {
        // Set at construction so ShouldHoldLoginUi is already true before RestoreLastSessionAsync
        // is called.
        PendingSessionRestore = HasSavedSession;
    }

    public XtreamUserInfo? UserInfo { get; private set; }

    public PlaylistProfile? CurrentProfile { get; private set; }

    public XtreamClient? Client { get; private set; }

    public string? Password { get; private set; }

    public FavoritesStore? Favorites { get; private set; }

    public HiddenCategoriesStore? HiddenCategories { get; private set; }

    public ProgressStore? Progress { get; private set; }

    public ParentalStore? Parental { get; private set; }

    public DownloadManager? Downloads { get; private set; }

    public LibraryService? Library { get; private set; }

    public event Action? StateChanged;

    /// <summary>
    /// A saved session needs both an active profile and a non-empty stored password for it.
    /// </summary>
    public bool HasSavedSession =>
        Profiles.ActiveProfile is { } profile && !string.IsNullOrEmpty(Profiles.Password(profile));

    public bool ShouldHoldLoginUi => PendingSessionRestore || IsRestoringSession;

    public async Task RestoreLastSessionAsync(CancellationToken cancellationToken = default)
    {
        PlaylistProfile? storedProfile = Profiles.ActiveProfile;
        string? storedPassword = storedProfile is null ? null : Profiles.Password(storedProfile);
        if (storedProfile is null || string.IsNullOrEmpty(storedPassword))
        {
            // Nothing to restore: the flags are cleared, but no StateChanged is raised on this
            // path.
            PendingSessionRestore = false;
            IsRestoringSession = false;
            return;
        }

        IsRestoringSession = true;
        PendingSessionRestore = true;
        Raise();

        try
        {
            // First try uses the stored server details with persist false, so the saved profile is
            // not rewritten. LoginAsync reports failure through AuthError and IsAuthenticated
            // rather than by throwing.
            await LoginAsync(storedProfile, storedPassword, persist: false, cancellationToken).ConfigureAwait(false);
            if (IsAuthenticated)
                return;

            try
            {
                // The display name is passed to the resolver to get the current host, port, HTTPS
                // flag and stream format; Id, Username and CreatedAt are kept, so stores keyed by
                // the profile Id carry over, and persist true saves the new details.
                ResolvedServer resolved = await CodeResolverClient.ResolveAsync(storedProfile.DisplayName.Trim(), cancellationToken)
                    .ConfigureAwait(false);
                PlaylistProfile retryProfile = new PlaylistProfile
                {
                    Id = storedProfile.Id,
                    DisplayName = storedProfile.DisplayName,
                    Host = resolved.Host,
                    Port = resolved.Port,
                    UseHttps = resolved.UseHttps,
                    Username = storedProfile.Username,
                    StreamFormat = resolved.StreamFormat,
                    CreatedAt = storedProfile.CreatedAt,
                };
                await LoginAsync(retryProfile, storedPassword, persist: true, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors reaching here come from the resolver or cancellation. ??= keeps the first
                // login's message; for example, if that login failed and resolving then throws,
                // the user still sees the login error.
                AuthError ??= LoginErrorText.From(ex, Settings.Current.Language);
            }
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the UI is never left held on the
            // login screen.
            IsRestoringSession = false;
            PendingSessionRestore = false;
            Raise();
        }
    }

    public async Task LoginAsync(PlaylistProfile profile, string password, bool persist = true, CancellationToken cancellationToken = default)
    {
        IsAuthenticating = true;
        AuthError = null;
        Raise();
        try
        {
            XtreamClient client = new XtreamClient(profile, password);
            XtreamLoginResponse response = await client.LoginAsync(cancellationToken).ConfigureAwait(false);
            // Throws XtreamException for a blocked account before any session state is replaced.
            EnsureUsableSubscription(response.UserInfo);

            // The old DownloadManager is disposed only after the new one is assigned, and never if
            // it is the same instance.
            DownloadManager? previousDownloads = Downloads;
            Client = client;
            Password = password;
            UserInfo = response.UserInfo;
            CurrentProfile = profile;
            Favorites = new FavoritesStore(profile.Id);
            HiddenCategories = new HiddenCategoriesStore(profile.Id);
            Progress = new ProgressStore(profile.Id);
            Parental = new ParentalStore(profile.Id);
            Downloads = new DownloadManager(profile.Id);
            Library = new LibraryService(client, profile, Settings.Current.LiveStreamFormat);
            IsAuthenticated = true;
            if (persist)
                Profiles.AddOrUpdate(profile, password);
            if (previousDownloads != null && !ReferenceEquals(previousDownloads, Downloads))
                previousDownloads.Dispose();
        }
        catch (Exception ex)
        {
            // Only IsAuthenticated is reset; the previous Client, profile and stores stay
            // assigned.
            IsAuthenticated = false;
            AuthError = LoginErrorText.From(ex, Settings.Current.Language);
        }
        finally
        {
            IsAuthenticating = false;
            Raise();
        }
    }

    public void Logout()
    {
        Client = null;
        Password = null;
        UserInfo = null;
        CurrentProfile = null;
        Favorites = null;
        HiddenCategories = null;
        Progress = null;
        Parental = null;
        // Downloads is the only member here that is disposed; the other stores are just dropped.
        Downloads?.Dispose();
        Downloads = null;
        Library = null;
        IsAuthenticated = false;
        AuthError = null;
        // Clears the saved active session, so HasSavedSession is false on the next start.
        Profiles.ClearActiveSession();
        Raise();
    }

    /// <summary>Switch the active session to a different saved profile.</summary>
    public Task SwitchProfileAsync(PlaylistProfile profile, CancellationToken cancellationToken = default)
    {
        string? storedPassword = Profiles.Password(profile);
        // Without a stored password the switch fails at once with a localized error and a
        // completed task.
        if (string.IsNullOrEmpty(storedPassword))
        {
            AuthError = L10n.T(L10nKey.ErrorPasswordMissing, Settings.Current.Language);
            Raise();
            return Task.CompletedTask;
        }

        return LoginAsync(profile, storedPassword, persist: true, cancellationToken);
    }

    private void EnsureUsableSubscription(XtreamUserInfo info)
    {
        if (!IsSubscriptionBlocked(info))
            return;

        // A server-supplied message is preferred; the localized expiry text is used only when it
        // is null or whitespace.
        string message = string.IsNullOrWhiteSpace(info.Message)
            ? L10n.T(L10nKey.ErrorSubscriptionExpired, Settings.Current.Language)
            : info.Message!;
        throw new XtreamException(message);
    }

    private static bool IsSubscriptionBlocked(XtreamUserInfo info)
    {
        string status = info.Status ?? "";
        // Substring match ignoring case, so "EXPIRED" or "Account Disabled" both block; a null
        // status matches nothing.
        if (ContainsAny(status, "Expired", "Disabled", "Banned", "Inactive", "منته", "موقوف", "معطل"))
            return true;
        // A missing ExpirationDate never blocks; a present one is compared with local time.
        return info.ExpirationDate.HasValue && info.ExpirationDate.Value < DateTime.Now;
    }

    private static bool ContainsAny(string value, params string[] tokens)
    {
        return tokens.Any(token => value.Contains(token, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Because the awaits use ConfigureAwait(false), listeners may be called on a thread-pool
    /// thread.
    /// </summary>
    private void Raise() => StateChanged?.Invoke();
}
