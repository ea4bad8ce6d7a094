/*
 * Offers three choices at the start of account creation: Facebook login, entering details by hand,
 * or skipping straight into the FTUE flow. The Facebook route attaches the migration helper's
 * UpdateProfile to user property changes and LoginStatus to Facebook manager changes. The other
 * two routes detach UpdateProfile again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class NavStepAcctCreateChoice : NavStep
{
    public NavStepAcctCreateChoice() : base(NavigationManager. NAV_STEPS.STEP_ACCT_CREATE_CHOICE)
    {

    }

    MigrationHelper _migrationHelper = new MigrationHelper();

    public override void Setup()
    {
    }

    public override void SecondaryAction()
    {
        Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
        // Logs the choice as a dialog_click analytics event labelled been_here_before.
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "account_selection", "account_selection",
          "", "welcome_screen", "", "dialog_click", "been_here_before",
          "", "", "", "");

        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= _migrationHelper.UpdateProfile;
    }

    public override void MainAction()
    {
        Singleton<FacebookManager>.Instance.Login();
        Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
        // Removing before adding keeps a single UpdateProfile subscription if MainAction runs more
        // than once; LoginStatus is handled the same way.
        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= _migrationHelper.UpdateProfile;
        Singleton<ApplicationManager>.Instance.User.PropertyChanged += _migrationHelper.UpdateProfile;
        //Register a callback for failure cases
        Singleton<FacebookManager>.Instance.PropertyChanged -= LoginStatus;
        Singleton<FacebookManager>.Instance.PropertyChanged += LoginStatus;
    }

    //LoginStatus FB
    public void LoginStatus(System.Object o, System.ComponentModel.PropertyChangedEventArgs ea)
    {
        // LoginStatus is one-shot: it detaches on the first PropertyChanged raised, whichever
        // property that names. It shows the failure dialog only when the property is
        // FacebookLoginStatus and the status is false.
        Singleton<FacebookManager>.Instance.PropertyChanged -= LoginStatus;
        if (ea != null && ea.PropertyName == "FacebookLoginStatus" && !Singleton<FacebookManager>.Instance.FacebookLoginStatus)
        {
            Dictionary<string, string> navData = new Dictionary<string, string>();
            navData["title"] = "Failed to fetch data from Facebook!";

            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, navData, (string s) =>
            {
                // Dismissing the one-button dialog returns to the start step.
                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_START);
            });
        }
    }

    private void OnDisable()
    {
        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= _migrationHelper.UpdateProfile;
        Singleton<FacebookManager>.Instance.PropertyChanged -= LoginStatus;
    }

    private void OnDestroy()
    {
        // Each singleton is checked before use, so handlers are removed only from instances that
        // still exist.
        if (Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.User.PropertyChanged -= _migrationHelper.UpdateProfile;
        }

        if (Singleton<FacebookManager>.Instance)
        {
            Singleton<FacebookManager>.Instance.PropertyChanged -= LoginStatus;
        }
    }

    public override void TertiaryAction()
    {
        // Skipping clears MigrationPending before the FTUE flow starts.
        Singleton<NavigationManager>.Instance.UserData.MigrationPending = false;
        Singleton<SessionInitializer>.Instance.StartValidFTUEStep();
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "account_selection", "account_selection",
          "", "welcome_screen", "", "dialog_click", "acct_create_choice",
          "", "", "", "");

        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= _migrationHelper.UpdateProfile;
    }
}
