// Stand-in for the game server's action handling: a table from action type to handler; each answer is shaped
// the way the client's Event.ParseEvents and the event handlers read it.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

/// <summary>What one action answers.</summary>
public sealed class ActionReply
{
    public string Result = "success";
    /// <summary>Nested events of the action's response: { "type": EVENT_TYPE name, "data": {...} }, read with fields at the top level.</summary>
    public List<JsonObject> Events = new List<JsonObject>();
    /// <summary>data.user_action_data items: { "type": EVENT_TYPE name, "data": {...} }, for handlers that read item["data"].</summary>
    public List<JsonObject> ActionData = new List<JsonObject>();
    /// <summary>The wallet or experience changed: send the user's state in game_user_changes.</summary>
    public bool UserChanged;
    /// <summary>Other blocks of game_user_changes this action changed (e.g. "timed_interval_bonus"); sent with the user's state.</summary>
    public JsonObject Changes;

    public static ActionReply Ok()
    {
        return new ActionReply();
    }

    public static ActionReply Failure()
    {
        return new ActionReply { Result = "failure" };
    }

    public ActionReply Event(string type, JsonObject data)
    {
        Events.Add(new JsonObject { ["type"] = type, ["data"] = data });
        return this;
    }

    public ActionReply Data(string type, JsonObject data)
    {
        ActionData.Add(new JsonObject { ["type"] = type, ["data"] = data });
        return this;
    }
}

public delegate ActionReply ActionHandler(User user, JsonNode data);

public sealed partial class Actions
{
    private readonly GameState state;
    private readonly Dictionary<string, ActionHandler> table;

    public Actions(GameState state)
    {
        this.state = state;
        // action type -> handler; add new actions here.
        table = new Dictionary<string, ActionHandler>
        {
            ["track_event"] = (u, d) => ActionReply.Ok(),
            ["mobile_log"] = (u, d) => ActionReply.Ok(),
            ["get_user_profile"] = GetUserProfile,
            ["get_lobby_layout"] = GetLobbyLayout,
            ["enter_room"] = EnterRoom,
            ["leave_room"] = LeaveRoom,
            ["spin"] = Spin,
        };
        RegisterSettings(table);
        RegisterBonus(table);
        RegisterQuests(table);
        RegisterSocial(table);
        RegisterAccount(table);
    }

    /// <summary>
    /// Answers a user_actions/admin_actions envelope; an empty or missing action list is the heartbeat. The reply
    /// carries game_user_changes when an action changed the user, or when the user changed elsewhere since the
    /// connection's last reply (GameState.Told). types: what to record for the request log; summary: the action types
    /// for the log line.
    /// </summary>
    public JsonObject Answer(string token, JsonArray list, out List<string> types, out string summary)
    {
        types = new List<string>();
        var data = new JsonObject { ["current_time"] = GameState.Now() };
        User user = state.UserFor(token);
        bool userChanged = user.Told != state.Told(user) || user.SocialChanged;
        list ??= new JsonArray();
        if (list.Count == 0)
        {
            types.Add("(heartbeat)");
        }
        var responses = new JsonArray();
        var actionData = new JsonArray();
        var names = new List<string>(types);
        var changes = new List<KeyValuePair<string, JsonNode>>();

        foreach (JsonNode action in list)
        {
            string type = (string)action?["type"] ?? "";
            types.Add(type);
            ActionHandler handler;
            ActionReply reply;
            if (table.TryGetValue(type, out handler))
            {
                reply = handler(user, action["data"]);
                QuestsAfterAction(user, type, reply);
                names.Add(type + (reply.Result == "success" ? "" : " (" + reply.Result + ")"));
            }
            else
            {
                reply = ActionReply.Ok();
                names.Add((type.Length > 0 ? type : "\"\"") + " (no handler)");
            }

            var response = new JsonObject { ["type"] = type, ["result"] = reply.Result };
            string clientKey = (string)action?["client_key"];
            if (!string.IsNullOrEmpty(clientKey))
            {
                response["client_key"] = clientKey;
            }
            if (reply.Events.Count > 0)
            {
                response["events"] = new JsonArray(reply.Events.ToArray());
            }
            responses.Add(response);
            foreach (JsonObject item in reply.ActionData)
            {
                actionData.Add(item);
            }
            userChanged |= reply.UserChanged || reply.Changes != null;
            if (reply.Changes != null)
            {
                changes.AddRange(reply.Changes.Select(kv => kv));
            }
        }

        if (actionData.Count > 0)
        {
            data["user_action_data"] = actionData;
        }
        if (userChanged)
        {
            JsonObject userChanges = state.UserChanges(user);
            foreach (KeyValuePair<string, JsonNode> kv in changes)
            {
                userChanges[kv.Key] = kv.Value.DeepClone();
            }
            data["game_user_changes"] = userChanges;
        }
        if (responses.Count > 0)
        {
            data["user_action_responses"] = responses;
        }
        AnswerQuests(user, data);
        user.Told = state.Told(user);
        summary = string.Join(", ", names);
        return new JsonObject { ["data"] = data };
    }

