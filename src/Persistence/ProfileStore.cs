/*
 * Keeps the list of playlist profiles and which one is active in one JSON file, while each
 * password is held separately through SecretStore under a key built from the profile id. Every
 * change saves the whole snapshot at once. Removing a profile also deletes its secret, its
 * per-profile store files and its cached catalogue.
 */
using GalriTo.Core.Models;

namespace GalriTo.Core.Persistence;

public sealed class ProfileStore
{
    private static readonly string PathName = Path.Combine(AppPaths.Root, "profiles.json");

    /// <summary>
    /// Gives the shape of profiles.json; the list and the active id are written in the same save.
    /// </summary>
    private sealed class ProfileSnapshot
    {
        public List<PlaylistProfile> Profiles { get; set; } = new();
        public Guid? ActiveProfileId { get; set; }
    }

    public List<PlaylistProfile> Profiles { get; private set; } = new();
    public Guid? ActiveProfileId { get; private set; }
    public PlaylistProfile? ActiveProfile =>
        ActiveProfileId is { } id ? Profiles.FirstOrDefault(p => p.Id == id) : null;

    public ProfileStore()
    {
        // If both the file and its backup are missing or unreadable, the store starts with an
        // empty list and no active profile.
        AppPaths.EnsureCreated();
        var snapshot = JsonFile.Load(PathName, new ProfileSnapshot());
        Profiles = snapshot.Profiles;
        ActiveProfileId = snapshot.ActiveProfileId;
    }

    public void AddOrUpdate(PlaylistProfile profile, string password)
    {
        // An existing id is replaced in place, keeping its position; the saved or updated profile
        // always becomes the active one.
        var index = Profiles.FindIndex(p => p.Id == profile.Id);
        if (index >= 0)
            Profiles[index] = profile;
        else
            Profiles.Add(profile);

        SecretStore.Save(PasswordKey(profile.Id), password);
        ActiveProfileId = profile.Id;
        Persist();
    }

    public PlaylistProfile? FindMatching(string code, string username)
    {
        // Matches first by the id derived from code and username, then by a case-insensitive match
        // of display name and username.
        var id = PlaylistProfile.StableId(code, username);
        return Profiles.FirstOrDefault(p => p.Id == id)
               ?? Profiles.FirstOrDefault(p =>
                   string.Equals(p.DisplayName, code, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(p.Username, username, StringComparison.OrdinalIgnoreCase));
    }

    public string? Password(PlaylistProfile profile) => SecretStore.Load(PasswordKey(profile.Id));

    public void Remove(PlaylistProfile profile)
    {
        Profiles.RemoveAll(p => p.Id == profile.Id);
        SecretStore.Delete(PasswordKey(profile.Id));
        // These names must match the per-profile file names used by the stores, or their files
        // outlive the profile; each file's backup goes with it.
        foreach (var name in new[] { "favorites", "progress", "hidden", "locked" })
        {
            var path = Path.Combine(AppPaths.Root, $"{name}.{profile.Id}.json");
            foreach (var file in new[] { path, AtomicFile.BackupPath(path) })
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
        }
        var catalog = Path.Combine(AppPaths.Catalogs, profile.Id.ToString());
        if (Directory.Exists(catalog))
            Directory.Delete(catalog, true);
        foreach (var catalogFile in new[] { catalog + ".json", AtomicFile.BackupPath(catalog + ".json") })
        {
            if (File.Exists(catalogFile))
                File.Delete(catalogFile);
        }
        // Removing the active profile makes the first remaining profile active, or none if the
        // list is now empty.
        if (ActiveProfileId == profile.Id)
            ActiveProfileId = Profiles.FirstOrDefault()?.Id;
        Persist();
    }

    public void ClearActiveSession()
    {
        ActiveProfileId = null;
        Persist();
    }

    private void Persist()
    {
        JsonFile.Save(PathName, new ProfileSnapshot
        {
            Profiles = Profiles,
            ActiveProfileId = ActiveProfileId
        });
    }

    /// <summary>
    /// SecretStore appends .cred, so the password file is password.{id}.cred under the root.
    /// </summary>
    private static string PasswordKey(Guid id) => $"password.{id}";
}
