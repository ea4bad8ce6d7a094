/*
 * Runs the daily comp reward popup in stages. HandleDailyCompDisplay fills the coin, heart and
 * gram texts from the event and starts a gift animation that unlocks the gift button after about
 * two seconds. Pressing it (ShowRewards) cancels that wait, opens the gift and plays the Summary
 * show/hide set. When isBonusMultiplierWheel is set, it then spins a WheelManager to selectedSlice
 * and counts the coin text from baseCredits up to endCredits. Disable closes the popup: FTUE
 * routing, a coin trail fade, a delayed stats event, the DisableDailyComp set, tween cleanup, an
 * optional multiplier upsell, then the object destroys itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The display that shows for <see cref="DailyCompManager"/> daily comp
/// </summary>
public class DailyCompDisplay : MonoBehaviour
{
    /// <summary>
    /// Summary is run by tweenAnimation.RunSHI when the gift opens, and DisableDailyComp is run
    /// while closing.
    /// </summary>
    public List<ShowHideInfo> Summary = new List<ShowHideInfo>();  
    public List<ShowHideInfo> DisableDailyComp = new List<ShowHideInfo>();
    
    public TweenAnimation tweenAnimation;
    
    public Animator GiftOpenAnimator;
    public Button GiftButton;
    public TMPro.TMP_Text CoinRewardText;
    public TMPro.TMP_Text HeartRewardText;
    public TMPro.TMP_Text HeartGramRewardText;
    public GameObject CoinTrail;
    public TMPro.TMP_Text WheelMultiplierAmount;

    /// <summary>
    /// TextMeshPro sprite-tag prefixes. The coin prefix is only added by the wheel count-up;
    /// HandleDailyCompDisplay writes the bare coin amount.
    /// </summary>
    private const string TMPT_CoinSprite = "<sprite=01> ";
    private const string TMPT_HeartSprite =  "<sprite=03> + ";
    private const string TMPT_HeartGramSprite = "<sprite=05> + ";

    /// <summary>
    /// Nothing in this class assigns these wheel values, so they must be set before ShowRewards
    /// runs for the wheel path to use them.
    /// </summary>
    [HideInInspector] public bool isBonusMultiplierWheel = false;
    [HideInInspector] public int selectedSlice;
    [HideInInspector] public long selectedMultiplier;
    [HideInInspector] public long endCredits;
    [HideInInspector] public long baseCredits;

    public GameObject CollectButton;
    
    // Start is called before the first frame update
    void Start()
    {
        // The trail stays hidden until _Disable fades it in.
        CoinTrail.SetActive(false);
    }

    public void HandleDailyCompDisplay(DailyCompDisplayEvent e)
    {
        // The button stays locked until GiftDefaultAnim's two-second wait ends, so the gift can't
        // be opened mid-intro.
        GiftButton.interactable = false;
        StartCoroutine(GiftDefaultAnim());
        for (int i = 0; i < 2; i++)
        {
            CoinRewardText.text = e.CoinAmount.ToString();
            HeartRewardText.text = TMPT_HeartSprite + e.HeartAmount;
            HeartGramRewardText.text = TMPT_HeartGramSprite + e.HeartGramAmount;
        }
        // A zero or negative gram amount hides that line, and nothing in this class shows it
        // again.
        if(e.HeartGramAmount <= 0)
        {
            HeartGramRewardText.gameObject.SetActive(false);
        }
        tweenAnimation.enabled = true;
    }

    IEnumerator GiftDefaultAnim()
    {
        GiftOpenAnimator.GetComponent<Animator>().enabled = true;
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(2);
        GiftButton.interactable = true;
    }

    /// <summary>
    /// Triggered by ShowRewards button
    /// </summary>
    public void ShowRewards()
    {
        GiftButton.interactable = false;
        // Cancels a pending GiftDefaultAnim so it can't re-enable the button while the gift is
        // opening.
        StopAllCoroutines();
        StartCoroutine(_showRewards());
    }

    private IEnumerator _showRewards()
    {
        // A normalized time of 0 restarts Gift_Open from its first frame even if that state is
        // already playing.
        GiftOpenAnimator.Play("Gift_Open", -1, 0f);
        GiftOpenAnimator.Play("Gift_Open");
        // Waits for the whole Summary sequence before the wheel starts.
        yield return StartCoroutine(tweenAnimation.RunSHI(Summary));
        GiftButton.interactable = false;

        // Potential bonus wheel
        if(isBonusMultiplierWheel)
        {
            WheelMultiplierAmount.text = selectedMultiplier + "X";
            WheelManager wm = GetComponent<WheelManager>();
            if(wm != null)
            {
                // FinishTwoHourWheel removes itself from this static event on its first call, so
                // each spin triggers it once.
                WheelManager.FinishAction += FinishTwoHourWheel;
                wm.Slice = selectedSlice;
                yield return new WaitForEndOfFrame();
                wm.SetupWheel("multiplier_2hr_bouns", true);
                yield return new WaitForSeconds(1f);
                wm.SpinWheel(true);
            }
            else
            {
                Logger.Warn("No wheel manager found, reloading");
            }
        }
        yield return null;        
    }

    private void FinishTwoHourWheel()
    {
        WheelManager.FinishAction -= FinishTwoHourWheel;
        tweenAnimation.PlayTweenAtIdx(1);
        // Tweens the coin text from baseCredits to endCredits over 2 s after a 0.5 s delay. For
        // example, 1,000 to 3,000 shows localized intermediate values ending at 3,000.
        CommonExtensions.CommonExtensions.To(x => {
            CoinRewardText.text = TMPT_CoinSprite + Localization.GetFormattedNumber(System.Convert.ToInt64(x)); }, baseCredits, endCredits, 2f)
            .SetDelay(0.5f);
    }

    void OnDisable()
    {
    }
    public void Disable(bool noTween = false)
    {
        // Require FTUE account upsell if applicable 
        if (ApplicationManager.Instance.User.IsFTUEAvailable)
        {
            FTUEData ftueData = ApplicationManager.Instance.User.FTUEUserData;
            // The step scene is only checked when FTUE data exists.
            if (ftueData != null && ftueData.StepScene == "account_upsell")
            {
                NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_SAVE_ACCOUNT);
            }

            ApplicationManager.Instance.API.TRACKEVENT(
                "events", "ftue", 
                "ftue_1_step_9", "info_daily_comp", 
                "ftue_1_step_10", "collect_comp",
                "collect_comp", "", "", "", "", "");
        }

        StartCoroutine(_Disable(noTween));
    }

    private IEnumerator _Disable(bool noTween = false)
    {
        // This uses Unity's object truth test, so a missing or destroyed button is skipped.
        if(CollectButton) {
            CollectButton.SetActive(false);
        }

        // Coin trail animation
        CoinTrail.SetActive(true);
        // The alpha is set to 0 first, so the 0.3 s fade always runs from invisible to opaque.
        GameEffects.changeAlpha(CoinTrail.GetComponent<Image>(), 0.0f);
        CoinTrail.GetComponent<Image>().DOFade(1f, 0.3f);

        UIStatsTrackerEvent te = new UIStatsTrackerEvent("two_hour_bonus", false);
        // Resumes the stats bar that the claim paused, one second later so it updates while the
        // coin trail is on screen.
        Run.After(1.0f, () => {
            ApplicationManager.Instance.EvtQueue.Enqueue(te);
        });

        // Passing noTween skips tween 2 and goes straight to the DisableDailyComp set.
        if(!noTween) {
            yield return StartCoroutine(tweenAnimation.PlayTweenAtIdxCoroutine(2));
        }

        // Run the SHI, then kill all tweens
        yield return StartCoroutine(tweenAnimation.RunSHI(DisableDailyComp));
        tweenAnimation.KillAllIndependentTweens();
        tweenAnimation.KillAllTweens();

        foreach (TweenInfo tween in tweenAnimation.Tweens)
        {
            // The match is by name, so any tween target sharing this object's name is also left
            // active.
            if (tween.TweenObject.name != this.gameObject.name)
            {
                tween.TweenObject.SetActive(false);
            }
        }
        tweenAnimation.enabled = false;
        GiftButton.interactable = true;
        GiftOpenAnimator.GetComponent<Animator>().enabled = false;

        // Ask to show an upsell popup if a 2hr bonus was collected
        if (!isBonusMultiplierWheel)
        {
            IAPManager iap = ApplicationManager.Instance.IAP;
            IAPData twoHourIAP = null;
            iap.IAPData.TryGetValue(IAPData.PackType.TWOHOUR_MULTIPLIER, out twoHourIAP);

            if(twoHourIAP != null)
            {
                Logger.Info("showing buy mult upsell");
                DialogManager.Instance.Show(DialogData.DIALOG.BUY_MULTIPLIER_UPSELL);
            }
        }

        // Destroying this object last also ends this coroutine, so every cleanup step must come
        // before it.
        Destroy(gameObject);
    }
}
