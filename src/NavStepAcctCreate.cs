/*
 * Drives the short account form, which collects a first name and an email prefilled from the
 * current user. Submitting with both filled stores them on the user, subscribes onEmailVerifyCode
 * to MIGRATE_USER_STATUS, requests MIGRATEUSER and shows the please-wait step. The handler then
 * routes by the status the server returns. Skipping goes to the FTUE flow when it is available,
 * otherwise to the lobby.
 */
using CommonExtensions;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using static Constants;
using System;
using UnityEngine.UI;

class NavStepAcctCreate : NavStep
{
    public NavStepAcctCreate() : base(NavigationManager.NAV_STEPS.STEP_INVALID)
    {

    }

    public override void Setup()
    {
        NavStepAcctCreateData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepAcctCreateData>();
        // Null or empty user values become empty text, so the field never keeps whatever it held
        // before.
        pbData.NameInputField.GetComponent<TMP_InputField>().text = string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName) ? "" : Singleton<ApplicationManager>.Instance.User.FirstName;
        pbData.EmailInputField.GetComponent<TMP_InputField>().text = string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.Email) ? "" : Singleton<ApplicationManager>.Instance.User.Email;
    }

    public override void SecondaryAction()
    {
        if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
        {
            Singleton<SessionInitializer>.Instance.StartValidFTUEStep();
        }
        else
        {
            Singleton<NavigationManager>.Instance.TransitionToLobby();
        }
    }

    public override void MainAction()
    {
        NavStepAcctCreateData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepAcctCreateData>();
        string firstname = pbData.NameInputField.GetComponent<TMP_InputField>().text;
        string email = pbData.EmailInputField.GetComponent<TMP_InputField>().text;

        // Only emptiness is checked, so any non-empty email is passed to the server. A blank field
        // shows a red message and leaves the user untouched.
        if (firstname != "" && email != "")
        {            
            Singleton<ApplicationManager>.Instance.User.Email = email;
            Singleton<ApplicationManager>.Instance.User.FirstName = firstname;

            // The subscription is made before MIGRATEUSER is sent, so the status event cannot
            // arrive with no handler attached.
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EVENT_TYPE.MIGRATE_USER_STATUS, onEmailVerifyCode);
            Singleton<ApplicationManager>.Instance.API.MIGRATEUSER(Singleton<ApplicationManager>.Instance.User.Email, true, "");
            Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
        }
        else
        {
            pbData.SpeechText.GetComponent<TMP_Text>().text = "Invalid Values!";
            pbData.SpeechText.GetComponent<TMP_Text>().color = Color.red;
        }
    }

    public void onEmailVerifyCode(object sender, EventArgs i)
    {
        // Unsubscribes first, making the handler one-shot per submit; the next MainAction
        // subscribes it again.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EVENT_TYPE.MIGRATE_USER_STATUS, onEmailVerifyCode);
        EventQueueArgs ItemEvent = (EventQueueArgs)i;
        JSONNode data = ItemEvent.Item.data["data"];
        JSONNode error = ItemEvent.Item.data["error"];
        NavStepAcctCreateData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepAcctCreateData>();

        // A non-null error short-circuits: its message is shown in red on the current step's
        // speech text, and the response is not stored as lastServerResponse.
        if (error != null)
        {
            pbData.SpeechText.GetComponent<TMP_Text>().text = (string)error["message"];
            pbData.SpeechText.GetComponent<TMP_Text>().color = Color.red;
            return;
        }

        Singleton<NavigationManager>.Instance.UserData.lastServerResponse = data;

        switch ((string)data["status"])
        {
            case "success":
                // On success the full_token string is handed to NavigationManager's beginMigrate
                // coroutine while the please-wait step is shown.
                JSONNode fullToken = data["full_token"];
                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
                Singleton<NavigationManager>.Instance.StartCoroutine(Singleton<NavigationManager>.Instance.beginMigrate((string)fullToken));
                return;
            case "access_code":
                // access_code and backoff behave alike. The prefix is saved only when the server
                // sends one, so otherwise an older AccessCodePrefix remains. The email verify step
                // then opens.
                if (data["prefix"] != null)
                    Singleton<NavigationManager>.Instance.UserData.AccessCodePrefix = (string)data["prefix"];
                NavigationManager.NAV_STEPS previousStep = NavigationManager.NAV_STEPS.STEP_EMAIL_VERIFY;
                Singleton<NavigationManager>.Instance.ChangeStep(previousStep);
                return;
            case "backoff":
                if (data["prefix"] != null)
                    Singleton<NavigationManager>.Instance.UserData.AccessCodePrefix = (string)data["prefix"];
                NavigationManager.NAV_STEPS _previousStep = NavigationManager.NAV_STEPS.STEP_EMAIL_VERIFY;
                Singleton<NavigationManager>.Instance.ChangeStep(_previousStep);
                return;
            case "no_existing_user":
                // no_existing_user only logs a warning. It, the other listed statuses and any
                // unknown status leave the current step as it is.
                Logger.Warn("Bad State no_existing_user", "onEmailVerifyCode");
                break;
            case "invalid_email":
            case "bad_data":
            case "number_rate":                
            default:
                break;
        }
    }
}
