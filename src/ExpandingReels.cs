/*
 * Grows a tiled cage sprite upward to fit extra reel rows, then plays an unlock animation over the
 * rows that were shown as locked. When Slot raises its unlock-rows event, the handler stores the
 * requested grid height and tweens the cage to six rows. When that tween completes, it hands the
 * stored height to unlockRows, which builds one DOTween sequence and finally raises
 * OnExpandReelsUnlockRowsComplete. OnEnable must run first: it resolves the cage renderer and
 * instantiates the locked-row overlays and the shared lock-break effect, and without these the
 * height methods log a warning and return 0. A flag blocks further Slot events until the
 * completion step clears it.
 */
using DG.Tweening;
using CommonExtensions;
using UnityEngine;

public class ExpandingReels : MonoBehaviour
{
    /// <summary>
    /// Added to the sprite height for each row above numStartingRows, and also the vertical spacing
    /// between locked-row overlays; with 2.5, a height of six rows adds 7.5 units.
    /// </summary>
    public float rowHeight = 2.5f;
    /// <summary>
    /// Row count that the cage sprite's own height represents; all resizing is measured relative to
    /// it.
    /// </summary>
    public int numStartingRows = 3;
    /// <summary>
    /// Target height at or above which the locked-row overlays are laid out and shown during
    /// growth.
    /// </summary>
    public int maxRows = 6;
    /// <summary>
    /// Number of overlays built in OnEnable, and the cap on how many rows unlockRows animates.
    /// </summary>
    public int numLockedRows = 3;

    public GameObject cage;
    public GameObject lockedRowPrefab;
    public ParticleSystem lockBreakEffectPrefab;

    /// <summary>
    /// Resolved in OnEnable from cage; its calibrationObject becomes cageBackground, whose
    /// SpriteRenderer (cageR) the height methods resize.
    /// </summary>
    private AutoResize ar;
    private GameObject cageBackground;
    private SpriteRenderer cageR;

    /// <summary>
    /// One overlay per locked row, indexed from the bottom and sized numLockedRows.
    /// </summary>
    private GameObject[] lockedRows = null;
    /// <summary>
    /// A single shared instance that is moved to each row as that row breaks.
    /// </summary>
    private ParticleSystem lockBreak;

    private Slot slot;
    /// <summary>
    /// Committed only when a tween completes or by the instant setter, so during a tween it still
    /// holds the starting height.
    /// </summary>
    private int reelHeight;
    /// <summary>
    /// These arrays run parallel to lockedRows; an entry stays null when the prefab lacks the named
    /// child, so every use checks for null.
    /// </summary>
    private GameObject[] lockedChainLefts = null;
    private GameObject[] lockedChainRights = null;
    private GameObject[] lockedRowBgs = null;
    private GameObject[] lockedRowAnims = null;
    private GameObject[] lockedRowParticles = null;
    private bool autoDemo = false;

    /// <summary>
    /// Raised with a fixed message after an animated unlock and also when there is nothing to
    /// unlock.
    /// </summary>
    public static event System.Action<string> OnExpandReelsUnlockRowsComplete;

    void Start()
    {
        slot = GetComponent<Slot>();
        if (slot == null)
        {
            Debug.Log("  ExpandingReels Start slot=null!");
        }
    }

