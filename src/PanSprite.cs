/*
 * Slides a sprite horizontally with DOTween by offsets derived from its renderer bounds and the
 * orthographic camera width.
 */
using UnityEngine;
using DG.Tweening;

public class PanSprite : MonoBehaviour {
    public float panTime = 2f;
    public Ease panEase = Ease.InOutFlash;
    Vector3 min, max;

    void Start() {
        Bounds bounds = GetComponent<Renderer>().bounds;
        // Full visible width plus 0.2, e.g. size 5 at 1920x1080 gives 8.889*2+0.2 ≈ 17.98.
        float camWidth = Camera.main.orthographicSize * Screen.width / Screen.height;
        camWidth *= 2;
        camWidth += 0.2f;
        max = -bounds.min;
        min = -bounds.max;
        min.x += camWidth;
    }

    public void PanFarRight(TweenCallback cb) {
        // SetRelative makes max.x an offset from the current position, not a target; cb runs on
        // completion.
        transform.DOMoveX(max.x, panTime).SetRelative().OnComplete(cb).SetEase(panEase);
    }
    public void PanFarLeft(TweenCallback cb) {
        transform.DOMoveX(min.x, panTime).SetRelative().OnComplete(cb).SetEase(panEase);
    }

}
