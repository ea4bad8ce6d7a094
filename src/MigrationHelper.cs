/*
 * Gates an account migration on profile data arriving from Facebook, then drives the email step
 * and reads the server's migration status. UpdateProfile serves as the User.PropertyChanged
 * handler and counts profile field changes under a lock. Once the count reaches the threshold, it
 * swaps that subscription for a MIGRATE_USER_STATUS subscription. It then either aborts on a
 * missing email or sends the user to the email re-entry step. onEmailVerifyCode handles the single
 * server reply.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Pathfinding.Serialization.JsonFx;

public class MigrationHelper  {
    private int currentFBItems = 0;
    /// <summary>
    /// Nine field names are counted below, and repeated changes to the same field count again, so
    /// this threshold counts notifications, not distinct fields.
    /// </summary>
    private int fbItemsNeeded = 9;
    private object thisLock = new object ();

    public void UpdateProfile(object o = null, PropertyChangedEventArgs ea = null) {
        // The lock keeps the increment, the threshold check and the one-time handover atomic when
        // notifications overlap.
        lock (thisLock) {
            if (ea != null) {
                Logger.Info("Update Profile Called with " + ea.PropertyName);
                switch (ea.PropertyName) {
                    case "FirstName":
                    case "LastName":
                    case "Email":
                    case "Gender":
                    case "CountryCode":
                    case "Birthday":
                    case "BirthMonth":
                    case "BirthYear":
                    case "ProfilePic":
                        currentFBItems++;
                        break;
                    default:
                        break;
                }
            }

            // A call with null args skips counting but still reaches this check.
            if (currentFBItems >= fbItemsNeeded) {
                Logger.Info("all items received from fb, proceeding with migration");
                Singleton<ApplicationManager>.Instance.User.PropertyChanged -= UpdateProfile;

                // The status handler is registered before the forward action can send MIGRATEUSER,
                // so the reply cannot arrive unhandled.
                Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.MIGRATE_USER_STATUS,
                    onEmailVerifyCode);
                if (string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.Email)) {
                    Dictionary<string, string> d = new Dictionary<string, string>();
                    d["title"] =
                        "Invalid Email, Either the email doesnt exist or Facebook doesnt have email permissions";
                    Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, d, (s) => {
                        Singleton<NavigationManager>.Instance.UserData.MigrationPending = false;
                        Logger.ReloadGame("invalid_email");
                    });
                    return;
                }

                // Declared before it is assigned so the lambda can refer to itself and
                // unsubscribe, which makes the forward action run once.
                Action fwdAction = null;
                fwdAction = () => {
                    NavStepEmailReenter.ForwardAction -= fwdAction;
                    Singleton<NavigationManager>.Instance
                        .ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
                    Singleton<ApplicationManager>.Instance
                        .API.MIGRATEUSER(Singleton<ApplicationManager>.Instance.User.Email, true);
                };

                NavStepEmailReenter.ForwardAction += fwdAction;
                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_EMAIL_REENTER);
            }
        }
    }

    public void onEmailVerifyCode(System.Object sender, System.EventArgs i) {
        // Unsubscribes first, so only the first status reply is processed.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.MIGRATE_USER_STATUS, onEmailVerifyCode);
        JSONNode responseData = ((EventQueueArgs)i).Item.data["data"];
        Singleton<NavigationManager>.Instance.UserData.lastServerResponse = responseData;
        // Status values other than the three cases below are ignored.
        string status = (string)responseData["status"];
        switch (status) {
            case "no_existing_user":
                Logger.Warn("Bad State no_existing_user");
                return;
            case "success":
                JSONNode fl_token = responseData["full_token"];
                Run.Coroutine(Singleton<NavigationManager>.Instance.beginMigrate((string)fl_token));
                return;
            case "access_code":
                NavigationManager.NAV_STEPS nextStep = NavigationManager.NAV_STEPS.STEP_EMAIL_VERIFY;
                // The prefix is stored before navigating to the verify step.
                Singleton<NavigationManager>.Instance.UserData.AccessCodePrefix = (string) responseData["prefix"];
                Singleton<NavigationManager>.Instance.ChangeStep(nextStep);
                return;
            default:
                break;
        }
    }

	
}
