/*
 * Runs the tournament layer on top of a slot game, acting only when the user's tournament reports
 * a tournament machine and logging a warning otherwise. On such a machine it points the base
 * game's payline text at its own label and listens on the application event queue for asset
 * loading, spin end and rank-up. After assets load, the first completed game transition shows
 * either the how-to-play dialog, when there is no score yet, or sets the spin button to offer an
 * ad. Pressing that button runs an ad through the ad manager and ends with a success or error
 * popup, resetting the button either way. When a spin ends with no tokens left, or on rank-up, the
 * code waits until the base game is spinning or playing wins before showing the summary dialog or
 * the rank-up animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class CashMachine : MonoBehaviour
{
    /// <summary>
    /// Static event raised by PlayRankUp just before the rank-up animation starts, so listeners
    /// need no reference to the instance.
    /// </summary>
    public static event Action OnRankUp;
    public UnityEngine.UI.ScrollRect ScrollView;
    public UnityEngine.UI.Extensions.ScrollSnap Snap;
    /// <summary>
    /// One-shot guard: handler sets it to false on its first run, so help or an ad offer is set up
    /// at most once per instance, even if assets load again.
    /// </summary>
    private bool showMoreInfo = true;

    public GameObject RankUpAnimation;
    public GameObject paylineText;
    public BaseGame BaseGame;
    /// <summary>
    /// Searches the scene on every call and caches nothing; it returns null when no CashMachine is
    /// loaded.
    /// </summary>
    public static CashMachine getCurrentSessionReadOnly() { return FindObjectOfType<CashMachine>(); }
    private void Awake()
	{
		// The same three-part tournament check opens Awake, OnEnable, spinEnded, handler and
		// ShowSummary; when it fails, each of them only logs a warning.
		if (Singleton<ApplicationManager>.Instance
			&& Singleton<ApplicationManager>.Instance.User.Tournament != null
		    && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine())
		{
			GameObject baseGame = Common.SafeFind("SlotsBaseGame");
			if (baseGame)
			{
				var baseGameComponent = baseGame.GetComponent<BaseGame>();
				if (baseGameComponent != null)
				{
					// Both orientations share this one label, so a change of orientation keeps the
					// tournament payline text.
					baseGameComponent.paylineTextLandscape = paylineText;
					baseGameComponent.paylineTextPortrait = paylineText;
				}
			}
		}
		else
		{		
			Logger.Warn("CashMachine.Awake problem with ApplicationManager.Instance.User.Tournament");
		}
	}

    private void OnEnable()
    {
        if (Singleton<ApplicationManager>.Instance
            && Singleton<ApplicationManager>.Instance.User.Tournament != null
            && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine()) 
        {
            // These subscriptions exist only on tournament machines; OnDisable and OnDestroy
            // remove all three.
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, assetsLoaded);
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_ENDED, spinEnded);
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.TOURNAMENT_UPRANK, HandleUpRank);
        }
        else
        {
            Logger.Warn("CashMachine.OnEnable problem with ApplicationManager.Instance.User.Tournament");
        }
    }

    private void OnDestroy()
    {
        // OnWatchAdPressed is static, so without this removal it would keep a reference to this
        // destroyed object.
        SpinButton.OnWatchAdPressed -= WatchAd;
        if (Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, assetsLoaded);
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_ENDED, spinEnded);
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.TOURNAMENT_UPRANK, HandleUpRank);

			// The tournament key read by spinEnded, handler and ShowSummary is cleared when this
			// machine is destroyed.
			Singleton<ApplicationManager>.Instance.Globals.TournamentKey = string.Empty;
        }
    }

    private void OnDisable()
    {
        if (Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, assetsLoaded);
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_ENDED, spinEnded);
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.TOURNAMENT_UPRANK, HandleUpRank);
        }
    }

    private void HandleUpRank(System.Object sender, EventArgs ea)
    {
        // Runs as a coroutine so the event handler returns at once while the wait goes on over
        // later frames.
        StartCoroutine(_handleUpRank());
    }

    private IEnumerator _handleUpRank()
    {
        Logger.Info("Rank up");
        // Rank-up is held back until the base game reports spinning or playingwins; in any other
        // state the coroutine keeps waiting.
        yield return new WaitUntil(() => this.BaseGame.state == SlotState.spinning || this.BaseGame.state == SlotState.playingwins);
        StartCoroutine(PlayRankUp());
        yield return null;
    }

    private void spinEnded(System.Object sender, EventArgs ea)
    {
        if (Singleton<ApplicationManager>.Instance
            && Singleton<ApplicationManager>.Instance.User.Tournament != null
            && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine()) 
        {
            var info = Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(Singleton<ApplicationManager>.Instance.Globals.TournamentKey);
            // With no tokens left, the summary is queued behind the same spinning or playingwins
            // wait used for rank-up.
            if (info != null && !info.HasTokens())            {                Logger.Info("Spin Ended and no tokens, showing summary");                StartCoroutine(_showsummary());
            }
        }
        else
        {
            Logger.Warn("CashMachine.spinEnded problem with ApplicationManager.Instance.User.Tournament");
        }
    }

    private IEnumerator _showsummary()
    {
        yield return new WaitUntil(() => this.BaseGame.state == SlotState.spinning || this.BaseGame.state == SlotState.playingwins);
        ShowSummary();
        yield return null;
    }

    void assetsLoaded(System.Object sender, EventArgs ea)
    {
        // Register the call back for when the game transition has completed
        GameTransition.TransitionCompleteCallback -= new System.Action(this.handler);
        GameTransition.TransitionCompleteCallback += new System.Action(this.handler);
    }

    // callback function after app is ready for interaction
    void handler()
    {
        if (!showMoreInfo)
        {
            return;            
        }
        showMoreInfo = false;
        // The handler removes itself so later transitions no longer call it.
        GameTransition.TransitionCompleteCallback -= new System.Action(this.handler);

        if (Singleton<ApplicationManager>.Instance
            && Singleton<ApplicationManager>.Instance.User.Tournament != null
            && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine())
        {
            TournamentInfo info = Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(Singleton<ApplicationManager>.Instance.Globals.TournamentKey);
            // No score yet, or a score of zero or less, counts as a first visit, so help is shown
            // instead of an ad.
            if (info == null || info.CurrentScore <= 0)
            {
                Logger.Info("score is 0, showing help");
                ShowMoreInfo();
            }
            else
            {
                Logger.Info("score is > 0, showing ad");

                // TOURNAMENT AD BOOST
                if (Singleton<ApplicationManager>.Instance.User.Boosts.isBoostAvailable(BoostsData.BOOST_TYPE.TOURNAMENT_NO_ADS))
                {
                    Logger.Info("REMOVE_ADS boost applied, not showing ads");
                    return;
                }

                var spinButton = GetComponentInChildren<SpinButton>();
                // The event is static, so it is removed in resetSpinToNormal and in OnDestroy, or
                // later presses would stay bound to this instance.
                SpinButton.OnWatchAdPressed += WatchAd;
                // resetSpinToNormal sets ShowAd back to false after an ad attempt ends or times
                // out.
                spinButton.ShowAd = true;
            }
        }
        else
        {
            Logger.Warn("CashMachine.handler problem with ApplicationManager.Instance.User.Tournament");
        }
    }

    public void ShowRefer()
    {
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.CASH_MACHINE_REFER);
    }

    public void ShowMoreInfo()
    {
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.CASH_MACHINE_HOW_TO_PLAY);
    }

    public void ShowSummary()
    {        
        if (Singleton<ApplicationManager>.Instance 
            && Singleton<ApplicationManager>.Instance.User.Tournament != null
            && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine())
        {
            TournamentInfo info = Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(Singleton<ApplicationManager>.Instance.Globals.TournamentKey);
            // Time left in the contest; for example, 11 hours left is under 12, so the expire
            // dialog is chosen even when the contest has not yet expired.
            TimeSpan spanToEnd = info.ContestEnd - Constants.GetWhiskyTime();
			// A next token refresh at or after the contest end also picks the expire dialog, since
			// no refresh happens before the contest closes.
			if (info.Expired() || spanToEnd.TotalHours < 12 || info.NextPeriodicTokenRefresh >= info.ContestEnd)
            {
                Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.CASH_MACHINE_SUMMARY_EXPIRE);
            }
            else
            {
                Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.CASH_MACHINE_SUMMARY);
            }
        }
        else
        {
            Logger.Warn("CashMachine.ShowSummary problem with ApplicationManager.Instance.User.Tournament");
        }       
    }

    IEnumerator PlayRankUp()
    {
        if (OnRankUp != null)
            OnRankUp();

        RankUpAnimation.SetActive(true);
        // Plays the tween at index 1 and waits for it to finish, then hides the animation object
        // again.
        yield return RankUpAnimation.GetComponent<TweenAnimation>().PlayTweenAtIdxCoroutine(1);
        RankUpAnimation.SetActive(false);
        yield return null;
    }

    // called by the event system to launch the global ad routine
    private void WatchAd(string s)
    {
        StartCoroutine(_watchAd());
    }

    // called by code in this file only to remove the initial splash/load dialog
    private void closeIntroDialog()
    {
        // Closes a please-wait dialog only if one is open, so calling it twice, as cmAdClose may,
        // is harmless.
        GenericDialog pleaseWaitDiag = Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.PLEASE_WAIT);
        if (pleaseWaitDiag != null)
            Singleton<DialogManager>.Instance.CloseDialog(pleaseWaitDiag);
    }
    /// <summary>
    /// Runs the same cleanup as a failed request, but leaves any open please-wait dialog in place.
    /// </summary>
    private void onDialogTimeout()
    {
        Logger.Info("cashmachine: dialog timed out");
        unlinkAdActions();
        resetSpinToNormal();
        showFailDialog();
    }
    #region ad test callbacks adcolony specific, seems to be easiest way to test

    // fired from adcolony when ad is playing
    // only relevant to adcolony really
    private void cmAdOpen(AdColony.InterstitialAd Ad)
    {
        Logger.Info("cashmachine: ad opened");
        // Music stays muted until cmAdClose calls RestoreMuteAllMusic.
        Singleton<AudioManager>.Instance.MuteAllMusic();
        // close the intro "please wait a moment" dialog on ad open
        closeIntroDialog();
    }
    // fired from our global ad system when ad closed
    // valid for both chartboost and adcolony
    private void cmAdClose()
    {
        Logger.Info("cashmachine: ad closed");

        // close the intro "please wait a moment" dialog on ad close
        // should already be dead at this point
        closeIntroDialog();

        // cleanup actions
        unlinkAdActions();
        resetSpinToNormal();

        // unmute global sound
        Singleton<AudioManager>.Instance.RestoreMuteAllMusic();

        // show please wait dialog
        Dictionary<string, object> modalDicts = new Dictionary<string, object>();
        // outro with show_error false marks the success popup, unlike showFailDialog, which sets
        // show_error to true; the title falls back to fixed English text when the localization key
        // is missing.
        modalDicts["outro"] = true;
        modalDicts["show_error"] = false;

        if (Localization.hasLoc("cash_machine_ad_success"))
            modalDicts["title"] = Localization.GetLocString("cash_machine_ad_success", true);
        else
            modalDicts["title"] = "Thanks for watching!! Tap to Close.\n Good luck with Cash Tournaments!!";

        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.PLEASE_WAIT, modalDicts);
    }
    // fired from adcolony when ad fails
    // valid for both chartboost and adcolony
    private void cmAdReqFailed(string zone)
    {
        Logger.Info("cashmachine: ad request failed with zone: " + zone);

        // close the intro "please wait a moment" dialog on ad error
        closeIntroDialog();

        // cleanup actions
        unlinkAdActions();
        resetSpinToNormal();

        // show fail dialog
        showFailDialog();
    }
    /// <summary>
    /// Shared error popup for both the timeout and the failed-request paths.
    /// </summary>
    private void showFailDialog()
    {
        Dictionary<string, object> modalDicts = new Dictionary<string, object>();
        modalDicts["outro"] = true;
        modalDicts["show_error"] = true;

        if (Localization.hasLoc("cash_machine_ad_error"))
            modalDicts["title"] = Localization.GetLocString("cash_machine_ad_error", true);
        else
            modalDicts["title"] = "Sorry, An error occurred. Tap to Close.\nGood luck with Cash Tournaments!!";

        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.PLEASE_WAIT, modalDicts);
    }
    // fired from adcolony when ad available
    private void cmAdReqSucceed(AdColony.InterstitialAd Ad)
    {
        Logger.Info("cashmachine: ad request succeeded");

        // show ad
        AdColony.Ads.ShowAd(Ad);
    }

    private void resetSpinToNormal()
    {
        Logger.Info("cashmachine: reseting spin to normal");
        // If the lookup or removal throws, only a warning is logged, and ShowAd may stay true.
        try
        {
            SpinButton theSpinButton = GetComponentInChildren<SpinButton>();
            // Removed first so the button no longer starts another ad run on this instance.
            SpinButton.OnWatchAdPressed -= WatchAd;

            // reset spin button override
            if(theSpinButton)
                theSpinButton.ShowAd = false;
        }           
        catch (System.Exception)
        {
            Logger.Warn("Error in GetComponent");
        }
    }

    // de-link from ad callbacks
    private void unlinkAdActions()
    {
        // no other events left to unsubscribe from now
        // dictionary now inside ad manager
    }

    // ad routine specific for cash machine
    #endregion
    IEnumerator _watchAd()      
    {        
        // start off with a special pleasewait popup
        Dictionary<string, object> modalDicts = new Dictionary<string, object>();
        // This intro popup is the please-wait dialog that closeIntroDialog later closes on both
        // success and failure.
        modalDicts["intro"] = true;
        modalDicts["show_error"] = false;
        modalDicts["title"] = "Requesting ad, please wait...";
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.PLEASE_WAIT, modalDicts);

        // play ad routine
        yield return Singleton<AdManager>.Instance.ShowAd();
        Logger.Info("ad finished");
        if(Singleton<AdManager>.Instance.LastAdStatus)
        {
            cmAdClose();
        }
        else
        {
            // The ad manager reports no zone here, so an empty one is passed only for the log
            // line.
            cmAdReqFailed("");
        }
        yield return null;        
    }	
}
