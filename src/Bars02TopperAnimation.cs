/*
 * Animates the topper. The rainbow bars' UV angular speed is tweened to multiples of a baseline
 * from Start as spins, wins, free spins and anticipation occur. Free-spin intro and outro panels
 * are faded in and out. Intro and summary events build a DOTween sequence that calls
 * BaseGame.SetPlayingWinsState after two seconds; a spin press kills that sequence and fades both
 * panels. All fading goes through myFadeTo.
 */
using UnityEngine;
using System;
using CommonExtensions;
using DG.Tweening;
using TMPro;

public class Bars02TopperAnimation : MonoBehaviour {

    public GameObject StaticRainbowBars;
    public GameObject AnimatingRainbowBars;

    public GameObject FSIntro;
    public GameObject FSOutro;

    public TextMeshPro FSIntroNumSpinsRemaining; // Form [N] Spins
    public TextMeshPro FSOutroAmtTotalWin;

    private BaseGame b;
    /// <summary>
    /// Holds the latest intro or outro sequence so a spin press can cancel its pending callbacks.
    /// </summary>
    private Sequence sequence; // used for DOTween animations

    /// <summary>
    /// Stays 0 if no UVAnimator is found, which makes every multiplied speed target 0.
    /// </summary>
    private float oldAnimatingRainbowBarsSpeed;

    // Use this for initialization
    void Start () {

        Slot.OnShowBonusGameIntro += OnShowBonusGameIntro;
        Slot.OnShowBonusGameSummary += OnShowBonusGameSummary;
        SpinButton.OnSpinButtonPressed += OnSpinButtonPressed;
        Slot.OnFreespinGameStarted += OnFreespinGameStarted;
        Slot.OnFreespinGameEnded += OnFreespinGameEnded;
        Slot.OnReelLand += OnReelLand;
        SlotWins.OnSymbolPlayWinningAnim += OnSymbolPlayWinningAnim;
        ReelAnticipationManager.OnAnticipationAnimationStart += OnAnticipationAnimationStart;
        ReelAnticipationManager.OnAnticipationAnimationEnd += OnAnticipationAnimationEnd;

        SpinButton.OnNumFreespinsChanged += OnNumFreespinsChanged;
        Bars02SlotWins.OnRetriggerFreespin += OnRetriggerFreespin;
        Bars02SlotWins.OnRetriggerFreespinEnded += OnRetriggerFreespinEnded;

        // b stays null if SlotsBaseGame is not found, and the sequence callbacks that call
        // SetPlayingWinsState then throw.
        var baseGameObject = Common.SafeFind("SlotsBaseGame");
        if (baseGameObject) {
            b = baseGameObject.GetComponent<BaseGame>();
        }

        //
        // Get baseline 
        //
        
	    if(AnimatingRainbowBars != null)
	    {
            var a = AnimatingRainbowBars.GetComponent<UVAnimator>();
            if (a != null) {
                oldAnimatingRainbowBarsSpeed = a.angularSpeed;
            }
	    }
    }

    private void OnDestroy() {
        Slot.OnShowBonusGameIntro -= OnShowBonusGameIntro;
        Slot.OnShowBonusGameSummary -= OnShowBonusGameSummary;
        SpinButton.OnSpinButtonPressed -= OnSpinButtonPressed;
        Slot.OnFreespinGameStarted -= OnFreespinGameStarted;
        Slot.OnFreespinGameEnded -= OnFreespinGameEnded;
        Slot.OnReelLand -= OnReelLand;
        SlotWins.OnSymbolPlayWinningAnim -= OnSymbolPlayWinningAnim;
        ReelAnticipationManager.OnAnticipationAnimationStart -= OnAnticipationAnimationStart;
        ReelAnticipationManager.OnAnticipationAnimationEnd -= OnAnticipationAnimationEnd;
        SpinButton.OnNumFreespinsChanged -= OnNumFreespinsChanged;
        Bars02SlotWins.OnRetriggerFreespin -= OnRetriggerFreespin;
        Bars02SlotWins.OnRetriggerFreespinEnded -= OnRetriggerFreespinEnded;
    }
    
    private void OnRetriggerFreespin(int n) {
    }

