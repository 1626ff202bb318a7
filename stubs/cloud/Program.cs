// Stands in for the cloud services (sign-in, node lists, upgrade check, tracking upload); the real
// servers are not rebuilt. Start: dotnet run --project stubs/cloud -- --port N [--data file.json]
// and point the program at it with BRIRERIA_CLOUD_BASE=http://127.0.0.1:N.
using CloudStandIn;

var port = 5080;
string? dataPath = null;
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--port") { port = int.Parse(args[++i]); }
    else if (args[i] == "--data") { dataPath = args[++i]; }
}

using var server = new CloudServer(dataPath);
server.Start(port);
Console.WriteLine($"Cloud stand-in listening on {server.BaseUrl}");
Console.WriteLine($"Point the program at it: BRIRERIA_CLOUD_BASE={server.BaseUrl}");
Console.WriteLine("Ctrl+C stops it.");

var stopped = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
stopped.Wait();