    private ActionReply GetUserProfile(User user, JsonNode data)
    {
        long subject = GameState.ReadLong(data?["subject_user_id"]);
        User s = subject == 0 ? user : state.UserById(subject);
        return s == null ? ActionReply.Failure() : ActionReply.Ok().Event("USER_PROFILE", state.Profile(user, s));
    }

    /// <summary>LOBBY_LAYOUT goes out as user_action_data: LobbyCreator and LobbyData read item["data"]["lobby_key"/"layout"/"machine"].</summary>
    private ActionReply GetLobbyLayout(User user, JsonNode data)
    {
        string lobbyKey = (string)data?["lobby_key"] ?? "default";
        if (lobbyKey == "tournament")
        {
            return TournamentLayout(user);
        }
        bool main = lobbyKey == "default";
        return ActionReply.Ok().Data("LOBBY_LAYOUT", new JsonObject
        {
            ["lobby_key"] = lobbyKey,
            ["layout"] = main ? state.LobbyLayoutNode.DeepClone() : new JsonArray(),
            ["machine"] = main ? state.MachinesFor(user) : new JsonArray(),
        });
    }

    /// <summary>ROOM_STATUS goes out as user_action_data: LobbyItem.HandleRoom reads item["data"] (status, wagers, last_wager).</summary>
    private ActionReply EnterRoom(User user, JsonNode data)
    {
        string machine = (string)data?["machine_key"] ?? "";
        string wagerSet = (string)data?["wager_set"] ?? "default";
        if (!state.Machines.ContainsKey(machine))
        {
            return ActionReply.Failure();
        }
        long[] wagers;
        if (!state.WagerSets.TryGetValue(wagerSet, out wagers))
        {
            wagers = state.WagerSets["default"];
        }
        user.Room = machine;
        var wagerNode = new JsonArray();
        foreach (long w in wagers)
        {
            wagerNode.Add(w);
        }
        return ActionReply.Ok().Data("ROOM_STATUS", new JsonObject
        {
            ["status"] = "initialized",
            ["machine_key"] = machine,
            ["wager_set"] = wagerSet,
            ["wagers"] = wagerNode,
            ["last_wager"] = user.LastWager,
        });
    }

    private ActionReply LeaveRoom(User user, JsonNode data)
    {
        user.Room = "";
        return ActionReply.Ok();
    }

    /// <summary>spin: the wager is taken, the payout added, xp grows by the wager; SPIN_OUTCOME plus game_user_changes,
    /// and LEVEL_UP when the xp crosses a level.</summary>
    private ActionReply Spin(User user, JsonNode data)
    {
        string machine = (string)data?["machine"] ?? "";
        long wager = GameState.ReadLong(data?["wager"]);
        MachineMath m;
        if (!state.Machines.TryGetValue(machine, out m) || wager <= 0 || wager > user.Credits)
        {
            return ActionReply.Failure();
        }

        long payout;
        JsonObject outcome = state.Spin(m, wager, out payout);
        user.Credits += payout - wager;
        long xpBefore = user.Xp;
        user.Xp += wager;
        user.LastWager = wager;
        var reply = new ActionReply { UserChanged = true }.Event("SPIN_OUTCOME", outcome);
        JsonObject levelUp = state.LevelUp(user, xpBefore);
        return levelUp != null ? reply.Event("LEVEL_UP", levelUp) : reply;
    }
}