    private void OnRetriggerFreespinEnded(string s) {
    }
    
    private void OnNumFreespinsChanged(string t) {
        if (FSIntroNumSpinsRemaining != null) {
            // Keeps the intro's spin counter in step with the spin button during free spins.
            FSIntroNumSpinsRemaining.text = t; // like "15 Spins" 
        }
    }
    
    private void OnShowBonusGameIntro(string text) {
        showFreespinStartAnimation(text);
    }

    private void OnShowBonusGameSummary(long payout) {
        showFreespinEndAnimation(payout);
    }

    private void showFreespinStartAnimation(string text) {

        // Change the number of spins remaining we need to show during freespins as well!
        if (FSIntroNumSpinsRemaining != null) {
            FSIntroNumSpinsRemaining.text = text; // like "15 Spins" 
        }


        if (FSIntro != null) {
            var fadeInTime = 0.5f;
            
            // The panel is hidden, its renderers set to zero alpha at once, then about 0.1 seconds
            // later reactivated and faded to full over 0.5 seconds.
            FSIntro.SetActive(false);

            quickFadeOut(FSIntro, () => {

                // make FSIntro reveal its children by fading them in over 0.5 seconds
                FSIntro.SetActive(true);
                myFadeIn(FSIntro, fadeInTime);
            });

            // The new sequence replaces the reference without killing any earlier one.
            sequence = DOTween.Sequence();
            sequence.InsertCallback(2f, () => {
                b.SetPlayingWinsState();
            });
        } else {
            Debug.Log("_Bars02TopperAnimation.showFreespinStartAnimation FSIntro was null!");
        }
    }

    private void showFreespinEndAnimation(long payout) {

        // Nothing runs unless both FSOutro and FSOutroAmtTotalWin are set.
        if (FSOutro != null) {
            if (FSOutroAmtTotalWin != null) {
                var gfn = Localization.GetFormattedNumber(payout);

                var fadeInTime = 0.5f;
                var fadeOutTime = 0.5f;

                FSOutroAmtTotalWin.text = gfn;
                FSOutroAmtTotalWin.alpha = 0;

                // fade out freespin intro
                myFadeOut(FSIntro, fadeOutTime);

                quickFadeOut(FSOutro, () => {

                    // make FSOutro reveal its children by fading them in over 0.5 seconds
                    FSOutro.SetActive(true);
                    myFadeIn(FSOutro, fadeInTime);
                });

                // start jiggling the number!
                FSOutroAmtTotalWin.alpha = 0;
                // Timeline: the total fades in from 0.25 to 0.55 s, grows to 1.5 times at 1 s and
                // shrinks back at 1.3 s, playing wins resumes at 2 s, and the outro fades out at 5
                // s.
                sequence = DOTween.Sequence();
                sequence.Insert(0.25f, FSOutroAmtTotalWin.DOFade(1, 0.3f));
                sequence.Insert(1f, FSOutroAmtTotalWin.DOScale(1.5f, 0.3f));
                sequence.Insert(1.3f, FSOutroAmtTotalWin.DOScale(1, 0.3f));

                sequence.InsertCallback(2f, () => {
                    b.SetPlayingWinsState();
                });

                sequence.InsertCallback(5f, () => {
                    myFadeOut(FSOutro, 0.3f);
                });
            }
        } else {
            Debug.Log("_Bars02TopperAnimation.showFreespinEndAnimation FSOutro was null!");
        }
    }

    /// <summary>
    /// Fills the text's format placeholders with args and turns literal backslash-n pairs into line
    /// breaks. String.Format throws FormatException when a placeholder has no matching argument.
    /// </summary>
    private void TMPFormat(TextMeshPro t, params string[] args) {
        var x = String.Format(t.text, args);
        t.text = x.Replace("\\n", "\n");
    }

    private void OnSpinButtonPressed(string key) {
        // Only the "spin" key cancels the sequence; Kill(false) drops pending callbacks instead of
        // running them.
        if (key == "spin" && sequence != null) {
            // fade out current text immediately
            sequence.Kill(false);
            myFadeOut(FSIntro, 0.3f);
            myFadeOut(FSOutro, 0.3f);
        }

        // Every spin-button press, whatever the key, halves the rainbow speed.
        setAnimatingRainbowBarsAngularSpeed(oldAnimatingRainbowBarsSpeed / 2f);
    }

