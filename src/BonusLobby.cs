/*
 * Builds the bonus lobby panel. It shows or hides each bonus tile (shop, daily wheel, two-hour
 * comp, starter pack drip and watch-to-earn) from the user's timed bonuses, boosts, in-app
 * purchase state and AdColony ad availability. SetButtons redoes this for every tile on enable and
 * again on each GAME_USER_CHANGES event. A timed bonus that is not ready yet gets a one-second Run
 * countdown. When its time passes, the countdown sends an empty API batch and stops itself, but
 * the buttons only switch on a later refresh. Timers are stopped in OnDisable, and the ad and
 * dialog handlers added in OnEnable are removed in OnDisable and OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using AdColony;
using CommonExtensions;

/// <summary>
/// Each bonus has an active and an inactive button. The Set*Buttons methods hide both and then turn
/// one back on, so every refresh works the tile out again from current data.
/// </summary>
public class BonusLobby : MonoBehaviour
{


    //GameObject handle to each bonus
    public GameObject BonusShop;
    public GameObject BonusShopStarterPack;
    public GameObject BonusDailyWheel;
    public GameObject BonusHourlyComp;
    public GameObject BonusStarterPack;
    public GameObject BonusW2E;

    public GameObject WheelInactiveButton;
    public GameObject WheelActiveButton;

    public GameObject HourlyCompInactiveButton;
    public GameObject HourlyCompActiveButton;
    public GameObject MultiplierBoostGO; //currently running boost event
    public GameObject NoMultiplierGO; //no boost currently running
    public GameObject MultiplierHourlyCompInactiveButton;
    public GameObject MultiplierHourlyCompActiveButton;

    public GameObject StarterPackInactiveButton;
    public GameObject StarterPackActiveButton;

    public GameObject W2EActiveButton;
    public GameObject W2EInactiveButton;

    //GameObject handles to timer text boxes
    public TMP_Text tmptWheelTimer;
    public TMP_Text tmptHourlyTimer;
    public TMP_Text tmptHourlyMultiplierTimer;
    public TMP_Text tmptMultiplierTimeLeft;
    public TMP_Text tmptSPTimer;
    public TMP_Text tmptSPDaysRem;

    public GameObject CoinTrail;
    /// <summary>
    /// Index of the animation that OpenStarterPack plays on the CoinTrail's TweenAnimation.
    /// </summary>
    public int CoinTrailAnimationIndex;

    public GameObject FTUEOverlay;
    public int FTUESortingOrder;

    #region TIMERS //--------------------------

    /// <summary>
    /// Each Set*Buttons method aborts its own handle before starting a new Run, so at most one
    /// countdown per tile writes to its text.
    /// </summary>
    Run WheelTimer;
    Run HourlyTimer;
    Run StarterPackTimer;

    #endregion //--------------------------

    void Start()
    { }

    /// <summary>
    /// Handler for the event queue; it ignores both arguments and refreshes every tile.
    /// </summary>
    void gameUserUpdate(object o, EventArgs i)
    {
        SetButtons();
    }

    /// <summary>
    /// Shows the plain shop by default. The starter-pack shop replaces it only when the drip bonus
    /// is not owned, IAP is initialized and STARTER pack data exists. If IAP is not ready, the
    /// method returns early and the plain shop stays.
    /// </summary>
    void SetShop()
    {
        BonusShop.SetActive(true);
        BonusShopStarterPack.SetActive(false);

        //no starter pack shop if starter pack is already active
        if (ApplicationManager.Instance.User.TimedBonuses.Bonuses.ContainsKey("starter_pack_drip"))
        {
            BonusShop.SetActive(true);
            BonusShopStarterPack.SetActive(false);
        }
        //open starter pack bundle shop 
        else
        {
            IAPManager iap = ApplicationManager.Instance.IAP;
            if (!iap.IsInitialized())
                return;

            if (iap.IAPData.ContainsKey(IAPData.PackType.STARTER))
            {
                VerticalLayoutGroup verticalLayoutGroup;
                verticalLayoutGroup = GetComponent<ScrollRect>().content.GetComponent<VerticalLayoutGroup>();
                // Sets the top padding of the scroll content's layout group to starterPaddingtop
                // (500 by default) before the starter-pack shop is shown.
                verticalLayoutGroup.padding.top = starterPaddingtop;
                BonusShopStarterPack.SetActive(true);
                BonusShop.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The shop is set first and the FTUE settings last; each tile's setter is independent of the
    /// others.
    /// </summary>
    void SetButtons()
    {
        SetShop();
        SetWheelButtons();
        SetHourlyCompButtons();
        SetStarterPackButtons();
        SetW2EButtons(); 
        SetFTUEOptions();
    }

    /// <summary>
    /// One-shot callback: it removes itself on the first interstitial request result and then
    /// re-checks the watch-to-earn buttons, so a newly loaded ad can turn the active button on.
    /// </summary>
    void checkAd(InterstitialAd ad)
    {
        AdColony.Ads.OnRequestInterstitial -= checkAd;
        SetW2EButtons();
    }


    /// <summary>
    /// Every call hides the overlay and turns off sorting override on the wheel's Canvas, so the
    /// wheel returns to its parent's draw order.
    /// </summary>
    void SetFTUEOptions()
    {
        FTUEOverlay.SetActive(false);

        Canvas canvas = BonusDailyWheel.GetComponent<Canvas>();
        canvas.overrideSorting = false;
    }

    void PulseBonusHourly()
    {
        Image image = BonusHourlyComp.transform.Find("Frame").Get<Image>();
        Color defaultColor = Constants.hexToColor("D2D2D2");
        // 14 yoyo loops of 0.25 s run 7 round trips (about 3.5 s), and an even count ends on the
        // starting colour.
        image.DOColor(defaultColor, 0.25f).SetLoops(14, LoopType.Yoyo);
    }

    #region MonoBehavior and EventCallbacks //-------------------------

    /// <summary>
    /// The first refresh runs before subscribing. An ad is requested only if AdColony is
    /// configured, the user's W2E data lists an "adcolony" provider and that zone has no ad ready;
    /// checkAd is then added to pick up the result.
    /// </summary>
    private void OnEnable()
    {

        SetButtons();
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.GAME_USER_CHANGES, this.gameUserUpdate, "OnEnable");

        W2EData wte = ApplicationManager.Instance.User.W2E;
        if (AdColonyConfig.Instance.Configured &&
            wte != null && 
            wte.AdProviders.ContainsKey("adcolony") &&
            !AdColonyConfig.Instance.isAdAvailable(wte.AdProviders["adcolony"].ZoneId))
        {

            AdColonyConfig.Instance.RequestAd(wte.AdProviders["adcolony"].ZoneId);
            AdColony.Ads.OnRequestInterstitial += checkAd;
        }

        DialogManager.OnCloseDialog += W2EDialogClosed;
        AdColony.Ads.OnOpened += AdOpened;
    }

    private void OnDisable()
    {
        // The implicit bool check skips unsubscribing when there is no ApplicationManager
        // instance.
        if (ApplicationManager.Instance)
        {
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.GAME_USER_CHANGES, this.gameUserUpdate, "OnDisable");
        }
        if (WheelTimer != null)
        {
            WheelTimer.Abort();
        }

        if (HourlyTimer != null)
        {
            HourlyTimer.Abort();
        }

        if (StarterPackTimer != null)
        {
            StarterPackTimer.Abort();
        }

        // Removing a handler that was never added is a no-op for C# events, so this is harmless
        // when OnEnable skipped the ad request.
        AdColony.Ads.OnRequestInterstitial -= checkAd;
        DialogManager.OnCloseDialog -= W2EDialogClosed;
        AdColony.Ads.OnOpened -= AdOpened;
    }

    /// <summary>
    /// Repeats the detachments from OnDisable; removing them twice changes nothing.
    /// </summary>
    void OnDestroy()
    {
        AdColony.Ads.OnRequestInterstitial -= checkAd;
        DialogManager.OnCloseDialog -= W2EDialogClosed;
        AdColony.Ads.OnOpened -= AdOpened;
    }

    #endregion //--------------------------

    #region GameObject Handles and Onclick handlers //-------------------------
    /// <summary>
    /// Exactly one of the two buttons ends up visible. The active one needs W2E data,
    /// wte.IsAdAvailable(), an "adcolony" provider and a loaded ad in that zone; if any of these is
    /// missing, the inactive one shows instead.
    /// </summary>
    void SetW2EButtons()
    {
        W2EActiveButton.SetActive(false);
        W2EInactiveButton.SetActive(false);

        W2EData wte = ApplicationManager.Instance.User.W2E;
        if (wte != null &&
            wte.IsAdAvailable() &&
            wte.AdProviders.ContainsKey("adcolony") && 
            AdColonyConfig.Instance.isAdAvailable(wte.AdProviders["adcolony"].ZoneId))
        {
            W2EActiveButton.SetActive(true);
        }
        else
        {
            W2EInactiveButton.SetActive(true);
        }
    }

    /// <summary>
    /// Turns the watch-to-earn button back on after the outro or no-ads dialog closes. AdOpened
    /// turns it off when an ad opens, so the button can't be tapped again while an ad flow is
    /// running.
    /// </summary>
    void W2EDialogClosed(DialogData.DIALOG d)
    {
        if (d == DialogData.DIALOG.WATCH_TO_EARN_OUTRO || d==DialogData.DIALOG.WATCH_TO_EARN_NO_ADS)
        {
            W2EActiveButton.GetComponent<Button>().interactable=true;
        }
    }

    private void AdOpened(InterstitialAd ad)
    {
      W2EActiveButton.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// The tile shows only when "starter_pack_drip" is among the user's timed bonuses. The label
    /// shows AcceptsLeft followed by a localized suffix, and the button choice follows the same
    /// NextAvailable rule as the wheel.
    /// </summary>
    void SetStarterPackButtons()
    {
        if (StarterPackTimer != null)
        {
            StarterPackTimer.Abort();
        }

        StarterPackActiveButton.SetActive(false);
        StarterPackInactiveButton.SetActive(false);
        if (ApplicationManager.Instance.User.TimedBonuses.Bonuses.ContainsKey("starter_pack_drip"))
        {
            BonusStarterPack.SetActive(true);

            TimedIntervalBonusData bonus = ApplicationManager.Instance.User.TimedBonuses.Bonuses["starter_pack_drip"];
            tmptSPDaysRem.text = $"{bonus.AcceptsLeft} {Localization.GetLocString("offers_starter_pack_accepts_remaining")}";

            if (bonus.NextAvailable <= Constants.GetWhiskyTime())
            {
                StarterPackActiveButton.SetActive(true);
            }
            else
            {
                if (StarterPackTimer != null)
                {
                    StarterPackTimer.Abort();
                }
                // Run.Every(0, 1) ticks at once and then every second. The lambda holds on to this
                // bonus object until the next refresh fetches a new one.
                StarterPackTimer = Run.Every(0.0f, 1.0f, () =>
                {
                    // This check is strict, while the check when the countdown is set up uses <=.
                    // At exact equality a tick shows 00:00:00 and waits one more second before
                    // expiring.
                    if (Constants.GetWhiskyTime() > bonus.NextAvailable)
                    {
                        // This fires once, because the timer aborts itself straight after; the
                        // button stays inactive until a user-change event refreshes the lobby.
                        ApplicationManager.Instance.API.SENDEMPTYBATCH("starter_pack_timer_expire");
                        if (StarterPackTimer != null)
                        {
                            StarterPackTimer.Abort();
                        }
                    }
                    else
                    {
                        TimeSpan diff = bonus.NextAvailable - Constants.GetWhiskyTime();
                        // Only the Hours, Minutes and Seconds parts are used, so days are dropped.
                        // For example, 1 day 2 h 3 m 4 s left shows "02:03:04". The > 0 guards
                        // turn negative parts into 00.
                        string strH = (diff.Hours > 0 ? diff.Hours : 0).ToString().PadLeft(2, '0');
                        string strM = (diff.Minutes > 0 ? diff.Minutes : 0).ToString().PadLeft(2, '0');
                        string strS = (diff.Seconds > 0 ? diff.Seconds : 0).ToString().PadLeft(2, '0');
                        tmptSPTimer.text = $"ready in\n {strH}:{strM}:{strS}";
                    }
                });
                StarterPackInactiveButton.SetActive(true);
            }
        }
        else
        {
            BonusStarterPack.SetActive(false);
        }
    }

    /// <summary>
    /// Same pattern as the starter pack, keyed on "daily_comp". If that entry is missing, the wheel
    /// tile is hidden and a warning is logged.
    /// </summary>
    void SetWheelButtons()
    {
        if (WheelTimer != null)
        {
            WheelTimer.Abort();
        }
        WheelActiveButton.SetActive(false);
        WheelInactiveButton.SetActive(false);

        if (ApplicationManager.Instance.User.TimedBonuses.Bonuses.ContainsKey("daily_comp"))
        {
            BonusDailyWheel.SetActive(true);
            TimedIntervalBonusData bonus = ApplicationManager.Instance.User.TimedBonuses.Bonuses["daily_comp"];
            if (bonus.NextAvailable <= Constants.GetWhiskyTime())
            {
                WheelActiveButton.SetActive(true);
            }
            else
            {
                if (WheelTimer != null)
                {
                    WheelTimer.Abort();
                }
                WheelTimer = Run.Every(0.0f, 1.0f, () =>
                {
                    if (Constants.GetWhiskyTime() > bonus.NextAvailable)
                    {
                        ApplicationManager.Instance.API.SENDEMPTYBATCH("daily_comp_timer_expire");
                        if (WheelTimer != null)
                        {
                            WheelTimer.Abort();
                        }
                    }
                    else
                    {
                        TimeSpan diff = bonus.NextAvailable - Constants.GetWhiskyTime();
                        string strH = (diff.Hours > 0 ? diff.Hours : 0).ToString().PadLeft(2, '0');
                        string strM = (diff.Minutes > 0 ? diff.Minutes : 0).ToString().PadLeft(2, '0');
                        string strS = (diff.Seconds > 0 ? diff.Seconds : 0).ToString().PadLeft(2, '0');
                        tmptWheelTimer.text = $"ready in\n {strH}:{strM}:{strS}";
                    }
                });
                WheelInactiveButton.SetActive(true);
            }
        }
        else
        {
            Logger.Warn("No daily_comp wheel bonus details, hiding wheel bonus gameobject");
            BonusDailyWheel.SetActive(false);
        }
    }

    /// <summary>
    /// Hides all four hourly buttons and aborts the old timer first. An available
    /// TWOHOUR_BONUS_MULTIPLIER boost selects the multiplier set of buttons and timer text;
    /// otherwise the plain set is used. The chosen set then follows the usual ready-or-countdown
    /// rule.
    /// </summary>
    void SetHourlyCompButtons()
    {
        HourlyCompActiveButton.SetActive(false);
        HourlyCompInactiveButton.SetActive(false);
        MultiplierHourlyCompActiveButton.SetActive(false);
        MultiplierHourlyCompInactiveButton.SetActive(false);
        if (HourlyTimer != null)
        {
            HourlyTimer.Abort();
        }
        
        if (ApplicationManager.Instance.User.TimedBonuses.Bonuses.ContainsKey("two_hour_bonus"))
        {
            BonusHourlyComp.SetActive(true);
            
            GameObject hourlyActiveButton, hourlyInactiveButton;
            TMP_Text hourlyTimer;
            if (ApplicationManager.Instance.User.Boosts.isBoostAvailable(BoostsData.BOOST_TYPE.TWOHOUR_BONUS_MULTIPLIER))
            { 
                MultiplierBoostGO.SetActive(true);
                NoMultiplierGO.SetActive(false);

                hourlyActiveButton = MultiplierHourlyCompActiveButton;
                hourlyInactiveButton = MultiplierHourlyCompInactiveButton;
                hourlyTimer = tmptHourlyMultiplierTimer;

                // Time left on the boost. For example, 1.6 h shows "2 hours remaining." and 0.75 h
                // shows "45 minutes remaining.", while an ended boost leaves the text empty.
                // Math.Round rounds halves to even by default, so 2.5 h shows 2.
                TimeSpan diff = ApplicationManager.Instance.User.Boosts.Boosts[BoostsData.BOOST_TYPE.TWOHOUR_BONUS_MULTIPLIER].EndTimestamp - Constants.GetWhiskyTime();
                string strhr = string.Empty;
                if (diff.TotalHours >= 1)
                {
                    strhr =string.Format("{0} hours remaining.", Math.Round(diff.TotalHours));
                }
                else if (diff.TotalMinutes > 0)
                {
                    strhr = string.Format("{0} minutes remaining.", Math.Round(diff.TotalMinutes));
                }
                Logger.Info("Multiplier time remaining: " + strhr);
                tmptMultiplierTimeLeft.text = strhr;
            }
            else
            {
                MultiplierBoostGO.SetActive(false);
                NoMultiplierGO.SetActive(true);

                hourlyActiveButton = HourlyCompActiveButton;
                hourlyInactiveButton = HourlyCompInactiveButton;
                hourlyTimer = tmptHourlyTimer;
            }

            TimedIntervalBonusData bonus = ApplicationManager.Instance.User.TimedBonuses.Bonuses["two_hour_bonus"];

            if (bonus.NextAvailable <= Constants.GetWhiskyTime())
            {
                hourlyActiveButton.SetActive(true);
            }
            else
            {
                // No abort is needed just before this, because the old HourlyTimer was aborted at
                // the top of the method.
                HourlyTimer = Run.Every(0.0f, 1.0f, () =>
                {
                    if (Constants.GetWhiskyTime() > bonus.NextAvailable)
                    {
                        ApplicationManager.Instance.API.SENDEMPTYBATCH("two_hour_timer_expire");
                        if (HourlyTimer != null)
                        {
                            HourlyTimer.Abort();
                        }
                    }
                    else
                    {
                        TimeSpan diff = bonus.NextAvailable - Constants.GetWhiskyTime();
                        string strH = (diff.Hours > 0 ? diff.Hours : 0).ToString().PadLeft(2, '0');
                        string strM = (diff.Minutes > 0 ? diff.Minutes : 0).ToString().PadLeft(2, '0');
                        string strS = (diff.Seconds > 0 ? diff.Seconds : 0).ToString().PadLeft(2, '0');
                        // Writes to the text chosen when the countdown was set up, even if the
                        // boost ends before the next refresh.
                        hourlyTimer.text = $"ready in\n {strH}:{strM}:{strS}";
                    }

                });
                hourlyInactiveButton.SetActive(true);
            }
        }
        else
        {
            Logger.Warn("No two_hour_bonus  details, hiding two_hour_bonus gameobject");
            BonusHourlyComp.SetActive(false);
        }
    }

    public void OpenShop()
    {
        // Opens the purchase page with no extra data.
        DialogManager.Instance.Show(DialogData.DIALOG.BUY_PAGE, null, null, null);
    }

    /// <summary>
    /// Swaps to the inactive button with "Loading ..." at once, so a second tap can't accept twice.
    /// The next SetWheelButtons after Accept decides what shows next.
    /// </summary>
    public void OpenWheel()
    {
        WheelActiveButton.SetActive(false);
        WheelInactiveButton.SetActive(true);
        WheelInactiveButton.GetComponentInChildren<TMP_Text>().text = "Loading ...";
        ApplicationManager.Instance.User.TimedBonuses.Accept("daily_comp");
        
    }

    /// <summary>
    /// Changes only the plain hourly buttons, not the multiplier set, before accepting
    /// "two_hour_bonus".
    /// </summary>
    public void OpenHourlyComp()
    {
        HourlyCompActiveButton.SetActive(false);
        HourlyCompInactiveButton.SetActive(true);
        HourlyCompInactiveButton.GetComponentInChildren<TMP_Text>().text = "Loading ...";
        ApplicationManager.Instance.User.TimedBonuses.Accept("two_hour_bonus");
    }

    /// <summary>
    /// Accepts the drip bonus and then plays the coin trail from the pointer. It converts
    /// Input.mousePosition into a local point in the CoinTrail's parent rect through Camera.main,
    /// anchors the trail there, shows it and plays the tween at CoinTrailAnimationIndex.
    /// </summary>
    public void OpenStarterPack()
    {
        ApplicationManager.Instance.User.TimedBonuses.Accept("starter_pack_drip");
        GameObject button = EventSystem.current.gameObject;

        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform)CoinTrail.GetComponent<RectTransform>().parent,
                Input.mousePosition, Camera.main,
                out pos);


        CoinTrail.GetComponent<RectTransform>().anchoredPosition = pos;
        CoinTrail.SetActive(true);
        CoinTrail.GetComponent<TweenAnimation>().PlayTweenAtIdx(CoinTrailAnimationIndex);
    }

    /// <summary>
    /// If IAP is not initialized, a one-button dialog reports the failure. Otherwise the first
    /// package of the STARTER pack is bought by its StoreKey; a missing pack or an empty package
    /// list does nothing.
    /// </summary>
    public void BuyStarterPack()
    {
        IAPManager iap = ApplicationManager.Instance.IAP;
        IAPData starterIAP = null;
        if (!iap.IsInitialized())
        {
            Dictionary<string, string> _data = new Dictionary<string, string>();
            _data["title"] = "Purchasing failed to initialize";
            DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, _data);
            return;
        }

        iap.IAPData.TryGetValue(IAPData.PackType.STARTER, out starterIAP);

        if (!ReferenceEquals(starterIAP, null) && starterIAP.packages.Count > 0)
        {
            IAPPackage package = starterIAP.packages[0];
            iap.BuyProductID(package.StoreKey);
        }
    }

    public void OpenWatchAD()
    {
        Dictionary<string, string> _data = new Dictionary<string, string>();
        _data["source"] = "keep_playing";
        // bool.ToString() gives "True", so that is the string value the dialog receives.
        _data["show_watch_ad"] = true.ToString();
        DialogManager.Instance.Show(DialogData.DIALOG.WATCH_TO_EARN_INTRO, _data);
    }
    #endregion
    /// <summary>
    /// Can be changed in the Inspector; only SetShop reads it, for the starter-pack layout padding.
    /// </summary>
    public int starterPaddingtop = 500;
}
