using System.Runtime.CompilerServices;
using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Persistence;
using GalriTo.Core.Services;
using XtreamStandIn;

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

/// <summary>
/// A test against the stand-in panel, started in-process on a free port; the resolver points at it.
/// </summary>
public abstract class PanelTest : DataFolderTest, IDisposable
{
    protected const string Code = "ORBIT-2026";
    protected const string User = "demo";
    protected const string Pass = "demo-pass";

    protected StandInPanel Panel { get; } = StandInPanel.StartOnFreePort();

    protected PanelTest() => CodeResolverClient.BaseUrl = Panel.Address;

    public void Dispose() => Panel.Dispose();

    /// <summary>The account a user gets by typing the code: the server comes from the resolver.</summary>
    protected static async Task<PlaylistProfile> ResolveProfileAsync()
    {
        var server = await CodeResolverClient.ResolveAsync(Code);
        return new PlaylistProfile
        {
            Id = PlaylistProfile.StableId(Code, User), DisplayName = Code, Host = server.Host, Port = server.Port,
            UseHttps = server.UseHttps, Username = User, StreamFormat = server.StreamFormat, CreatedAt = DateTime.UtcNow,
        };
    }

    /// <summary>Activates the account by the test's own call, then signs in as the app does.</summary>
    protected async Task<AppSession> SignInAsync()
    {
        Panel.Activate(User, DateTime.Now.AddDays(30));
        var session = new AppSession();
        await session.LoginAsync(await ResolveProfileAsync(), Pass);
        Assert.True(session.IsAuthenticated, session.AuthError);
        return session;
    }

    /// <summary>Polls until the condition holds, failing after ten seconds.</summary>
    protected static async Task WaitAsync(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            Assert.True(waited < 10_000, "timed out");
            await Task.Delay(20);
        }
    }
}
