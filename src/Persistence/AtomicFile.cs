/*
 * Writes a file's bytes so that readers see either the old or the new whole content. The data goes
 * to a sibling .tmp file and is flushed to disk, then swapped in, with the previous content kept
 * as .bak for the loaders to fall back on.
 */
using System.Collections.Concurrent;

namespace GalriTo.Core.Persistence;

public static class AtomicFile
{
    /// <summary>
    /// Holds one lock object per full path, compared case-insensitively, so that writers in this
    /// process to the same file never use its .tmp name at the same time.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> Locks = new(StringComparer.OrdinalIgnoreCase);

    public static string BackupPath(string path) => path + ".bak";

    /// <summary>
    /// Writes bytes using a temp file + flush + atomic replace (or move for first write).
    /// </summary>
    public static void WriteAllBytes(string path, byte[] bytes)
    {
        var full = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        var gate = Locks.GetOrAdd(full, _ => new object());
        lock (gate)
        {
            var temp = full + ".tmp";
            // Makes up to three attempts, waiting 50 ms and then 100 ms between them; the third
            // failure is not caught and reaches the caller.
            for (var attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush(true);
                    }
                    if (File.Exists(full))
                    {
                        var backup = BackupPath(full);
                        File.Replace(temp, full, backup, true);
                    }
                    else
                    {
                        File.Move(temp, full);
                    }
                    return;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(50 * attempt);
                }
                catch (UnauthorizedAccessException) when (attempt < 3)
                {
                    Thread.Sleep(50 * attempt);
                }
            }
        }
    }
}
