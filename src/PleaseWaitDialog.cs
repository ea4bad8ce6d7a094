/*
 * Shows a wait dialog in one of two modes chosen from the data keys: an intro with a one-minute
 * countdown that closes and calls the reject callback at zero, or an outro with a happy or sad
 * portrait that closes itself after a delay. The countdown and auto-close are Run handles kept in
 * fields so Close and OnDestroy can abort them. The outro can offer a skip-ads purchase, which
 * closes the dialog and runs the purchase as a coroutine on DialogManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Purchasing;

public class PleaseWaitDialog : GenericDialog
{
    public GameObject Intro;
    public TMP_Text IntroText;
    public TMP_Text CountdownTimerText;
    public GameObject Outro;
    public TMP_Text OutroText;
    public Sprite KelliHappy;
    public Sprite KelliSad;
    public Image KelliOutroImage;
    public Button BuySkipAdButton;
    /// <summary>
    /// Handle of the countdown callback started in intro mode; aborted in OnDestroy.
    /// </summary>
    private Run TimerRun;
    /// <summary>
    /// Handle of the delayed auto-close in outro mode; Close aborts it so a manual close is not
    /// followed by a second one.
    /// </summary>
    private Run CloseRun;

    void OnDestroy()
    {
        if (TimerRun != null)
        {
            TimerRun.Abort();
        }

        if (CloseRun != null)
        {
            CloseRun.Abort();
        }
    }

    public override void Close()
    {
        if (CloseRun != null)
        {
            CloseRun.Abort();
        }

        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    public override void Accept()
    {
    }

    /// <summary>
    /// The single-argument form delegates with null callbacks, so an intro opened this way just
    /// closes at zero.
    /// </summary>
    public override void UpdateDialog(Dictionary<string, object> data)
    {
        UpdateDialog(data, null, null);
    }

    public override void UpdateDialog(Dictionary<string, object> data, Action<string> onAccept, Action onReject)
    {
        Intro.SetActive(false);
        Outro.SetActive(false);
        var isIntro = false;
        var isOutro = false;
        // "intro" takes precedence: when both keys are present, only the intro is shown.
        if (data.ContainsKey("intro"))
        {
            isIntro = true;
        }
        else if (data.ContainsKey("outro"))
        {
            isOutro = true;
        }

        if (isIntro)
        {
            Intro.SetActive(true);
            IntroText.text = (string)data["title"];
            // The deadline is fixed once, so each tick recomputes the remaining time from the
            // clock instead of counting ticks.
            var oneminfromnow = DateTime.Now.AddMinutes(1);
            TimerRun = Run.Every(0, 1, () =>
                {
                    var now = DateTime.Now;
                    var diff = oneminfromnow - now;
                    if (diff.TotalSeconds <= 0)
                    {
                        Close();
                        if (onReject != null)
                        {
                            onReject();
                        }
                    }
                    else
                    {
                        // Negative parts are clamped to zero and each is padded to two digits; for
                        // 42.3 seconds left the text reads "00:00:42".
                        var hours = (diff.Hours > 0 ? diff.Hours : 0).ToString().PadLeft(2, '0');
                        var minutes = (diff.Minutes > 0 ? diff.Minutes : 0).ToString().PadLeft(2, '0');
                        var seconds = (diff.Seconds > 0 ? diff.Seconds : 0).ToString().PadLeft(2, '0');
                        CountdownTimerText.text = string.Format("{0}:{1}:{2}", hours, minutes, seconds);
                    }
                }
            );
        }
        else if (isOutro)
        {
            Outro.SetActive(true);
            OutroText.text = (string)data["title"];
            // Outro data must contain both "title" and a boolean "show_error"; a missing key or a
            // non-bool value throws here.
            if ((bool)data["show_error"])
            {
                KelliOutroImage.sprite = KelliSad;
            }
            else
            {
                KelliOutroImage.sprite = KelliHappy;
            }
            CloseRun = Run.After(10, () => { Close(); });

            // The skip-ads button is shown only when the store data has a TOURNAMENT_NO_ADS pack.
            if (Singleton<ApplicationManager>.Instance.IAP.IAPData.ContainsKey(IAPData.PackType.TOURNAMENT_NO_ADS))
            {
                BuySkipAdButton.gameObject.SetActive(true);
            }
            else
            {
                BuySkipAdButton.gameObject.SetActive(false);
            }
        }
    }

    public void BuySkipAdPackage()
    {
        Close();
        // The coroutine runs on DialogManager because this dialog has just been closed, and a
        // coroutine started on it could stop with it.
        Singleton<DialogManager>.Instance.StartCoroutine(_buyAdPackage());
    }
    private IEnumerator _buyAdPackage()
    {
        var iap = Singleton<ApplicationManager>.Instance.IAP;
        IAPData iapPackData = null;

        // Stops with a one-button message when the store is not initialized; nothing is bought.
        if (!iap.IsInitialized())
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["title"] = "Purchasing failed to initialize";
            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, data);
            yield break;
        }

        // all we need is the key, then we can match with our constant
        iap.IAPData.TryGetValue(IAPData.PackType.TOURNAMENT_NO_ADS, out iapPackData);

        // Nothing happens if the pack is missing or has no packages.
        if (iapPackData != null)
        {
            if (iapPackData.packages.Count > 0)
            {
                var package = iapPackData.packages[0]; // just take the first as you will most probably never recieve more than 1 for this pack type
                iap.BuyProductID(package.StoreKey);
            }
        }

        yield return null;
    }
}
