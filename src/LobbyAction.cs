using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using CommonExtensions;

/// <summary>
/// An action a lobby item (or a deep link, see DeeplinkAction) carries out when tapped: open a
/// machine, a lobby section or a dialog, claim an incentive or view a profile. The item names the
/// action in "action" and its values in "params", e.g.
/// {"action": "open_dialog", "params": {"type": "buy_page"}}; a machine item that has no
/// "machine" param opens its own machine.
/// </summary>
public class LobbyAction
{
    public enum ACTION_TYPES
    {
        OPEN_MACHINE,
        OPEN_LOBBY,
        OPEN_DIALOG,
        CLAIM_INCENTIVE,
        VIEW_PROFILE
    }

    public ACTION_TYPES ActionType;

    /// <summary>
    /// Keys: "machine", "lobby", "type" and "title" (dialog), "incentive_key", "user_id" or
    /// "referral_key", "deep_link".
    /// </summary>
    protected Dictionary<string, string> parameters = new Dictionary<string, string>();

    public LobbyAction()
    {
    }

    /// <summary>
    /// An action name that is not an ACTION_TYPES name (matched case-insensitively) is logged and
    /// leaves ActionType at its default.
    /// </summary>
    public LobbyAction(JSONNode item)
    {
        try
        {
            ActionType = (ACTION_TYPES)Enum.Parse(typeof(ACTION_TYPES), (string)item["action"], true);
        }
        catch (Exception e)
        {
            Logger.Warn("Invalid Action Type: " + (string)item["action"]);
            Logger.Warn(e.Message);
        }

        if (item["params"] != null && item["params"].AsObject != null)
        {
            foreach (KeyValuePair<string, JSONNode> param in item["params"].AsObject)
            {
                parameters[param.Key] = param.Value.sanitizeJSON();
            }
        }

        if (!parameters.ContainsKey("machine") && item["machine"] != null)
        {
            parameters["machine"] = item["machine"].sanitizeJSON();
        }
    }

    public virtual void Perform()
    {
        Logger.Info("Performing Action: " + ActionType);
        // A missing parameter or an unknown name is logged and the action does nothing.
        try
        {
            switch (ActionType)
            {
                case ACTION_TYPES.OPEN_MACHINE:
                    OpenMachine(parameters["machine"]);
                    break;
                case ACTION_TYPES.OPEN_LOBBY:
                    Singleton<DialogManager>.Instance.StartCoroutine(_openLobby(parameters["lobby"]));
                    break;
                case ACTION_TYPES.OPEN_DIALOG:
                    OpenDialog(parameters["type"]);
                    break;
                case ACTION_TYPES.CLAIM_INCENTIVE:
                    Singleton<DialogManager>.Instance.StartCoroutine(_claimIncentive(parameters["incentive_key"]));
                    break;
                case ACTION_TYPES.VIEW_PROFILE:
                    Singleton<DialogManager>.Instance.StartCoroutine(_viewProfile());
                    break;
            }
        }
        catch (Exception e)
        {
            Logger.Warn("Unable to perform " + ActionType);
            Logger.Warn(e.Message);
        }
    }

    /// <summary>
    /// Starts the machine the way a quest's play button does: from the lobby through the lobby
    /// item, from another machine by going back to the lobby first.
    /// </summary>
    private void OpenMachine(string machineKey)
    {
        Machine machine = Constants.AllMachines.GetMachine(machineKey, false);
        if (machine == Machines.Invalid)
        {
            Logger.Warn("Invalid machine " + machineKey);
            return;
        }

        if (Singleton<ApplicationManager>.Instance.CurrentRoom == Machines.Lobby)
        {
            Singleton<NavigationManager>.Instance.StartMachineWithNavModel(machine);
        }
        else
        {
            Singleton<NavigationManager>.Instance.StartMachineFromAnotherMachine(machine, false);
        }
    }

