// Stand-in for the game server's account front: the config's client_vars, the tutorial switch for new users, and
// the migration GET (api_url + "migrate/?fromToken=..&toToken=..") that moves a guest's token to a full one.
using System.Net;
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class StandInServer
{
    /// <summary>client_vars of appConfig.json: a JSON string holding an object, e.g. {"age_gate":true} turns the age gate on.</summary>
    public string ClientVars { get; set; } = "{}";

    /// <summary>The first-time tutorial's step new users start at (the session's ftue block), e.g. "step_0"; null: none.</summary>
    public string Tutorial
    {
        get { return state.Tutorial; }
        set { state.Tutorial = value; }
    }

    private bool HandleAccount(HttpListenerContext ctx, string method, string path, string lower)
    {
        if (method != "GET" || !lower.StartsWith("/api/migrate"))
        {
            return false;
        }
        string from = ctx.Request.QueryString["fromToken"] ?? "";
        string to = ctx.Request.QueryString["toToken"] ?? "";
        bool ok = state.Migrate(from, to);
        Record("migrate");
        Reply(ctx, ok ? 200 : 400, new JsonObject { ["status"] = ok ? "success" : "bad_data" }.ToJsonString());
        Log(method, path, ok ? 200 : 400, "migrate");
        return true;
    }
}
