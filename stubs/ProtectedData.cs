// Stand-in for Windows DPAPI (System.Security.Cryptography.ProtectedData), compiled on systems other
// than Windows, where the real package only throws PlatformNotSupportedException. It encrypts for
// real with AES-GCM under a random key made once per user and kept in that user's own profile folder,
// readable by that user only. Data it did not protect fails with CryptographicException.
namespace System.Security.Cryptography;

// Only compiled where Windows is not the target, so the Unix file modes below always apply.
#pragma warning disable CA1416

public enum DataProtectionScope
{
    CurrentUser,
}

public static class ProtectedData
{
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private static readonly object Gate = new();

    /// <summary>
    /// Output is nonce, tag, then the ciphertext; the optional entropy must be given again to
    /// unprotect.
    /// </summary>
    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        var result = new byte[NonceSize + TagSize + userData.Length];
        var nonce = result.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(UserKey(), TagSize);
        aes.Encrypt(nonce, userData, result.AsSpan(NonceSize + TagSize), result.AsSpan(NonceSize, TagSize), optionalEntropy);
        return result;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        if (encryptedData.Length < NonceSize + TagSize)
            throw new CryptographicException("The data was not protected by this user.");
        var plain = new byte[encryptedData.Length - NonceSize - TagSize];
        using var aes = new AesGcm(UserKey(), TagSize);
        // A wrong key or altered bytes throw AuthenticationTagMismatchException, a CryptographicException.
        aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
            encryptedData.AsSpan(NonceSize, TagSize), plain, optionalEntropy);
        return plain;
    }

    private static byte[] UserKey()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".protecteddata");
        var path = Path.Combine(folder, "key");
        lock (Gate)
        {
            if (File.Exists(path))
                return File.ReadAllBytes(path);
            Directory.CreateDirectory(folder, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var key = RandomNumberGenerator.GetBytes(32);
            using (var stream = new FileStream(path, new FileStreamOptions
                   {
                       Mode = FileMode.CreateNew,
                       Access = FileAccess.Write,
                       UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
                   }))
            {
                stream.Write(key);
            }

            return key;
        }
    }
}
