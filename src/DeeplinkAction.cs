using System;
using System.Collections.Generic;
using Facebook.Unity.Settings;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using System.Linq;
using System.Collections.Specialized;
public class DeeplinkAction : LobbyAction
{

    /// <summary>
    /// The WAIT_FOR_LOBBY and MANUAL_INVOKE members each combine a full-user bit and a basic-user
    /// bit, so checking against a combined value requires both bits.
    /// </summary>
    [System.Flags]
    public enum InvokeMethod
    {
        WAIT_FOR_LOBBY_FULL_USER = 0x01,
        WAIT_FOR_LOBBY_BASIC_USER = 0x02,
        WAIT_FOR_LOBBY = WAIT_FOR_LOBBY_FULL_USER | WAIT_FOR_LOBBY_BASIC_USER,
        MANUAL_INVOKE_FULL_USER = 0x04,
        MANUAL_INVOKE_BASIC_USER = 0x08,
        MANUAL_INVOKE = MANUAL_INVOKE_FULL_USER | MANUAL_INVOKE_BASIC_USER
    }

    /// <summary>
    /// True only when every bit of check is set in m: m = WAIT_FOR_LOBBY_FULL_USER (0x01) against
    /// WAIT_FOR_LOBBY (0x03) gives 0x01 != 0x03, so false. A check of 0 is always true, and m is
    /// only read.
    /// </summary>
    public static bool hasInvokeFlag(ref InvokeMethod m, InvokeMethod check)
    {
        return (m & check) == check;
    }

    /// <summary>
    /// Read while the constructor parses, so changing this list after construction has no effect on
    /// the parsed action.
    /// </summary>
    public ACTION_TYPES[] allowedActions = new ACTION_TYPES[]{
        ACTION_TYPES.OPEN_MACHINE,
        ACTION_TYPES.OPEN_LOBBY,
        ACTION_TYPES.OPEN_DIALOG,
        ACTION_TYPES.CLAIM_INCENTIVE,
        ACTION_TYPES.VIEW_PROFILE
    };

    /// <summary>
    /// Keys are lowercase because the URI host is lowercased before lookup.
    /// </summary>
    Dictionary<string, ACTION_TYPES> actionLookup = new Dictionary<string, ACTION_TYPES>();

    /// <summary>
    /// Every type is given WAIT_FOR_LOBBY, meaning both the full-user and basic-user wait bits are
    /// set.
    /// </summary>
    public Dictionary<ACTION_TYPES, InvokeMethod> prioLookup = new Dictionary<ACTION_TYPES, InvokeMethod>();

    /// <summary>
    /// Uses Add, which throws on duplicate keys, so it must run once per instance; each constructor
    /// calls it once, before parsing.
    /// </summary>
    private void initLookup()
    {
        actionLookup.Add("openmachine", ACTION_TYPES.OPEN_MACHINE);
        actionLookup.Add("openlobby", ACTION_TYPES.OPEN_LOBBY);
        actionLookup.Add("opendialog", ACTION_TYPES.OPEN_DIALOG);
        actionLookup.Add("claimincentive", ACTION_TYPES.CLAIM_INCENTIVE);
        actionLookup.Add("viewprofile", ACTION_TYPES.VIEW_PROFILE);

        prioLookup.Add(ACTION_TYPES.OPEN_MACHINE, InvokeMethod.WAIT_FOR_LOBBY);
        prioLookup.Add(ACTION_TYPES.OPEN_LOBBY, InvokeMethod.WAIT_FOR_LOBBY);
        prioLookup.Add(ACTION_TYPES.OPEN_DIALOG, InvokeMethod.WAIT_FOR_LOBBY);
        prioLookup.Add(ACTION_TYPES.CLAIM_INCENTIVE, InvokeMethod.WAIT_FOR_LOBBY);
        prioLookup.Add(ACTION_TYPES.VIEW_PROFILE, InvokeMethod.WAIT_FOR_LOBBY);

    }
    string deeplinkUrl;

    public DeeplinkAction(string url)
    {
        initLookup();
        deeplinkUrl = url;
        parseDeeplink(url);
    }

