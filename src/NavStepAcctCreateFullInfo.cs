/*
 * Runs the full account details form. Setup prefills names, gender, birthday, country and picture
 * from the user and starts a half-second poll that enables Submit only when first name and email
 * are set. Submit copies the entries onto the user, marks a migration pending, and defers the
 * MIGRATEUSER request to a one-shot action on NavStepEmailReenter.ForwardAction before opening the
 * email re-enter step. onEmailVerifyCode then handles the MIGRATE_USER_STATUS reply, and
 * TertiaryAction autofills the form from Facebook.
 */
using static Constants;
using System;
using UnityEngine;
using CommonExtensions;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

class NavStepAcctCreateFullInfo : NavStep
{
    /// <summary>
    /// Handle to the repeating CheckInputs timer, kept so it can be aborted when the form is left.
    /// </summary>
    Run InputRun;
    /// <summary>
    /// Static, so all instances share it. It holds the deferred migrate action still attached to
    /// NavStepEmailReenter.ForwardAction, which lets a later submit detach it.
    /// </summary>
    static System.Action PendingEmailVerify;
    public NavStepAcctCreateFullInfo() : base(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO)
    {

    }

    public override void Setup()
    {
        // The parameterless overload forwards with null; navData is not read in either case.
        Setup(null);
    }

    public override void Setup(Dictionary<string, string> navData = null)
    {
        UserData ud = Singleton<ApplicationManager>.Instance.User;
        NavStepEditFullProfileData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
        // An empty user first name falls back to the Facebook first name kept in
        // NavigationManager's UserData.
        pbData.FirstNameInputField.GetComponent<TMP_InputField>().text = string.IsNullOrEmpty(ud.FirstName) ? Singleton<NavigationManager>.Instance.UserData.FBFirstName : ud.FirstName;
        pbData.LastNameInputField.GetComponent<TMP_InputField>().text = ud.LastName;
        pbData.GenderField.GetComponent<TMP_Text>().text = ud.Gender == string.Empty ? "" : ud.Gender.ToFirstLetterUpper();
        
        // The birthday is blank when month and day are both "0" or both empty. Otherwise, month
        // "3" and day "14" become the friendly name GetFriendlyMonthName gives for 3, a space,
        // then 14.
        if ((ud.BirthMonth == "0" && ud.Birthday == "0") || (ud.BirthMonth == string.Empty && ud.Birthday == string.Empty))
        {
            pbData.BirthdayField.GetComponent<TMP_Text>().text = "";
        }
        else
        {
            pbData.BirthdayField.GetComponent<TMP_Text>().text = string.Format("{0} {1}", Constants.SafeConvertInt32(ud.BirthMonth).GetFriendlyMonthName(), ud.Birthday);
        }
        
        // A year of "0" is shown as empty, and the country code is upper-cased.
        pbData.BirthyearField.GetComponent<TMP_Text>().text = ud.BirthYear == "0" ? "" : ud.BirthYear;
        pbData.CountryField.GetComponent<TMP_Text>().text = ud.CountryCode == string.Empty ? "" : ud.CountryCode.ToUpper();

        if (ud.ProfilePic != null)
        {
            pbData.ProfilePic.GetComponent<RawImage>().texture = (Texture)ud.ProfilePic;
        }

        // Run a periodic check on all inputs
        InputRun = Run.Every(0, 0.5f, () =>
        {
            CheckInputs();
        });
    }

    private void CheckInputs()
    {
        NavStepEditFullProfileData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
        string mFirstName = pbData.FirstNameInputField.GetComponent<TMP_InputField>().text;
        string mEmail = pbData.EmailField.GetComponent<TMP_InputField>().text;

        // Last name is optional; only first name and email gate Submit.
        if (mFirstName == "" || mEmail == "")
        {
            pbData.SubmitButton.interactable = false;
        }
        else
        {
            pbData.SubmitButton.interactable = true;
        }
    }

