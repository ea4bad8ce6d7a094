/*
 * A Button that tints every MaskableGraphic beneath it, not only its target graphic, when its
 * selection state changes. DoStateTransition refreshes the child list on each call and starts a
 * coroutine that eases all of their colors toward the state's color. Pressed, Normal and Disabled
 * stop running coroutines first. Highlighted does not stop them, so a highlight tween can run
 * alongside an earlier one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[ExecuteInEditMode]
public class ButtonMultipleGraphic : Button
{
    List<MaskableGraphic> obUI;
    protected virtual IEnumerator TweenColorFromCurrent(Color ToColor, float duration)
    {
        float counter = 0;
        while (counter <= duration)
        {
            // The elapsed seconds serve as the lerp t against the current color, so each frame
            // moves part of the remaining distance; Color.Lerp clamps t at 1.
            obUI.ForEach(x => x.color = Color.Lerp(x.color, ToColor, counter));
            yield return null;
            counter += Time.deltaTime;
        }
        // Snaps to the exact target once the loop ends.
        obUI.ForEach(x => x.color = ToColor);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // Queried again on every transition, so children added later are included.
        obUI = GetComponentsInChildren<MaskableGraphic>().ToList();
        if (state == SelectionState.Pressed)
        {
            StopAllCoroutines();
            StartCoroutine(TweenColorFromCurrent(colors.pressedColor, colors.fadeDuration));
        }
        if (state == SelectionState.Highlighted)
        {
            StartCoroutine(TweenColorFromCurrent(colors.highlightedColor, colors.fadeDuration));
        }
        if (state == SelectionState.Normal)
        {
            StopAllCoroutines();
            StartCoroutine(TweenColorFromCurrent(colors.normalColor, colors.fadeDuration));
        }
        if (state == SelectionState.Disabled)
        {
            StopAllCoroutines();
            StartCoroutine(TweenColorFromCurrent(colors.disabledColor, colors.fadeDuration));
        }
    }
}
