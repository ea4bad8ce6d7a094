// Stand-in for the game server's upload front: the HTTP PUTs of a bug report's files to the upload URLs that
// mobile_log handed out (kept in the state).
using System.Net;

namespace GameServerStandIn;

public sealed partial class StandInServer
{
    /// <summary>A PUT is kept when its path was handed out as an upload URL; any other path is 404.</summary>
    private void Put(HttpListenerContext ctx, string path)
    {
        string key = path.TrimStart('/');
        byte[] body;
        using (var ms = new MemoryStream())
        {
            ctx.Request.InputStream.CopyTo(ms);
            body = ms.ToArray();
        }
        lock (state.Uploads)
        {
            if (!state.Uploads.ContainsKey(key))
            {
                Reply(ctx, 404, "{\"error\":{\"message\":\"not found\"}}");
                Log("PUT", path, 404, "");
                return;
            }
            state.Uploads[key] = body;
        }
        Reply(ctx, 200, "{}");
        Log("PUT", path, 200, body.Length + " bytes " + (ctx.Request.ContentType ?? ""));
    }
}
