/*
 * Adds a text overlay and a retrigger effect to the intro/outro dialog for free spin retriggers.
 * The static LayoutTextOverlay and CloseTextOverlay act on bg.introOutroDialog, which must be this
 * subtype. Each returns false with a log message when the game, the dialog or a needed overlay
 * part is missing. Showing fades the image and text in from alpha 0, scales the overlay up from
 * TextOverlayAnimationInitialScale, and pulses the spin button text where the effect is placed.
 * Closing shrinks and fades in half the time, deactivating the overlay only when the shrink
 * completes.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RetriggerFreespinIntroOutroDialog : IntroOutroDialog
{
    public float TextOverlayShowTime = 2.0f;
    /// <summary>
    /// Duration in seconds of the show tweens; closing uses half, so the default 0.2 gives 0.1 s.
    /// </summary>
    public float TextOverlayAnimationTime = 0.2f;
    public Ease TextOverlayAnimationEase = Ease.InExpo;
    /// <summary>
    /// Scale the overlay grows from when shown and shrinks back to when closed.
    /// </summary>
    public Vector3 TextOverlayAnimationInitialScale = new Vector3(0.7f, 0.7f, 0.7f);
    public GameObject textOverlay;
    public TextMeshProUGUI tmpt_overlay;
    public GameObject retriggerEffect;

    /// <summary>
    /// data is optional; only its "text_overlay" key is read, and without it the text keeps what it
    /// held before.
    /// </summary>
    public static bool LayoutTextOverlay(BaseGame bg, Dictionary<string, string>data = null)
    {
        if (bg != null)
        {
            if (bg.introOutroDialog != null)
            {
                // The cast yields null for any other IntroOutroDialog type, which is reported as a
                // failure instead of throwing.
                RetriggerFreespinIntroOutroDialog d = bg.introOutroDialog as RetriggerFreespinIntroOutroDialog;
                if (d != null)
                {
                    if (d.textOverlay != null)
                    {
                        if( d.tmpt_overlay != null)
                        {
                            if (data != null)
                            {
                                if (data.ContainsKey("text_overlay"))
                                {
                                    d.tmpt_overlay.text = data["text_overlay"];
                                }
                            }
                            Image textOverlayImage = d.textOverlay.GetComponent<Image>();
                            if (textOverlayImage != null)
                            {
                                // Alpha is forced to 0 before fading so every show starts from
                                // transparent, whatever alpha an earlier show or close left.
                                GameEffects.changeAlpha(textOverlayImage, 0);
                                textOverlayImage.DOFade(1, d.TextOverlayAnimationTime);
                            }
                            else
                            {
                                Debug.Log(" RetriggerFreespinIntroOutroDialog textOverlayImage was null!");
                            }
                            GameEffects.changeAlpha(d.tmpt_overlay, 0);
                            d.tmpt_overlay.DOFade(1, d.TextOverlayAnimationTime);
                            RectTransform textOverlayRectTransform = d.textOverlay.GetComponent<RectTransform>();
                            if (textOverlayRectTransform != null)
                            {
                                // Resetting localScale makes each show start from the initial
                                // scale; a missing RectTransform skips only the scale-in, while
                                // the fades still run.
                                textOverlayRectTransform.localScale = d.TextOverlayAnimationInitialScale;
                                textOverlayRectTransform.DOScale(Vector3.one, d.TextOverlayAnimationTime)
                                    .SetEase(d.TextOverlayAnimationEase);
                            }
                            else
                            {
                                Debug.Log(" RetriggerFreespinIntroOutroDialog textOverlayRectTransform was null!");
                            }
                            // Uses the first SpinButton found in the scene; if it or the effect is
                            // missing, the pulse and effect are skipped but the overlay still
                            // shows and true is returned.
                            SpinButton sb = FindObjectOfType<SpinButton>();
                            if (sb != null && d.retriggerEffect != null)
                            {
                                if (sb.buttonText != null)
                                {
                                    d.retriggerEffect.transform.position = sb.buttonText.transform.position;
                                    // Pulse: 0.5 s linear grow to 1.5, then 0.5 s back to 1.0, one
                                    // second in all; the effect is activated even when buttonText
                                    // is null.
                                    sb.buttonText.transform.DOScale(1.5f, 0.5f)
                                      .SetEase(Ease.Linear)
                                      .OnComplete(() => {
                                          sb.buttonText.transform.DOScale(1.0f, 0.5f)
                                              .SetEase(Ease.Linear);
                                      });
                                }
                                else
                                {
                                    Debug.Log(" RetriggerFreespinIntroOutroDialog s.buttonText was null!");
                                }
                                d.retriggerEffect.SetActive(true);
                            }
                            // Made visible last, once its alpha and scale have been reset.
                            d.textOverlay.SetActive(true);
                        }
                        else
                        {
                            Debug.Log(" RetriggerFreespinIntroOutroDialog tmpt_overlay was null!");
                            return false;
                        }
                    }
                    else
                    {
                        Debug.Log(" RetriggerFreespinIntroOutroDialog textOverlay was null!");
                        return false;
                    }
                }
                else
                {
                    Debug.Log(" RetriggerFreespinIntroOutroDialog d was null!");
                    return false;
                }
            }
            else
            {
                Debug.Log(" RetriggerFreespinIntroOutroDialog bg.introOutroDialog was null!");
                return false;
            }
        }
        else
        {
            Debug.Log(" RetriggerFreespinIntroOutroDialog bg was null!");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns false only for a missing game, dialog or textOverlay; the retrigger effect is
    /// optional.
    /// </summary>
    public static bool CloseTextOverlay(BaseGame bg)
    {
        if (bg != null)
        {
            if (bg.introOutroDialog != null)
            {
                RetriggerFreespinIntroOutroDialog d = bg.introOutroDialog as RetriggerFreespinIntroOutroDialog;
                if (d != null)
                {
                    if (d.textOverlay != null)
                    {
                        RectTransform textOverlayRectTransform = d.textOverlay.GetComponent<RectTransform>();
                        
                        Image textOverlayImage = d.textOverlay.GetComponent<Image>();
                            
                        // With the default 0.2 s both tweens take 0.1 s; deactivation waits for
                        // the shrink to complete, so the overlay stays visible while shrinking.
                        textOverlayRectTransform.DOScale(d.TextOverlayAnimationInitialScale, d.TextOverlayAnimationTime/2)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => {
                                d.textOverlay.SetActive(false); // Disable overlay after animation
                            });

                        textOverlayImage.DOFade(0, d.TextOverlayAnimationTime/2);
                    }
                    else
                    {
                        Debug.Log(" RetriggerFreespinIntroOutroDialog textOverlay was nulL!");
                        return false;
                    }
                    if (d.retriggerEffect != null)
                    {
                        // The effect is hidden at once, with no animation, after the overlay
                        // tweens have started.
                        d.retriggerEffect.SetActive(false);
                    }
                }
                else
                {
                    Debug.Log(" RetriggerFreespinIntroOutroDialog d was nulL!");
                    return false;
                }
            }
            else
            {
                Debug.Log(" RetriggerFreespinIntroOutroDialog bg.introOutroDialog was nulL!");
                return false;
            }
        }
        else
        {
            Debug.Log(" RetriggerFreespinIntroOutroDialog bg was nulL!");
            return false;
        }
        return true;
    }
}
