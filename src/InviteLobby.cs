/*
 * Drives the invite panel. On enable it shows a complete-profile prompt for basic users, or else
 * the invite section with the user's referral code. ShowInviteDialog picks between the Facebook
 * app-request flow and the invitable-friends dialog, depending on a client variable. The
 * app-request flow first asks the server for an invite payload and waits for the INVITE_PAYLOAD
 * event. It then opens FB.AppRequest with that payload and reports the number of recipients back
 * to the server. Basic users who try either invite path get a dialog that leads to profile
 * completion instead.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using System.Collections.Generic;
using CommonExtensions;
using Facebook.Unity;
using Pathfinding.Serialization.JsonFx;

public class InviteLobby : MonoBehaviour {

    public GameObject InviteFriendsGO;
    public GameObject CompleteProfileGO;
    
    public TMP_Text ReferralCode;

    public void OnEnable() {

        // The two sections are toggled together, so exactly one of them is active after each
        // enable.
        if (Singleton<ApplicationManager>.Instance.User.isBasicUser()) {

            CompleteProfileGO.SetActive(true);
            InviteFriendsGO.SetActive(false);
        } else {

            InviteFriendsGO.SetActive(true);
            CompleteProfileGO.SetActive(false);

            // An empty or null code leaves the text as it already was rather than blanking it.
            if(!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.ReferralCode)) {
                ReferralCode.text = Singleton<ApplicationManager>.Instance.User.ReferralCode;
            }
        }
    }

    /// <summary>
    /// Its signature matches a PropertyChanged handler. With null arguments, as in a direct call,
    /// it always updates. As a handler it ignores other properties, and after one update it
    /// unsubscribes itself, so it fires once per subscription.
    /// </summary>
    private void UpdateReferral(object o = null, System.ComponentModel.PropertyChangedEventArgs ea = null) {

        if(ea != null && ea.PropertyName != "ReferralCode") {
            return;
        }
        
        ReferralCode.text = Singleton<ApplicationManager>.Instance.User.ReferralCode;
        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= UpdateReferral;
    }

    public void CompleteProfile() {
        Logger.Info("Starting Complete Profile step");
        Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
    }

    public void ShowBasicUserDialog() {

        Logger.Info("Basic users cant send invites");
        Dictionary<string, string> dParam = new Dictionary<string, string>();
        dParam["title"] = "You must have a full account to send invites. Would you like to finish setting up your profile ?";
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.YESNO, dParam, (string val) => {
            
            Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_SHOW_BASIC_PROFILE);
        });
    }

    public void ShowInviteDialog() {

        // Any non-null entry under this key selects the invitable-friends dialog; the entry's
        // value itself is not read.
        bool useLegacy = true;
        if(Constants.ClientVars["fb_use_invitable_friends_api"] != null) {
            useLegacy = false;
        }

        if(useLegacy) {
            ShowInvite();
        } else {

            ShowInvitableFriends();
        }
    }

    /// <summary>
    /// Sends an APP invite
    /// https://developers.facebook.com/docs/sharing/best-practices/#invite
    /// </summary>
    public void ShowInvite() {

        if (Singleton<ApplicationManager>.Instance.User.isBasicUser()) {
            ShowBasicUserDialog();
            return;
        }

        Logger.Info("Showing FB Invite");

        // A placeholder delegate is assigned first so the variable is definitely assigned before
        // the real handler captures it and unsubscribes itself.
        EventHandler clearListener = delegate (object o, EventArgs ea) { };

        string title = "Invite your friends to play Confetti Casino";

        string message = "This is the best slots game yet! Come play Confetti Casino with me!";
        List<object> filter = new List<object> { "app_non_users" };
        
        // Filled in by the handler and captured by the result callback, so the server report
        // carries the same payload that was sent in the request.
        string payload = String.Empty;
        clearListener = delegate (object o, EventArgs i) {

            Logger.Info("FBAppRequest");
               

            // Unsubscribing first makes the handler run once, so a later INVITE_PAYLOAD event does
            // not open a second request dialog.
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.INVITE_PAYLOAD, clearListener);
            JSONNode evt = ((EventQueueArgs) i).Item.data;
            payload = evt["payload"].sanitizeJSON();

            // The arguments are the message, no preset recipients, a filter limited to app
            // non-users, no excluded ids, max recipients 0, the server payload as data, and the
            // title.
            FB.AppRequest(
                message,
                null,
                filter,
                null,
                0,
                payload,
                title,
                delegate (IAppRequestResult result) {

                    Logger.Info(result.RawResult);

                    if (String.IsNullOrEmpty(result.Error)) {

                        string invite = string.Empty;
                        int FBInvSent = 0;
                        JSONNode node = JSON.Parse(result.RawResult);

                        invite = node["request"].sanitizeJSON();

                        // The "to" field is counted as an array, for example two ids give 2. If
                        // reading it as an array throws, a non-empty value that reads as true
                        // counts as one recipient.
                        if (node["to"] != null) {
                            try {
                                FBInvSent = node["to"].AsArray.Count;
                            } catch(Exception) {
                                if(!String.IsNullOrEmpty(node["to"]) && node["to"].AsBool) {
                                    try {
                                        if(!String.IsNullOrEmpty(node["to"])) {
                                            FBInvSent = 1;
                                        }
                                    } catch(Exception) {
                                    }
                                }
                            }
                        }

                        // The report goes to the server only when there is a request id and at
                        // least one recipient; otherwise the outcome is just logged.
                        if (!String.IsNullOrEmpty(invite) && FBInvSent > 0) {

                            Singleton<ApplicationManager>.Instance.API.FACEBOOK_INVITES_SENT(payload, invite, FBInvSent, "invite_lobby");
                        } else {
                            Logger.Log("No invites sent, bad value or no receipients");
                        }

                    } else {

                        // The error is sent with the Graph API version so server logs can tell SDK
                        // versions apart.
                        Dictionary<string, string> logerr = new Dictionary<string, string> {
                        {"source","FBAppRequest"},
                        {"error",result.Error},
                        {"api_version",FB.GraphApiVersion}
                    };
                        
                        Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(logerr);
                    }
                }
            );
        };

        // The payload is requested first, then the handler subscribes; the dialog opens only once
        // the INVITE_PAYLOAD event is delivered to that handler.
        Singleton<ApplicationManager>.Instance.API.GET_INVITE_PAYLOAD("facebook_default", "invite_lobby");
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.INVITE_PAYLOAD, clearListener);
    }

    /// <summary>
    /// Shows the invitable friends dialog
    /// </summary>
    public void ShowInvitableFriends() {

        if (Singleton<ApplicationManager>.Instance.User.isBasicUser()) {
            ShowBasicUserDialog();
            return;
        }

        // Opened without data; the dialog is shown only to non-basic users.
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.INVITABLE_FRIENDS);
        
    }

    /// <summary>
    /// Shows the native share.
    /// </summary>
    public void ShowNativeShare() {

        // Sharing is handled entirely by ApplicationManager.
        Singleton<ApplicationManager>.Instance.OpenNativeShare();
    }

}
