/*
 * Runs the settings screen. UpdateDialog starts a repeating clock and shows the profile picture
 * and the Facebook connect state. It shows a pay-table button inside a machine room, or a
 * referral-code entry in the lobby. Other buttons open privacy, terms and tournament-rule pages in
 * an in-app browser, a support link, or other dialogs, and each of these closes this one. login
 * either migrates a basic lobby user through Facebook, logs out, or logs in and waits for Facebook
 * info and photo events. Close, Accept and OnDestroy undo the timer and the User.PropertyChanged
 * subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ComponentModel = System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SettingsDialog : GenericDialog
{
    public GameObject TimerText, MerdianText;
    public RawImage profilePic;
    public TMP_Text FBLoginText, FBLogoutText;
    public Texture2D DefaultAvatar;
    public GameObject Paytable;
    public GameObject ReferralCode;
    public Button FBButton;
    /// <summary>
    /// Assigned only in UpdateDialog. Close and Accept abort it without a null check, so they
    /// expect UpdateDialog to have run; OnDestroy checks for null instead.
    /// </summary>
    private Run TimerRun;

    public Button closeButton;

    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
        // set time
        TimerRun = Run.Every(0, 1, () =>
        {
            // Shifts UTC back ten hours and shows a 12-hour clock split across two fields: 15:07
            // UTC becomes 05:07, so TimerText reads "05:07" and MerdianText reads "AM".
            DateTime utcNow = DateTime.UtcNow.AddHours(-1 * 10);
            TMP_Text timeText = TimerText.GetComponent<TMP_Text>();
            TMP_Text timeText2 = MerdianText.GetComponent<TMP_Text>();

            // The implicit bool test skips the update when either text component is missing or
            // destroyed.
            if (timeText && timeText2)
            {
                timeText.text = string.Format("{0}:{1:D2}", utcNow.ToString("hh"), utcNow.Minute);
                timeText2.text = utcNow.ToString("tt");
            }
        });

        // grab facebook values
        Singleton<ApplicationManager>.Instance.User.PropertyChanged += UpdateProfilePhoto;

        // Set profile photo
        profilePic.texture = DefaultAvatar;

        // Check if FB logged in
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // Called with no arguments, so the PropertyName filter is skipped and the current
            // picture is applied now; later changes arrive through PropertyChanged.
            UpdateProfilePhoto();
            FBLoginText.gameObject.SetActive(false);
            FBLogoutText.gameObject.SetActive(true);
        }
        else
        {
            FBLoginText.gameObject.SetActive(true);
            FBLogoutText.gameObject.SetActive(false);
        }

        // checkFB
        if(Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Lobby)
        {
            // Outside the lobby, basic users get a disabled Facebook button; in the lobby the
            // button's interactable state is left unchanged.
            FBButton.interactable = !Singleton<ApplicationManager>.Instance.User.isBasicUser();
        }

        // Referral Code
        ReferralCode.SetActive(false);

        // get a pay table check
        Paytable.SetActive(false);  
        if (Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Lobby && Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Invalid)
        {
            Paytable.SetActive(true);    
            Button pButton = Paytable.GetComponent<Button>();
            if(pButton)
            {
                // Clearing the listeners first keeps repeated UpdateDialog calls from stacking
                // click handlers that would each open the pay table.
                pButton.onClick.RemoveAllListeners();
                pButton.onClick.AddListener(delegate
                {   
                    // If no SlotsBaseGame object is found, the click does nothing and the dialog
                    // stays open.
                    GameObject baseGame = Common.SafeFind("SlotsBaseGame");
                    if(baseGame)
                    {
                        Close();
                        baseGame.GetComponent<BaseGame>().LayoutPayTableDialog();
                    }
                });
            }           
        }
        else
        {
            // The referral entry appears only for non-basic users who have not used a code.
            if (!Singleton<ApplicationManager>.Instance.User.ReferralCodeUsed && !Singleton<ApplicationManager>.Instance.User.isBasicUser())
            {
                ReferralCode.SetActive(true);
            }
            Paytable.SetActive(false);    
        }
    }

    /// <summary>
    /// Its UpdateProfile handler is attached to User.PropertyChanged in MigrateBasicUser and
    /// detached in Close and Accept.
    /// </summary>
    MigrationHelper _migrationHelper = new MigrationHelper();
    /// <summary>
    /// Started on DialogManager after login has closed this dialog. It asks whether to fetch the
    /// profile from Facebook and, after the answer and a one-second pause, starts login only on
    /// Yes; a No answer changes nothing.
    /// </summary>
    IEnumerator MigrateBasicUser()
    {
        yield return new WaitForEndOfFrame();
        var t = new Dictionary<string, string> { { "title", "Do you want to complete your profile by fetching it from Facebook ?" } };

        WaitForDialogCompletion nedYesNo = new WaitForDialogCompletion(DialogData.DIALOG.YESNO, t);
        yield return nedYesNo.Show();

        yield return new WaitForSeconds(1);

        if (nedYesNo.isAccept)
        {
            Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
            Singleton<FacebookManager>.Instance.Login();
            // This is added after Close has already run, so the subscription outlives the dialog,
            // while the error event is watched in parallel.
            Singleton<ApplicationManager>.Instance.User.PropertyChanged += _migrationHelper.UpdateProfile;
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.FACEBOOK_FLOW_CANCELLED_OR_ERROR, fbError, "MigrateBasicUser");
        }
        yield return null;
    }

    void fbError(System.Object o, System.EventArgs ea)
    {
        // Unsubscribing first makes the error path run once; dismissing the dialog clears the
        // pending migration and reloads the game.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.FACEBOOK_FLOW_CANCELLED_OR_ERROR, fbError, "fbError");
        var t = new Dictionary<string, string> { { "title", "Error fetching information from Facebook." } };

        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, t, (s) =>
        {
            Singleton<NavigationManager>.Instance.UserData.MigrationPending = false;
            Logger.ReloadGame("facebook_flow_cancel_or_error");
        });
    }

    /// <summary>
    /// A basic user in the lobby goes to migration, after any existing Facebook session is logged
    /// out. Otherwise a logged-in user is logged out and the UI is reset to Connect, and anyone
    /// else starts a login.
    /// </summary>
    public void login()
    {
        if(Singleton<ApplicationManager>.Instance.User.isBasicUser() && Singleton<ApplicationManager>.Instance.CurrentRoom == Machines.Lobby)
        {
            if(Facebook.Unity.FB.IsLoggedIn)
            {
                Singleton<FacebookManager>.Instance.Logout();
            }

            Close();
            Singleton<DialogManager>.Instance.StartCoroutine(MigrateBasicUser());
            return;
        }

        // logging out
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Singleton<FacebookManager>.Instance.Logout();
            profilePic.texture = DefaultAvatar;
            FBLoginText.text = "Connect";
            FBLoginText.gameObject.SetActive(true);
            FBLogoutText.gameObject.SetActive(false);
        }

        // logging in
        else
        {
            // Stays disabled until dlgEvent runs, so this button cannot close the dialog while the
            // login is pending.
            closeButton.interactable = false;
            
            Singleton<FacebookManager>.Instance.Login();

            // Runs for the info and photo event pair: it restores the close button, detaches the
            // photo handler and moves to the full-profile edit step.
            EventHandler dlgEvent = (object o, EventArgs i) =>
            {
                closeButton.interactable = true;

                Singleton<ApplicationManager>.Instance.User.PropertyChanged -= UpdateProfilePhoto;

                Logger.Info("Received photo and info, navigating to edit profile");
                Close();
                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE);
            };

            Singleton<ApplicationManager>.Instance.EvtQueue.PairSubscribeWithoutOrder(Constants.EVENT_TYPE.FACEBOOK_INFO_RECEIVED, Constants.EVENT_TYPE.FACEBOOK_PHOTO_RECEIVED, dlgEvent);
        }
    }

    /// <summary>
    /// The default parameters let it serve both as a direct call and as a PropertyChanged handler;
    /// from the event, only "ProfilePic" changes get through. A null picture leaves the avatar and
    /// the texts unchanged.
    /// </summary>
    void UpdateProfilePhoto(object o = null,  ComponentModel.PropertyChangedEventArgs ea = null)
    {
        if(ea != null && ea.PropertyName != "ProfilePic")
        return;

        Texture2D tex2d = Singleton<ApplicationManager>.Instance.User.ProfilePic;
        if (tex2d != null)
        {
            if (profilePic != null)
            {
                profilePic.texture = tex2d;
            }

            if (FBLoginText != null)
            {
                FBLoginText.gameObject.SetActive(false);
            }

            if (FBLogoutText != null)
            {
                FBLogoutText.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Does the same teardown as Close.
    /// </summary>
    public override void Accept()
    {
        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= UpdateProfilePhoto;
        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= _migrationHelper.UpdateProfile;

        TimerRun.Abort();
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    public override void Close()
    {
        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= UpdateProfilePhoto;
        Singleton<ApplicationManager>.Instance.User.PropertyChanged -= _migrationHelper.UpdateProfile;

        TimerRun.Abort();
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    public void OpenSupport()
    {
        SendEmail();
    }

    /// <summary>
    /// The three browser pages share the same display options; only pageTitle and the URL constant
    /// differ.
    /// </summary>
    public void OpenPP()
    {
        InAppBrowser.DisplayOptions op = new InAppBrowser.DisplayOptions();
        op.displayURLAsPageTitle = false;
        op.backButtonText = "Back";
        op.pageTitle = "Privacy Policy";
        op.barBackgroundColor = "#F0F0F0";
        op.textColor = "#000000";
        op.browserBackgroundColor = "#FFFFFF";
        op.loadingIndicatorColor = "#DDDD00";
        InAppBrowser.OpenURL(Constants.URL_PRIVACY, op);
    }

    public void OpenTOS()
    {
        InAppBrowser.DisplayOptions op = new InAppBrowser.DisplayOptions();
        op.displayURLAsPageTitle = false;
        op.backButtonText = "Back";
        op.pageTitle = "Terms of Service";
        op.barBackgroundColor = "#F0F0F0";
        op.textColor = "#000000";
        op.browserBackgroundColor = "#FFFFFF";
        op.loadingIndicatorColor = "#DDDD00";
        InAppBrowser.OpenURL(Constants.URL_TOS, op);
    }

    public void OpenRAB()
    {
        // Shows the next dialog before closing this one; OpenRateUs and EnterReferralCode follow
        // the same order.
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.REPORT_A_BUG);
        Close();
    }

    public void OpenTournamentRules()
    {
        InAppBrowser.DisplayOptions op = new InAppBrowser.DisplayOptions();
        op.displayURLAsPageTitle = false;
        op.backButtonText = "Back";
        op.pageTitle = "Tournament Rules";
        op.barBackgroundColor = "#F0F0F0";
        op.textColor = "#000000";
        op.browserBackgroundColor = "#FFFFFF";
        op.loadingIndicatorColor = "#DDDD00";
        InAppBrowser.OpenURL(Constants.URL_TOURNAMENT_RULES, op);
    }

    public void OpenRateUs()
    {
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.SURVEY_INTRO);
        Close();
    }

    private void SendEmail()
    {
        // EscapeDataString percent-encodes spaces, brackets and the trailing CRLF (which becomes
        // %0D%0A) so they survive as query values; the user ID is placed in the subject.
        string subject = Uri.EscapeDataString(string.Format("Lucky Cash Slots Support [UserID: {0}]", Singleton<ApplicationManager>.Instance.User.UserId));
        string body = Uri.EscapeDataString("Please describe your issue here: " + "\r\n");
        Application.OpenURL(Constants.URL_SUPPORT + "?subject=" + subject + "&body=" + body);
    }

    private void OnDestroy()
    {
        if(TimerRun != null)
        {
            TimerRun.Abort();
        }

        // Unity's implicit bool on the manager skips the unsubscribe when the manager is already
        // destroyed.
        if (Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.User.PropertyChanged -= UpdateProfilePhoto;
        }
    }

    public void EnterReferralCode()
    {
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.REDEEM_REFERRAL_CODE);

        Close();
    }
}
