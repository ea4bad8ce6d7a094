using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using CommonExtensions;
using Facebook.Unity;
using DG;
using DG.Tweening;

/// <summary>
/// Congratulation panel for a tournament win; both Share and Close report the win as seen for
/// tournamentKey.
/// </summary>
public class TournamentCongratsWinner : MonoBehaviour
{
    public TMP_Text NameField;
    public GameObject ShareButton;
    public string tournamentKey;

    public GameObject[] ObjectsToDisableForScreenshot;

    // Start is called before the first frame update
    void Start()
    {
        // The last name goes through ToFirstLetterUpper before display.
        NameField.text = string.Format("{0} {1}", ApplicationManager.Instance.User.FirstName, ApplicationManager.Instance.User.LastName.ToFirstLetterUpper(true));
    }

    public void Share()
    {
        // Ask server to set tournament win as seen
        ApplicationManager.Instance.API.SETTOURNAMENTCONGRATSSEEN(tournamentKey);

        // Disable disallowed elements for screenshot
        foreach (var obj in ObjectsToDisableForScreenshot)
        {
            // Elements are hidden before the capture coroutine starts so they are not in the
            // shared image; nothing here turns them back on.
            obj.SetActive(false);
        }
        ShareButton.SetActive(false);

        // Take screenshot
        DialogManager.Instance.StartCoroutine(TakeScreenshot());
    }

    IEnumerator TakeScreenshot()
    {
        // Waiting for end of frame means the hidden elements are already gone from the rendered
        // frame before capture.
        yield return new WaitForEndOfFrame();

        Logger.Info("Taking screenshot");
        // We should only read the screen buffer after rendering is complete
        Texture2D tex = ScreenCaptureZALVITIA.Instance.GetScreenshot(CaptureMethod.RenderToTex_Sync);

        yield return 0;

        // Encode the texture to raw bytes
        byte[] bytes = tex.EncodeToPNG();

        // Prepare Dictionary for api call
        WWWForm formData = new WWWForm();
        formData.AddBinaryData("image", bytes, "Screenshot.png");
        // The localized caption is a format string whose first placeholder receives the user's
        // referral code.
        formData.AddField("caption", string.Format(Localization.GetLocString("fb_share_caption"), ApplicationManager.Instance.User.ReferralCode));

        // The publish login permission is asked for if the user is unauthenticated, else the view is directed modeless
        FacebookManager.Instance.PublishLogin();
        FacebookManager.Instance.onLoginSuccess = () =>
        {
            FB.API("me/photos", HttpMethod.POST, APICallback, formData);
        };
    }

    /// <summary>
    /// The success dialog is shown whatever the graph result holds; the raw result is only logged.
    /// </summary>
    void APICallback(IGraphResult g)
    {
        Logger.Warn(g.RawResult);

        Dictionary<string, string> dialogData = new Dictionary<string, string>();
        dialogData["title"] = "Facebook post shared successfully!";
        DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, dialogData);
    }
    public void Close()
    {
        foreach (var obj in GetComponentsInChildren<ParticleSystem>())
        {
            obj.Stop();
        }

        // Ask server to set tournament win as seen
        ApplicationManager.Instance.API.SETTOURNAMENTCONGRATSSEEN(tournamentKey);

        // Tell the object to destroy itself after fade has been completed
        GetComponent<CanvasGroup>().DOFade(0, 1).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