    void OnEnable()
    {
        // Only the counter is reset here; the sprite size is left as it was.
        reelHeight = numStartingRows; // reset

        if (cage != null)
        {
            ar = cage.GetComponent<AutoResize>();
        }
        else 
        {
            Debug.Log(" WARNING! ExpandingReels OnEnable cage=null!");
        }
        if (ar != null)
        {
            cageBackground = ar.calibrationObject;
        }
        else
        {
            Debug.Log(" WARNING! ExpandingReels OnEnable ar=null!");
        }
        if (cageBackground != null)
        {
            cageR = cageBackground.GetComponent<SpriteRenderer>();

            if (cageR != null)
            {
                // Tiled draw mode is needed so that setting cageR.size in the resize code changes
                // the drawn height instead of being ignored.
                cageR.drawMode = SpriteDrawMode.Tiled;
                cageR.tileMode = SpriteTileMode.Continuous;
            }
        }
        else
        {
            Debug.Log(" WARNING! ExpandingReels OnEnable cageBackground=null!");
        }

        if (lockedRowPrefab != null && cageBackground != null)
        {
            // Each enable rebuilds the overlays, so the previous set is destroyed first to avoid
            // stacking duplicates under cageBackground.
            if (lockedRows != null)
            {
                foreach (GameObject oldRow in lockedRows)
                {
                    if (oldRow != null) { Destroy(oldRow); }
                }
            }
            lockedRows = new GameObject[numLockedRows];
            lockedChainLefts = new GameObject[numLockedRows];
            lockedChainRights = new GameObject[numLockedRows];
            lockedRowBgs = new GameObject[numLockedRows];
            lockedRowAnims = new GameObject[numLockedRows];
            lockedRowParticles = new GameObject[numLockedRows];

            // Each overlay is parented to cageBackground so that its local position follows the
            // cage. Its named children are cached, and the overlay starts hidden.
            for (int i = 0 ; i < numLockedRows ; i++)
            {
                lockedRows[i] = Instantiate(lockedRowPrefab, cageBackground.transform);
                lockedRows[i].name = "LockedRow_" + i;
                Transform chainlT = lockedRows[i].transform.Find("locked-chain-left");
                if (chainlT != null) { lockedChainLefts[i] = chainlT.gameObject; }
                Transform chainrT = lockedRows[i].transform.Find("locked-chain-right");
                if (chainrT != null) { lockedChainRights[i] = chainrT.gameObject; }
                Transform bgT = lockedRows[i].transform.Find("lockedrow-bg");
                if (bgT != null) { lockedRowBgs[i] = bgT.gameObject; }
                Transform animT = lockedRows[i].transform.Find("lockedrow-anim");
                if (animT != null) { lockedRowAnims[i] = animT.gameObject; }
                Transform particlesT = lockedRows[i].transform.Find("lockedrow-particles");
                if (particlesT != null) { lockedRowParticles[i] = particlesT.gameObject; }
                lockedRows[i].SetActive(false);
            }
        }
        else
        {
            Debug.Log(" WARNING! ExpandingReels OnEnable cant lockedRows!");
        }

        if (lockBreakEffectPrefab != null)
        {
            // Replaced on every enable so that only one effect instance exists at a time.
            if (lockBreak != null) { Destroy(lockBreak.gameObject); }
            lockBreak = Instantiate(lockBreakEffectPrefab);
            lockBreak.gameObject.ReapplyShaders();
        }

        // Added on enable and removed in OnDisable, so the handler is registered once while the
        // component is enabled.
        Slot.OnExpandingReelsUnlockRows += OnExpandingReelsUnlockRows;
    }

    public void OnDisable()
    {
        Slot.OnExpandingReelsUnlockRows -= OnExpandingReelsUnlockRows;
    }

    public void OnDestroy()
    {
        // Removing a handler that is not subscribed does nothing, so this is harmless after
        // OnDisable.
        Slot.OnExpandingReelsUnlockRows -= OnExpandingReelsUnlockRows;
    }

    bool alreadyExpandingReels = false;
    /// <summary>
    /// Ignores the event while an earlier expand-and-unlock is still running. n is stored as the
    /// grid height that is later passed to unlockRows. The cage always grows to six rows first.
    /// </summary>
    private void OnExpandingReelsUnlockRows(int n)
    {
        if (alreadyExpandingReels) { return; }
        alreadyExpandingReels = true;
        doUnlockRows = n;
        setReelHeightAndThenUnlockRows(6);
    }

