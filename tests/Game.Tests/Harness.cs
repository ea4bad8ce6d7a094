// Builds the program as the host does: the host's scene builders, a fresh engine, and the game server's stand-in
// on a free loopback port (or no server at all); then runs frames like `wait` does.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    // One file per test process: test runs of other checkouts on the same machine must not share it.
    static readonly string Prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-playerprefs-" + Environment.ProcessId + ".json");
    // Likewise the persistent data folder (report-a-bug screenshots).
    static readonly string DataDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests-data-" + Environment.ProcessId);

    /// <summary>Starts the program from "Loading", against the given config URL, with an empty PlayerPrefs file.</summary>
    public static void Start(string configUrl, string storedPrefs = null)
    {
        System.IO.File.Delete(Prefs);
        if (storedPrefs != null)
        {
            System.IO.File.WriteAllText(Prefs, storedPrefs);
        }
        Restart(configUrl);
    }

    /// <summary>Starts the program again as a player reopens the app: the PlayerPrefs file (the stored token) is kept.</summary>
    public static void Restart(string configUrl)
    {
        DontDestroyOnLoadComponent.DestroyAllDDOL();
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("GAME_PLAYERPREFS", Prefs);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Environment.SetEnvironmentVariable("GAME_CONFIG_URL", configUrl);
        Scenes.Register();
        SceneManager.LoadScene("Loading");
        EngineLoop.Step();
    }

    /// <summary>The game server's stand-in of the running test, if it started one.</summary>
    public static GameServerStandIn.StandInServer Server;

    /// <summary>Starts the server's stand-in on a free loopback port, then the program against it.</summary>
    public static GameServerStandIn.StandInServer StartWithServer(int minVersion = 46)
    {
        Server?.Stop();
        Server = new GameServerStandIn.StandInServer(0, 1, minVersion);
        Server.Start();
        Start(Server.BaseUrl + "1/3/appConfig.json");
        return Server;
    }

    /// <summary>What the server's stand-in has answered so far (GET /control/requests): issue_token, init_session, action types, "(heartbeat)".</summary>
    public static System.Collections.Generic.List<string> Requests()
    {
        using (var http = new System.Net.Http.HttpClient())
        {
            string json = http.GetStringAsync(Server.BaseUrl + "control/requests").Result;
            return System.Text.Json.JsonDocument.Parse(json).RootElement.GetProperty("requests").EnumerateArray().Select(e => e.GetString()).ToList();
        }
    }

    /// <summary>A request as another client sends it (a POST to the server's path, e.g. "game/"); its reply.</summary>
    public static System.Text.Json.Nodes.JsonNode Post(string path, string json)
    {
        using (var http = new System.Net.Http.HttpClient())
        {
            return System.Text.Json.Nodes.JsonNode.Parse(http.PostAsync(Server.BaseUrl + path, new System.Net.Http.StringContent(json)).Result.Content.ReadAsStringAsync().Result);
        }
    }

    /// <summary>The server's stand-in drops the next count connections to /game/ (POST /control/fail).</summary>
    public static void FailNext(int count)
    {
        using (var http = new System.Net.Http.HttpClient())
        {
            http.PostAsync(Server.BaseUrl + "control/fail", new System.Net.Http.StringContent("{\"count\":" + count + "}")).Result.EnsureSuccessStatusCode();
        }
    }

    /// <summary>
    /// Starts the program signed in to an account of the server's data (PlayerPrefs hold its full token), against a
    /// new server stand-in, or the running one (keepServer) so that its state carries over from the last start.
    /// </summary>
    public static GameServerStandIn.StandInServer StartSignedIn(string fullToken, bool keepServer = false)
    {
        if (!keepServer || Server == null)
        {
            Server?.Stop();
            Server = new GameServerStandIn.StandInServer(0, 1);
            Server.Start();
        }
        Start(Server.BaseUrl + "1/3/appConfig.json", "{\"FULL_TOKEN\": \"" + fullToken + "\"}");
        return Server;
    }

    /// <summary>The next spin stops there (POST /control/spin).</summary>
    public static void NextStops(params int[] stops)
    {
        using (var http = new System.Net.Http.HttpClient())
        {
            http.PostAsync(Server.BaseUrl + "control/spin", new System.Net.Http.StringContent("{\"stops\":[" + string.Join(",", stops) + "]}")).Result.EnsureSuccessStatusCode();
        }
    }

    /// <summary>A typed `call` (what a button's listener does), which must print nothing.</summary>
    public static void Call(string command)
    {
        Assert.Equal("", Commands.Execute("call " + command));
    }

    public static void Call(string path, string member, params string[] args)
    {
        Call(path + " " + member + (args.Length > 0 ? " " + string.Join(" ", args) : ""));
    }

    /// <summary>Runs frames, as the host's `wait` does.</summary>
    public static void Wait(float seconds)
    {
        EngineLoop.Run(seconds);
    }

    /// <summary>A config URL where nothing listens: the client's start stops at the config download.</summary>
    public const string NoServer = "http://127.0.0.1:9/appConfig.json";
}
