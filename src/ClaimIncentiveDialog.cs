/*
 * Shows the result of an incentive claim. On success it shows the credited coins with the claim
 * title and expiry; on failure it shows a message chosen from the reason code. Accept fades in a
 * coin trail, plays the success root's tween, enqueues a stats event and closes the dialog. Close
 * plays the failure root's tween and closes it. Both coroutines run on DialogManager so they
 * continue after the dialog closes.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CommonExtensions;
using DG.Tweening;

public class ClaimIncentiveDialog : GenericDialog
{
	[Header("Success Fields")]
	public GameObject SuccessRoot;
	public TMP_Text CoinAmount;
	public GameObject CoinTrail;
	public TMP_Text Info;

	[Header("Failure Fields")]
	public GameObject FailureRoot;
	public TMP_Text FailureInfo;
	public TMP_Text FailureMessage;

    /// <summary>
    /// TextMeshPro inline sprite tag, placed in front of the coin amount text.
    /// </summary>
    private const string tmptCoinSprite = "<sprite=01>";

    public override void UpdateDialog(Dictionary<string, object> data)
    {
        // "success" is required and must be a boxed bool; the cast throws otherwise.
        bool success = (bool)data["success"];
        string claimTitle = string.Empty;
        // The expiry falls back to the current casino time when the data has no "end_ts".
        System.DateTime linkEnd = Constants.GetWhiskyTime();
        string format = string.Empty;
        // The format takes {0} as the title, {1} as the expiry date and {2} as the expiry time;
        // the built-in string is used when no localization exists.
        if (Localization.hasLoc("claim_incentive_success"))
        {
            format = Localization.GetLocString("claim_incentive_success", true);
        }
        else
        {
            format = "{0}" +
            "\n<size=40>Valid once Expires {1} at {2} Casino Time";
        }

        if (data.ContainsKey("claim_title"))
        {
            claimTitle = (string)data["claim_title"];
        }

        if (data.ContainsKey("end_ts"))
        {
            // "end_ts" must be a boxed DateTime for this cast to succeed.
            linkEnd = (System.DateTime)data["end_ts"];
        }

        CoinTrail.SetActive(false);

        if (success)
        {
            // With no title the info text is cleared, so no expiry is shown either.
            if (string.IsNullOrEmpty(claimTitle))
            {
                Info.text = string.Empty;
            }
            else
            {
                Info.text = string.Format(format, claimTitle, linkEnd.ToShortDateString(), linkEnd.ToShortTimeString());
            }

            if (data.ContainsKey("rewards"))
            {
                Dictionary<Constants.CURRENCY, long> rewards = (Dictionary<Constants.CURRENCY, long>)data["rewards"];
                // Only the CREDITS reward is shown; without one, CoinAmount keeps its previous
                // text.
                if (rewards != null && rewards.Count > 0 && rewards.ContainsKey(Constants.CURRENCY.CREDITS))
                {
                    CoinAmount.text = tmptCoinSprite + Localization.GetFormattedNumber(rewards[Constants.CURRENCY.CREDITS]);
                    Logger.Info("Set Claim Rewards win to: " + CoinAmount.text);
                }
            }

            FailureRoot.SetActive(false);
            SuccessRoot.SetActive(true);
        }
        else
        {

            string failReason = string.Empty;

            // "reason" is required on failure; unrecognized codes fall through to the
            // invalid-claim message.
            string reason = (string)data["reason"];
            switch (reason)
            {
                case "duplicate_claim":
                    failReason = Localization.GetLocString("claim_incentive_fail_duplicate", true);
                    break;
                case "claim_after_link_ends":
                    failReason = Localization.GetLocString("claim_incentive_fail_expired", true);
                    break;
                default:
                    failReason = Localization.GetLocString("claim_incentive_fail_invalid", true);
                    break;
            }

            if (string.IsNullOrEmpty(claimTitle))
            {
                FailureInfo.text = string.Empty;
            }
            else
            {
                FailureInfo.text = string.Format(format, claimTitle, linkEnd.ToShortDateString(), linkEnd.ToShortTimeString());
            }
            FailureMessage.text = failReason;

            FailureRoot.SetActive(true);
            SuccessRoot.SetActive(false);
        }
    }

    public override void Accept()
    {
        CoinTrail.SetActive(true);

        // Fades the trail image's alpha to 1 over 0.3 seconds while the coroutine below starts.
        CoinTrail.GetComponent<Image>().DOFade(1, 0.3f);

        DialogManager.Instance.StartCoroutine(_accept());
    }

    private IEnumerator _accept()
    {
        // Waits for tween index 1 to finish before tracking the event and closing the dialog.
        yield return SuccessRoot.GetComponent<TweenAnimation>().PlayTweenAtIdxCoroutineAndDisable(1);

        UIStatsTrackerEvent stEvent = new UIStatsTrackerEvent("claim_incentive", false);
        ApplicationManager.Instance.EvtQueue.Enqueue(stEvent);

        CoinTrail.SetActive(false);

        DialogManager.Instance.CloseDialog(this);
    }

    public override void Close()
    {
        DialogManager.Instance.StartCoroutine(_close());
    }

    private IEnumerator _close()
    {
        // Waits for the failure root's tween index 1 before closing the dialog.
        yield return FailureRoot.GetComponent<TweenAnimation>().PlayTweenAtIdxCoroutineAndDisable(1);

        DialogManager.Instance.CloseDialog(this);
        yield return null;
    }
}
