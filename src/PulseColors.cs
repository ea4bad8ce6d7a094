/*
 * Loops an Image's fill from 0 to 1 and back, flipping the fill direction each half cycle and,
 * unless disableColor is set, tweening to a random colour. The tweens are built paused and started
 * through DOTween.PlayAll, which plays every paused tween. Disabling kills them, and re-enabling
 * after the first Init rebuilds them.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PulseColors : MonoBehaviour {
  Image circleOutline;

  public bool disableColor;

  bool initDone;

  // Use this for initialization
  void Start () {
    Init();
    DOTween.PlayAll();
  }

  void Init()
  {
    circleOutline = this.gameObject.GetComponent<Image>();
    circleOutline.fillAmount = 0;

    if (!disableColor)
    {
      circleOutline.DOColor(RandomColor(), 1.5f).SetEase(Ease.Linear).Pause();
    }

    Tweener scaleTweener = null;
    scaleTweener = circleOutline.DOFillAmount(1, .5f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo).OnStepComplete(delegate
    {
      circleOutline.fillClockwise = !circleOutline.fillClockwise;
      // Moves the target to the far end from the current fill.
      scaleTweener.ChangeEndValue(circleOutline.fillAmount == 1 ? 0 : 1, -1, false);
      if (!disableColor)
      {
        circleOutline.DOColor(RandomColor(), 1.5f).SetEase(Ease.Linear);
      }
    }).Pause();
    initDone = true;
  }

  /// <summary>
  /// Returns a random color.
  /// </summary>
  /// <returns>The color.</returns>
  public static Color RandomColor()
  {
    // Any hue at full saturation, with brightness between 0.5 and 1.
    return Random.ColorHSV(0f, 1f, 1f, 1f, 0.5f, 1f);
  }

  private void OnDestroy()
  {
    circleOutline.DOKill();
  }

  private void OnDisable()
  {
    circleOutline.DOKill();
  }

  private void OnEnable()
  {
    if (initDone)
    {
      Init();
      DOTween.PlayAll();
    }
  }
}