    /// <summary>
    /// Tweens the cage from reelHeight to hgt, then runs the unlock step with doUnlockRows. Returns
    /// the tween duration, or 0 when no tween starts. If the cage is already at hgt, the unlock
    /// step runs synchronously before this returns.
    /// </summary>
    public float setReelHeightAndThenUnlockRows(int hgt)
    {
        if (reelHeight == hgt)
        {
            OnSetReelHeightCompleteNowUnlockRows(hgt);
            return 0;
        }

        if (cageR == null)
        {
            Debug.Log(" WARNING! ExpandingReels setReelHeightAndThenUnlockRows cageR=null!");
            return 0;
        }
        if (lockedRows == null)
        {
            Debug.Log(" WARNING! ExpandingReels setReelHeightAndThenUnlockRows lockedRows=null!");
            return 0;
        }
        if (cageBackground == null)
        {
            Debug.Log(" WARNING! ExpandingReels setReelHeightAndThenUnlockRows cageBackground=null!");
            return 0;
        }

        // Reaching maxRows shows every overlay, stacked at rowHeight/2 + rowHeight*i (1.25, 3.75
        // and 6.25 with the defaults). It also undoes a previous unlock: the chains return to
        // local x 0 and the background fades back to full alpha.
        if (hgt >= maxRows)
        {
            float LockedBottomOffset = rowHeight / 2;
            for (int i = 0 ; i < numLockedRows ; i++)
            {
                lockedRows[i].transform.localPosition = new Vector3(0, LockedBottomOffset + (rowHeight * i), 0);
                lockedRows[i].SetActive(true);
                if (lockedChainLefts[i] != null) {
                    Vector3 lcpos = lockedChainLefts[i].transform.localPosition;
                    lcpos.x = 0;
                    lockedChainLefts[i].transform.localPosition = lcpos;
                    lockedChainLefts[i].SetActive(true);
                }
                if (lockedChainRights[i] != null) {
                    Vector3 lcpos = lockedChainRights[i].transform.localPosition;
                    lcpos.x = 0;
                    lockedChainRights[i].transform.localPosition = lcpos;
                    lockedChainRights[i].SetActive(true);
                }
                if (lockedRowBgs[i] != null) {
                    lockedRowBgs[i].SetActive(true);
                    lockedRowBgs[i].GetComponent<SpriteRenderer>().DOFade(1, 0.1f);
                }
            }
        }
        else
        {
            // Below maxRows no row is locked, so all overlays are hidden.
            for (int i = 0 ; i < numLockedRows ; i++)
            {
                lockedRows[i].SetActive(false);
            }
        }

        float _rowHeight = rowHeight;
        float initialSizeY = cageR.sprite.bounds.size.y;
        float ini = reelHeight;
        float fin = hgt;
        // Half a second per row changed: going from 3 to 6 rows takes 1.5s.
        float dur = Mathf.Abs((hgt - reelHeight) * 0.5f);
        float startingPositionY = cage.transform.position.y;
        // The tween drives a fractional row count x. Each step sets the sprite height to its base
        // plus rowHeight*(x - numStartingRows), and places the cage at the starting y plus half
        // that growth times its y scale. At x = 6 with the defaults, the sprite gains 7.5 units
        // and the cage moves up 3.75*scaleY.
        DG.Tweening.Core.DOSetter <float> setter = delegate (float x)
        {
            float _bonusHeight = _rowHeight * (x - numStartingRows);
            cageR.size = new Vector2(cageR.size.x, initialSizeY + _bonusHeight);
            float cageY = startingPositionY + ((_bonusHeight / 2.0f) * cage.transform.localScale.y);
            cage.transform.localPosition = new Vector3(cageBackground.transform.localPosition.x, cageY, 0); // centered on parent
        };

        // OutExpo puts most of the growth at the start; the unlock step waits for the tween to
        // complete.
        DOTween.To(setter, ini, fin, dur).SetEase(Ease.OutExpo).OnComplete( () =>
        {
            OnSetReelHeightCompleteNowUnlockRows(hgt);
        });

        return dur + 0;
    }

    void OnSetReelHeightCompleteNowUnlockRows(int hgt)
    {
        // reelHeight is committed only here, so a call made during the tween still starts from the
        // old height.
        reelHeight = hgt;

        // doUnlockRows starts at -1, so without an earlier Slot event this finishes at once and
        // raises the completion event.
        if (doUnlockRows > 0)
        {
            unlockRows(doUnlockRows);
        }
        else
        {
            onUnlockRowsEnded();
        }
    }

