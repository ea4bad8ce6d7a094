/*
 * Drives two groups of marquee lights from slot game events. Each handler tweens the light speed
 * of the heart or border lights over 1.5 seconds toward a multiple of a baseline captured in
 * Start. Heart targets are applied as given. Border targets go through a reciprocal in
 * setBorderLightSpeed, and the border baseline is stored as a reciprocal too, so a multiplier on
 * it divides the resulting speed. Handlers are subscribed to static events in Start and removed in
 * OnDestroy, so the two lists must stay in step.
 */
using UnityEngine;
using CommonExtensions;
using DG.Tweening;
using TMPro;

public class Bars02OverlayAnimation : MonoBehaviour {

    public GameObject heartLights;
    public GameObject borderLights;

    /// <summary>
    /// Default heart baseline, kept when heartLights is unset or has no AnimatingMarqueeLights.
    /// Otherwise Start replaces it with the first component's speed.
    /// </summary>
    private float oldHeartLightSpeed = 0.1f; 
    /// <summary>
    /// Border baseline held in reciprocal form. Start overwrites it with 1/lightSpeed when the
    /// border speed is not near zero, e.g. a speed of 0.05 gives 20.
    /// </summary>
    private float oldBorderLightSpeed = -20f;
    
    // Use this for initialization
    void Start () {
        
        Slot.OnFreespinGameStarted += OnFreespinGameStarted;
        Slot.OnFreespinGameEnded += OnFreespinGameEnded;
        SlotWins.OnPickemGameStarted += OnPickemGameStarted;
        SlotWins.OnPickemGameEnded += OnPickemGameEnded;
        SpinButton.OnSpinButtonPressed += OnSpinButtonPressed;
        Slot.OnReelLand += OnReelLand;
        SlotWins.OnSymbolPlayWinningAnim += OnSymbolPlayWinningAnim;
        ReelAnticipationManager.OnAnticipationAnimationStart += OnAnticipationAnimationStart;
        ReelAnticipationManager.OnAnticipationAnimationEnd += OnAnticipationAnimationEnd;

        //
        // Get baseline 
        //
        
		if(heartLights != null)
		{
            // Only the first of possibly several components supplies the baseline, though
            // setHeartLightSpeed tweens all of them.
            var aml = heartLights.GetComponents<AnimatingMarqueeLights>();
            if (aml.Length >= 1) {
                oldHeartLightSpeed = aml[0].lightSpeed;
            }
		}

		if(borderLights != null)
		{
            var aml = borderLights.GetComponent<AnimatingMarqueeLights>();
            // The near-zero check prevents division by zero; a speed of 0.0001 or less in
            // magnitude leaves the default in place.
            if (aml != null && Mathf.Abs(aml.lightSpeed) > 0.0001f) {
                oldBorderLightSpeed = 1/aml.lightSpeed;
            }
		}

    }

    /// <summary>
    /// Every static subscription made in Start is removed here; a handler left out would keep being
    /// called after this object is destroyed.
    /// </summary>
    private void OnDestroy() {
        Slot.OnFreespinGameStarted -= OnFreespinGameStarted;
        Slot.OnFreespinGameEnded -= OnFreespinGameEnded;
        SlotWins.OnPickemGameStarted -= OnPickemGameStarted;
        SlotWins.OnPickemGameEnded -= OnPickemGameEnded;
        SpinButton.OnSpinButtonPressed -= OnSpinButtonPressed;
        Slot.OnReelLand -= OnReelLand;
        SlotWins.OnSymbolPlayWinningAnim -= OnSymbolPlayWinningAnim;
        ReelAnticipationManager.OnAnticipationAnimationStart -= OnAnticipationAnimationStart;
        ReelAnticipationManager.OnAnticipationAnimationEnd -= OnAnticipationAnimationEnd;
    }

    private void setHeartLightSpeed(float v, float t=1.5f) {

		if (heartLights != null) {

            var amls = heartLights.GetComponents<AnimatingMarqueeLights>();
            for (var i = 0; i < amls.Length; i++) {
                var aml = amls[i];
                // Each closure captures the loop-local aml, so every tween targets its own
                // component.
                DOTween.To(() => aml.lightSpeed, x => aml.lightSpeed = x, v, t);
            }		
        }
    }

    /// <summary>
    /// Tweens toward 1/v, so passing the stored reciprocal baseline restores the original speed;
    /// e.g. baseline 20 times 2.5 gives 50, and the speed tweens to 0.02. A v near zero falls back
    /// to tweening to oldBorderLightSpeed as stored.
    /// </summary>
    private void setBorderLightSpeed(float v, float t = 1.5f) {

        if (borderLights != null) {

            var oldSpeed = oldBorderLightSpeed; 
            if (Mathf.Abs(v) > 0.0001f) {
                oldSpeed = 1 / v;
            }

            var aml = borderLights.GetComponent<AnimatingMarqueeLights>();
            if (aml != null) {
                DOTween.To(() => aml.lightSpeed, x => aml.lightSpeed = x, oldSpeed, t);
            }
        }
    }

    private void OnFreespinGameStarted(int numSpins) {
        // Multiplying the reciprocal baseline by 2.5 makes the border run at 1/2.5 of its original
        // speed.
        setBorderLightSpeed( oldBorderLightSpeed * 2.5f, 1.5f);
    }

    private void OnFreespinGameEnded(int numSpins) {
        // Dividing the reciprocal by 4 makes the border run four times faster than baseline.
        setBorderLightSpeed( oldBorderLightSpeed / 4f, 1.5f);  
    }

    private void OnPickemGameStarted(string featureName) { 
    }

    private void OnPickemGameEnded(string featureName) {
    }

    /// <summary>
    /// Each press puts the border back to baseline and drops the heart to a quarter of its
    /// baseline.
    /// </summary>
    private void OnSpinButtonPressed(string key) {
        
        // slow down the heart!
        setHeartLightSpeed( oldHeartLightSpeed / 4f, 1.5f );

        setBorderLightSpeed(oldBorderLightSpeed, 1.5f);
    }

    private void OnReelLand(int reelIndex) {
        // Reel 0 gives divisor 3, reel 1 gives 2, and later reels clamp to 1, so the heart climbs
        // back to baseline as reels land; with baseline 0.1, reel 0 tweens to about 0.033.
        var divisor = Mathf.Max(3-reelIndex, 1);
        setHeartLightSpeed( oldHeartLightSpeed/divisor, 1.5f ); 
    }

    private void OnSymbolPlayWinningAnim(string key, GameObject symb) {
        // Winning symbol animations push the heart to ten times baseline.
        setHeartLightSpeed(oldHeartLightSpeed * 10f, 1.5f);
    }

    private void OnAnticipationAnimationStart(string name) {
        // Doubling the reciprocal halves the border speed during anticipation.
        setBorderLightSpeed( oldBorderLightSpeed * 2f, 1.5f);
    }

    private void OnAnticipationAnimationEnd(string name) {
        // Ending anticipation leaves the border at four times baseline, the same target used when
        // free spins end.
        setBorderLightSpeed( oldBorderLightSpeed / 4f, 1.5f);  
    }
}
