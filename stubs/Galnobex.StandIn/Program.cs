// Runs the stand-in server by hand: dotnet run --project stubs/Galnobex.StandIn -- [port]
using Galnobex.StandIn;

await using var server = await StandInServer.StartAsync(args.Length > 0 ? int.Parse(args[0]) : 5080);
Console.WriteLine($"Galnobex stand-in server listening on {server.BaseUrl} - press Ctrl+C to stop");
// A pairing to post to the desktop program's localhost /pairing (with GALNOBEX_PUSHER_HOST=ws://<this address>).
Console.WriteLine(server.IssuePairing("Staff One", "Ward 1"));
// A colleague at the same location: alerts posted to its panicButtonActivateAlertURL reach the first.
Console.WriteLine(server.IssuePairing("Staff Two", "Ward 1"));
await server.WaitForShutdownAsync();