    /// <summary>
    /// Same resize and overlay handling as setReelHeightAndThenUnlockRows, but without the unlock
    /// step or completion event. Returns the tween duration so callers can wait on it, or 0 if
    /// nothing started.
    /// </summary>
    public float setReelHeight(int hgt)
    {
        if (reelHeight == hgt)
        {
            return 0;
        }

        if (cageR == null)
        {
            Debug.Log(" WARNING! ExpandingReels setReelHeight cageR=null!");
            return 0;
        }
        if (lockedRows == null)
        {
            Debug.Log(" WARNING! ExpandingReels setReelHeight lockedRows=null!");
            return 0;
        }
        if (cageBackground == null)
        {
            Debug.Log(" WARNING! ExpandingReels setReelHeight cageBackground=null!");
            return 0;
        }

        if (hgt >= maxRows)
        {
            float LockedBottomOffset = rowHeight / 2;
            for (int i = 0 ; i < numLockedRows ; i++)
            {
                lockedRows[i].transform.localPosition = new Vector3(0, LockedBottomOffset + (rowHeight * i), 0);
                lockedRows[i].SetActive(true);
                if (lockedChainLefts[i] != null) {
                    Vector3 lcpos = lockedChainLefts[i].transform.localPosition;
                    lcpos.x = 0;
                    lockedChainLefts[i].transform.localPosition = lcpos;
                    lockedChainLefts[i].SetActive(true);
                }
                if (lockedChainRights[i] != null) {
                    Vector3 lcpos = lockedChainRights[i].transform.localPosition;
                    lcpos.x = 0;
                    lockedChainRights[i].transform.localPosition = lcpos;
                    lockedChainRights[i].SetActive(true);
                }
                if (lockedRowBgs[i] != null) {
                    lockedRowBgs[i].SetActive(true);
                    lockedRowBgs[i].GetComponent<SpriteRenderer>().DOFade(1, 0.1f);
                }
            }
        }
        else
        {
            for (int i = 0 ; i < numLockedRows ; i++)
            {
                lockedRows[i].SetActive(false);
            }
        }

        float _rowHeight = rowHeight;
        float initialSizeY = cageR.sprite.bounds.size.y;
        float ini = reelHeight;
        float fin = hgt;
        float dur = Mathf.Abs((hgt - reelHeight) * 0.5f);
        float startingPositionY = cage.transform.position.y;
        DG.Tweening.Core.DOSetter <float> setter = delegate (float x)
        {
            float _bonusHeight = _rowHeight * (x - numStartingRows);
            cageR.size = new Vector2(cageR.size.x, initialSizeY + _bonusHeight);
            float cageY = startingPositionY + ((_bonusHeight / 2.0f) * cage.transform.localScale.y);
            cage.transform.localPosition = new Vector3(cageBackground.transform.localPosition.x, cageY, 0); // centered on parent
        };

        DOTween.To(setter, ini, fin, dur).SetEase(Ease.OutExpo).OnComplete( () =>
        {
            OnReelsDoneExpanding(hgt);
        });

        return dur;
    }

    void OnReelsDoneExpanding(int hgt)
    {
        reelHeight = hgt;
    }

    /// <summary>
    /// Jumps straight to hgt by resizing the sprite only; the cage position is not moved and no
    /// tween or event runs.
    /// </summary>
    public void setReelHeightInstant(int hgt, bool clearLockedRows = true)
    {
        // autoplay helper
        // clearLockedRows false if possibly coming in as feature start
        if (clearLockedRows)
        {
            for (int i = 0 ; i < numLockedRows ; i++)
            {
                lockedRows[i].SetActive(false);
            }
        }

        if (cageR)
        {
            float initialSizeY = cageR.sprite.bounds.size.y;
            float _bonusHeight = rowHeight * (hgt - numStartingRows);
            cageR.size = new Vector2(cageR.size.x, initialSizeY + _bonusHeight);
        }

        reelHeight = hgt;
    }