    public DeeplinkAction(JSONNode actionItem):base(actionItem)
    {
        initLookup();
        // When this yields null, parseDeeplink returns without touching ActionType or parameters.
        deeplinkUrl = parameters["deep_link"] ?? null;
        parseDeeplink(deeplinkUrl);
    }

    private void parseDeeplink(string deeplinkUrl)
    {
        if (deeplinkUrl != null)
        {
            Logger.Warn("trying to parse DLURL: " + deeplinkUrl);

            // Links of the form fb<AppId>:// are dropped before any prefix rewrite.
            if (deeplinkUrl.StartsWith(string.Format("fb{0}://", FacebookSettings.AppId)))
            {
                Logger.Warn("ignoring facebook deeplink");
                return;
            }
            else if (deeplinkUrl.Contains(Constants.AdjustUniversalLink))
            {
                Logger.Warn("Universal Link detected: " + deeplinkUrl);
                // Adjust is tested before the Confetti prefix, so a link containing both has only
                // the Adjust prefix rewritten.
                deeplinkUrl = deeplinkUrl.Replace(Constants.AdjustUniversalLink, "confetticasino://");
                Logger.Warn("Modified Deep Link: " + deeplinkUrl);
            }
            else if (deeplinkUrl.Contains(Constants.ConfettiUniversalLink))
            {
                Logger.Warn("Confetti.app link detected: " + deeplinkUrl);
                deeplinkUrl = deeplinkUrl.Replace(Constants.ConfettiUniversalLink, "confetticasino://");
                Logger.Warn("Modified Deep Link: " + deeplinkUrl);
            }

            // Contains rather than StartsWith, so the scheme may appear anywhere in the string.
            if (deeplinkUrl.Contains("confetticasino://"))
            {
                Uri thisUri;
                if (Uri.TryCreate(deeplinkUrl, UriKind.Absolute, out thisUri) && thisUri != null)
                {
                    string action = thisUri.Host.ToLower();
                    string param = thisUri.AbsolutePath.ToLower().Replace("/", "");
                    NameValueCollection query = UriExtensions.ParseQueryString(thisUri.Query);

                    Logger.Warn(string.Format("action: {0} params: {1} query: {2}", action, param, String.Join(", ", query.AllKeys)));

                    try
                    {
                        // An unknown host throws KeyNotFoundException, which the catch below only
                        // logs.
                        ACTION_TYPES type = actionLookup[action];

                        if (allowedActions.Contains(type))
                        {
                            ActionType = type;
                            switch (type)
                            {
                                case ACTION_TYPES.OPEN_MACHINE:
                                    parameters["machine"] = param;
                                    break;
                                case ACTION_TYPES.OPEN_LOBBY:
                                    parameters["lobby"] = param;
                                    break;
                                case ACTION_TYPES.OPEN_DIALOG:
                                    parameters["type"] = param;
                                    // A title is copied only when the query gives a non-empty
                                    // value.
                                    if (!string.IsNullOrEmpty(query["title"]))
                                    {
                                        parameters["title"] = query["title"];
                                    }
                                    break;
                                case ACTION_TYPES.CLAIM_INCENTIVE:
                                    parameters["incentive_key"] = param;
                                    break;
                                case ACTION_TYPES.VIEW_PROFILE:
                                    long res = 0;
                                    // "12345" sets user_id "12345"; "00123" sets "123". Both "0"
                                    // and non-numeric text such as "abc" go to referral_key.
                                    if (long.TryParse(param, out res) && res != 0)
                                    {
                                        parameters["user_id"] = res.ToString();
                                    }
                                    else
                                    {
                                        parameters["referral_key"] = param;
                                    }
                                    break;
                                default:
                                    Logger.Warn(deeplinkUrl + " not supported");
                                    break;
                            }
                        }
                        else
                        {
                            Logger.Warn(deeplinkUrl + " not allowed");
                        }
                    }
                    catch (System.Exception err)
                    {
                        Logger.Warn("Invalid Action Type: " + action);
                        Logger.Warn(err.Message);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Logs the link, which may be null, and then leaves execution to the base class.
    /// </summary>
    public override void Perform()
    {
        Logger.Info("Performing DeepLink: " + deeplinkUrl);
        base.Perform();
    }
}
