using GalriTo.Core.Models;
using GalriTo.Core.Persistence;

namespace GalriTo.Core.Tests;

public sealed class AccountDataTests : PanelTest
{
    /// <summary>
    /// Three items of different kinds with distinct ids, so the continue list and lock checks can
    /// tell them apart by Id.
    /// </summary>
    private static readonly Channel Movie = new() { Id = "movie-202", Kind = MediaKind.Movie, StreamId = 202 };
    private static readonly Channel Episode = new() { Id = "series-3011", Kind = MediaKind.Series, StreamId = 3011 };
    private static readonly Channel Live = new() { Id = "live-101", Kind = MediaKind.Live, StreamId = 101 };

    [Fact]
    public void Settings_are_saved_on_update_and_read_back_by_a_new_store()
    {
        var store = new SettingsStore();
        var changes = 0;
        store.Changed += () => changes++;
        // Each Update raises Changed once, so two updates give a count of 2, and the new store
        // made below must see both changes, so each update is written to disk.
        store.Update(s => s.Language = AppLanguage.English);
        store.Update(s => s.AutoPlayNextEpisode = false);

        Assert.Equal(2, changes);
        var reread = new SettingsStore().Current;
        Assert.Equal(AppLanguage.English, reread.Language);
        Assert.False(reread.AutoPlayNextEpisode);
    }

    [Fact]
    public void A_corrupt_saved_file_falls_back_to_its_previous_copy()
    {
        // Two saves leave a previous copy that holds the language change but not the
        // AutoHideControls change; once the main file is corrupted the reader must fall back to
        // that copy, so AutoHideControls reads as true again.
        var store = new SettingsStore();
        store.Update(s => s.Language = AppLanguage.English);
        store.Update(s => s.AutoHideControls = false);
        File.WriteAllText(Path.Combine(AppPaths.Root, "settings.json"), "{ not json");

        var reread = new SettingsStore().Current;
        Assert.Equal(AppLanguage.English, reread.Language);
        Assert.True(reread.AutoHideControls);
    }

    [Fact]
    public async Task Hidden_categories_are_kept_per_account_and_kind()
    {
        var session = await SignInAsync();
        var library = session.Library!;
        await library.LoadVodIfNeededAsync();
        // Hides category 10 for movies only; a new store for the same profile must list 11 and 12
        // as visible, leave series category 10 shown and report nothing hidden for an unknown
        // profile id.
        session.HiddenCategories!.Toggle(MediaKind.Movie, "10");

        var reread = new HiddenCategoriesStore(session.CurrentProfile!.Id);
        Assert.Equal(["11", "12"], reread.Visible(library.VodCategories, MediaKind.Movie).Select(c => c.CategoryId));
        Assert.False(reread.IsHidden(MediaKind.Series, "10"));
        Assert.False(new HiddenCategoriesStore(Guid.NewGuid()).IsHidden(MediaKind.Movie, "10"));
        // Toggling again unhides it, and the change is saved so a further new store sees category
        // 10 as visible.
        reread.Toggle(MediaKind.Movie, "10");
        Assert.False(new HiddenCategoriesStore(session.CurrentProfile.Id).IsHidden(MediaKind.Movie, "10"));
        session.Logout();
    }

    [Fact]
    public async Task Watch_progress_is_saved_and_the_continue_list_leaves_out_finished_items()
    {
        var session = await SignInAsync();
        var progress = session.Progress!;
        // Movie at 600 of 3600 and Episode at 100 of 1500 are partway, while Live at 3500 of 3600
        // is about 97% and so nearly finished, which keeps it out of the continue list.
        progress.Save(Movie, 600, 3600);
        progress.Save(Live, 3500, 3600);
        progress.Save(Episode, 100, 1500);

        var id = session.CurrentProfile!.Id;
        var reread = new ProgressStore(id);
        // The expected order puts Episode, saved last, before Movie.
        Assert.Equal([Episode.Id, Movie.Id], reread.ContinueWatching().Select(p => p.Channel.Id));
        Assert.Equal(600, reread.Get(Movie)!.PositionSeconds);
        reread.Remove(Episode);
        Assert.Null(new ProgressStore(id).Get(Episode));
        Assert.Null(new ProgressStore(Guid.NewGuid()).Get(Movie));
        session.Logout();
    }

    [Fact]
    public void Nearly_finished_starts_past_92_percent_and_needs_a_duration()
    {
        // 92% of 3600 is 3312, so 3312 seconds is not yet nearly finished and 3313 is: the bound
        // is strictly greater than 92%.
        Assert.False(new PlaybackProgress { PositionSeconds = 3312, DurationSeconds = 3600 }.IsNearlyFinished);
        Assert.True(new PlaybackProgress { PositionSeconds = 3313, DurationSeconds = 3600 }.IsNearlyFinished);
        // A position past the duration still gives a fraction of exactly 1.
        Assert.Equal(1, new PlaybackProgress { PositionSeconds = 4000, DurationSeconds = 3600 }.FractionComplete);
        // With a duration of 0 nothing counts as nearly finished, whatever the position.
        Assert.False(new PlaybackProgress { PositionSeconds = 4000, DurationSeconds = 0 }.IsNearlyFinished);
    }

    [Fact]
    public async Task Parental_lock_and_pin_are_kept_per_account()
    {
        var session = await SignInAsync();
        var parental = session.Parental!;
        // A new account starts with the default PIN, and ChangePin needs the current one, so the
        // wrong old PIN 1111 is refused and 0000 is accepted.
        Assert.True(parental.CheckPin(ParentalStore.DefaultPin));
        parental.Toggle(Live);
        Assert.False(parental.ChangePin("1111", "2468"));
        Assert.True(parental.ChangePin("0000", "2468"));

        // A fresh store for the same profile sees the lock on Live only and accepts the new PIN
        // but no longer the old one.
        var reread = new ParentalStore(session.CurrentProfile!.Id);
        Assert.True(reread.IsLocked(Live));
        Assert.False(reread.IsLocked(Movie));
        Assert.True(reread.CheckPin("2468"));
        Assert.False(reread.CheckPin("0000"));
        Assert.False(new ParentalStore(Guid.NewGuid()).IsLocked(Live));
        session.Logout();
    }
}
