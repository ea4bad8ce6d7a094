using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// Overlay shown while a chosen machine loads: its artwork, title, description and a progress ring.
/// </summary>
public class GameTransition : Singleton<GameTransition>
{
  public GameObject gameGraphic;

  public GameObject overlay;

  public GameObject gameText;

  public GameObject gameSubText;

  public GameObject loadingCircle;

  public float loadingPercent
  {
    get
    {
      return loadingCircle.GetComponent<Image>().fillAmount;
    }
    set
    {
      // The setter starts a short fill tween, so reading the getter straight after a set returns
      // the old fill.
      loadingCircle.GetComponent<Image>().DOFillAmount(value, 0.15f);
    }
  }

  // Animation lengths
  private const float ANIMATION_HIDE_LENGTH = 1f;

  // Called when transition finishes
  public static System.Action TransitionCompleteCallback;

  public GameObject RotationTip;

  public static System.Action onShow;

  public IEnumerator Show(RawImage inputImage, Machine machine, Transform startTransform)
  {
    if (onShow != null)
      onShow();

    // The lobby menu bar is sent offscreen before the overlay fades in.
    AnimationTriggerEvent animTrigger =
      new AnimationTriggerEvent(this, AnimationTriggerEvent.ANIMATION.LOBBY_MENU_BAR_OUT);
    ApplicationManager.Instance.EvtQueue.Enqueue(animTrigger);

    // Get our components
    Image overlayImage = overlay.GetComponent<Image>();

    // Set our overlay to transparent
    GameEffects.changeAlpha(overlayImage, 0f);

    // Display the overlay
    overlay.SetActive(true);

    // Get our rawImage
    RawImage gameImage = gameGraphic.GetComponent<RawImage>();

    // Assign our texture to it
    gameImage.texture = inputImage.texture;

    // Set our image to 0 scale for animation
    gameImage.transform.localScale = Vector3.zero;

    // Fade in our image
    overlayImage.DOFade(1f, 0.4f).OnComplete(delegate
          {
            // Fade in image
            GameEffects.changeAlpha(gameImage, 1);

            // Show onscreen
            gameGraphic.SetActive(true);

            // Default to 2x scale
            float scale = 2f;

            // The tip is hidden first so a tournament machine never shows a tip left over from an
            // earlier transition.
            RotationTip.SetActive(false);

            // A user with no tournament data counts as a non-tournament machine.
            if (ApplicationManager.Instance.User.Tournament == null || !ApplicationManager.Instance.User.Tournament.isTournamentMachine(machine))
            {
              // Show our rotation tip only if this is not a tournament machine
              RotationTip.SetActive(true);

              // Fade in our tip
              RotationTip.GetComponent <CanvasGroup>().DOFade(1f, 0.5f);
            }
            else
            {
              // Tournament machines use a 3x scale
              scale = 3f;
            }

            // Tween the scale of the image
            Sequence s = DOTween.Sequence();
            // The artwork grows from zero scale to 2x, or 3x for tournament machines.
            s.Append(gameImage.transform.DOScale(new Vector3(scale, scale, 1), 0.15f).SetEase(Ease.InExpo));
            s.Play();

            // Fetch the machine data
            MachineData machineData = LobbyData.Instance.GetMachineData(machine);

            // Get our text component
            TMP_Text title = gameText.GetComponent<TMP_Text>();

            // Assign the text label
            title.text = machineData.Title;

            // Clear any alpha just to be safe
            GameEffects.changeAlpha(title, 1f);

            // Show the object
            gameText.SetActive(true);

            // Load subtext
            TMP_Text subText = gameSubText.GetComponent<TMP_Text>();

            // Assign the text label
            subText.text = machineData.Description;

            // Clear any alpha just to be safe
            GameEffects.changeAlpha(subText, 1f);

            // Show the object
            gameSubText.SetActive(true);

            // Clear any alpha just to be safe
            GameEffects.changeAlpha(loadingCircle.GetComponent<Image>(), 1f);

            // Show the object
            loadingCircle.SetActive(true);
          });

    // Wait
    yield return new WaitForSeconds(0.5f);
  }

  /// <summary>
  /// Runs the completion callback and calls the machine menu bar in before the fade-outs start.
  /// </summary>
  public IEnumerator Hide()
  {
    // Wait etc.
    yield return new WaitForSeconds(0.5f);

    // Callback if exists
    if (TransitionCompleteCallback != null)
      TransitionCompleteCallback();
    AnimationTriggerEvent animTrigger =
      new AnimationTriggerEvent(this, AnimationTriggerEvent.ANIMATION.MACHINE_MENU_BAR_IN);
    ApplicationManager.Instance.EvtQueue.Enqueue(animTrigger);

    loadingCircle.GetComponent<Image>().DOFade(0, 0.5f).OnComplete(delegate
    {
      loadingCircle.SetActive(false);
      // Re-enabling PulseColors here lets its OnEnable rebuild the pulse the next time the ring is
      // shown.
      this.loadingCircle.GetComponent<PulseColors>().enabled = true;
    });

    // Hide our overlay
    overlay.GetComponent<Image>().DOFade(0, 1f).OnComplete(delegate
    {
      overlay.SetActive(false);
    });

    gameGraphic.GetComponent<RawImage>().DOFade(0, 1f).OnComplete(delegate
    {
      gameGraphic.SetActive(false);
    });

    gameText.GetComponent<TMP_Text>().DOFade(0f, 1f).OnComplete(delegate
    {
      gameText.SetActive(false);
    });

    gameSubText.GetComponent<TMP_Text>().DOFade(0f, 1f).OnComplete(delegate
    {
      gameSubText.SetActive(false);
    });

    RotationTip.GetComponent<CanvasGroup>().DOFade(0f, 1f).OnComplete(delegate
    {
      RotationTip.SetActive(false);
    });
  }
}
