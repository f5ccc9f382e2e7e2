using System.Runtime.CompilerServices;
using GalriTo.Core.Persistence;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalriTo.Core.Tests;

/// <summary>
/// Points every saved file at a temporary folder before anything reads AppPaths: the data folder
/// through XDG_DATA_HOME, and the DPAPI stand-in's key through HOME.
/// </summary>
internal static class TestData
{
    [ModuleInitializer]
    internal static void UseTemporaryFolders()
    {
        var home = Path.Combine(Path.GetTempPath(), "orbit-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("HOME", home);
        // GetFolderPath gives "" for a folder that does not exist, so it is made first.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, "data")).FullName);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(home, true);
    }
}

/// <summary>
/// Each test starts with an empty data folder, as xunit makes a new instance for every test.
/// </summary>
public abstract class DataFolderTest
{
    protected DataFolderTest()
    {
        if (Directory.Exists(AppPaths.Root))
            Directory.Delete(AppPaths.Root, true);
    }
}
