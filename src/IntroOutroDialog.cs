/*
 * Builds and animates a dialog that is shown before (intro) or after (outro) play on a BaseGame
 * machine. Each static Layout call first runs InstantiatePrefab, which destroys any earlier
 * dialog, creates a fresh one under the machine canvas, locks screen orientation and stores the
 * instance in bg.introOutroDialog, which every other method reads. The Layout call then fills the
 * texts, plays a DOTween reveal and wires the overlay and button clicks to a private close
 * handler. Both close handlers return the game to its playing-wins state, but only the outro close
 * releases the orientation lock. When slideReelsOff is set, the bottom bar, reel cage and payline
 * text are hidden while a dialog shows and restored when it closes.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using CommonExtensions;

public class IntroOutroDialog : MonoBehaviour
{
    /// <summary>
    /// Set to the current Screen.orientation each time a dialog is created; it is written only in
    /// InstantiatePrefab and read only for the log line in OnCloseOutro.
    /// </summary>
    ScreenOrientation oldScreenOrientation = ScreenOrientation.AutoRotation;

    // Intro
    public GameObject intro_overlay;
    public TextMeshProUGUI intro_tmpt_main1;
    public TextMeshProUGUI intro_tmpt_main2;
    public TextMeshProUGUI intro_tmpt_sub;
    /// <summary>
    /// Optional in the prefab: LayoutIntro skips the amount text and its reveal step when this is
    /// unassigned.
    /// </summary>
    public TextMeshProUGUI intro_tmpt_amt;
    public TextMeshProUGUI intro_button_play;
    /// <summary>
    /// Play button; hidden at the start of the reveal and activated only after every text has faded
    /// in.
    /// </summary>
    public GameObject intro_button;

    // Outro
    public GameObject outro_overlay;
    public TextMeshProUGUI outro_tmpt_main1;
    public TextMeshProUGUI outro_tmpt_main2;
    public TextMeshProUGUI outro_tmpt_sub;
    public TextMeshProUGUI outro_tmpt_amt;
    public TextMeshProUGUI outro_button_ok;
    /// <summary>
    /// OK button; hidden at the start of the reveal and activated only after every text has faded
    /// in.
    /// </summary>
    public GameObject outro_button;

    /// <summary>
    /// Inspector flag: when true, showing either panel hides the bottom bar, reel cage and payline
    /// text, and closing the panel slides them back.
    /// </summary>
    public bool slideReelsOff = false;

    /// <summary>
    /// Optional prefab instantiated as a child of the dialog when the intro shows; if its Animator
    /// has an Intro state, that state plays from the start.
    /// </summary>
    public GameObject intro_animation_prefab;

    /// <summary>
    /// Raised once for each panel shown, with the machine name plus a suffix, e.g. a machineName of
    /// Lucky gives Lucky_intro or Lucky_outro.
    /// </summary>
    public static event Action<string> OnIntroOutroDialogView;

    /// <summary>
    /// Shows the intro panel for bg and returns false only when no dialog could be created. An
    /// empty argument leaves the prefab's own text for that field unchanged.
    /// </summary>
    public static bool LayoutIntro(BaseGame bg, string main1 = "", string main2 = "", string sub = "", string amt = "")
    {
        bool result = true;
        // The dialog is always rebuilt, so a dialog still on screen is destroyed and replaced
        // before this one is laid out.
        InstantiatePrefab(bg);

        if (bg.introOutroDialog != null)
        {
            // A prefab with no intro overlay means the machine has no intro: play resumes at once
            // and the call still reports success.
            if (bg.introOutroDialog.intro_overlay == null)
            {
                bg.SetPlayingWinsState();
                return true;
            }

            if (main1 != "")
            {
                bg.introOutroDialog.intro_tmpt_main1.text = main1;
            }

            if (main2 != "")
            {
                bg.introOutroDialog.intro_tmpt_main2.text = main2;
            }

            if (sub != "")
            {
                bg.introOutroDialog.intro_tmpt_sub.text = sub;
            }

            if (amt != "")
            {
                if (bg.introOutroDialog.intro_tmpt_amt != null)
                {
                    bg.introOutroDialog.intro_tmpt_amt.text = amt;
                }
            }

            // Texts start fully transparent so the sequence below can fade them in one by one;
            // main2 gets no alpha reset or tween and shows exactly as set.
            if (bg.introOutroDialog.intro_tmpt_amt != null)
            {
                bg.introOutroDialog.intro_tmpt_amt.alpha = 0.0f;
            }
            bg.introOutroDialog.intro_tmpt_main1.alpha = 0.0f;
            bg.introOutroDialog.intro_tmpt_sub.alpha = 0.0f;

            bg.introOutroDialog.intro_button.SetActive(false);

            // Animate the title texts
            Sequence sequence = DOTween.Sequence();
            // Each text takes three back-to-back 0.3 s steps: fade in, grow to 1.5x, settle back
            // to 1x. With an amount text the reveal lasts 2.7 s; without it, 1.8 s.
            sequence.Append(bg.introOutroDialog.intro_tmpt_main1.DOFade(1.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.intro_tmpt_main1.transform.DOScale(1.5f, 0.3f));
            sequence.Append(bg.introOutroDialog.intro_tmpt_main1.transform.DOScale(1.0f, 0.3f));
            if (bg.introOutroDialog.intro_tmpt_amt != null)
            {
                sequence.Append(bg.introOutroDialog.intro_tmpt_amt.DOFade(1.0f, 0.3f));
                sequence.Append(bg.introOutroDialog.intro_tmpt_amt.transform.DOScale(1.5f, 0.3f));
                sequence.Append(bg.introOutroDialog.intro_tmpt_amt.transform.DOScale(1.0f, 0.3f));
            }
            sequence.Append(bg.introOutroDialog.intro_tmpt_sub.DOFade(1.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.intro_tmpt_sub.transform.DOScale(1.5f, 0.3f));
            sequence.Append(bg.introOutroDialog.intro_tmpt_sub.transform.DOScale(1.0f, 0.3f));

            sequence.AppendCallback(() =>
            {
                // After everything is faded in, show the play button.
                bg.introOutroDialog.intro_button.SetActive(true);
            });

            // After the callback shows the play button, it pulses to 1.1x and back twice at 0.8 s
            // per step, 3.2 s in all. The overlay button can close the intro before this point.
            sequence.Append(bg.introOutroDialog.intro_button.transform.DOScale(1.1f, 0.8f));
            sequence.Append(bg.introOutroDialog.intro_button.transform.DOScale(1.0f, 0.8f));
            sequence.Append(bg.introOutroDialog.intro_button.transform.DOScale(1.1f, 0.8f));
            sequence.Append(bg.introOutroDialog.intro_button.transform.DOScale(1.0f, 0.8f));

            // Activates the dialog root and the intro panel, and hides the outro panel so only one
            // panel of the shared prefab is visible.
            bg.introOutroDialog.gameObject.SetActive(true);
            bg.introOutroDialog.intro_overlay.SetActive(true);
            if (bg.introOutroDialog.outro_overlay != null)
            {
                bg.introOutroDialog.outro_overlay.SetActive(false);
            }

            // The overlay, if it carries a Button, and the play button both close the intro.
            // Listeners are cleared first so each Button ends up with exactly one close handler,
            // whatever the prefab had wired.
            Button collectButton = bg.introOutroDialog.intro_overlay.GetComponent<Button>();
            if (collectButton != null)
            {
                collectButton.onClick.RemoveAllListeners();
                collectButton.onClick.AddListener(() =>
                {
                    bg.introOutroDialog.OnCloseIntro(bg);
                });
            }

            Button ok_button = bg.introOutroDialog.intro_button.GetComponent<Button>();
            if (ok_button != null)
            {
                ok_button.onClick.RemoveAllListeners();
                ok_button.onClick.AddListener(() =>
                {
                    bg.introOutroDialog.OnCloseIntro(bg);
                });
            }

            if (OnIntroOutroDialogView != null)
            {
                OnIntroOutroDialogView.Invoke(bg.machineName + "_intro");
            }

            // Slides the reel area away while the intro is up; OnCloseIntro reverses this.
            if (bg.introOutroDialog.slideReelsOff)
            {
                DoSlideReelsOff(bg);
            }

            if (bg.introOutroDialog.intro_animation_prefab != null)
            {
                // The animation is parented to the dialog, so it is destroyed along with it when
                // the next InstantiatePrefab replaces the dialog.
                GameObject msgBoxAnimGo = GameObject.Instantiate(bg.introOutroDialog.intro_animation_prefab);
                if (msgBoxAnimGo != null)
                {
                    msgBoxAnimGo.ReapplyShaders();
                    msgBoxAnimGo.transform.SetParent(bg.introOutroDialog.transform, false);

                    Animator ani = msgBoxAnimGo.GetComponent<Animator>();
                    if (ani != null)
                    {
                        // HasState checks only layer 0, while Play with layer -1 plays the first
                        // state named Intro on any layer; without the state the Animator stays on
                        // its default state.
                        if (ani.HasState(0, Animator.StringToHash("Intro")))
                        {
                            ani.Play("Intro", -1, 0.0f);
                        }
                    }
                }
            }
        }
        else
        {
            Debug.Log(" IntroOutroDialog LayoutIntro WARNING introOutroDialog still null!");
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Close handler for both intro buttons: restores the reels if they were slid off, then hands
    /// control back to the game. The screen orientation lock is not released here; only
    /// OnCloseOutro releases it.
    /// </summary>
    private void OnCloseIntro(BaseGame bg)
    {
        // Uses Unity's overloaded bool test, so a destroyed game or dialog skips the reel restore.
        if (bg)
        {
            if (bg.introOutroDialog)
            {
                if (bg.introOutroDialog.slideReelsOff)
                {
                    DoSlideReelsOn(bg);
                }
            }
        }

        bg.SetPlayingWinsState();
    }

    /// <summary>
    /// Replaces bg.introOutroDialog with a fresh instance and returns false if none could be made,
    /// leaving the field null. A landscape screen (width greater than height, e.g. 1920x1080) uses
    /// bg.landscapeIntroOutroDialogPrefab when one is assigned; otherwise the prefab is loaded once
    /// from a Resources folder at UI/IntroOutroDialog and cached on bg.
    /// </summary>
    public static bool InstantiatePrefab(BaseGame bg)
    {
        bool result = true;

        if (bg.introOutroDialog != null)
        {
            // Destroy only takes effect at the end of the frame, but the field is cleared at once,
            // so every later check in this call sees no dialog.
            GameObject.Destroy(bg.introOutroDialog.gameObject);
        }

        bg.introOutroDialog = null;

        if (bg.introOutroDialog == null)
        {
            // monitor is landscape normal
            if (Screen.width > Screen.height && bg.landscapeIntroOutroDialogPrefab != null)
            {
                // Both branches parent the dialog under this canvas path with worldPositionStays
                // false, so the prefab keeps its local layout relative to the canvas. If the path
                // is missing, no dialog is created.
                GameObject mainCanvas = GameObject.Find("Machine Canvas/Root");
                if (mainCanvas != null)
                {
                    GameObject go = GameObject.Instantiate(bg.landscapeIntroOutroDialogPrefab);
                    if (go != null)
                    {
                        go.ReapplyShaders();
                        go.transform.SetParent(mainCanvas.transform, false);
                        bg.introOutroDialog = go.GetComponent<IntroOutroDialog>();
                        if (bg.introOutroDialog != null)
                        {
                            // Orientation stays locked to the current device orientation while the
                            // dialog exists; OnCloseOutro unlocks it.
                            bg.introOutroDialog.oldScreenOrientation = Screen.orientation;
                            Logger.Info(" IntroOutroDialog InstantiatePrefab Landscape Screen.orientation=" + Screen.orientation + " Input.deviceOrientation=" + Input.deviceOrientation);
                            Common.LockScreenOrientationToDeviceOrientation();
                        }
                        else
                        {
                            Debug.Log(" IntroOutroDialog LayoutIntro WARNING Landscape GetComponent<IntroOutroDialog> is null!");
                            result = false;
                        }
                    }
                    else
                    {
                        Debug.Log(" IntroOutroDialog LayoutIntro WARNING Landscape Instantiate returned null go!");
                        result = false;
                    }
                }
                else
                {
                    Debug.Log(" IntroOutroDialog LayoutIntro WARNING Landscape Instantiate couldnt find mainCanvas!");
                    result = false;
                }
            }
            else
            {

                if (bg.introOutroDialogPrefab == null)
                {
                    // Cached on bg so the Resources lookup happens only once per game; a null
                    // result falls through to the error branch below.
                    bg.introOutroDialogPrefab = Resources.Load("UI/IntroOutroDialog", typeof(GameObject)) as GameObject;
                }

                if (bg.introOutroDialogPrefab != null)
                {
                    GameObject mainCanvas = GameObject.Find("Machine Canvas/Root");
                    if (mainCanvas != null)
                    {
                        GameObject go = GameObject.Instantiate(bg.introOutroDialogPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity) as GameObject;
                        if (go != null)
                        {
                            go.ReapplyShaders();
                            go.transform.SetParent(mainCanvas.transform, false);
                            bg.introOutroDialog = go.GetComponent<IntroOutroDialog>();
                            if (bg.introOutroDialog != null)
                            {
                                bg.introOutroDialog.oldScreenOrientation = Screen.orientation;
                                Logger.Info(" IntroOutroDialog InstantiatePrefab Portrait Screen.orientation=" + Screen.orientation + " Input.deviceOrientation=" + Input.deviceOrientation);
                                Common.LockScreenOrientationToDeviceOrientation();
                            }
                            else
                            {
                                Debug.Log(" IntroOutroDialog LayoutIntro WARNING Portrait GetComponent<IntroOutroDialog> is null!");
                                result = false;
                            }
                        }
                        else
                        {
                            Debug.Log(" IntroOutroDialog LayoutIntro WARNING Instantiate returned null go!");
                            result = false;
                        }
                    }
                    else
                    {
                        Debug.Log(" IntroOutroDialog LayoutIntro WARNING Instantiate couldnt find mainCanvas!");
                        result = false;
                    }
                }
                else
                {
                    Debug.Log(" IntroOutroDialog LayoutIntro introOutroDialogPrefab is still null!");
                    result = false;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Reports whether the machine has an intro, judged by the intro overlay on a freshly created
    /// dialog. As a side effect it instantiates the dialog and locks orientation, and that instance
    /// stays in bg.introOutroDialog until the next Layout call replaces it.
    /// </summary>
    public static bool ShouldShowIntro(BaseGame bg)
    {
        bool result = true;
        InstantiatePrefab(bg);

        if (bg.introOutroDialog != null)
        {
            if (bg.introOutroDialog.intro_overlay == null)
            {
                result = false;
            }
        }
        else
        {
            Debug.Log("_IntroOutroDialog.ShouldShowIntro bg.introOutroDialog was null!");
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Shows the outro panel the way LayoutIntro shows the intro, with empty arguments keeping the
    /// prefab's texts. All four outro texts and the OK button must be assigned in the prefab,
    /// because they are used here unchecked.
    /// </summary>
    public static bool LayoutOutro(BaseGame bg, string main1 = "", string main2 = "", string sub = "", string amt = "")
    {
        bool result = true;
        InstantiatePrefab(bg);

        if (bg.introOutroDialog != null)
        {
            if (main1 != "")
            {
                bg.introOutroDialog.outro_tmpt_main1.text = main1;
            }

            if (main2 != "")
            {
                bg.introOutroDialog.outro_tmpt_main2.text = main2;
            }

            if (sub != "")
            {
                bg.introOutroDialog.outro_tmpt_sub.text = sub;
            }

            if (amt != "")
            {
                bg.introOutroDialog.outro_tmpt_amt.text = amt;
            }

            bg.introOutroDialog.outro_tmpt_amt.alpha = 0.0f;
            bg.introOutroDialog.outro_tmpt_main1.alpha = 0.0f;
            bg.introOutroDialog.outro_tmpt_sub.alpha = 0.0f;

            bg.introOutroDialog.outro_button.SetActive(false);
            // Animate the title texts
            Sequence sequence = DOTween.Sequence();
            // The reveal order is main1, sub, amt at 0.9 s each (main1 and sub grow to 2x, amt to
            // 1.5x), so the OK button appears after 2.7 s.
            sequence.Append(bg.introOutroDialog.outro_tmpt_main1.DOFade(1.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_main1.transform.DOScale(2.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_main1.transform.DOScale(1.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_sub.DOFade(1.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_sub.transform.DOScale(2.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_sub.transform.DOScale(1.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_amt.DOFade(1.0f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_amt.transform.DOScale(1.5f, 0.3f));
            sequence.Append(bg.introOutroDialog.outro_tmpt_amt.transform.DOScale(1.0f, 0.3f));

            sequence.AppendCallback(() =>
            {
                // After everything is faded in, show the ok button.
                bg.introOutroDialog.outro_button.SetActive(true);
            });

            // Three pulses of 1.6 s each, 4.8 s in all, which is one pulse more than the intro
            // button.
            sequence.Append(bg.introOutroDialog.outro_button.transform.DOScale(1.1f, 0.8f));
            sequence.Append(bg.introOutroDialog.outro_button.transform.DOScale(1.0f, 0.8f));
            sequence.Append(bg.introOutroDialog.outro_button.transform.DOScale(1.1f, 0.8f));
            sequence.Append(bg.introOutroDialog.outro_button.transform.DOScale(1.0f, 0.8f));
            sequence.Append(bg.introOutroDialog.outro_button.transform.DOScale(1.1f, 0.8f));
            sequence.Append(bg.introOutroDialog.outro_button.transform.DOScale(1.0f, 0.8f));

            bg.introOutroDialog.gameObject.SetActive(true);

            if (bg.introOutroDialog.intro_overlay != null)
            {
                bg.introOutroDialog.intro_overlay.SetActive(false);
            }

            // Both close handlers are attached only inside this branch, so they depend on the
            // prefab having an outro overlay.
            if (bg.introOutroDialog.outro_overlay != null)
            {
                bg.introOutroDialog.outro_overlay.SetActive(true);

                Button close_button = bg.introOutroDialog.outro_overlay.GetComponent<Button>();
                if (close_button != null)
                {
                    close_button.onClick.RemoveAllListeners();
                    close_button.onClick.AddListener(() =>
                    {
                        bg.introOutroDialog.OnCloseOutro(bg);
                    });
                }

                Button ok_button = bg.introOutroDialog.outro_button.GetComponent<Button>();
                if (ok_button != null)
                {
                    ok_button.onClick.RemoveAllListeners();
                    ok_button.onClick.AddListener(() =>
                    {
                        bg.introOutroDialog.OnCloseOutro(bg);
                    });
                }
            }

            if (OnIntroOutroDialogView != null)
            {
                OnIntroOutroDialogView.Invoke(bg.machineName + "_outro");
            }

            // Slides the reel area away while the outro is up; OnCloseOutro restores it.
            if (bg.introOutroDialog.slideReelsOff)
            {
                DoSlideReelsOff(bg);
            }
        }
        else
        {
            Debug.Log(" IntroOutroDialog LayoutOutro WARNING introOutroDialog still null!");
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Close handler for both outro buttons. It resumes the game, releases the orientation lock,
    /// starts the win celebration for a positive last payout, and restores the reels if they were
    /// slid off.
    /// </summary>
    private void OnCloseOutro(BaseGame bg)
    {
        bg.SetPlayingWinsState();
        Logger.Info(" IntroOutrDialog.OnCloseOutro oldScreenOrientation=" + oldScreenOrientation + " setting Screen.orientation to ScreenOrientation.AutoRotation");
        // Releases the lock taken in InstantiatePrefab; the stored oldScreenOrientation is logged
        // but not reapplied.
        Common.UnlockScreenOrientation();
        // Only a payout above zero, e.g. 250, starts a celebration; a zero payout goes straight
        // on.
        if (bg.lastPayout > 0)
        {
            // The celebration itself runs on BigWinEffects, so destroying the dialog, as the next
            // InstantiatePrefab does, does not cut it short.
            StartCoroutine(bg.startWinCelebration(bg.lastPayout));
        }

        if (bg.introOutroDialog.slideReelsOff)
        {
            // With active expanding reels, the reels snap back to bg.reelHeight and the cage
            // layout is recomputed before the slide-on. The slide therefore starts from the normal
            // reel size rather than whatever size the reels had before.
            ExpandingReels er = bg.GetComponent<ExpandingReels>();
            if (er != null && er.isActiveAndEnabled)
            {
                er.setReelHeightInstant(bg.reelHeight, true);
                GameObject cage = GameObject.Find("Cage");
                if (cage != null)
                {
                    AutoResize ar = cage.GetComponent<AutoResize>();
                    if (ar != null)
                    {
                        // Resize2's output becomes the stored position baseline on AutoResize, and
                        // its scales are applied directly to the cage and the machine.
                        AutoResize.ResizeOutput ro = ar.Resize2(true);
                        ar.oldTransformPosition = ro.transformPosition;
                        ar.oldMachinePosition = ro.machineLocalPosition;
                        cage.transform.localScale = ro.transformLocalScale;
                        ar.machine.transform.localScale = ro.machineLocalScale;
                    }
                }
            }
            DoSlideReelsOn(bg);
        }
    }

    /// <summary>
    /// Clears the listeners on all four buttons, which capture bg, when the dialog is destroyed,
    /// for example by the next InstantiatePrefab.
    /// </summary>
    private void OnDestroy()
    {
        if (intro_overlay != null)
        {
            Button click_button = intro_overlay.GetComponent<Button>();
			if(click_button != null)
			{
            	click_button.onClick.RemoveAllListeners();
			}
        }

        if (intro_button != null)
        {
			Button ok_button = intro_button.GetComponent<Button>();
			if(ok_button != null)
			{
            	ok_button.onClick.RemoveAllListeners();
			}
        }

        if (outro_overlay != null)
        {
			Button click_button = outro_overlay.GetComponent<Button>();
			if(click_button != null)
			{
            	click_button.onClick.RemoveAllListeners();
			}
        }

        if (outro_button != null)
        {
            Button ok_button = outro_button.GetComponent<Button>();
			if(ok_button != null)
			{
            	ok_button.onClick.RemoveAllListeners();
			}
        }
    }

    /// <summary>
    /// Hides the bottom bar and payline text, and asks the cage's AutoResize to slide the reels off
    /// by setting a request flag instead of animating here. A missing object is logged and skipped,
    /// so the remaining steps still run.
    /// </summary>
    static void DoSlideReelsOff(BaseGame bg, bool wait = false)
    {
        GameObject bottomBarMachine = GameObject.Find("BottomBarMachine");
        if (bottomBarMachine != null)
        {
            bottomBarMachine.SetActive(false);
        }
        else
        {
            Debug.Log(" IntroOutroDialog.DoSlideReelsOff WARNING bottomBarMachine null!");
        }

        GameObject cage = GameObject.Find("Cage");
        if (cage != null)
        {
            AutoResize ar = cage.GetComponent<AutoResize>();
            if (ar != null)
            {
                ar.requestSlideOff = true;
            }
            else
            {
                Debug.Log(" IntroOutroDialog.DoSlideReelsOff WARNING ar null!");
            }
        }
        else
        {
            Debug.Log(" IntroOutroDialog.DoSlideReelsOff WARNING cage null!");
        }

        TMP_Text paylineText = bg.paylineText;
        if (paylineText != null)
        {
            paylineText.gameObject.SetActive(false);
        }
        else
        {
            Debug.Log(" IntroOutroDialog.DoSlideReelsOff WARNING PaylineText null!");
        }
    }

    /// <summary>
    /// Reverses DoSlideReelsOff: reactivates the bottom bar and payline text and sets the
    /// AutoResize slide-on request flag.
    /// </summary>
    static void DoSlideReelsOn(BaseGame bg, bool wait = false)
    {
        GameObject mainCanvas = GameObject.Find("Machine Canvas/Root");
        if (mainCanvas != null)
        {
            // Uses Transform.Find under the canvas because GameObject.Find returns only active
            // objects, and DoSlideReelsOff has deactivated the bar.
            Transform bottomBarTransform = mainCanvas.transform.Find("BottomBarMachine");
            var bottomBarMachine = bottomBarTransform != null ? bottomBarTransform.gameObject : null;
            if (bottomBarMachine != null)
            {
                bottomBarMachine.SetActive(true);
            }
            else
            {
                Debug.Log(" IntroOutroDialog.DoSlideReelsOn WARNING bottomBarMachine null!");
            }
        }

        GameObject cage = GameObject.Find("Cage");
        if (cage != null)
        {
            AutoResize ar = cage.GetComponent<AutoResize>();
            if (ar != null)
            {
                ar.requestSlideOn = true;
            }
            else
            {
                Debug.Log("  IntroOutroDialog.DoSlideReelsOn WARNING ar null!");
            }
        }
        else
        {
            Debug.Log("  IntroOutroDialog.DoSlideReelsOn WARNING cage null!");
        }

        TMP_Text paylineText = bg.paylineText;
        if (paylineText != null)
        {
            paylineText.gameObject.SetActive(true);
        }
        else
        {
            Debug.Log(" IntroOutroDialog.DoSlideReelsOn WARNING PaylineText null!");
        }
    }
}
