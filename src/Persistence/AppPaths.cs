/*
 * Derives every folder the app stores data in from one root under the current user's local
 * application data, and creates those folders on request. Stores and caches build their file paths
 * from these properties.
 */
using GalriTo.Core.Branding;

namespace GalriTo.Core.Persistence;

public static class AppPaths
{
    public static string Root { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BrandConfig.DataFolder);

    public static string Cache => Path.Combine(Root, "cache");
    public static string Images => Path.Combine(Cache, "images");
    public static string Catalogs => Path.Combine(Cache, "catalogs");
    public static string Downloads => Path.Combine(Root, "downloads");

    public static void EnsureCreated()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(Cache);
        Directory.CreateDirectory(Images);
        Directory.CreateDirectory(Catalogs);
        Directory.CreateDirectory(Downloads);
    }
}
