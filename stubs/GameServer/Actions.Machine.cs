// Stand-in for the game server's currency admin actions (APIHandler.ADDCURRENCY / REMOVECURRENCY, sent as
// admin_actions): they change the wallet, which goes back in game_user_changes.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class Actions
{
    private void RegisterMachine(Dictionary<string, ActionHandler> table)
    {
        table["add_currency"] = (u, d) => ChangeCurrency(u, d, 1);
        table["remove_currency"] = (u, d) => ChangeCurrency(u, d, -1);
    }

    /// <summary>{amount (a numeric string), currency_name: credits|hearts}; a wallet does not go below 0.</summary>
    private ActionReply ChangeCurrency(User user, JsonNode data, int sign)
    {
        long amount = GameState.ReadLong(data?["amount"]);
        switch ((string)data?["currency_name"])
        {
            case "credits":
                user.Credits = Math.Max(0, user.Credits + sign * amount);
                break;
            case "hearts":
                user.Hearts = Math.Max(0, user.Hearts + sign * amount);
                break;
            default:
                return ActionReply.Failure();
        }
        return new ActionReply { UserChanged = true };
    }
}
