// Stand-in game server for the client: builds the small world, writes the client's data files into
// the folder given, then serves the client on 127.0.0.1 at the port given (7000 by default).
using Mono.Unix;
using Mono.Unix.Native;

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

        int port = args.Length > 1 ? int.Parse(args[1]) : 7000;
        GameWorld world = GameWorld.Create(Path.GetFullPath(args[0]), port);
        // Ctrl+C or a terminate signal stops the world, which tells each client the server is shutting down.
        UnixSignal[] signals = [new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM)];
        new Thread(() => { UnixSignal.WaitAny(signals); world.Stop(); }) { IsBackground = true }.Start();
        world.Start();
        return 0;
    }
}
