/*
 * Checks ProfileStore. A saved account is found again by code and user name. Its password is kept
 * in a separate credential file that does not hold it as plain text. Remove deletes the password
 * and every file named with the profile id, including the per-account stores and their backups.
 */
using GalriTo.Core.Models;
using GalriTo.Core.Persistence;

namespace GalriTo.Core.Tests;

public sealed class ProfileStoreTests : DataFolderTest
{
    [Fact]
    public void Saved_account_keeps_its_password_apart_and_Remove_deletes_it_with_its_files()
    {
        var store = new ProfileStore();
        var profile = new PlaylistProfile
        {
            Id = PlaylistProfile.StableId("ORBIT-1", "ana"), DisplayName = "ORBIT-1", Username = "ana",
        };
        store.AddOrUpdate(profile, "s3cret");
        var movie = new Channel { Id = "movie-1" };
        // Each store saves twice, so each file has a backup beside it.
        for (var save = 0; save < 2; save++)
        {
            new FavoritesStore(profile.Id).Toggle(movie);
            new ProgressStore(profile.Id).Save(movie, 10 + save, 100);
            new HiddenCategoriesStore(profile.Id).Toggle(MediaKind.Movie, "10");
            new ParentalStore(profile.Id).Toggle(movie);
        }
        // Backups exist before Remove, so the empty file list after it shows they were deleted
        // too.
        Assert.NotEmpty(Directory.GetFiles(AppPaths.Root, $"*{profile.Id}*.bak"));

        var reloaded = new ProfileStore();
        Assert.Equal(profile.Id, reloaded.FindMatching("ORBIT-1", "ana")?.Id);
        Assert.Equal("s3cret", reloaded.Password(profile));
        // The credential file must not contain the password as plain text.
        Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(AppPaths.Root, $"password.{profile.Id}.cred")));

        reloaded.Remove(profile);
        Assert.Null(reloaded.Password(profile));
        // No file carrying the profile id is left, and a new store no longer finds the account.
        Assert.Empty(Directory.GetFiles(AppPaths.Root, $"*{profile.Id}*"));
        Assert.Null(new ProfileStore().FindMatching("ORBIT-1", "ana"));
    }
}