    /// <summary>
    /// The section is a LobbyCreator.LOBBY_TYPE name, e.g. "hearts" or "bonus"; an unknown one only
    /// returns to the lobby.
    /// </summary>
    private IEnumerator _openLobby(string section)
    {
        if (Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Lobby)
        {
            LobbySpecialItem.GotoLobbyStatic();
            yield return new SubscribeAsync(Constants.EVENT_TYPE.LOBBY_POPULATED).Fire();
        }

        LobbyCreator.LOBBY_TYPE lobbyType = LobbyCreator.LOBBY_TYPE.LOBBY;
        if (!Enum.TryParse(section, true, out lobbyType))
        {
            Logger.Warn("Unknown lobby section " + section);
        }

        switch (lobbyType)
        {
            case LobbyCreator.LOBBY_TYPE.HEARTS:
                Singleton<BottomNavigator>.Instance.GoToHearts();
                break;
            case LobbyCreator.LOBBY_TYPE.SOCIAL:
                Singleton<BottomNavigator>.Instance.GoToSocial();
                break;
            case LobbyCreator.LOBBY_TYPE.BONUS:
                Singleton<BottomNavigator>.Instance.GoToBonus();
                break;
            case LobbyCreator.LOBBY_TYPE.TOURNAMENT:
                Singleton<BottomNavigator>.Instance.GoToTournament();
                break;
            case LobbyCreator.LOBBY_TYPE.QUESTS:
                Singleton<BottomNavigator>.Instance.GoToQuests();
                break;
            default:
                Singleton<BottomNavigator>.Instance.GoToLobby(false);
                break;
        }

        yield return null;
    }

    /// <summary>
    /// The dialog type is a DialogData.DIALOG name, e.g. "buy_page"; the parameters (such as
    /// "title") go to the dialog as its data.
    /// </summary>
    private void OpenDialog(string dialogType)
    {
        DialogData.DIALOG dt = (DialogData.DIALOG)Enum.Parse(typeof(DialogData.DIALOG), dialogType, true);
        DialogData d = Singleton<DialogManager>.Instance.GetDialogData(dt);

        if (d != null && d.IsImplemented)
        {
            Singleton<DialogManager>.Instance.Show(dt, parameters);
            return;
        }

        Logger.Warn("Invalid Dialog or dialog not implemented");
    }

    /// <summary>
    /// Claims the key on the server and shows the answer: the credits won, or why the claim failed.
    /// </summary>
    private IEnumerator _claimIncentive(string incentiveKey)
    {
        string clientKey = Singleton<ApplicationManager>.Instance.API.CLAIMINCENTIVEKEY(incentiveKey);
        SubscribeAsync result = new SubscribeAsync(Constants.EVENT_TYPE.INCENTIVE_KEY, clientKey);
        yield return result.Fire(true);

        JSONNode response = result.Data;
        Dictionary<string, object> data = new Dictionary<string, object>();
        data["success"] = response["success"].AsBool;
        data["reason"] = response["reason"].sanitizeJSON() ?? string.Empty;

        if (response["claim_title"] != null)
        {
            data["claim_title"] = response["claim_title"].sanitizeJSON();
        }

        if (response["end_ts"] != null)
        {
            data["end_ts"] = response["end_ts"].AsInt64.FromUnixTime();
        }

        if (response["rewards"] != null)
        {
            Dictionary<Constants.CURRENCY, long> rewards = new Dictionary<Constants.CURRENCY, long>();
            foreach (JSONNode reward in response["rewards"].AsArray)
            {
                // An unknown currency is logged and skipped.
                try
                {
                    Constants.CURRENCY currency = Constants.ParseCurrency(reward["currency_name"]);
                    rewards[currency] = (rewards.ContainsKey(currency) ? rewards[currency] : 0) + reward["amount"].AsInt64;
                }
                catch (Exception e)
                {
                    Logger.Warn(e.Message);
                }
            }
            data["rewards"] = rewards;
        }

        Logger.Info("Claim Incentive: " + response.ToString());
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.CLAIM_INCENTIVE, data);
    }

    /// <summary>
    /// A referral key is first resolved to its user; the profile is shown as a friend's profile
    /// tap shows it (the user's own id opens the own profile).
    /// </summary>
    private IEnumerator _viewProfile()
    {
        long userId = 0;
        if (parameters.ContainsKey("user_id"))
        {
            userId = Convert.ToInt64(parameters["user_id"]);
        }
        else
        {
            Singleton<ApplicationManager>.Instance.API.GETUSERFORREFERRALCODE(parameters["referral_key"]);
            SubscribeAsync result = new SubscribeAsync(Constants.EVENT_TYPE.USER_FOR_REFERRAL_CODE);
            yield return result.Fire();

            if (result.Data == null || !result.Data["success"].AsBool)
            {
                Logger.Warn("No user for referral key " + parameters["referral_key"]);
                yield break;
            }
            userId = new FriendInfo(result.Data, true).UserId;
        }

        Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push(userId);
        Singleton<NavigationManager>.Instance.ShowProfile(false, false);
    }
}
