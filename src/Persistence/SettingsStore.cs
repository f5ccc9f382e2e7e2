/*
 * Holds the app settings loaded from settings.json, using defaults when the file is unreadable,
 * and saves them whenever they are changed through Update.
 */
using GalriTo.Core.Models;

namespace GalriTo.Core.Persistence;

public sealed class AppSettings
{
    public AppLanguage Language { get; set; }
    public LiveStreamFormat LiveStreamFormat { get; set; }
    public bool AutoPlayNextEpisode { get; set; } = true;
    public bool AutoHideControls { get; set; } = true;
}

public sealed class SettingsStore
{
    private static readonly string PathName = Path.Combine(AppPaths.Root, "settings.json");

    public AppSettings Current { get; private set; }

    public event Action? Changed;

    public SettingsStore()
    {
        AppPaths.EnsureCreated();
        Current = JsonFile.Load(PathName, new AppSettings());
    }

    /// <summary>
    /// Current is changed in place, then saved, then Changed fires; if saving throws, the change
    /// stays in memory and no event is raised.
    /// </summary>
    public void Update(Action<AppSettings> mutate)
    {
        mutate(Current);
        JsonFile.Save(PathName, Current);
        Changed?.Invoke();
    }
}
