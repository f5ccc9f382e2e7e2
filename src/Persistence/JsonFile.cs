/*
 * Loads and saves objects as JSON with shared serializer options. Writes go through AtomicFile,
 * and reads try the main file first, then its .bak, then the caller's fallback.
 */
using System.Text.Json;
using GalriTo.Core.Json;

namespace GalriTo.Core.Persistence;

public static class JsonFile
{
    public static T Load<T>(string path, T fallback)
    {
        if (TryLoad(path, out T value))
            return value;
        if (TryLoad(AtomicFile.BackupPath(path), out value))
            return value;
        return fallback;
    }

    /// <summary>
    /// A missing file, a read error, bad JSON and a document that is just null all count as failure
    /// instead of throwing.
    /// </summary>
    private static bool TryLoad<T>(string path, out T? value)
    {
        value = default;
        try
        {
            if (!File.Exists(path))
                return false;
            var json = File.ReadAllText(path);
            value = JsonSerializer.Deserialize<T>(json, JsonDefaults.Options);
            return value is not null;
        }
        catch
        {
            return false;
        }
    }

    public static void Save<T>(string path, T value)
    {
        var bytes = JsonSerializer.SerializeToUtf8Bytes(value, JsonDefaults.Options);
        AtomicFile.WriteAllBytes(path, bytes);
    }
}
