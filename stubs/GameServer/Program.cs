// Stand-in for the game server: a console program that serves the client on 127.0.0.1 from its own in-memory state.
// Usage: GameServer [port] [seed] [--seed N] [--min-version N] [--age-gate] [--tutorial] [--tutorial-from STEP]
//   port         listening port on 127.0.0.1 (default 8765; 0 picks a free one)
//   seed         seed of the server's Random (stops, codes, keys; default 1)
//   --min-version N   min_version in appConfig.json (default 46, the client's build; 47+ shows the forced-update gate)
//   --age-gate        client_vars has "age_gate": a new guest enters a birth year with the name
//   --tutorial        new users start the first-time tutorial (data/ftue.json)
//   --tutorial-from STEP   new users start the tutorial at that step (e.g. step_11)
namespace GameServerStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = 8765;
        int seed = 1;
        int minVersion = 46;
        bool ageGate = false;
        string tutorial = null;
        int positional = 0;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i];
            if (a == "--seed" && i + 1 < args.Length)
            {
                seed = int.Parse(args[++i]);
            }
            else if (a == "--min-version" && i + 1 < args.Length)
            {
                minVersion = int.Parse(args[++i]);
            }
            else if (a == "--age-gate")
            {
                ageGate = true;
            }
            else if (a == "--tutorial")
            {
                tutorial = "step_0";
            }
            else if (a == "--tutorial-from" && i + 1 < args.Length)
            {
                tutorial = args[++i];
            }
            else if (positional == 0)
            {
                port = int.Parse(a);
                positional++;
            }
            else if (positional == 1)
            {
                seed = int.Parse(a);
                positional++;
            }
            else
            {
                Console.Error.WriteLine("usage: GameServer [port] [seed] [--seed N] [--min-version N] [--age-gate] [--tutorial] [--tutorial-from STEP]");
                return 2;
            }
        }

        var server = new StandInServer(port, seed, minVersion);
        server.ClientVars = ageGate ? "{\"age_gate\":true}" : "{}";
        server.Tutorial = tutorial;
        server.Start();
        Console.WriteLine($"GameServer stand-in listening on {server.BaseUrl} (seed {seed}, min_version {minVersion}, data {server.DataDir})");

        var quit = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
        quit.Wait();
        server.Stop();
        return 0;
    }
}
