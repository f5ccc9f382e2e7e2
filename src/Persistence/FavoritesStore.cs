/*
 * Keeps one profile's favourite channel ids in a set loaded from its own JSON file, and rewrites
 * that file on every toggle.
 */
using GalriTo.Core.Models;

namespace GalriTo.Core.Persistence;

public sealed class FavoritesStore
{
    private readonly string _path;

    public HashSet<string> Ids { get; private set; }

    public FavoritesStore(Guid profileId)
    {
        _path = Path.Combine(AppPaths.Root, $"favorites.{profileId}.json");
        Ids = JsonFile.Load(_path, new HashSet<string>());
    }

    public bool IsFavorite(Channel channel) => Ids.Contains(channel.Id);

    public void Toggle(Channel channel)
    {
        // Add returns false for an id that is already present, so the same call removes it
        // instead.
        if (!Ids.Add(channel.Id))
            Ids.Remove(channel.Id);
        JsonFile.Save(_path, Ids);
    }
}
