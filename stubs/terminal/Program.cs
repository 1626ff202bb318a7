// Stand-in for the LED display terminal (a device, not rebuilt): command line start.
//   dotnet run --project stubs/terminal -- --port 16674 [--ws-port N] [--udp-port N] [--traffic-port N] [--sn X] [--password X]
//     [--alias X] [--version V] [--ota-version V] [--capability Name=true|false]... [--no-login]
using System.Text.Json.Nodes;

namespace TerminalStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = TerminalServer.DefaultHttpsPort;
        int? wsPort = null;
        int udpPort = TerminalServer.DefaultDiscoveryPort;
        int trafficPort = TerminalServer.DefaultTrafficPort;
        var server = new TerminalServer();
        for (int i = 0; i < args.Length; i++)
        {
            string next = i + 1 < args.Length ? args[i + 1] : "";
            switch (args[i])
            {
                case "--port": port = int.Parse(next); i++; break;
                case "--ws-port": wsPort = int.Parse(next); i++; break;
                case "--udp-port": udpPort = int.Parse(next); i++; break;
                case "--traffic-port": trafficPort = int.Parse(next); i++; break;
                case "--version": server.State.SystemVersion = next; i++; break;
                case "--capability" when next.Split('=') is [var name, var on] && bool.TryParse(on, out var value):
                    server.State.SetCapability(name, value);
                    i++;
                    break;
                case "--sn": server.State.Sn = next; i++; break;
                case "--password": server.State.Password = next; i++; break;
                case "--alias": server.State.AliasName = next; i++; break;
                case "--ota-version":
                    server.State.OtaPackage = new JsonObject
                    {
                        ["version"] = next, ["url"] = $"https://127.0.0.1/ota/{next}.zip", ["pkgType"] = "zip",
                        ["size"] = 0, ["description"] = "stand-in package",
                    };
                    i++;
                    break;
                case "--no-login": server.RequireLogin = false; break;
                default:
                    Console.Error.WriteLine("usage: --port N [--ws-port N] [--udp-port N] [--traffic-port N] [--sn X] [--password X] [--alias X] " +
                                            "[--version V] [--ota-version V] [--capability Name=true|false]... [--no-login]");
                    return 2;
            }
        }

        server.Start(port, wsPort ?? (port == 0 ? 0 : port + 1), udpPort,
            TerminalServer.DefaultApiServicePort, TerminalServer.DefaultTcpPort, TerminalServer.DefaultSyssetTcpPort, trafficPort);
        Console.WriteLine($"LED terminal stand-in {server.State.Sn} on 127.0.0.1: gateway https/http {server.HttpsPort}, " +
                          $"websocket {server.WebSocketPort}, udp search {server.DiscoveryPort}, tcp {server.TcpPort}/{server.SyssetTcpPort}, " +
                          $"traffic udp {(server.TrafficPort > 0 ? server.TrafficPort : "taken")}; " +
                          $"login {server.State.UserName}/{server.State.Password}. Ctrl+C stops.");
        using var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
        done.Wait();
        server.Stop();
        return 0;
    }
}
