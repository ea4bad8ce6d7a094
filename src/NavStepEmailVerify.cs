/*
 * Drives the pin entry step that follows the email lookup. Setup fills the screen from the user
 * and from the last stored server response: the access-code prefix, the name, the email, a profile
 * picture fetched over HTTP, and a backoff message when the stored status is backoff. MainAction
 * joins the prefix with the typed code, resends the saved email through MIGRATEUSER with that pin,
 * and waits on please-wait for one MIGRATE_USER_STATUS event. onEmailResponse then starts the
 * migration on success, redraws the step after a rejected code, or shows a backoff or error
 * message. SpeechText slot 0 holds messages and slot 1 holds the email.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using TMPro;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;

class NavStepEmailVerify : NavStep {
    /// <summary>
    /// This size is applied only when the shared default avatar texture is used, and downloaded
    /// pictures keep the image's current size.
    /// </summary>
    Vector2 DefaultAvatarSize = new Vector2(200, 200);

    public NavStepEmailVerify() : base(NavigationManager.NAV_STEPS.STEP_EMAIL_VERIFY)
    {
        
    }
    void DownloadPic(string url, RawImage r)
    {
        // The coroutine is hosted on NavigationManager, and the RawImage is set whenever the
        // request completes.
        NavigationManager.Instance.StartCoroutine(_downloadPic(url, r));
    }

    IEnumerator _downloadPic(string url, RawImage r)
    {
        HTTPRequest req = new HTTPRequest(new System.Uri(url));
        yield return req.Send();
        // A failed request, a missing response or data that does not decode to a texture leaves
        // the RawImage unchanged. The request is disposed whether or not a texture was set.
        if (req.Response != null && req.Response.IsSuccess)
        {
            Texture2D tex = req.Response.DataAsTexture2D;
            if (tex != null)
            {
                Logger.Info(String.Format("downloaded {0} Cache: {1}", url, req.Response.IsFromCache));
                r.texture = tex;
            }
        }
        req.Dispose();
    }

    public override void Setup()
    {
        // DATA is the data node most recently saved by an onEmailResponse handler, either in
        // NavStepEmailSearch or in this class.
        JSONNode DATA = NavigationManager.Instance.UserData.lastServerResponse;


        NavStepEmailVerifyData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailVerifyData>();
        ds.LeftPinText.GetComponent<TMP_Text>().text = NavigationManager.Instance.UserData.AccessCodePrefix;
        // The server's display_name is used only when FirstName equals string.Empty.
        ds.NameText.GetComponent<TMP_Text>().text = ApplicationManager.Instance.User.FirstName == string.Empty ? DATA["user"]["display_name"].sanitizeJSON() : ApplicationManager.Instance.User.FirstName;
        ds.SpeechText[1].GetComponent<TMP_Text>().text = ApplicationManager.Instance.User.Email;
        // With no local profile picture, the photo URL from the response is downloaded. With no
        // photo entry, the default avatar is used at DefaultAvatarSize, but only if one is loaded.
        if(ApplicationManager.Instance.User.ProfilePic == null)
        {
            ds.ProfilePicObject.SetActive(true);
            if (DATA["user"]["photo"] != null)
            {
                string u = DATA["user"]["photo"].sanitizeJSON();
                DownloadPic(u, ds.ProfilePicImage.GetComponent<RawImage>());
            }
            else
            {
                if (LobbyData.Instance.DefaultAvatarTex)
                {
                    ds.ProfilePicImage.GetComponent<RawImage>().texture = LobbyData.Instance.DefaultAvatarTex;
                    ds.ProfilePicImage.GetComponent<RawImage>().rectTransform.sizeDelta = DefaultAvatarSize;
                }
            }
        }
        else {
            ds.ProfilePicObject.SetActive(true);
        }

        // The level object is hidden for levels above 0 and shown at 0 or below.
        if (ApplicationManager.Instance.User.CurrentXPLevel.Level > 0)
            ds.LevelGameObject.SetActive(false);
        else
            ds.LevelGameObject.SetActive(true);


        JSONNode status = DATA["status"];

        // A stored backoff status shows the wait message as soon as the step opens.
        if ((string)status == "backoff")
        {
            doBackoff(ds, DATA);
        }

        TMP_InputField inputField = ds.RightPinInputField.GetComponent<TMP_InputField>();
        if (inputField)
        {
            // Clearing first keeps the repeated Setup calls made from onEmailResponse from
            // stacking handlers.
            inputField.onValueChanged.RemoveAllListeners();
            inputField.onValueChanged.AddListener((string v) => {
                OnValueChange();
            });
        }
    }

    void OnValueChange()
    {
        NavStepEmailVerifyData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailVerifyData>();
        // Any non-empty code shows the enabled button, and empty text shows the disabled one.
        if (ds.RightPinInputField.GetComponent<TMP_InputField>().text.Length > 0)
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

    public override void SecondaryAction()
    {
    }
    public override void MainAction()
    {
        NavStepEmailVerifyData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailVerifyData>();
        TMP_InputField inputField = ds.RightPinInputField.GetComponent<TMP_InputField>();
        if (inputField)
        {
            // The prefix and the typed text are joined with no separator. For example, prefix AB
            // and typed 1234 send AB1234.
            string pin = NavigationManager.Instance.UserData.AccessCodePrefix + inputField.text;
            // The email is the one saved by NavStepEmailSearch.MainAction.
            ApplicationManager.Instance.API.MIGRATEUSER(ApplicationManager.Instance.User.Email, true, pin);

            ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.MIGRATE_USER_STATUS, onEmailResponse);
        }

        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
    }

    public void onEmailResponse(object sender, EventArgs i)
    {
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.MIGRATE_USER_STATUS, onEmailResponse);
        // Returning here first makes the lookup below find this step's data instead of the
        // please-wait screen.
        NavigationManager.Instance.ChangeStep(STEP_ID);
        EventQueueArgs ev = (EventQueueArgs)i;
        JSONNode DATA = ev.Item.data["data"];
        JSONNode ERROR = ev.Item.data["error"];
        NavStepEmailVerifyData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailVerifyData>();
        if (ERROR != null)
        {
            JSONNode MESSAGE = ERROR["message"];

            // Unlike the lookup step, the error message is shown without any prefix, and the
            // status is not read.
            ds.SpeechText[0].GetComponent<TMP_Text>().text = (string)MESSAGE;
            return;
        }

        NavigationManager.Instance.UserData.lastServerResponse = DATA;
        JSONNode status = DATA["status"];
        switch ((string)status)
        {
            case "no_existing_user":
                // At this stage no_existing_user is only logged, and the step keeps its previous
                // text.
                Logger.Warn("Bad State no_existing_user");
                break;
            case "success":
                JSONNode token = DATA["full_token"];
                NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT);
                // After success the method ends with please-wait showing and beginMigrate running
                // on NavigationManager.
                NavigationManager.Instance.StartCoroutine(NavigationManager.Instance.beginMigrate((string)token));
                break;
            case "backoff":

                doBackoff(ds, DATA);
                break;
            case "access_code":
            case "failed_access_code":
                // Setup is rerun to redraw from the response just stored and to reattach the input
                // listener, and then its text is overwritten with the invalid code message.
                // Statuses not listed change nothing.
                Setup();
                TMP_Text t = ds.SpeechText[0].GetComponent<TMP_Text>();
                if (t)
                t.text = "Invalid Code! \nPlease verify code sent to your email!";
                break;
            case "invalid_email":
                ds.SpeechText[0].GetComponent<TMP_Text>().text = "Invalid Email";
                break;
        }
    }

    void doBackoff(NavStepEmailVerifyData ds, JSONNode DATA)
    {
        // The wait is the gap between next_attempt_ts and LastGameTime. TotalMinutes is an
        // unrounded double, so a 90-second gap prints 1.5 minutes.
        TimeSpan attemptDelta = DATA["next_attempt_ts"].AsInt64.FromUnixTime() - ApplicationManager.Instance.LastGameTime;
        TMP_Text t = ds.SpeechText[0].GetComponent<TMP_Text>();
        if (t)
            t.text = "Too many Attempts! \nPlease try again in: \n" + attemptDelta.TotalMinutes + " minutes";
    }
}
