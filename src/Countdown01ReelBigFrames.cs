/*
 * Keeps two sliced frame sprites as tall as the reel background sprite, checking every frame. When
 * the background height changes, both frames are resized to match and activated. When the height
 * is below minVisibleSize they are hidden, though a height change in the same frame reactivates
 * them. A missing background is taken from a PinkGlowFollow on the parent.
 */
using UnityEngine;

public class Countdown01ReelBigFrames : MonoBehaviour {
    public GameObject reelBackground;
    public GameObject reelBigFrameLeft;
    public GameObject reelBigFrameRight;

    public float minVisibleSize = 8.5f;

    /// <summary>
    /// Starts at 0, so the first frame with a nonzero background height always resizes.
    /// </summary>
    private float lastSizeY;
    private SpriteRenderer cageR;
    private SpriteRenderer leftR;
    private SpriteRenderer rightR;
    private Vector2 s_v2;

    // Use this for initialization
    void Start () {

        if (reelBackground != null) {
            cageR = reelBackground.GetComponent<SpriteRenderer>();    
        }

        if (reelBigFrameLeft != null) {
            leftR = reelBigFrameLeft.GetComponent<SpriteRenderer>();    
            if (leftR != null) {
                // Sliced mode lets size change height without stretching the frame's border art.
                leftR.drawMode = SpriteDrawMode.Sliced;
            }
        }

        if (reelBigFrameRight != null) {
            rightR = reelBigFrameRight.GetComponent<SpriteRenderer>();    
            if (rightR != null) {
                rightR.drawMode = SpriteDrawMode.Sliced;
            }
        }
    }

    // Update is called once per frame
    void Update () {

        // If the reel background is missing, grab it from the parent's PinkGlowFollow component
        if (reelBackground == null) {
            // Looked up every frame until a background is found.
            var pgf = transform.parent.gameObject.GetComponent<PinkGlowFollow>();
            if (pgf != null) {
                reelBackground = pgf.reelBgToFollow;
            }
        }

        if (cageR == null && reelBackground != null) {
            cageR = reelBackground.GetComponent<SpriteRenderer>();    
        }

        if (cageR != null && cageR.size.y < minVisibleSize ) {
            if (reelBigFrameLeft != null) {
                reelBigFrameLeft.SetActive(false);
            }
            if (reelBigFrameRight != null) {
                reelBigFrameRight.SetActive(false);
            }
        }

        // Only a change in height resizes, e.g. 9 to 10 sets both frames to 10 and shows them.
        if (cageR != null && cageR.size.y != lastSizeY) {
            
            if (leftR != null) {
                s_v2 = leftR.size;
                s_v2.y = cageR.size.y;
                leftR.size = s_v2;
                leftR.gameObject.SetActive(true);
            }

            if (rightR != null) {
                s_v2 = rightR.size;
                s_v2.y = cageR.size.y;
                rightR.size = s_v2;
                rightR.gameObject.SetActive(true);
            }

            lastSizeY = cageR.size.y;
        }
    }
}
