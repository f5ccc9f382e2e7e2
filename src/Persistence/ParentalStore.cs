using GalriTo.Core.Models;

namespace GalriTo.Core.Persistence;

/// <summary>
/// The parental lock of one profile: the locked channel ids and the PIN, kept in one file.
/// </summary>
public sealed class ParentalStore
{
    /// <summary>
    /// The PIN until the user changes it, as the ParentalDefaultHint text tells.
    /// </summary>
    public const string DefaultPin = "0000";

    private readonly string _path;
    private readonly ParentalData _data;

    public ParentalStore(Guid profileId)
    {
        _path = Path.Combine(AppPaths.Root, $"locked.{profileId}.json");
        _data = JsonFile.Load(_path, new ParentalData());
    }

    public bool IsLocked(Channel channel) => _data.LockedIds.Contains(channel.Id);

    /// <summary>
    /// Locks an unlocked channel and unlocks a locked one, then saves.
    /// </summary>
    public void Toggle(Channel channel)
    {
        if (!_data.LockedIds.Add(channel.Id))
            _data.LockedIds.Remove(channel.Id);
        JsonFile.Save(_path, _data);
    }

    public bool CheckPin(string pin) => pin == _data.Pin;

    /// <summary>
    /// Sets a new PIN only when the current one is given right; returns whether it changed.
    /// </summary>
    public bool ChangePin(string currentPin, string newPin)
    {
        if (!CheckPin(currentPin))
            return false;
        _data.Pin = newPin;
        JsonFile.Save(_path, _data);
        return true;
    }

    private sealed class ParentalData
    {
        public HashSet<string> LockedIds { get; set; } = new();
        public string Pin { get; set; } = DefaultPin;
    }
}
