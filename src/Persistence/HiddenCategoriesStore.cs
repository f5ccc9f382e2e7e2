/*
 * Keeps, per profile, which categories the user hid, grouped by the media kind's enum name, and
 * filters category lists against them. Each toggle rewrites the whole file.
 */
using GalriTo.Core.Models;

namespace GalriTo.Core.Persistence;

public sealed class HiddenCategoriesStore
{
    private readonly string _path;

    public Dictionary<string, HashSet<string>> Hidden { get; private set; }

    public HiddenCategoriesStore(Guid profileId)
    {
        _path = Path.Combine(AppPaths.Root, $"hidden.{profileId}.json");
        Hidden = JsonFile.Load(_path, new Dictionary<string, HashSet<string>>());
    }

    public IEnumerable<XtreamCategory> Visible(IEnumerable<XtreamCategory> categories, MediaKind kind)
    {
        // A kind with no entry yet gets an empty set, so every category of that kind stays
        // visible.
        Hidden.TryGetValue(kind.ToString(), out var set);
        set ??= new HashSet<string>();
        return categories.Where(c => !set.Contains(c.CategoryId));
    }

    public void Toggle(MediaKind kind, string categoryId)
    {
        var key = kind.ToString();
        // The set for a kind is created on that kind's first toggle.
        if (!Hidden.TryGetValue(key, out var set))
        {
            set = new HashSet<string>();
            Hidden[key] = set;
        }
        if (!set.Add(categoryId))
            set.Remove(categoryId);
        JsonFile.Save(_path, Hidden);
    }

    public bool IsHidden(MediaKind kind, string categoryId) =>
        Hidden.TryGetValue(kind.ToString(), out var set) && set.Contains(categoryId);
}
