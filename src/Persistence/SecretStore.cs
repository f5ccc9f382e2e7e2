/*
 * Stores short secrets as per-key .cred files under the root, encrypted with Windows data
 * protection for the current user and written through AtomicFile. Reads fall back to the .bak copy
 * and return null instead of throwing.
 */
using System.Security.Cryptography;
using System.Text;

namespace GalriTo.Core.Persistence;

public static class SecretStore
{
    public static void Save(string key, string value)
    {
        AppPaths.EnsureCreated();
        var path = Path.Combine(AppPaths.Root, $"{key}.cred");
        var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
        AtomicFile.WriteAllBytes(path, data);
    }

    public static string? Load(string key)
    {
        var path = Path.Combine(AppPaths.Root, $"{key}.cred");
        // .bak preserves the previous secret if a replace fails mid-write.
        return TryLoad(path) ?? TryLoad(AtomicFile.BackupPath(path));
    }

    /// <summary>
    /// Data that cannot be decrypted, such as a file protected under another Windows account, is
    /// treated the same as a missing file.
    /// </summary>
    private static string? TryLoad(string path)
    {
        if (!File.Exists(path))
            return null;
        try
        {
            var raw = File.ReadAllBytes(path);
            var plain = ProtectedData.Unprotect(raw, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Deletes both the file and its .bak; otherwise Load would still return the old secret from
    /// the backup.
    /// </summary>
    public static void Delete(string key)
    {
        var path = Path.Combine(AppPaths.Root, $"{key}.cred");
        if (File.Exists(path))
            File.Delete(path);
        var backup = AtomicFile.BackupPath(path);
        if (File.Exists(backup))
            File.Delete(backup);
    }
}
