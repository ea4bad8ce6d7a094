/*
 * Drives the email lookup step of an account migration flow. Setup wires the name input field so
 * the enabled and disabled buttons swap as text appears or disappears. MainAction stores the typed
 * email on the user, sends it with MIGRATEUSER, listens for MIGRATE_USER_STATUS and switches to
 * the please-wait step. onEmailResponse then either shows an error in the speech text, starts the
 * migration coroutine with the returned token, or records the access-code prefix and moves to the
 * email verify step. Every handler looks its data up through the current step GameObject, so it
 * reads whichever step is showing when it runs.
 */
using System;
using UnityEngine;
using TMPro;
using Pathfinding.Serialization.JsonFx;

class NavStepEmailSearch :  NavStep {

    public NavStepEmailSearch() : base(NavigationManager.NAV_STEPS.STEP_EMAIL_SEARCH)
    {
    }

    public override void Setup()
    {
        NavStepEmailSearchData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailSearchData>();

        TMP_InputField inputField = ds.NameInputField.GetComponent<TMP_InputField>();
        if (inputField)
        {
            // Clearing the listeners first keeps repeated Setup calls from stacking handlers on
            // the same field, but it also drops any other listeners on onValueChanged.
            inputField.onValueChanged.RemoveAllListeners();
            // The new text passed in is ignored, because OnValueChange reads the field itself.
            inputField.onValueChanged.AddListener((string v) => {
                OnValueChange();
            });
        }
    }

    void OnValueChange()
    {
        NavStepEmailSearchData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailSearchData>();
        // Any non-empty text, even one space, shows the enabled button, and empty text shows the
        // disabled one, so exactly one of the two is active after each call.
        if (ds.NameInputField.GetComponent<TMP_InputField>().text.Length > 0)
        {
            ds.EnableButton.gameObject.SetActive(true);
            ds.DisabledButton.gameObject.SetActive(false);
        }
        else
        {
            ds.EnableButton.gameObject.SetActive(false);
            ds.DisabledButton.gameObject.SetActive(true);
        }
    }
    

    public override void MainAction()
    {
        TMP_InputField inputField = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailSearchData>().NameInputField.GetComponent<TMP_InputField>();
        if (inputField)
        {
            // The email is saved on the user before the request so that NavStepEmailVerify can
            // resend it with the pin after this field is gone.
            ApplicationManager.Instance.User.Email = inputField.text;
            ApplicationManager.Instance.API.MIGRATEUSER(inputField.text, false);

            // onEmailResponse removes this subscription on the first MIGRATE_USER_STATUS event it
            // receives.
            ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.MIGRATE_USER_STATUS, onEmailResponse);
        }

        // This runs even when the input field is missing, and then no request or subscription is
        // made.
        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
    }

    public void onEmailResponse(object sender, EventArgs i)
    {
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.MIGRATE_USER_STATUS, onEmailResponse);
        // Returning to this step before the lookup below makes GetCurrentStepGameObject resolve to
        // this step's data rather than the please-wait screen.
        NavigationManager.Instance.ChangeStep(STEP_ID);
        EventQueueArgs ev = (EventQueueArgs)i;
        JSONNode DATA = ev.Item.data["data"];
        JSONNode ERROR = ev.Item.data["error"];
        NavStepEmailSearchData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailSearchData>();
        // A non-null error node wins, and the status is never read.
        if (ERROR != null)
        {
            JSONNode MESSAGE = ERROR["message"];

            // The screen stays on this step because ChangeStep(STEP_ID) has already run.
            ds.SpeechText.GetComponent<TMP_Text>().text = "Oops\n "+ (string)MESSAGE;
            return;
        }


        // This is saved only when there is no error, and NavStepEmailVerify.Setup later reads
        // user, photo and status from it.
        NavigationManager.Instance.UserData.lastServerResponse = DATA;
        JSONNode status = DATA["status"];
        // sid defaults to this step, so the branches that only set text end with one more
        // ChangeStep to the same step.
        NavigationManager.NAV_STEPS sid = STEP_ID;
        switch ((string)status)
        {
            case "no_existing_user":
                ds.SpeechText.GetComponent<TMP_Text>().text = "Oops\n We didnt find an account with that email. Try again!";
                break;
            case "success":
                JSONNode token = DATA["full_token"];
                // On success the screen goes back to please-wait and full_token is handed to
                // beginMigrate as a coroutine. The return skips the final ChangeStep, which would
                // otherwise bring this step back.
                NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
                NavigationManager.Instance.StartCoroutine(NavigationManager.Instance.beginMigrate((string)token));
                return;
            case "access_code":
                Logger.Warn("set migration pending to true");
                // For access_code, the server prefix is kept because NavStepEmailVerify shows it
                // beside the pin field and puts it in front of the typed code.
                NavigationManager.Instance.UserData.MigrationPending = true;
                sid = NavigationManager.NAV_STEPS.STEP_EMAIL_VERIFY;
                NavigationManager.Instance.UserData.AccessCodePrefix = (string)DATA["prefix"];
                NavigationManager.Instance.ChangeStep(sid);
                return;
            default:
                // Any other status is shown raw, except one whose JSON text contains
                // invalid_email, which is shown as Invalid Email.
                ds.SpeechText.GetComponent<TMP_Text>().text = "Try Again! \n" + ((status.ToString().Contains("invalid_email"))? "Invalid Email":(string)status);
                break;
        }

        NavigationManager.Instance.ChangeStep(sid);
    }

    public override void SecondaryAction()
    {
        // The secondary button leaves the lookup for full account creation.
        NavigationManager.NAV_STEPS targetStep = NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO;
        NavigationManager.Instance.ChangeStep(targetStep);
    }
    public override void TertiaryAction()
    {
        // The tertiary button goes back to the start step.
        NavigationManager.NAV_STEPS targetStep = NavigationManager.NAV_STEPS.STEP_START;
        NavigationManager.Instance.ChangeStep(targetStep);
    }

}
