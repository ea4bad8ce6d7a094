// Stand-in for the game server's account and tutorial actions: profile names, account search, migration statuses,
// and the tutorial's ftue_step (a tutorial spin in place of spin, the tutorial's dialogs, the comp wheel).
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class Actions
{
    private void RegisterAccount(Dictionary<string, ActionHandler> table)
    {
        table["get_user_for_account_selection"] = GetUserForAccountSelection;
        table["migrate_user"] = MigrateUser;
        table["ftue_step"] = FtueStep;
    }

    /// <summary>USER_FOR_ACCOUNT_SELECTION_STATUS goes out as user_action_data: NavStepEmailReenter reads item["data"]["success"].</summary>
    private ActionReply GetUserForAccountSelection(User user, JsonNode data)
    {
        return ActionReply.Ok().Data("USER_FOR_ACCOUNT_SELECTION_STATUS", state.AccountSelection((string)data?["email"]));
    }

    /// <summary>MIGRATE_USER_STATUS goes out as user_action_data: the steps read item["data"]["status"/"prefix"/"full_token"].</summary>
    private ActionReply MigrateUser(User user, JsonNode data)
    {
        bool allowCreate = data?["allow_create"] is JsonValue v && v.TryGetValue(out bool b) && b;
        JsonObject status = state.MigrateUser(user, (string)data?["email"], allowCreate, (string)data?["access_code"]);
        return ActionReply.Ok().Data("MIGRATE_USER_STATUS", status);
    }

    /// <summary>
    /// ftue_step: on a tutorial machine step (scene machine or machine_timeout) in a machine, a spin of the last wager with
    /// its SPIN_OUTCOME, then the step's FTUE_DIALOG; on the comp step, the comp wheel's WHEEL_SPIN_OUTCOME and its
    /// credits. Each call moves the user on one step; game_user_changes carries the new ftue block.
    /// </summary>
    private ActionReply FtueStep(User user, JsonNode data)
    {
        JsonObject step = state.FtueStepOf(user);
        if (step == null)
        {
            return ActionReply.Failure();
        }
        var reply = new ActionReply { UserChanged = true };
        string scene = (string)step["scene"];
        if ((scene == "machine" || scene == "machine_timeout") && user.Room.Length > 0)
        {
            reply = Spin(user, new JsonObject { ["machine"] = user.Room, ["wager"] = user.LastWager });
            if (reply.Result != "success")
            {
                return reply;
            }
            if (step["dialog"] != null)
            {
                reply.Event("FTUE_DIALOG", new JsonObject { ["dialog_key"] = (string)step["dialog"] });
            }
        }
        JsonNode wheel = step["comp_wheel"];
        if (wheel != null)
        {
            JsonNode slice = wheel["slices"][(int)GameState.ReadLong(wheel["selected_slice"])];
            foreach (JsonNode reward in slice["rewards"].AsArray())
            {
                if ((string)reward["currency_name"] == "credits")
                {
                    user.Credits += GameState.ReadLong(reward["amount"]);
                }
            }
            reply.Event("WHEEL_SPIN_OUTCOME", wheel.DeepClone().AsObject());
        }
        state.AdvanceFtue(user);
        return reply;
    }
}