    /// <summary>
    /// Each call starts a new tween on angularSpeed without killing earlier ones.
    /// </summary>
    private void setAnimatingRainbowBarsAngularSpeed(float toAngularSpeed, float t=1.5f) {

		if (AnimatingRainbowBars != null)
		{
            var uva = AnimatingRainbowBars.GetComponent<UVAnimator>();
            if (uva != null) {
                DOTween.To(() => uva.angularSpeed, x => uva.angularSpeed = x, toAngularSpeed, t);
            }		
        }
    }
    
    private void OnFreespinGameStarted(int numSpins) {
        setAnimatingRainbowBarsAngularSpeed(oldAnimatingRainbowBarsSpeed * 3f);
    }

    private void OnFreespinGameEnded(int numSpins) {
        // revert to regular speed
        setAnimatingRainbowBarsAngularSpeed(oldAnimatingRainbowBarsSpeed);
    }

    private void OnReelLand(int reelIndex) {
    }

    private void OnSymbolPlayWinningAnim(string key, GameObject symb) {
        // Wins spin the bars at four times baseline until another event sets a new speed.
        setAnimatingRainbowBarsAngularSpeed(oldAnimatingRainbowBarsSpeed * 4.0f);
    }

    private void OnAnticipationAnimationStart(string name) {
        // reverse rainbow bars to play to the left during aniticipation
        setAnimatingRainbowBarsAngularSpeed(oldAnimatingRainbowBarsSpeed * -2f);
    }

    private void OnAnticipationAnimationEnd(string name) {
        // revert if needed
        setAnimatingRainbowBarsAngularSpeed(oldAnimatingRainbowBarsSpeed);  
    }

    
	//
	// Various methods to control fading in/out
	//

    private void myFadeOut (GameObject go, float fadeTime=1f, Action onCompleteAction=null) {
        myFadeTo(go, 0f, fadeTime, onCompleteAction);
    }
    
	private void myFadeIn (GameObject go, float fadeTime=1f, Action onCompleteAction=null) {
        myFadeTo(go, 1f, fadeTime, onCompleteAction);
    }

    /// <summary>
    /// Zero duration sets alpha at once; any action still waits the extra 0.1 s.
    /// </summary>
    private void quickFadeOut (GameObject go, Action onCompleteAction=null) {
        myFadeTo(go, 0, 0, onCompleteAction);
    }
	
	/// <summary>
	/// Tweens the alpha of every SpriteRenderer, TextMeshPro and UI Image on go and its active
	/// children to fadeTo over fadeTime. Inactive objects are skipped because includeInactive is
	/// not passed, so an inactive go fades nothing but still runs the action.
	/// </summary>
	private void myFadeTo (GameObject go, float fadeTo=1f, float fadeTime=1f, Action onCompleteAction=null) {
		if (go != null) {
			SpriteRenderer[] srs;
			TextMeshPro[] tmps;
			UnityEngine.UI.Image[] uiis;
				
			srs = go.GetComponentsInChildren<SpriteRenderer>();
			tmps = go.GetComponentsInChildren<TextMeshPro>();
			uiis = go.GetComponentsInChildren<UnityEngine.UI.Image>();

			foreach (var sr in srs) {
				sr.DOFade(fadeTo, fadeTime);
			}
			
			foreach (var tm in tmps) {
				tm.DOFade(fadeTo, fadeTime);
			}
			
			foreach (var ui in uiis) {
				ui.DOFade(fadeTo, fadeTime);
			}
			
			// The action is scheduled separately, 0.1 s after the fade duration, so it runs
			// whether or not any renderer was found.
			if (onCompleteAction != null) {
                DOVirtual.DelayedCall(fadeTime+0.1f, () => {onCompleteAction();});	// NOTE: OnComplete is getting wiped in fade call coroutines? using this instead
			};
		} else {
			Debug.Log("_Bars02TopperAnimation.myFadeTo go was null!");
		}
	}
}
