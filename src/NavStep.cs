/*
 * Serves as the base for navigation steps. Each subclass is tagged with a NAV_STEPS id and fills
 * in Setup, MainAction and SecondaryAction, with optional overloads, TertiaryAction and Cleanup.
 * It also carries shared offset-based paging: SetupPagination wires the Back and Next buttons to
 * FetchPrev and FetchNext, which move StartOffset. The fade helpers act on the CanvasGroup of
 * NavigationManager's current step object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using Pathfinding.Serialization.JsonFx;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;
using static Constants;
using BestHTTP;
using CommonExtensions;

public abstract class NavStep
{    
    public NavStep(NavigationManager.NAV_STEPS stepID)
    {
        STEP_ID = stepID;
    }

    public NavigationManager.NAV_STEPS STEP_ID;

    /// <summary>
    /// Offset of the first item on the page being shown. A value of 0 means the first page and
    /// keeps Back disabled in SetupPagination.
    /// </summary>
    public long StartOffset;
    public long NextOffset; // Next Offset Value to be saved if available
    /// <summary>
    /// Page size that FetchPrev steps back by. FetchNext does not use it and instead jumps to
    /// whatever NextOffset SetupPagination stored.
    /// </summary>
    public int MaxCount = 5;

    public abstract void Setup();

    public virtual void Setup(Dictionary<string, string> navData = null) { }

    public abstract void MainAction();
    
    public virtual void MainAction(string data) {}

    public abstract void SecondaryAction();

    public virtual void TertiaryAction() {}

    public virtual void Cleanup() { }
     
    // SETUP     
    public void SetupPagination(GameObject pagination, long NextStart)
    {
        // A null or destroyed pagination object makes the whole call a no-op, so NextOffset also
        // keeps its previous value.
        if (pagination)
        {
            NextOffset = NextStart;
            pagination.SetActive(true);
            var Back = pagination.transform.Find("Back").GetComponent<Button>();
            var Next = pagination.transform.Find("Next").GetComponent<Button>();

            // Reset 
            Back.interactable = false; Next.interactable = false;
            // If more pages are available, enable Next Button And Event
            if (NextOffset > -1)
            {
                Next.interactable = true;
                // Listeners are cleared before adding, so calling SetupPagination again on the
                // same buttons still fires only one FetchNext per click.
                Next.onClick.RemoveAllListeners();
                Next.onClick.AddListener(() =>
                {
                    FetchNext();
                });
            }
            // If we are not on the first page, enable Back Button And Event
            if (StartOffset != 0)
            {
                Back.interactable = true;
                Back.onClick.RemoveAllListeners();
                Back.onClick.AddListener(() =>
                {
                    FetchPrev();
                });
            }
        }
    }

    // LOGIC
    public virtual void FetchNext()
    {
        // Only updates StartOffset; loading the page is left to overrides of this virtual method.
        StartOffset = NextOffset;
    }

    public virtual void FetchPrev()
    {
        // Steps back one page of MaxCount and clamps at 0. For example, StartOffset 3 with
        // MaxCount 5 gives -2, which becomes 0.
        StartOffset -= MaxCount;
        if (StartOffset < 0) { StartOffset = 0; };
    }

    public void FadeIn()
    {
        CanvasGroup cg = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<CanvasGroup>();
        // Alpha is forced to 0 first, so the tween always runs from fully transparent to opaque
        // over ANIMATION_LENGTH + 0.1 = 0.6 s.
        cg.alpha = 0;
        cg.DOFade(1, ANIMATION_LENGTH + 0.1f);
    }

    public void FadeOutAfter(float timeToHide = TIME_TO_HIDE, System.Action endAction = null)
    {
        Run deTimer = null;
        bool onCompleteDone = false;
        // After timeToHide seconds (3 by default) the current step fades to 0 over 0.6 s. Only
        // then is NavigationManager hidden, the timer aborted and endAction invoked.
        deTimer = Run.After(timeToHide, () =>
        {
            Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<CanvasGroup>().DOFade(0, ANIMATION_LENGTH + 0.1f).OnComplete(() =>
            {
                // onCompleteDone makes the hide and endAction run at most once, even if the
                // completion callback fires again.
                if (!onCompleteDone)
                {
                    Singleton<NavigationManager>.Instance.Hide();
                    if (deTimer != null)
                    {
                        deTimer.Abort();
                    }

                    if (endAction != null)
                    {
                        endAction();
                    }
                    onCompleteDone = true;
                }
            });
        });
    }

    public void GotoProfile(GameObject friendBar, FriendData fd)
    {
        // The friend's id is pushed before ShowProfile, so it is on top of ViewProfileUserIdStack
        // when the profile opens.
        Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push(fd.Info.UserId);
        Singleton<NavigationManager>.Instance.ShowProfile(true, false);
    }

    public const float TIME_TO_HIDE = 3f;
    private float ANIMATION_LENGTH = 0.5f;
}
