/*
 * Shows the final profile summary after sign-in or migration. Setup fills in the name, email,
 * country, level and picture, and refreshes them on every USER_PROFILE event and every user
 * PropertyChanged. Init also fills in the referral code when the ReferralCode property of UserData
 * changes. MainAction and SecondaryAction clear MigrationPending, leave the step and remove all
 * three subscriptions.
 */
using System;
using UnityEngine;
using System.ComponentModel;
using CommonExtensions;

class NavStepFinal : NavStep
{
    /// <summary>
    /// Set by Init and OnReferralCodeChanged, and used by MainAction to disable its button. It
    /// stays null if no step object or data component was found.
    /// </summary>
    private NavStepFinalData ds;

    public NavStepFinal() : base(NavigationManager.NAV_STEPS.STEP_FINAL)
    {
    }

    public override void Setup()
    {
        Init();
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.USER_PROFILE, UpdateProfile);
        // These two subscriptions stay until MainAction or SecondaryAction removes them.
        ApplicationManager.Instance.User.PropertyChanged += UpdateProfile;
    }

    private void Init()
    {
        GameObject t = NavigationManager.Instance.GetCurrentStepGameObject();
        if (t)
        {
            ds = t.GetComponent<NavStepFinalData>();
            if (ds)
            {
                ds.Name.text = ApplicationManager.Instance.User.FirstName;
                ds.Email.text = ApplicationManager.Instance.User.Email;
                // Only the code US is spelled out, and any other country code is shown as stored.
                ds.Country.text = ApplicationManager.Instance.User.CountryCode == "US" ? "United States" : ApplicationManager.Instance.User.CountryCode;
                ds.LevelText.text = ApplicationManager.Instance.User.CurrentXPLevel.Level.ToString();
                ds.ProfilePicObject.SetActive(true);
                if (ApplicationManager.Instance.User.ProfilePic != null)
                    ds.ProfilePic.texture = ApplicationManager.Instance.User.ProfilePic;
                // Init runs on every profile update, so removing before adding keeps referral
                // handlers from stacking.
                NavigationManager.Instance.UserData.PropertyChanged -= OnReferralCodeChanged;
                NavigationManager.Instance.UserData.PropertyChanged += OnReferralCodeChanged;
                // Called with no arguments, so ea is null and the property-name filter below is
                // skipped.
                OnReferralCodeChanged();
            }
        }
    }

    private void OnReferralCodeChanged(object o = null, PropertyChangedEventArgs ea = null)
    {
        // Changes to any other UserData property are ignored.
        if (ea != null && ea.PropertyName != "ReferralCode")
            return;

        GameObject t = NavigationManager.Instance.GetCurrentStepGameObject();
        if (t)
        {
            ds = t.GetComponent<NavStepFinalData>();
            // A null or empty ReferralKey leaves the referral field untouched.
            if (ds && !string.IsNullOrEmpty(NavigationManager.Instance.UserData.ReferralKey))
            {
                ReferralCode refcode = t.GetComponent<ReferralCode>();
                if (t)
                {
                    refcode.CodeField.text = NavigationManager.Instance.UserData.ReferralKey;
                    // Check runs after the key is written into the code field.
                    refcode.Check();
                }
            }
        }
    }

    /// <summary>
    /// The two overloads let one Init refresh serve both the user's PropertyChanged event and the
    /// event queue's handler signature.
    /// </summary>
    private void UpdateProfile(object o, PropertyChangedEventArgs ea)
    {
        Init();
    }
    private void UpdateProfile(object o = null, EventArgs ea = null)
    {
        Init();
    }

    public override void MainAction()
    {
        if (ds != null)
        {
            ds.MainActionButton.interactable = false;
        }
        NavigationManager.Instance.UserData.MigrationPending = false;

        // If an FTUE is available the session starts its next valid step, and otherwise the
        // navigation overlay is hidden.
        if (ApplicationManager.Instance.User.IsFTUEAvailable)
        {
            SessionInitializer.Instance.StartValidFTUEStep();
        }
        else
        {
            NavigationManager.Instance.Hide();
        }

        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_PROFILE, UpdateProfile);
        ApplicationManager.Instance.User.PropertyChanged -= UpdateProfile;
        NavigationManager.Instance.UserData.PropertyChanged -= OnReferralCodeChanged;


    }

    public override void SecondaryAction()
    {
        // The secondary button clears MigrationPending just as MainAction does, but opens full
        // profile editing instead.
        NavigationManager.Instance.UserData.MigrationPending = false;

        NavigationManager.NAV_STEPS targetStep = NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE;
        NavigationManager.Instance.ChangeStep(targetStep);
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_PROFILE, UpdateProfile);
        ApplicationManager.Instance.User.PropertyChanged -= UpdateProfile;
        NavigationManager.Instance.UserData.PropertyChanged -= OnReferralCodeChanged;
    }

}
