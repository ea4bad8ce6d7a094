/*
 * Slides a menu bar's RectTransform between an off-screen StartPosition and an end position with
 * DOTween, driven by animation-trigger events from the application event queue. It subscribes
 * while enabled and unsubscribes on disable or destroy. IsLobby decides which trigger family the
 * bar answers to: LOBBY_* when true, MACHINE_* when false. The animation methods do nothing until
 * Start has cached rect.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MenuBarAnimator : MonoBehaviour
{
  public Vector2 StartPosition;
  public Vector2 EndPosition;
  public Vector2 EndPositionLandscape = Vector2.zero;
  public Ease InAnimationEase = Ease.OutExpo;
  public Ease OutAnimationEase = Ease.InExpo;
  public float duration = 0.65f;
  public float triggerDuration = 0.2f;
  public bool IsLobby = true;
  public bool AnimateOnOrientation;
  /// <summary>
  /// Never changed in this class, so Animate always takes the in branch.
  /// </summary>
  private bool GoingIn = true;
  private RectTransform rect;

  // Use this for initialization
  void Start()
  {
    rect = GetComponent<RectTransform>();

    rect.anchoredPosition = StartPosition;

    // A landscape position of exactly zero counts as unset and falls back to EndPosition.
    if (EndPositionLandscape == Vector2.zero) EndPositionLandscape = EndPosition;
  }

  private void OnDisable()
  {
    // Unity's bool conversion is false for a destroyed object too, so this skips unsubscribing
    // when the manager is gone.
    if (ApplicationManager.Instance)
    {
      ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ANIMATION_TRIGGER, AnimationTrigger);
    }
  }

  void OnEnable()
  {
    ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ANIMATION_TRIGGER, AnimationTrigger);
  }

  private void OnDestroy()
  {
    if (ApplicationManager.Instance)
    {
      ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOBBY_DATA_LOADED, SessionInitialized);
      ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ANIMATION_TRIGGER, AnimationTrigger);
    }
  }

  private void AnimationTrigger(object o, EventArgs e)
  {
    // The casts expect an EventQueueArgs whose Item is an AnimationTriggerEvent; anything else
    // throws. Unlisted ANIMATION values are ignored.
    switch (((AnimationTriggerEvent)((EventQueueArgs)e).Item).Anim)
    {
      case AnimationTriggerEvent.ANIMATION.LOBBY_MENU_BAR_OUT:
        if (IsLobby)
        {
          AnimateOut(triggerDuration);
        }
        break;
      case AnimationTriggerEvent.ANIMATION.LOBBY_MENU_BAR_IN:
        if (IsLobby)
        {
          AnimateIn(triggerDuration);
        }
        break;
      case AnimationTriggerEvent.ANIMATION.MACHINE_MENU_BAR_OUT:
        if (!IsLobby)
        {
          AnimateOut(triggerDuration);
        }
        break;
      case AnimationTriggerEvent.ANIMATION.MACHINE_MENU_BAR_IN:
        if (!IsLobby)
        {
          AnimateIn(triggerDuration);
        }
        break;
      case AnimationTriggerEvent.ANIMATION.MACHINE_MENU_BAR_OUT_IN:
        if (!IsLobby)
        {
          AnimateOutIn(triggerDuration, triggerDuration);
        }
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// Sessions the initialized.
  /// </summary>
  /// <param name="o">O.</param>
  /// <param name="e">Event args.</param>
  void SessionInitialized(System.Object o, EventArgs e)
  {
    Animate();
  }

  // Update is called once per frame
  void Update()
  {

  }

  public void Animate()
  {
    if (GoingIn)
    {
      AnimateIn();
    }
    else
    {
      AnimateOut();
    }
  }

  /// <summary>
  /// Animates the menu bar off screen
  /// </summary>
  public void AnimateOut(float argduration = -1f)
  {
    if (rect != null)
    {
      // Any non-positive value, including the default -1, falls back to the duration field, so
      // AnimateOut() takes 0.65 seconds.
      if (argduration > 0f)
      {
        // The true argument snaps to whole-unit positions, and OnComplete pins the bar exactly on
        // the target.
        rect.DOAnchorPos(StartPosition, argduration, true).SetEase(OutAnimationEase).OnComplete(
        delegate
        {
          rect.anchoredPosition = StartPosition;
        }
          );
      }
      else
      {
        rect.DOAnchorPos(StartPosition, duration, true).SetEase(OutAnimationEase).OnComplete(
        delegate
        {
          rect.anchoredPosition = StartPosition;
        }
          );
      }
    }
  }

  public void AnimateIn(float argduration = -1f)
  {
    if (rect != null)
    {
      // Orientation is read at call time: a 1920x1080 screen is landscape and gets
      // EndPositionLandscape.
      Vector2 endPos = (Screen.width > Screen.height) ? EndPositionLandscape : EndPosition;

      if (argduration > 0f)
      {
        rect.DOAnchorPos(endPos, argduration, true).SetEase(InAnimationEase).OnComplete(
        delegate
        {
          rect.anchoredPosition = endPos;
        }
          );
      }
      else
      {
        rect.DOAnchorPos(endPos, duration, true).SetEase(InAnimationEase).OnComplete(
        delegate
        {
          rect.anchoredPosition = endPos;
        }
          );
      }
    }
  }

  public void AnimateOutIn(float outduration, float indurtaion)
  {
    if (rect != null)
    {
      rect.DOAnchorPos(StartPosition, outduration, true).SetEase(OutAnimationEase).OnComplete(
      delegate
      {
        rect.anchoredPosition = StartPosition;
        // The end position is picked only after the out tween finishes, so it follows the
        // orientation at that moment.
        Vector2 endPos = (Screen.width > Screen.height) ? EndPositionLandscape : EndPosition;
        rect.DOAnchorPos(endPos, indurtaion, true).SetEase(InAnimationEase).OnComplete(
        delegate
        {
          rect.anchoredPosition = endPos;
        }
          );
      }
        );
    }
  }

  /// <summary>
  /// Unity calls this when the rect's dimensions change, for example on rotation. Machine bars then
  /// leave in 0.1 seconds and return in 0.5 seconds.
  /// </summary>
  public void OnRectTransformDimensionsChange()
  {
    if (!IsLobby && rect != null && AnimateOnOrientation)
    {
      AnimateOutIn(0.1f, 0.5f);
    }
  }
}
