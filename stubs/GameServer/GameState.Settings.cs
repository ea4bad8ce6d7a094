// Stand-in for the game server's state of the settings area: the client logs (mobile_log) with their uploads,
// tracking events, push tokens, and the incentive links from data/incentives.json with who claimed which.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

/// <summary>One mobile_log as received: its summary and, for a bug report, the upload paths it was given.</summary>
public sealed class MobileLog
{
    public long UserId;
    public JsonNode Summary;
    public Dictionary<string, string> UploadPaths = new Dictionary<string, string>();
}

/// <summary>One incentive link: a key a link names, its reward and its end.</summary>
public sealed class Incentive
{
    public string Key;
    public string Title;
    public long Credits;
    public long EndTs;
}

public sealed partial class GameState
{
    /// <summary>The server's own address (upload URLs point back here) and its data folder; set when it starts listening.</summary>
    public string BaseUrl = "";
    private string dataDir = "";

    public void Attach(string baseUrl, string dataDir)
    {
        BaseUrl = baseUrl;
        this.dataDir = dataDir;
    }

    public readonly List<MobileLog> MobileLogs = new List<MobileLog>();
    public readonly List<JsonNode> TrackEvents = new List<JsonNode>();
    public readonly Dictionary<long, string> PushTokens = new Dictionary<long, string>();

    /// <summary>Upload path ("uploads/&lt;id&gt;/&lt;name&gt;") -> what was PUT there; null until it arrives.</summary>
    public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
    private int nextUpload = 1;

    private Dictionary<string, Incentive> incentives;
    private readonly HashSet<(long, string)> claimed = new HashSet<(long, string)>();

    /// <summary>A new upload path for the named file; a PUT is accepted only at a path handed out here.</summary>
    public string NewUploadPath(string name)
    {
        string path = "uploads/" + nextUpload++ + "/" + Path.GetFileName(name);
        Uploads[path] = null;
        return path;
    }

    public Dictionary<string, Incentive> Incentives()
    {
        if (incentives == null)
        {
            incentives = new Dictionary<string, Incentive>(StringComparer.OrdinalIgnoreCase);
            string file = Path.Combine(dataDir, "incentives.json");
            if (File.Exists(file))
            {
                foreach (JsonNode i in JsonNode.Parse(File.ReadAllText(file))["incentives"].AsArray())
                {
                    var inc = new Incentive
                    {
                        Key = (string)i["key"],
                        Title = (string)i["title"],
                        Credits = ReadLong(i["credits"]),
                        EndTs = Now() + ReadLong(i["ends_in_days"]) * 86400,
                    };
                    incentives[inc.Key] = inc;
                }
            }
        }
        return incentives;
    }

    /// <summary>Claims once per user: true the first time, false if this user claimed the key before.</summary>
    public bool Claim(User u, Incentive i)
    {
        return claimed.Add((u.Id, i.Key.ToLowerInvariant()));
    }
}
