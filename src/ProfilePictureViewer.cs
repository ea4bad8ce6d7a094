/*
 * Shows a full-screen picture viewer for a given texture and name. ShowPicture fills the viewer,
 * fades its CanvasGroup in over FadeInTimer, and tweens the picture's grandparent from the
 * caller's transform up to a stored target height while scaling it to 2. Clicking the outline
 * tweens the picture back toward the caller's transform and calls Close, which fades the viewer
 * out and then hides it. The target height is read from PictureHolderReference in Start and again
 * on each orientation-change event, so Start must run before ShowPicture.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfilePictureViewer : Singleton<ProfilePictureViewer>
{
    public GameObject Parent;

    [Header("Viewer")] public GameObject ViewerRoot;
    public GameObject ProfilePicture;
    public GameObject Name;
    public GameObject Outline;

    [Space(5)] [Header("Editor")] public GameObject EditorRoot;

    private CanvasGroup ViewerCVG;

    public float FadeInTimer = 0.5f;
    public float FadeOutTimer = 0.5f;

    private float finalImagePosition;

    public GameObject PictureHolderReference;

    private void Start()
    {
        Parent.SetActive(false);
        ViewerRoot.SetActive(false);
        EditorRoot.SetActive(false);
        ViewerCVG = ViewerRoot.GetComponent<CanvasGroup>();
        // A world-space y, not a local one; AnimateIn moves the picture to this height.
        finalImagePosition = PictureHolderReference.transform.position.y;
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED,
            OrientationChanged);
    }


    public void OrientationChanged(object sender, EventArgs i)
    {
        finalImagePosition = PictureHolderReference.transform.position.y;
    }

    public void ShowPicture(Texture s, string name, Transform initialT)
    {
        var img = ProfilePicture.GetComponent<RawImage>();

        var b = Outline.GetComponent<Button>();

        if (b)
        {
            // Old listeners are cleared first so the button holds one close handler per
            // ShowPicture call, bound to that call's img and initialT; otherwise repeated opens
            // would stack handlers.
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener(() =>
            {
                if (img) AnimateOut(img, initialT);
                Close();
            });
        }


        Parent.SetActive(true);

        if (img)
        {
            img.texture = s;
            AnimateIn(img, initialT);
        }


        var n = Name.GetComponent<TMP_Text>();
        if (n) n.text = name;

        // Alpha is forced to 0 before activation so the fade always starts from fully transparent,
        // even though Close leaves it at 1.
        ViewerCVG.alpha = 0;
        ViewerRoot.SetActive(true);
        ViewerCVG.DOFade(1, FadeInTimer);
    }

    private void AnimateIn(RawImage img, Transform initialT)
    {
        // The tweens act on the image's grandparent, so that object carries the viewer's position
        // and scale.
        var r = img.transform.parent.parent;
        //set to initial
        if (initialT != null) r.localScale = initialT.localScale;

        // With a null initialT nothing moves or scales and the picture keeps whatever transform it
        // last had.
        if (initialT != null)
        {
            r.transform.position = initialT.position;
            r.transform.DOMoveY(finalImagePosition, FadeInTimer).SetEase(Ease.OutCubic);
            // The end scale is always 2 on each axis, whatever the start scale, e.g. from 0.5 it
            // grows fourfold.
            r.transform.DOScale(new Vector3(2, 2, 2), FadeInTimer).SetEase(Ease.OutCubic);
        }
    }

    private void AnimateOut(RawImage img, Transform initialT)
    {
        var r = img.transform.parent.parent;

        if (initialT != null)
        {
            // Only y is tweened back, so x stays at the value AnimateIn copied from initialT;
            // these tweens run alongside Close's fade, with no easing.
            r.transform.DOMoveY(initialT.position.y, FadeOutTimer);
            r.transform.DOScale(initialT.localScale, FadeOutTimer);
        }
    }

    public void Close()
    {
        ViewerCVG.DOFade(0, FadeOutTimer).OnComplete(() =>
        {
            ViewerRoot.SetActive(false);
            // Alpha goes back to 1 only after the root is inactive, so the reset is never seen.
            ViewerCVG.alpha = 1;
            Parent.SetActive(false);
        });
    }
}
