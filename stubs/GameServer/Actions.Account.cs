// Stand-in for the game server's account and tutorial actions: profile names, account search, migration statuses,
// and the tutorial's ftue_step (a tutorial spin in place of spin, the tutorial's dialogs, the comp package).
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
    /// its SPIN_OUTCOME (a level_up step's spin also takes the xp to the next level: LEVEL_UP), then the step's
    /// FTUE_DIALOG; on the comp step, the comp package: the two-hour gift's TIMED_INTERVAL_BONUS_ACCEPT with its
    /// multiplier wheel's WHEEL_SPIN_OUTCOME (the client sends the step keyed from the gift's tile). Each call moves the
    /// user on one step, and game_user_changes carries the new step: the client reads it when the outcome arrives, so a
    /// machine_timeout step holds the outcome of the spin that leads into it (3 s, while the expanding-reels intro
    /// that spin brings counts down its own 3 s).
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
            long nextLevelXp = GameState.LevelXp(GameState.Level(user.Xp) + 1);
            reply = Spin(user, new JsonObject { ["machine"] = user.Room, ["wager"] = user.LastWager });
            if (reply.Result != "success")
            {
                return reply;
            }
            if (step["level_up"] is JsonValue levelUp && levelUp.TryGetValue(out bool up) && up && user.Xp < nextLevelXp)
            {
                long xp = user.Xp;
                user.Xp = nextLevelXp;
                reply.Event("LEVEL_UP", state.LevelUp(user, xp));
            }
            if (step["dialog"] != null)
            {
                reply.Event("FTUE_DIALOG", new JsonObject { ["dialog_key"] = (string)step["dialog"] });
            }
        }
        JsonNode comp = step["comp"];
        if (comp != null)
        {
            JsonObject wheel;
            JsonArray rewards = state.FtueComp(user, comp, out wheel);
            reply.Event("WHEEL_SPIN_OUTCOME", wheel);
            reply.Event("TIMED_INTERVAL_BONUS_ACCEPT", new JsonObject { ["bonus_name"] = "two_hour_bonus", ["accepted_rewards"] = rewards });
        }
        state.AdvanceFtue(user);
        return reply;
    }
}