    public override void TertiaryAction()
    {
        //  Fb auofill
        GameObject navGameObj = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject();
        NavStepEditFullProfileData pbData = navGameObj.GetComponent<NavStepEditFullProfileData>();

        // Submit stays disabled from the login request until either UIUpdate or FlowCancelled
        // re-enables it.
        pbData.FBText.text = "Fetching from Facebook...";
        pbData.SubmitButton.interactable = false;
        Singleton<FacebookManager>.Instance.Login();
        EventHandler UIUpdate = new EventHandler((object o, EventArgs ea) => { });
        UIUpdate = (object o, EventArgs i) =>
        {
            pbData.FBText.text = "Autofill from Facebook";
            pbData.SubmitButton.interactable = true;
            FillUIWithUserData(pbData);
        };

        EventHandler FlowCancelled = new EventHandler((object o, EventArgs ea) => { });
        FlowCancelled = (object o, EventArgs i) =>
        {
            pbData.FBText.text = "Autofill from Facebook";
            pbData.SubmitButton.interactable = true;
        };

        // UIUpdate runs once both the Facebook info and photo events have arrived, in either
        // order. It then copies the refreshed user data into the form.
        Singleton<ApplicationManager>.Instance.EvtQueue.PairSubscribeWithoutOrder(EVENT_TYPE.FACEBOOK_INFO_RECEIVED,
                                                                                  EVENT_TYPE.FACEBOOK_PHOTO_RECEIVED,
                                                                                  UIUpdate);
        // A cancelled or failed Facebook flow only resets the label and re-enables Submit, leaving
        // the fields as they were.
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EVENT_TYPE.FACEBOOK_FLOW_CANCELLED_OR_ERROR, FlowCancelled);
    }

    public void FillFakeProfile(NavStepEditFullProfileData ds)
    {
        UserData ud = Singleton<ApplicationManager>.Instance.User;
        // Overwrites every profile field on the user with random values and a picture loaded from
        // the poster1 resource, then shows them in the form.
        ud.FirstName = Common.GenerateRandom(Common.RANDOM_TYPE.FIRST_NAME);
        ud.LastName = Common.GenerateRandom(Common.RANDOM_TYPE.LAST_NAME);
        ud.Gender = Common.GenerateRandom(Common.RANDOM_TYPE.GENDER);
        ud.Birthday = Common.GenerateRandom(Common.RANDOM_TYPE.BIRTHDAY);
        ud.BirthMonth = Common.GenerateRandom(Common.RANDOM_TYPE.BIRTHMONTH);
        ud.BirthYear = Common.GenerateRandom(Common.RANDOM_TYPE.BIRTHYEAR);
        ud.CountryCode = Common.GenerateRandom(Common.RANDOM_TYPE.COUNTRY_CODE);
        ud.Email = Common.GenerateRandom(Common.RANDOM_TYPE.EMAIL);
        ud.ProfilePic = Resources.Load("poster1") as Texture2D;
        FillUIWithUserData(ds);
    }

    // Fill updated user info into Data Entry UI Fields
    private void FillUIWithUserData(NavStepEditFullProfileData ds)
    {
        UserData ud = Singleton<ApplicationManager>.Instance.User;
        // Names and gender are shown with the first letter upper-cased. Unlike Setup, no zero or
        // empty value is blanked here.
        ds.FirstNameInputField.GetComponent<TMP_InputField>().text = ud.FirstName.ToFirstLetterUpper();
        ds.LastNameInputField.GetComponent<TMP_InputField>().text = ud.LastName.ToFirstLetterUpper();
        ds.GenderField.GetComponent<TMP_Text>().text = ud.Gender.ToFirstLetterUpper();
        ds.BirthdayField.GetComponent<TMP_Text>().text = string.Format("{0} {1}", Constants.SafeConvertInt32(ud.BirthMonth).GetFriendlyMonthName(), ud.Birthday);
        ds.BirthyearField.GetComponent<TMP_Text>().text = ud.BirthYear;
        ds.CountryField.GetComponent<TMP_Text>().text = ud.CountryCode;
        ds.EmailField.GetComponent<TMP_InputField>().text = ud.Email;
        ds.ProfilePic.GetComponent<RawImage>().texture = (Texture)ud.ProfilePic;
    }

    public override void SecondaryAction()
    {
        // Stops the input poll before leaving, so CheckInputs no longer runs.
        if (InputRun != null)
        {
            InputRun.Abort();
        }

        // Going back leads to the start step when FTUE is available, otherwise straight to the
        // lobby.
        if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
        {
            Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_START);
        }
        else
        {
            Singleton<NavigationManager>.Instance.TransitionToLobby();
        }
    }

    public override void MainAction()
    {
        UserData ud = Singleton<ApplicationManager>.Instance.User;
        NavStepEditFullProfileData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
        string mFirstName = pbData.FirstNameInputField.GetComponent<TMP_InputField>().text;
        string mLastName = pbData.LastNameInputField.GetComponent<TMP_InputField>().text;
        string mEmail = pbData.EmailField.GetComponent<TMP_InputField>().text;
        Logger.Info(string.Format("Input Values: {0}/{1}/{2}", mFirstName, mLastName, mEmail));

        // Same rule as CheckInputs: first name and email must be non-empty, while last name may be
        // blank.
        if (mFirstName != "" && mEmail != "")
        {
            Logger.Info("Name and Email valid, proceeding to migrate");
            if (InputRun != null)
            {
                InputRun.Abort();
            }
            pbData.SubmitButton.interactable = false;
            ud.Email = mEmail;
            ud.FirstName = mFirstName;
            ud.LastName = mLastName;
            // A picture chosen on the edit full profile step replaces the current one. It is
            // flagged as a local change, not one from Facebook.
            NavStepEditFullProfile editProfile = (NavStepEditFullProfile)Singleton<NavigationManager>.Instance.GetFTUEStep(NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE);
            if (editProfile.selectedPic != null)
            {
                ud.ProfilePic = editProfile.selectedPic;
                ud.PicUpdatedLocally = true;
                ud.PicUpdatedByFB = false;
            }

            // MigrationPending is set before the email step; skipping on the choice step sets it
            // back to false.
            Singleton<NavigationManager>.Instance.UserData.MigrationPending = true;

            // A deferred action left from an earlier submit is detached and onEmailVerifyCode is
            // unsubscribed. A repeated submit therefore leaves one forward action and one status
            // handler.
            if (PendingEmailVerify != null)
            {
                NavStepEmailReenter.ForwardAction -= PendingEmailVerify;
                PendingEmailVerify = null;
                Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EVENT_TYPE.MIGRATE_USER_STATUS, onEmailVerifyCode);
            }
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EVENT_TYPE.MIGRATE_USER_STATUS, onEmailVerifyCode);

            System.Action emailVerify = null;
            // emailVerify detaches itself and clears PendingEmailVerify before acting, so it runs
            // once. It reads User.Email at the moment it runs rather than using mEmail.
            emailVerify = () =>
            {
                NavStepEmailReenter.ForwardAction -= emailVerify;
                PendingEmailVerify = null;
                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
                Singleton<ApplicationManager>.Instance.API.MIGRATEUSER(Singleton<ApplicationManager>.Instance.User.Email, true, "");
            };
            NavStepEmailReenter.ForwardAction += emailVerify;
            PendingEmailVerify = emailVerify;
            // MIGRATEUSER is not sent here; it waits until NavStepEmailReenter raises
            // ForwardAction.
            Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_EMAIL_REENTER);

        }
        else
        {
            Logger.Info("Name and Email invalid");
            pbData.DefaultHeader.GetComponent<TMP_Text>().text = "Name/Email is mandatory";
            pbData.DefaultHeader.GetComponent<TMP_Text>().color = Color.red;
        }
    }
    
    public void onEmailVerifyCode(object sender, EventArgs i)
    {
        // Unsubscribes first, so each status reply is handled once and the next one needs a new
        // submit.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EVENT_TYPE.MIGRATE_USER_STATUS, onEmailVerifyCode);
        EventQueueArgs ItemEvent = (EventQueueArgs)i;
        JSONNode data = ItemEvent.Item.data["data"];
        JSONNode error = ItemEvent.Item.data["error"];
        
        // On an error the form is reopened first, so the header written next belongs to this
        // step's object and not to the please-wait step.
        if (error != null)
        {
            Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
            NavStepEditFullProfileData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
            pbData.DefaultHeader.GetComponent<TMP_Text>().text = (string)error["message"];
            pbData.DefaultHeader.GetComponent<TMP_Text>().color = Color.red;
            return;
        }

        Singleton<NavigationManager>.Instance.UserData.lastServerResponse = data;

        switch ((string)data["status"])
        {
            case "success":
                // Success aborts the poll, shows the please-wait step and starts beginMigrate with
                // the full_token string.
                JSONNode fullToken = data["full_token"];
                if (InputRun != null)
                {
                    InputRun.Abort();
                }

                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
                Singleton<NavigationManager>.Instance.StartCoroutine(Singleton<NavigationManager>.Instance.beginMigrate((string)fullToken));
                return;
            case "access_code":
            case "backoff":
                // The prefix is saved only when present, then the poll is stopped and the email
                // verify step opens.
                if (data["prefix"] != null)
                    Singleton<NavigationManager>.Instance.UserData.AccessCodePrefix = (string)data["prefix"];
                if (InputRun != null)
                {
                    InputRun.Abort();
                }
                NavigationManager.NAV_STEPS previousStep = NavigationManager.NAV_STEPS.STEP_EMAIL_VERIFY;
                Singleton<NavigationManager>.Instance.ChangeStep(previousStep);
                return;
            case "no_existing_user":
            case "invalid_email":
                // These statuses reopen the form and show the raw status text, such as
                // invalid_email, in red. The logged warning text is the same for both.
                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
                NavStepEditFullProfileData pbData = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
                pbData.DefaultHeader.GetComponent<TMP_Text>().text = (string)data["status"];
                pbData.DefaultHeader.GetComponent<TMP_Text>().color = Color.red;
                Logger.Warn("Bad State no_existing_user", "onEmailVerifyCode");
                break;
            // Any other status leaves the current step unchanged.
            default:
                break;
        }
    }

    public override void MainAction(string data)
    {
        // Delegates to the edit full profile step's MainAction(string); this is the same step
        // whose selectedPic MainAction reads.
        Singleton<NavigationManager>.Instance.GetFTUEStep(NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE).MainAction(data);
    }
}
