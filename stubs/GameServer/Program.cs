// Stand-in game server for the client: builds the small world, writes the client's data files into
// the folder given, then serves the client on 127.0.0.1 at the port given (7000 by default).
using Shared.Services;

namespace GameServer;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("Usage: GameServer <client folder> [port]");
            return 1;
        }

        string folder = Path.GetFullPath(args[0]);
        int port = args.Length > 1 ? int.Parse(args[1]) : 7000;

        TimeService time = new();
        var (context, maps) = WorldBuilder.Build(folder, time);
        Console.WriteLine($"Wrote {Path.Combine(folder, "Data")} and {maps.Count} maps in {Path.Combine(folder, "Maps")}");

        ServerSettings settings = new() { Port = port, DatabasePath = Path.Combine(folder, "Data") };
        new GameWorld(settings, time, context, maps).Run();
        return 0;
    }
}
