/*
 * Declares the identifiers used to look up localized interface strings, grouped by the screen or
 * feature each belongs to. Members carry no explicit values, so each one's underlying int is its
 * zero-based position in declaration order: TabHome is 0, TabLive is 1, and so on.
 */
namespace GalriTo.Core;

/// <summary>
/// Keys for the app's localized UI text.
/// </summary>
public enum L10nKey
{
    /// <summary>
    /// Adding a member anywhere but the end renumbers every member after it, so any code that
    /// stores these keys as integers or indexes a table by them must change in step.
    /// </summary>
    TabHome, TabLive, TabMovies, TabSeries, TabContinue, TabDownloads, TabAccount, TabSettings,
    HomeLastMovies, HomeLastSeries, HomeGreeting,
    HomeHeroLiveSubtitle, HomeHeroMoviesSubtitle, HomeHeroSeriesSubtitle,
    SettingsTitle, SettingsLanguage, SettingsLanguageArabic, SettingsLanguageEnglish,
    SettingsParental, SettingsMultiScreen, SettingsPlayer,
    PlayerVlc, PlayerFooter,
    SettingsStreamFormat, StreamFormatTs, StreamFormatHls, StreamFormatFooter,
    SettingsRefresh, SettingsRefreshing, SettingsRefreshDone,
    SettingsTileAutoPlay, SettingsTileHideControls, SettingsTileClearData,
    SettingsStateOn, SettingsStateOff,
    // Cache section
    SettingsClearCache, SettingsCacheCleared, SettingsCacheFooter,
    /// <summary>
    /// SettingsCancel is a separate member from AccountCancel, so each screen's cancel text is
    /// looked up under its own key.
    /// </summary>
    SettingsClearDataConfirm, SettingsCancel,
    // Settings — hidden categories
    SettingsHiddenCategories,
    // Login
    LoginWelcome, LoginUsername, LoginPassword, LoginStart, LoginCreateAccount, LoginCodePlaceholder,
    LoginResolving, LoginAuthenticating, LoginRestoringSession,
    // Bootstrap
    BootstrapPreparing, BootstrapLoadingMovies, BootstrapLoadingSeries, BootstrapLoadingLive,
    BootstrapReady, BootstrapFailed,
    // Account
    AccountTitle, AccountLogout, AccountLogoutConfirm, AccountCancel,
    AccountSwitch, AccountUsername, AccountPassword, AccountStatus,
    AccountConnections, AccountExpiration, AccountTrial, AccountCreation,
    AccountYes, AccountNo, AccountActive, AccountExpired,
    AccountLoginNew, AccountCurrentBadge, AccountSavedAccounts, AccountDelete, AccountDeleteConfirm,
    // Common controls
    CommonBack, Favorites, Search, All, Refresh,
    // Section titles
    MoviesTitle, SeriesTitle, LiveTitle, ContinueTitle,
    // Detail
    Seasons, Episodes, Play, Favorite, Download,
    ResumeMovieTitle, ResumeEpisodeTitle, ResumeStartOver, ResumeContinue,
    // Empty / loading
    Loading, Retry, LoadingChannels, LoadingMovies, LoadingSeries,
    EmptyChannels, EmptyMovies, EmptySeries, EmptyItems,
    /// <summary>
    /// LiveBadge, AudioTrack and the subtitle keys sit under the empty/loading heading without a
    /// heading of their own, so the group comments are only a loose guide.
    /// </summary>
    LiveBadge, AudioTrack, Subtitle, SubtitleOff,
    Unavailable, StreamUrlError, PreviewDoubleClickHint, PreviewSelectItem,
    // Player
    AddToFavorites, RemoveFromFavorites,
    LockChannel, UnlockChannel, NextChannel, PreviousChannel, PlayerZoom,
    // Continue tab
    ContinueEmptyTitle, ContinueEmptyBody, ContinueRemove,
    // Kind labels
    KindMovie, KindSeries, KindLive,
    // Search
    SearchPlaceholder, SearchNoResults,
    // Errors
    ErrorFillAllFields, ErrorPasswordMissing, ErrorPlaybackFailed, ErrorNetwork,
    ErrorLoginFailed, ErrorSubscriptionExpired,
    // Parental PIN dialog
    ParentalTitle, ParentalEnterPin, ParentalConfirm, ParentalWrongPin,
    ParentalNewPin, ParentalConfirmPin, ParentalSave, ParentalDefaultHint,
    // Multi-screen
    MultiScreenTitle, MultiScreenTwo, MultiScreenFour, MultiScreenStopAll, MultiScreenPickChannel,
    // Hidden categories window
    HiddenCategoriesHidden, HiddenCategoriesVisible,
    // Downloads
    DownloadsTitle, DownloadResume, DownloadPause, DownloadCancel, DownloadDelete,
    DownloadQueued, DownloadRunning, DownloadPaused, DownloadCompleted, DownloadFailed,
    /// <summary>
    /// The trailing comma after DownloadEmpty is legal C# and lets new keys be appended here, which
    /// keeps every existing value unchanged.
    /// </summary>
    DownloadEmpty,
}
