// Starts the stand-in panel and code resolver (see StandInPanel.cs) on 127.0.0.1 at the port given
// as the first argument, until Ctrl+C.
using XtreamStandIn;

var port = args.Length > 0 && int.TryParse(args[0], out var given) ? given : 8080;
using var panel = new StandInPanel(port);
panel.Start();
Console.WriteLine($"Stand-in panel and code resolver on {panel.Address} (Ctrl+C stops it).");
Console.WriteLine("Every subscription reads as not paid; only a test's own call can activate one.");

var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stop.TrySetResult();
};
await stop.Task;
