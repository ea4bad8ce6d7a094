// Stand-in for the game server's HTTP front: routes the client's requests (app config, game files, auth, game
// actions, profile photos) and a small test hook, one request at a time, printing one line per request.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class StandInServer : IDisposable
{
    /// <summary>
    /// Start picks a free loopback port when Port is 0, hands the base URL to GameState, and runs
    /// an HttpListener on a background thread whose Loop answers one request at a time and turns
    /// any exception into a 500. Handle tries HandleAccount first, then routes by method. GETs
    /// serve the app config, data files, stored photos, the request log and plain pages. PUTs store
    /// photos or go to Put. POSTs carry JSON whose type selects the test hooks, token issuing,
    /// session start or a batch of actions. Game POSTs are dropped while failNext is positive, and
    /// rejected when the connection key differs from that of the token user's latest session.
    /// </summary>
    public int Port { get; private set; }
    public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
    public string DataDir { get; }
    public int MinVersion { get; }
    /// <summary>The server's state, for tests that arrange it (e.g. end a tournament).</summary>
    public GameState State { get { return state; } }

    private readonly GameState state;
    private readonly Actions actions;
    private HttpListener listener;
    private Thread loop;

    // Test hook: the next FailNext POSTs to /game/ drop their connection (the client sees a failed request).
    private int failNext;
    // Test hook: every request type answered so far (issue_token, init_session, each action's type).
    private readonly List<string> requestLog = new List<string>();

    /// <summary>port 0 picks a free port. dataDir defaults to the data/ folder beside the program.</summary>
    public StandInServer(int port = 8765, int seed = 1, int minVersion = 46, string dataDir = null)
    {
        Port = port;
        MinVersion = minVersion;
        DataDir = dataDir ?? FindDataDir();
        state = new GameState(DataDir, seed);
        actions = new Actions(state);
    }

    public void Start()
    {
        if (Port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        state.Attach(BaseUrl, DataDir);
        listener = new HttpListener();
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        loop = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
        loop.Start();
    }

    public void Stop()
    {
        if (listener != null)
        {
            listener.Close();
            listener = null;
        }
    }

    public void Dispose()
    {
        Stop();
    }

    private static string FindDataDir()
    {
        string beside = Path.Combine(AppContext.BaseDirectory, "data");
        if (Directory.Exists(beside))
        {
            return beside;
        }
        return Path.Combine(Directory.GetCurrentDirectory(), "data");
    }

    // Requests are answered one at a time, in arrival order, so the seeded Random gives the same draws for the same traffic.
    private void Loop()
    {
        HttpListener l = listener;
        while (l.IsListening)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = l.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                Handle(ctx);
            }
            catch (Exception e)
            {
                Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} -> 500 {e.GetType().Name}: {e.Message}");
                try
                {
                    Reply(ctx, 500, "{\"error\":{\"message\":\"" + e.GetType().Name + "\"}}");
                }
                catch (Exception)
                {
                }
            }
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        string method = ctx.Request.HttpMethod;
        string path = ctx.Request.Url.AbsolutePath;
        string lower = path.ToLowerInvariant();
        if (HandleAccount(ctx, method, path, lower))
        {
            return;
        }

        if (method == "GET")
        {
            if (lower.EndsWith("/appconfig.json"))
            {
                Reply(ctx, 200, AppConfig().ToJsonString());
                Log(method, path, 200, "");
            }
            else if (lower.StartsWith("/files/"))
            {
                ServeFile(ctx, method, path, Path.Combine(DataDir, "files", Path.GetFileName(path)));
            }
            else if (lower.StartsWith("/marquee/"))
            {
                ServeFile(ctx, method, path, Path.Combine(DataDir, "marquee", Path.GetFileName(path)));
            }
            else if (lower.StartsWith("/machines/"))
            {
                string[] parts = lower.Substring("/machines/".Length).Split('/', StringSplitOptions.RemoveEmptyEntries);
                string file = parts.Length == 2 ? Path.Combine(DataDir, "machines", Path.GetFileName(parts[0]), Path.GetFileName(parts[1])) : "";
                ServeFile(ctx, method, path, file);
            }
            else if (lower.StartsWith("/photos/") && state.Photo(Path.GetFileName(path)) != null)
            {
                Reply(ctx, 200, state.Photo(Path.GetFileName(path)), "image/jpeg");
                Log(method, path, 200, "");
            }
            else if (lower == "/control/requests")
            {
                var list = new JsonArray();
                lock (requestLog)
                {
                    foreach (string r in requestLog)
                    {
                        list.Add(r);
                    }
                }
                Reply(ctx, 200, new JsonObject { ["requests"] = list }.ToJsonString());
                Log(method, path, 200, "");
            }
            else if (IsPage(lower))
            {
                Reply(ctx, 200, "Stand-in page: " + path + "\n", "text/plain");
                Log(method, path, 200, "");
            }
            else
            {
                Reply(ctx, 404, "{\"error\":{\"message\":\"not found\"}}");
                Log(method, path, 404, "");
            }
            return;
        }

        if (method == "PUT" && lower.StartsWith("/photos/"))
        {
            // A profile photo, to a URL that get_user_profile_photo_upload_url handed out.
            var bytes = new MemoryStream();
            ctx.Request.InputStream.CopyTo(bytes);
            bool stored = state.StorePhoto(Path.GetFileName(path), bytes.ToArray());
            Reply(ctx, stored ? 200 : 404, "");
            Log(method, path, stored ? 200 : 404, bytes.Length + " bytes");
            return;
        }

        if (method == "PUT")
        {
            Put(ctx, path);
            return;
        }

        if (method != "POST")
        {
            Reply(ctx, 405, "");
            Log(method, path, 405, "");
            return;
        }

        string body;
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }

        if (lower == "/control/fail")
        {
            JsonNode req = ParseOrNull(body);
            failNext = (int)GameState.ReadLong(req?["count"]);
            Reply(ctx, 200, new JsonObject { ["fail_next"] = failNext }.ToJsonString());
            Log(method, path, 200, "count " + failNext);
            return;
        }

        JsonNode root = ParseOrNull(body);
        string type = (string)root?["type"] ?? "";

        // Test hook: the stops of the next spin (GameState.Machine.cs).
        if (lower == "/control/spin")
        {
            Reply(ctx, 200, state.ControlSpin(root).ToJsonString());
            Log(method, path, 200, "");
            return;
        }

        // Test hook: a pending watch-to-earn grant for a player, as the ad network's report of a watched ad gives one;
        // the player's next reply carries it (game_user_changes' w2e).
        if (lower == "/control/w2e_grant")
        {
            User u = state.UserById(GameState.ReadLong(root?["user_id"]));
            W2EGrant g = u != null ? state.AddW2EGrant(u, GameState.ReadLong(root?["credits"])) : null;
            Reply(ctx, g != null ? 200 : 404, new JsonObject { ["key"] = g?.Key }.ToJsonString());
            Log(method, path, g != null ? 200 : 404, g != null ? "user " + u.Id + ": " + g.Credits + " credits" : "no such user");
            return;
        }

        if (lower.StartsWith("/auth"))
        {
            JsonObject reply = state.IssueToken();
            Record("issue_token");
            Reply(ctx, 200, reply.ToJsonString());
            Log(method, path, 200, type);
            return;
        }

        if (lower.StartsWith("/game"))
        {
            if (failNext > 0)
            {
                failNext--;
                // Abort alone answers an empty 200 here (the managed HttpListener); a promised body that
                // never comes makes the client's request fail, as a dropped connection does.
                ctx.Response.ContentLength64 = 1;
                ctx.Response.Abort();
                Log(method, path, 0, type + " (connection dropped, " + failNext + " more to drop)");
                return;
            }

            string token = (string)root?["connection"]?["token"] ?? "";
            if (type == "init_session")
            {
                Record("init_session");
                Reply(ctx, 200, state.InitSession(token).ToJsonString());
                Log(method, path, 200, type);
                return;
            }

            // A connection key other than the one of the user's latest session (another device has started one since):
            // the error that InternalErrorHandler reads, which offers to play on here (a reload, so a new session).
            if ((string)root?["connection"]?["connection_key"] != state.UserFor(token).ConnectionKey)
            {
                Reply(ctx, 200, new JsonObject { ["data"] = new JsonObject { ["current_time"] = GameState.Now() }, ["error"] = new JsonObject { ["message"] = "Connection keys do not match" } }.ToJsonString());
                Log(method, path, 200, type + " (connection keys do not match)");
                return;
            }

            string summary;
            JsonObject answer = actions.Answer(token, root?["data"] as JsonArray, out List<string> types, out summary);
            foreach (string t in types)
            {
                Record(t);
            }
            Reply(ctx, 200, answer.ToJsonString());
            Log(method, path, 200, type + (summary.Length > 0 ? ": " + summary : ""));
            return;
        }

        Reply(ctx, 404, "{\"error\":{\"message\":\"not found\"}}");
        Log(method, path, 404, type);
    }

    private static bool IsPage(string lower)
    {
        string[] pages = { "/privacy/", "/tos/", "/support/", "/tournament-rules/", "/market/" };
        foreach (string p in pages)
        {
            if (lower.StartsWith(p) || lower + "/" == p)
            {
                return true;
            }
        }
        return false;
    }

    private void ServeFile(HttpListenerContext ctx, string method, string path, string file)
    {
        if (file.Length == 0 || !File.Exists(file))
        {
            Reply(ctx, 404, "{\"error\":{\"message\":\"not found\"}}");
            Log(method, path, 404, "");
            return;
        }
        string contentType = file.EndsWith(".png") ? "image/png" : file.EndsWith(".json") ? "application/json" : "application/octet-stream";
        Reply(ctx, 200, File.ReadAllBytes(file), contentType);
        Log(method, path, 200, "");
    }

    /// <summary>Every key ConnectionManagerHTTP.DownloadAppConfig reads, each URL pointing back here.</summary>
    private JsonObject AppConfig()
    {
        string b = BaseUrl;
        return new JsonObject
        {
            ["auth_url"] = b + "auth/",
            ["game_url"] = b + "game/",
            ["api_url"] = b + "api/",
            ["asset_url"] = b + "assets/",
            ["machine_asset_url"] = b + "machines/",
            ["marquee_asset_url"] = b + "marquee/",
            ["configs_path"] = b + "files/",
            ["maintenance_mode"] = false,
            ["min_version"] = MinVersion,
            ["game_files"] = new JsonArray
            {
                new JsonObject { ["file_name"] = "common.json", ["asset"] = "common.json", ["essential"] = true },
                new JsonObject { ["file_name"] = "loc.json", ["asset"] = "loc.json", ["essential"] = true },
                new JsonObject { ["file_name"] = "userProfile.json", ["asset"] = "userProfile.json", ["essential"] = true },
            },
            ["privacy_policy_url"] = b + "privacy/",
            ["terms_of_service_url"] = b + "tos/",
            ["tournament_rules_url"] = b + "tournament-rules/",
            ["specific_tournament_rules_url"] = b + "tournament-rules/",
            ["support_url"] = b + "support/",
            ["market_url"] = b + "market/",
            ["mobile_log_filter"] = new JsonObject { ["active"] = false, ["ignored_sha"] = new JsonArray() },
            // A JSON string holding an object; the client tests its keys for presence only (age_gate,
            // enable_lobby_animation, fb_use_invitable_friends_api). Set with ClientVars.
            ["client_vars"] = ClientVars,
            ["device_blacklist"] = new JsonArray(),
            ["graphics_blacklist"] = new JsonArray(),
            ["max_active_batch_interval_seconds"] = 180,
            ["max_active_batch_machine_interval_seconds"] = 15,
            ["max_inactive_interval_seconds"] = 120,
        };
    }

    private void Record(string type)
    {
        lock (requestLog)
        {
            requestLog.Add(type);
        }
    }

    private static JsonNode ParseOrNull(string body)
    {
        try
        {
            return string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static void Reply(HttpListenerContext ctx, int status, string text, string contentType = "application/json")
    {
        Reply(ctx, status, Encoding.UTF8.GetBytes(text), contentType);
    }

    private static void Reply(HttpListenerContext ctx, int status, byte[] data, string contentType)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength64 = data.Length;
        ctx.Response.OutputStream.Write(data, 0, data.Length);
        ctx.Response.OutputStream.Close();
    }

    private static void Log(string method, string path, int status, string what)
    {
        Console.WriteLine($"{method} {path} {status}{(what.Length > 0 ? " " + what : "")}");
    }
}
