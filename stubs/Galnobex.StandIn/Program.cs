// Runs the stand-in server by hand: dotnet run --project stubs/Galnobex.StandIn -- [port]
using Galnobex.StandIn;

await using var server = await StandInServer.StartAsync(args.Length > 0 ? int.Parse(args[0]) : 5080);
Console.WriteLine($"Galnobex stand-in server listening on {server.BaseUrl} - press Ctrl+C to stop");
await Task.Delay(Timeout.Infinite);