    // start unlockrows animation
    // lockedChainLeft moves to x -20 ease Linear duration 1.5
    // lockedChainRight moves to x +20 ease Linear duration 1.5
    // lockedRowBg fades alpha to 0.2 over 0.2 seconds
    //
    public void unlockRows(int gridHeight)
    {
        // gridHeight is a target row count, so with 3 starting rows a height of 6 unlocks 3
        // overlays; anything above numStartingRows + numLockedRows is clamped.
        int n = gridHeight - numStartingRows;

        if (n <= 0)
        {
            // this should not happen
            onUnlockRowsEnded();
            return;
        }

        if (n > numLockedRows)
        {
            n = numLockedRows;
        }

        // Each row's effects are inserted at fixed times near 0, so all selected rows break
        // together. Only the hide callbacks are appended one after another, each a further 1.1s
        // later. With three rows and chains present (a 1.6s move), rows hide at about 2.7, 3.8 and
        // 4.9s.
        Sequence s = DOTween.Sequence();

        for (int i = 0 ; i < n ; i++)
        {
            // only play for activeSelf rows (though this should already be the case)
            if (!lockedRows[i].activeSelf)
            {
                continue;
            }

            // A row whose chains are still moving from an earlier sequence is skipped instead of
            // receiving a second tween on the same transform.
            if (lockedChainLefts[i] != null && DOTween.IsTweening(lockedChainLefts[i].transform))
            {
                Debug.Log(" ExpandingReels unlockRows i=" + i + " lockedChainLefts was tweening, CONTINUE!");
                continue;
            }

            if (lockedChainRights[i] != null && DOTween.IsTweening(lockedChainRights[i].transform))
            {
                Debug.Log(" ExpandingReels unlockRows i=" + i + " lockedChainRights was tweening, CONTINUE!");
                continue;
            }

            const float lockBreakDelay = 0;
            const float chainsOpenDelay = 0.1f;
            // With SetRelative(false), DOMoveX targets absolute world x -20 and +20; the next
            // expand to maxRows puts the chains back at local x 0.
            const float chainsL = -20;
            const float chainsR = 20;
            const float chainsMoveDur = 1.5f;
            const float lockedRowBgAlphaDuration = 0.2f;
            const float afterDelay = 1.1f;

            // Declared inside the loop so each lambda captures this row, not a later one.
            GameObject myLockedRow = lockedRows[i];

            // All rows use the one lockBreak instance, so rows breaking at the same moment each
            // reposition and restart it in turn.
            s.InsertCallback(lockBreakDelay, () => { playLockBreakEffect(myLockedRow); } );

            if (lockedChainLefts[i] != null)
            {
                 s.Insert(lockBreakDelay + chainsOpenDelay, lockedChainLefts[i].transform
                .DOMoveX(chainsL, chainsMoveDur).SetRelative(false).SetEase(Ease.Linear));
            }
            if (lockedChainRights[i] != null)
            {
                 s.Insert(lockBreakDelay + chainsOpenDelay, lockedChainRights[i].transform
                .DOMoveX(chainsR, chainsMoveDur).SetRelative(false).SetEase(Ease.Linear));
            }
            if (lockedRowBgs[i] != null)
            {
                s.Insert(lockBreakDelay + chainsOpenDelay, lockedRowBgs[i].GetComponent<SpriteRenderer>().DOFade(0.2f, lockedRowBgAlphaDuration));
            }

            if (lockedRowAnims[i] != null)
            {
                Animator anim = lockedRowAnims[i].GetComponent<Animator>();
                // Played only when layer 0 has an Unlocking state, so prefabs without that state
                // are left alone.
                if (anim != null && anim.HasState(0, Animator.StringToHash("Unlocking")))
                {
                    s.InsertCallback(lockBreakDelay, () => { anim.Play("Unlocking", -1, 0); });
                }
            }

            if (lockedRowParticles[i] != null)
            {
                GameObject breaky = lockedRowParticles[i];
                breaky.ReapplyShaders();
                // Cleared before playing so a repeat unlock starts fresh instead of adding to
                // leftover particles.
                s.InsertCallback(lockBreakDelay, () => { foreach (var pe in breaky.GetComponentsInChildren<ParticleSystem>()) { pe.Clear(); pe.Play(); } });
                s.InsertCallback(lockBreakDelay, () => { foreach (var cb in breaky.GetComponentsInChildren<ControlLightningBolts>()) { cb.Play(); } });
            }

            s.AppendInterval(afterDelay);
            s.AppendCallback(() => { onEffectEnded(myLockedRow); } );
        }

        // Appended last, so it fires after the final row is hidden; if no row was animated, the
        // sequence holds only this callback and it runs almost at once.
        s.AppendCallback(() => { onUnlockRowsEnded(); } );
    }

    /// <summary>
    /// Moves the shared effect to the row's world position and restarts it from empty.
    /// </summary>
    private void playLockBreakEffect(GameObject at)
    {
        lockBreak.transform.position = at.transform.position;
        lockBreak.Clear();
        lockBreak.Play();
    }

    /// <summary>
    /// Hides the whole overlay, including its chains and background, once its row has finished.
    /// </summary>
    private void onEffectEnded(GameObject at = null)
    {
        if (at != null)
        {
            at.SetActive(false);
        }
        else
        {
            Debug.Log(" WARNING! ExpandingReels.onEffectEnded at was null!");
        }
    }

    /// <summary>
    /// Grid height from the last Slot event; -1 until one arrives, and not reset afterwards.
    /// </summary>
    private int doUnlockRows = -1;

    /// <summary>
    /// Reached after both animated and skipped unlocks. Listeners are notified before the flag is
    /// cleared, so an event raised from inside a listener is still ignored.
    /// </summary>
    private void onUnlockRowsEnded()
    {
        if (OnExpandReelsUnlockRowsComplete != null)
        {
            OnExpandReelsUnlockRowsComplete("ExpandingReels complete");
        }

        alreadyExpandingReels = false; // alreadyExpandingReels = true; while in Slot method call that tells us to unlockRows;
    }
}
