// The library's short example: resolves a subscription code, signs in, loads the catalogue, shows
// the newest movie, marks it a favourite, downloads it and logs out.
// Usage: dotnet run --project example -- RESOLVER_URL CODE USERNAME PASSWORD
using GalriTo.Core;
using GalriTo.Core.Models;
using GalriTo.Core.Networking;
using GalriTo.Core.Services;

// Exit code 2 marks wrong usage, 1 any failed step, and 0 only a download that ended Completed.
if (args.Length != 4)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- RESOLVER_URL CODE USERNAME PASSWORD");
    return 2;
}

var (resolverUrl, code, username, password) = (args[0], args[1], args[2], args[3]);
// ResolveAsync reads this static setting, so it has to be set before the call below, and it stays
// changed for the rest of the process.
CodeResolverClient.BaseUrl = resolverUrl;
var session = new AppSession();
PlaylistProfile profile;
try
{
    // The catch below also takes the exception ResolveAsync throws for an unknown code, and prints
    // LoginErrorText's text for it in the settings' language.
    var server = await CodeResolverClient.ResolveAsync(code);
    profile = new PlaylistProfile
    {
        Id = PlaylistProfile.StableId(code, username), DisplayName = code, Host = server.Host, Port = server.Port,
        UseHttps = server.UseHttps, Username = username, StreamFormat = server.StreamFormat, CreatedAt = DateTime.UtcNow,
    };
}
catch (Exception ex)
{
    Console.WriteLine(LoginErrorText.From(ex, session.Settings.Current.Language));
    return 1;
}

// A failed login is read back from IsAuthenticated and AuthError below, not caught here.
await session.LoginAsync(profile, password);
if (!session.IsAuthenticated)
{
    Console.WriteLine(session.AuthError);
    return 1;
}

var library = session.Library!;
await library.RefreshAllAsync();
if (library.LoadError is not null)
{
    Console.WriteLine(library.LoadError);
    return 1;
}

Console.WriteLine($"Live channels: {library.LiveChannels.Count}, movies: {library.VodChannels.Count}, series: {library.SeriesList.Count}");
Console.WriteLine("Newest movies: " + string.Join(", ", library.RecentMovies.Select(m => m.Name)));
var movie = library.RecentMovies[0];
// The reply or its Info may be null, and the ?. operators then let the line below print empty
// fields.
var info = (await library.VodInfoAsync(movie.StreamId))?.Info;
Console.WriteLine($"{movie.Name} ({info?.Genre}, {info?.Duration}): {info?.Plot}");
var url = library.StreamUrl(movie);
Console.WriteLine($"Stream: {url}");
session.Favorites!.Toggle(movie);

var item = session.Downloads!.Enqueue(movie, url);
// The loop waits for the item's Status to leave Queued and Running, checking every 100 ms.
while (item.Status is DownloadStatus.Queued or DownloadStatus.Running)
    await Task.Delay(100);
Console.WriteLine($"Download {item.Status}: {session.Downloads.LocalFileUri(movie.Id)}");
session.Logout();
return item.Status == DownloadStatus.Completed ? 0 : 1;
