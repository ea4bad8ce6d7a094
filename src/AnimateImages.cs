using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays a list of images as a flip-book on this object's Image or SpriteRenderer while animatem
/// is set. Listeners are told by the object's name when the animation is almost done and when it
/// has finished.
/// </summary>
public class AnimateImages : MonoBehaviour
{
    public static event Action<string> OnAnimateImagesAnimationFinished;
    public static event Action<string> OnAnimateImagesAnimationAlmostFinished;

    public Sprite[] images;
    public float framesPerSecond = 24f;
    // AlmostFinished is raised this many frames before the last one.
    public int almostFinishedFrames = 4;
    public bool loop = false;
    public bool animatem = false;

    private int frame = 0;
    private float frameTimer = 0f;
    private bool almostFinishedRaised = false;

    void Update()
    {
        if (!animatem)
        {
            return;
        }

        float frameTime = 1f / Mathf.Max(framesPerSecond, 1f);
        frameTimer += Time.deltaTime;
        while (animatem && frameTimer >= frameTime)
        {
            frameTimer -= frameTime;
            nextFrame();
        }
    }

    /// <summary>
    /// Back to the first image, ready to play again.
    /// </summary>
    public void reset()
    {
        frame = 0;
        frameTimer = 0f;
        almostFinishedRaised = false;
        showFrame(frame);
    }

    private void nextFrame()
    {
        int count = images != null ? images.Length : 0;
        frame++;

        if (!almostFinishedRaised && frame >= count - almostFinishedFrames)
        {
            almostFinishedRaised = true;
            if (OnAnimateImagesAnimationAlmostFinished != null)
            {
                OnAnimateImagesAnimationAlmostFinished(name);
            }
        }

        if (frame >= count)
        {
            if (loop)
            {
                frame = 0;
                almostFinishedRaised = false;
            }
            else
            {
                // Stays on the last image.
                frame = Mathf.Max(count - 1, 0);
                animatem = false;
                if (OnAnimateImagesAnimationFinished != null)
                {
                    OnAnimateImagesAnimationFinished(name);
                }
                return;
            }
        }

        showFrame(frame);
    }

    private void showFrame(int index)
    {
        if (images == null || index < 0 || index >= images.Length)
        {
            return;
        }

        Image image = GetComponent<Image>();
        if (image != null)
        {
            image.sprite = images[index];
        }
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = images[index];
        }
    }
}
