/*
 * Plays back a spin's wins on the reels for the Slot on the same GameObject. While the slot is in
 * playingwins, Update runs a timed sub-state loop that can first show every win at once for
 * several passes, then shows lineResultData one entry at a time through showWin and findNextWin.
 * Each display boxes symbols, draws coloured paylines clipped around the boxes, animates symbols
 * and writes the payline text; release and restore helpers undo this between displays. Pick'em
 * scatters pause the loop behind a popup, bigwinprompt starts a celebration coroutine, and reset
 * clears the shared lists, counters and line offsets before new wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

/// <summary>
/// Holds the current spin's win list and every transient visual it creates. Nothing here adds to
/// lineResultData; this component only reads, sorts, trims or removes entries from it.
/// </summary>
public class SlotWins : MonoBehaviour
{
    /// <summary>
    /// Raised with the win's type each time a single win is shown, and with the fixed string
    /// "showAllWins" after a summary pass that drew anything.
    /// </summary>
    public static event Action<string> OnShowSlotWin;
    /// <summary>
    /// Raised with a machine-and-symbol name and the symbol object when a symbol starts its winning
    /// animation; showAllWins passes fixed labels instead of the symbol name. The first entry of
    /// each reel's symbols array is never reported.
    /// </summary>
    public static event Action<string, GameObject> OnSymbolPlayWinningAnim;
    /// <summary>
    /// Raised when a tumble game spawns a disappearing copy over a winning symbol.
    /// </summary>
    public static event Action<string, GameObject> OnSymbolPlayDisappearAnim;
    /// <summary>
    /// Raised with the paytable feature name when a pick'em popup opens.
    /// </summary>
    public static event Action<string> OnPickemGameStarted;
    /// <summary>
    /// Raised with an empty string once the post-popup countdown in Update reaches zero.
    /// </summary>
    public static event Action<string> OnPickemGameEnded;

    /// <summary>
    /// Seconds one individual win stays up, including its fade in and out. Retrigger handling swaps
    /// it to ShowRetriggerRespinTime, and reset restores ResetShowWinTime.
    /// </summary>
    public float showWinTime = 2f;
    /// <summary>
    /// Seconds spent in the gap state between two displays, in both the summary loop and the
    /// single-win loop.
    /// </summary>
    public float delayBetweenShowingWins = .25f;
    /// <summary>
    /// Wins for the current spin, shown in list order and indexed by winLineOffset. During playback
    /// the list may be resorted, trimmed, or have pick'em wins removed.
    /// </summary>
    public List<SlotWinData> lineResultData = new List<SlotWinData>();

    [HideInInspector]
    public TMP_Text payLineText;
    /// <summary>
    /// Win boxes currently parented to symbols. Each comes from the slot's pool and either goes
    /// back to it or is destroyed in releaseWinBoxes.
    /// </summary>
    List<GameObject> winboxes = new List<GameObject>();
    /// <summary>
    /// Payline objects instantiated from winLinePrefab for the current display; releaseLineBoxes
    /// destroys all of them.
    /// </summary>
    List<GameObject> lineboxes = new List<GameObject>();
    public GameObject winLinePrefab;

    [HideInInspector]
    public SlotWinData currentWin;

    /// <summary>
    /// Symbols whose animation and sorting order were changed for a win, kept so restoreWinSymbols
    /// can put them back.
    /// </summary>
    List<GameObject> winSymbols = new List<GameObject>();
    /// <summary>
    /// Disappear-effect objects spawned over tumble symbols; releaseDisappears destroys them.
    /// </summary>
    List<GameObject> disappears = new List<GameObject>();
    /// <summary>
    /// Tumble-game symbols that won. They are faded out when a tumbler_mutation win is shown.
    /// </summary>
    List<GameObject> poofers = new List<GameObject>();

    public float delayAfterPopupCloses = 3;
    /// <summary>
    /// Sub-state of the playingwins loop. It only has meaning while slot.state is playingwins.
    /// </summary>
    protected PlayingWinsState playingstate;
    /// <summary>
    /// Seconds elapsed in the current sub-state. It is advanced by Time.deltaTime and set back to
    /// zero on each transition that shows or clears wins.
    /// </summary>
    protected float winTimeout;
    public float fadeDuration = .1f;
    /// <summary>
    /// When true, reset starts at startingall, so a summary of all wins is tried before single
    /// wins; otherwise playback starts at starting.
    /// </summary>
    public bool useFastWins = true;
    /// <summary>
    /// How many summary passes are shown before single wins begin. It is copied into
    /// numShowAllWinsRepeat, which counts down.
    /// </summary>
    public int ShowAllWinsRepeatCount = 2;
    public float showAllWinTime = 1f;
    /// <summary>
    /// Remaining summary passes. showAllWins compares it with ShowAllWinsRepeatCount so tumble wins
    /// are rolled up on the first pass only.
    /// </summary>
    int numShowAllWinsRepeat = 2;
    /// <summary>
    /// Index into lineResultData of the win being shown. findNextWin advances it and
    /// bailFromSlotWins sets it back to 0.
    /// </summary>
    protected int winLineOffset = 0;
    /// <summary>
    /// Counts displays in the current cycle; the count is passed to slot.completedWinDisplayCycle
    /// when a cycle ends.
    /// </summary>
    protected int winDisplayCount = 0;
    /// <summary>
    /// Set once a full cycle has been reported. While it is true, startParticleSystem plays no
    /// confetti and startWinCelebration's guard is met. Only reset clears it.
    /// </summary>
    protected bool cycled = false;
    protected Slot slot;
    /// <summary>
    /// Set by pauseWins. The between state then moves to suspended until resumeWins clears it.
    /// </summary>
    protected bool pause = false;
    /// <summary>
    /// Display time used for a single-symbol scatter win when the game's intro/outro dialog is a
    /// retrigger dialog. ResetFreespinShowPlayingTime and ResetShowWinTime are the values restored
    /// afterwards.
    /// </summary>
    public float ShowRetriggerRespinTime = 3f;
    public float ResetFreespinShowPlayingTime = 0.75f;
    public float ResetShowWinTime = 2f;
    /// <summary>
    /// During free spins, a non-tumbler win is cleared after this many seconds even if showWinTime
    /// has not yet elapsed.
    /// </summary>
    public float freespinShowPlayingTime = 0.75f;

    public int NumWins
    {
        get { return lineResultData.Count; }
    }

    public PlayingWinsState PlayingState
    {
        get { return playingstate; }
    }

    public int CurrentLine
    {
        get { return winLineOffset; }
    }

    protected virtual void Start()
    {
        // Finds the Slot on this GameObject and casts it to BaseGame, so the Slot here must be a
        // BaseGame for the cast to succeed. The payline text and particle controller are looked up
        // before reset, which writes the first message into that text.
        slot = CommonExtensions.CommonExtensions.SafeComponent(gameObject, typeof(Slot)) as Slot;
        BaseGame baseGame = (BaseGame) slot;
        payLineText = baseGame.paylineText;

        if (particles != null)
        {
            particlesController = CommonExtensions.CommonExtensions.SafeComponent(particles.gameObject, typeof(ParticlesController)) as ParticlesController;
        }

        reset();
    }

    //when adding/removing the alert popup, the payLineText reference was lost
    public void updateObjectsDuetoOrientationChange()
    {
        // Re-reads the payline text from the game. While reels spin, refreshing the wager/payout
        // display is deferred to the landing of the last reel through UpdateWager; when idle it is
        // refreshed immediately.
        BaseGame baseGame = (BaseGame)slot;
        if (baseGame && baseGame.paylineText)
        {
            payLineText = baseGame.paylineText;

            if (baseGame.state == SlotState.spinning)
            {
                // UpdateWager removes itself after the last reel lands, so each subscription fires
                // the refresh once.
                Slot.OnReelLand += UpdateWager;
            }
            else //if idle, just set the wagerpayout text
            {
                baseGame.SetUIWagerPayout(false);
            }
        }
    }

    /// <summary>
    /// Reel-land handler. Only the last reel, index numberOfReels - 1, triggers the refresh and
    /// unsubscribes; with 5 reels that is reel 4.
    /// </summary>
    void UpdateWager(int reel)
    {
        BaseGame baseGame = (BaseGame)slot;
        if (reel == baseGame.numberOfReels - 1)
        {
            baseGame.SetUIWagerPayout(false);
            Slot.OnReelLand -= UpdateWager;
        }
    }

    /// <summary>
    /// Runs each frame. A pending pick'em countdown takes precedence over everything else;
    /// otherwise the method reacts to the slot's state, and only playingwins drives the win display
    /// sub-states.
    /// </summary>
    protected virtual void Update()
    {
        // popupPickem sets waitingForPickem to 30. Nothing counts down until the popup reports
        // closed; after that one is subtracted per frame, so display resumes about 30 frames after
        // the close. The early return keeps the win loop frozen meanwhile.
        if (waitingForPickem > 0)
        {
            if (isPopupPickemClosed)
            {
                waitingForPickem--;
                if (waitingForPickem <= 0)
                {
                    // Finishing the countdown ends the cycle the same way bailFromSlotWins does,
                    // but leaves winLineOffset where it was.
                    resumeWins();
                    cycled = true;
                    if (cycled)
                    {
                        winDisplayCount++;
                        slot.completedWinDisplayCycle(winDisplayCount);
                        stopParticleSystem();
                    }

                    if (OnPickemGameEnded != null)
                    {
                        OnPickemGameEnded("");
                    }
                }
            }
            return;
        }

        BaseGame baseGame = (BaseGame)slot;

        switch (slot.state)
        {
            case SlotState.bonusgameprompt:
                // With no intro overlay to show, the bonus banner is hidden.
                if (baseGame.introOutroDialog == null || baseGame.introOutroDialog.intro_overlay == null)
                {
                    baseGame.BonusGameBanner.SetActive(false);
                }
                break;

            case SlotState.bonusgamesummary:
                // Same as the prompt case, but checks the outro overlay.
                if (baseGame.introOutroDialog == null || baseGame.introOutroDialog.outro_overlay == null)
                {
                    baseGame.BonusGameBanner.SetActive(false);
                }
                break;

            case SlotState.bigwinprompt:
                // Big win prompts are taken only outside free spins. For tumble games they are
                // also limited to the last tumble, where the original last payout overrides the
                // computed credits; every other case goes straight back to playingwins. Setting
                // dirty first keeps Update from starting the coroutine again on the next frame.
                if (slot.isTumbleGame())
                {
                    if (slot.isLastTumble() && !slot.freeSpinning)
                    {
                        Logger.Info("Showing big win in last tumble of tumble game");
                        slot.setState(SlotState.dirty);

                        StartCoroutine(startWinCelebration(lineResultData, slot.origLastPayout));
                    }
                    else
                    {
                        slot.setState(SlotState.playingwins);
                        Logger.Info("Skipped big win because this wasnt the last tumble, back to playing wins");
                    }
                }
                else if (!slot.freeSpinning)
                {
                    slot.setState(SlotState.dirty);

                    StartCoroutine(startWinCelebration(lineResultData, 0L));
                }
                else
                {
                    slot.setState(SlotState.playingwins);
                    Logger.Info("Skipped big win because we are in free spin, back to playing wins");
                }
                break;

            case SlotState.playingwins:
                PlayingWinsState state = playingstate;

                switch (state)
                {
                    // Entry point when useFastWins is on. If a summary cannot be drawn,
                    // showAllWins returns false and the loop falls through to single wins.
                    case PlayingWinsState.startingall:
                        winDisplayCount = 0;
                        if (shouldShowAllWins())
                        {
                            numShowAllWinsRepeat = ShowAllWinsRepeatCount;
                            bool showedAllWins = showAllWins();
                            playingstate = showedAllWins ? PlayingWinsState.playingall : PlayingWinsState.starting;
                        }
                        else
                        {
                            playingstate = PlayingWinsState.starting;
                        }
                        break;
                    case PlayingWinsState.playingall:
                        //fade in win boxes and winlines
                        if (winTimeout < fadeDuration)
                        {
                            //slerp between 0 and 1 over fadetime
                            float time = winTimeout / fadeDuration;
                            float t = Mathf.SmoothStep(0f, 1.0f, time);
                            fadeWinBoxesAndWinLines(t);
                        }
                        else if (winTimeout > (showWinTime - fadeDuration))
                        {
                            //goes from 0 to 1 as winTimeout is within a fadeDuration time to showWinTime
                            float time = (showWinTime - winTimeout) / fadeDuration;
                            float t = Mathf.SmoothStep(0f, 1.0f, time);
                            fadeWinBoxesAndWinLines(t);
                        }
                        // End of one summary pass: visuals are cleared and the pass counter drops.
                        // After the last pass the list is prepared for single wins.
                        if (winTimeout > showAllWinTime)
                        {
                            payLineText.text = "";
                            winTimeout = 0f;
                            releaseWinBoxes();
                            releaseLineBoxes();
                            restoreWinSymbols();
                            numShowAllWinsRepeat--;
                            if (numShowAllWinsRepeat <= 0)
                            {
                                // Tumble games drop every win before the first tumbler_mutation,
                                // so single-win playback starts with the multiplier. A list of
                                // payline_left, payline_left, tumbler_mutation becomes just the
                                // mutation; a list with no mutation is left as is.
                                if (slot.isTumbleGame())
                                {
                                    //remove all winnings except the tumble multipliers
                                    int numWins = lineResultData.Count;
                                    int indexToStart = -1;
                                    for (int j = 0; j < numWins; j++)
                                    {
                                        if (lineResultData[j].type == "tumbler_mutation")
                                        {
                                            indexToStart = j;
                                            break;
                                        }
                                    }

                                    if (indexToStart >= 0)
                                    {
                                        lineResultData.RemoveRange(0, indexToStart);
                                    }
                                    //states set below this if/else...
                                }
                                else if (slot.autoSpin || slot.freeSpinning)
                                {
                                    bailFromSlotWins();
                                    return;
                                }
                                else
                                {
                                    // Otherwise single wins play largest first: wins of 5, 50 and
                                    // 20 credits are shown as 50, 20, 5.
                                    if (lineResultData != null && lineResultData.Count > 1)
                                    {
                                        lineResultData.Sort(
                                            delegate(SlotWinData w1, SlotWinData w2)
                                            {
                                                return w2.credits.CompareTo(w1.credits);
                                            }
                                        );
                                    }
                                }

                                playingstate = PlayingWinsState.between;
                            }
                            else
                            {
                                playingstate = PlayingWinsState.betweenall;
                            }
                        }
                        else
                        {
                            winTimeout += Time.deltaTime;
                        }
                        break;
                    case PlayingWinsState.betweenall:
                        // Gap between summary passes; each new pass redraws everything with
                        // showAllWins.
                        if (winTimeout > delayBetweenShowingWins)
                        {
                            showAllWins();
                            playingstate = PlayingWinsState.playingall;
                            winTimeout = 0f;
                        }
                        else
                        {
                            winTimeout += Time.deltaTime;
                        }
                        break;
                    case PlayingWinsState.starting:
                        //reset the currentCycle
                        winDisplayCount = 0;
                        showWin();
                        playingstate = PlayingWinsState.playing;
                        break;
                    case PlayingWinsState.playing:
                        //fade in win boxes and winlines
                        if (winTimeout < fadeDuration)
                        {
                            //slerp between 0 and 1 over fadetime
                            float time = winTimeout / fadeDuration;
                            float t = Mathf.SmoothStep(0f, 1.0f, time);
                            fadeWinBoxesAndWinLines(t);
                        }
                        else if (winTimeout > (showWinTime - fadeDuration))
                        {
                            //goes from 0 to 1 as winTimeout is within a fadeDuration time to showWinTime
                            float time = (showWinTime - winTimeout) / fadeDuration;
                            float t = Mathf.SmoothStep(0f, 1.0f, time);
                            fadeWinBoxesAndWinLines(t);
                        }
                        // In free spins a non-tumbler win ends after freespinShowPlayingTime, 0.75
                        // s by default, instead of after showWinTime.
                        if (winTimeout > showWinTime || (slot.freeSpinning && currentWin.type != "tumbler_mutation" && winTimeout > freespinShowPlayingTime))
                        {
                            payLineText.text = "";
                            winTimeout = 0f;
                            releaseWinBoxes();
                            releaseLineBoxes();
                            restoreWinSymbols();
                            releaseDisappears();

                            // If a retrigger overlay was opened for this win, it is closed here
                            // and the display times are restored to their reset values.
                            BaseGame bg = (BaseGame)this.slot;
                            if (this.playingstate != PlayingWinsState.starting && bg != null && bg.introOutroDialog != null && bg.introOutroDialog is RetriggerFreespinIntroOutroDialog)
                            {
                                RetriggerFreespinIntroOutroDialog.CloseTextOverlay(bg);
                                this.freespinShowPlayingTime = ResetFreespinShowPlayingTime;
                                this.showWinTime = ResetShowWinTime;
                                this.showingRetriggerRespin = false;
                            }

                            // The state is set to between before findNextWin runs. findNextWin may
                            // pause, which turns between into suspended on the next frame, or it
                            // may end the cycle.
                            playingstate = PlayingWinsState.between;

                            findNextWin();
                        }
                        else
                        {
                            winTimeout += Time.deltaTime;
                        }
                        break;
                    case PlayingWinsState.between:
                        // Gap before the next single win. A pause requested during the gap takes
                        // effect here, before the next showWin.
                        if (pause)
                        {
                            playingstate = PlayingWinsState.suspended;
                        }
                        else if (winTimeout > delayBetweenShowingWins)
                        {
                            playingstate = PlayingWinsState.playing;
                            showWin();
                            winTimeout = 0f;
                        }
                        else
                        {
                            winTimeout += Time.deltaTime;
                        }
                        break;
                    case PlayingWinsState.suspended:
                        // Waits for resumeWins; the gap timing then continues from the current
                        // winTimeout.
                        if (!pause)
                        {
                            playingstate = PlayingWinsState.between;
                        }
                        break;
                }
                break;
        }
    }

    void OnDisable()
    {
        // Disabling the component clears all win visuals and state through reset.
        reset();
    }

    public void reset()
    {
        // Returns the component to its idle state. It releases boxes, lines, disappear objects and
        // faded symbols, zeroes the counters, clears currentWin and writes a good-luck message.
        // Start and OnDisable both call it.
        playingstate = PlayingWinsState.starting;
        releaseWinBoxes();
        releaseLineBoxes();
        restoreWinSymbols();
        releaseDisappears();
        releasePoofers();
        winLineOffset = 0;
        winTimeout = 0f;
        winDisplayCount = 0;
        cycled = false;
        currentWin = null;

        // The message depends on free spins and on whether the user has a first name. Nothing is
        // written if there is no payline text; outside free spins, nothing is written if there is
        // no application manager either.
        if (this.payLineText)
        {
            if (slot.freeSpinning)
            {
                this.payLineText.text = Localization.GetLocString(Localization.STRINGS.FREE_SPINS_GOOD_LUCK);
            }
            else
            {
                string goodLucText = Localization.GetLocString(Localization.STRINGS.GOOD_LUCK);
                if (Singleton<ApplicationManager>.Instance)
                {
                    this.payLineText.text = string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName) ?
                        goodLucText : "GOOD LUCK, " + Singleton<ApplicationManager>.Instance.User.FirstName + "!";
                }
            }
        }

        stopParticleSystem();

        // startingall is used only when useFastWins is set; otherwise playback starts from
        // starting as set above.
        if (useFastWins)
        {
            numShowAllWinsRepeat = ShowAllWinsRepeatCount;
            playingstate = PlayingWinsState.startingall;
            
        }

        // Undoes any retrigger timing change left over from the last scatter win.
        this.freespinShowPlayingTime = ResetFreespinShowPlayingTime;
        this.showWinTime = ResetShowWinTime;
        this.showingRetriggerRespin = false;
        
        // Line offsets are cached per line name. Clearing them lets the next set of wins number
        // its lines from the centre again.
        resetLineOffsetYs();
        rolledUpTumblerWins.Clear();
        resumeWins();   //make sure we dont have winlines showing when starting up again
    }

    public bool isBetweenWins()
    {
        // True during either gap state: between single wins or between summary passes.
        return playingstate == PlayingWinsState.between || playingstate == PlayingWinsState.betweenall;
    }

    public void pauseWins()
    {
        pause = true;
    }

    public void resumeWins()
    {
        pause = false;
    }

    public void releaseLineBoxes()
    {
        // Line objects are always destroyed, never pooled.
        CommonExtensions.CommonExtensions.DestroyAll(this.lineboxes);
        lineboxes.Clear();
    }

    public void releaseWinBoxes()
    {
        // Win boxes go back to the slot's pool when pooling is on; otherwise they are destroyed.
        // The list is emptied either way.
        if (slot && slot.usePool)
        {
            for (int i = 0; i < winboxes.Count; ++i)
            {
                slot.returnWinboxToPool(winboxes[i]);
            }
        }
        else
        {
            CommonExtensions.CommonExtensions.DestroyAll(winboxes);
        }

        winboxes.Clear();
    }

    protected void restoreWinSymbols()
    {
        // Puts each animated symbol back on its Spinning animation state and sorting order 0. This
        // undoes the raise to order 1 made when its win animation started.
        int len = winSymbols.Count;
        for (int i = 0; i < len; i++)
        {
            Animator animator = winSymbols[i].GetComponent<Animator>();
            if (animator != null)
            {
                animator.Play("Spinning");
            }
            SpriteRenderer renderer = winSymbols[i].GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
                renderer.sortingOrder = 0;
            }
        }
        winSymbols.Clear();
    }

    

    public void releaseDisappears()
    {
        CommonExtensions.CommonExtensions.DestroyAll(disappears);
        disappears.Clear();
    }

    public void releasePoofers()
    {
        // Raises each faded tumble symbol's alpha so it renders opaque again, then forgets the
        // symbols. This does not reactivate any objects.
        int len = poofers.Count;
        for (int i = 0; i < len; i++)
        {
            SpriteRenderer renderer = CommonExtensions.CommonExtensions.SafeComponent(poofers[i], typeof(SpriteRenderer)) as SpriteRenderer;
            if (renderer != null)
            {
                Color col = renderer.color;
                col.a = 255;
                renderer.color = col;
            }
        }

        poofers.Clear();
    }

    private int findNextWin()
    {
        // Decides what follows the win just shown, which is the one at winLineOffset. Pick'em
        // features pause playback and open a popup; free_spins, fs_5x3_1 and tumbler_mutation wins
        // end the cycle at once; everything else advances the offset and ends the cycle after the
        // last entry. Returns the resulting offset, or -1 for an empty list.
        if (lineResultData.Count == 0)
            return -1;

        SlotWinData lastWin = lineResultData.Count > winLineOffset ? lineResultData[winLineOffset] as SlotWinData : null;
        if (lastWin != null && lastWin.type == "payline_scatter" && lastWin.paytable.feature_name == "pick_multiplier")
        {
            // The pick_multiplier win stays in the list, and the offset does not move.
            stopParticleSystem();
            this.pauseWins();
            popupPickem(lastWin);
            return winLineOffset;
        }
        else if (lastWin != null && lastWin.type == "payline_scatter" && lastWin.paytable.feature_name == "free_spins")
        {
            this.bailFromSlotWins();
            return winLineOffset;
        }
        else if (lastWin != null && lastWin.type == "tumbler_mutation")
        {
            this.bailFromSlotWins();
            return winLineOffset;
        }
        else if (lastWin != null && lastWin.type == "payline_scatter" && lastWin.paytable.feature_name == "fs_5x3_1")
        {
            this.bailFromSlotWins();
            return winLineOffset;
        }
        else if (lastWin != null && lastWin.type == "payline_scatter" && lastWin.paytable.feature_name == "pick_game")
        {
            stopParticleSystem();
            this.pauseWins();
            popupPickem(lastWin);

            // Removing the shown win without advancing makes the same offset point at the next win
            // once play resumes. With 3 wins at offset 1, the old index 2 becomes index 1.
            lineResultData.Remove(lastWin);
            return winLineOffset;
        }
        else if (lastWin != null && lastWin.type == "payline_scatter" && lastWin.paytable.feature_name == "pick_bonus_game")
        {
            stopParticleSystem();
            this.pauseWins();
            popupPickem(lastWin);

            // The win is removed only when its first prize is named pickgame; otherwise it stays
            // at this offset.
            if (lastWin.pickemWinData != null && lastWin.pickemWinData.outcome != null &&
                lastWin.pickemWinData.outcome.prizes != null && lastWin.pickemWinData.outcome.prizes.Count > 0 &&
                lastWin.pickemWinData.outcome.prizes[0].name == "pickgame")
            {
                lineResultData.Remove(lastWin);
            }
            return winLineOffset;
        }
        else if (lastWin != null && lastWin.type == "payline_scatter" && lastWin.paytable.feature_name == "wild_mapping")
        {
            // wild_mapping opens a popup only when its first prize is pick_game. Otherwise it
            // falls through and is advanced like an ordinary win.
            if (lastWin.pickemWinData != null && lastWin.pickemWinData.outcome != null &&
                lastWin.pickemWinData.outcome.prizes != null && lastWin.pickemWinData.outcome.prizes.Count > 0 &&
                lastWin.pickemWinData.outcome.prizes[0].name == "pick_game")
            {
                stopParticleSystem();
                this.pauseWins();
                popupPickem(lastWin);
                lineResultData.Remove(lastWin);

                return winLineOffset;
            }
        }
        else if (lastWin != null && lastWin.type == "payline_scatter" && lastWin.paytable.feature_name == "outlaw_game_round1")
        {
			// Without pick'em outcome data, this feature also falls through to the normal advance.
			if (lastWin.pickemWinData != null && lastWin.pickemWinData.outcome != null)
			{
				stopParticleSystem();
				this.pauseWins();
				popupPickem(lastWin);
				lineResultData.Remove(lastWin);
				return winLineOffset;
			}
        }

        // Advancing past the end, for example offset 2 of 3 wins becoming 3, ends the cycle and
        // sends the offset back to 0.
        winLineOffset++;
        if (winLineOffset >= lineResultData.Count)
        {
            bailFromSlotWins();
        }
        return winLineOffset;
    }

    protected void bailFromSlotWins()
    {
        // Ends a display cycle: rewinds to the first win, marks the cycle done, stops confetti and
        // tells the slot how many displays were made. playingstate is not changed here, so if the
        // slot stays in playingwins the loop carries on from the first win.
        winLineOffset = 0;
        cycled = true;

        if (cycled)
        {
            winDisplayCount++;
            stopParticleSystem();
            slot.completedWinDisplayCycle(winDisplayCount);
        }
    }

    char isBottomSymbol(GameObject winSymbol)
    {
        // Returns the second character of the part after the first hyphen in the symbol's name, or
        // the null character when there is no hyphen. For a name of the form sym-xB, that is 'B'.
        string name = winSymbol.name;
        if (name.IndexOf("-") >= 0)
        {
            string[] nameAndType = name.Split('-');
            return nameAndType[1][1];
        }
        return '\0';    //wasnt a two part symbol nameM or nameB
    }

    void playMultiSymbolAnim(GameObject winSymbol, SlotReel reel, int stop)
    {
        // Fallback for symbols with no Winning state. A 'B' marker animates reel.symbols[stop -
        // 1]; callers pass the row plus one, so this indexes reel.symbols by the row itself,
        // without the numEdgeSymbols offset that getWinSymbol adds. Other markers only log a
        // warning.
        char t = isBottomSymbol(winSymbol);
        if (t > '\0')
        {
            GameObject animSymbol = null;
            if (t == 'B')
            {
                animSymbol = reel.symbols[stop - 1];
            }
            else
            {
                Logger.Warn("");
            }

            if (animSymbol)
            {
                Animator animator = animSymbol.GetComponent<Animator>();
                if (animator)
                {
                    animator.Play("Winning", -1, 0f);
                }
                // The animated symbol is recorded here, so restoreWinSymbols resets its
                // animation and sorting order.
                winSymbols.Add(animSymbol);
                SpriteRenderer renderer = animSymbol.GetComponent<SpriteRenderer> ();
                if (renderer != null && renderer.sortingOrder < 1)
                {
                    renderer.sortingOrder = 1;
                }

                // The first entry of the reel's symbols array is not reported to listeners.
                if(OnSymbolPlayWinningAnim != null && animSymbol != reel.symbols[0])
                {
                    OnSymbolPlayWinningAnim(((BaseGame)slot).machineName + "_" + animSymbol.name, animSymbol);
                }
            }
        }
    }

    protected void playWinningAnim(GameObject winSymbol, SlotReel reel, int stop)
    {
        // Plays the symbol's Winning state from its start when the Animator has one, raises the
        // symbol to sorting order 1 and records it for restoreWinSymbols; otherwise it tries the
        // two-part symbol path. In tumble games the symbol is also queued to be faded out.
        Animator animator = winSymbol.GetComponent<Animator>();
        if (animator != null && animator.HasState(0, Animator.StringToHash("Winning")))
        {
            animator.Play("Winning", -1, 0f);
            winSymbols.Add(winSymbol);
            SpriteRenderer renderer = winSymbol.GetComponent<SpriteRenderer> ();
                    if (renderer != null && renderer.sortingOrder < 1)
                    {
                        renderer.sortingOrder = 1;
                    }
                    if(OnSymbolPlayWinningAnim != null && winSymbol != reel.symbols[0])
                    {
                        OnSymbolPlayWinningAnim(((BaseGame)slot).machineName + "_" + winSymbol.name, winSymbol);
                    }

        }
        else
        {
            playMultiSymbolAnim(winSymbol, reel, stop);
        }

        if (slot.isTumbleGame())
        {
            poofers.Add(winSymbol);
        }
    }

    /// <summary>
    /// Set while a retrigger overlay is up for a single scatter win. Cleared when that win's
    /// display ends, or on reset.
    /// </summary>
    public bool showingRetriggerRespin = false;
  
    private void showWin()
    {
        // Displays the win at winLineOffset: writes its text, draws boxes and lines or starts the
        // tumble fade, then zeroes the timer. The new visuals start at alpha 0 so Update can fade
        // them in, and confetti starts.
        if (winLineOffset < 0) return;
        winDisplayCount++;
        // dispcount is 1-based for the text, so offset 0 of 3 wins reads 1/3.
        int dispcount = winLineOffset + 1;
        // An offset past the end of the list leaves currentWin null, which only logs.
        currentWin = (lineResultData.Count > winLineOffset ? lineResultData[winLineOffset] : null) as SlotWinData;

        if(currentWin != null)
        {
            SlotWinPaytable paytable = currentWin.paytable;
            int stopWithin = paytable.symbol;
            // Credits are scaled by the bet multiple. A lastWager of 500 with a base bet of 50
            // gives stake 10, and 20 credits at multiplier 1 show as 200. The division is integer,
            // so a lastWager of 75 with bet 50 gives stake 1.
            long stake = slot.lastWager / slot.basicInfo.bet;
            int multiplier = slot.getTumblerGameMultiplier();
            long win = stake * currentWin.credits * multiplier;
            string credstr = Localization.GetFormattedNumber(win);
            string[] symbolsArr = slot.symbols;
            string[] wilds = slot.basicInfo.wilds;
            CommonSymbols cs = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.commonSymbols;
            string cmnName = cs.getCommonName(currentWin.symbol);

            // Free spins use the free-spin game's payline table when there is one.
            Dictionary<string,int[,]> payLines = (slot.freeSpinning && slot.freespinGame != null ? slot.freespinGame.payLines : slot.payLines);

            string winningType = currentWin.type;
            if (winningType == "payline_left")
            {
                // The line name after its first four characters is shown as the line number;
                // getColorFromLineName parses the same part.
                string linestr = currentWin.line.Substring(4);
                string entireWinText = "";
                if (slot.freeSpinning)
                {
                    entireWinText = "FREE SPIN WIN! ";
                }

                // A win without a symbolArray names one symbol with a count; otherwise every
                // symbol in the array is named.
                if (currentWin.symbolArray == null)
                {
                    payLineText.text = entireWinText
                       + dispcount + "/" + NumWins
                       + ": " + currentWin.count + " X " + cmnName + " PAYS " + credstr + " ON LINE " + linestr;
                }
                else
                {
                    string symbolNames = "";
                    for (int s = 0; s < currentWin.symbolArray.Length; s++)
                    {
                        string symbolName = slot.symbols[currentWin.symbolArray[s]];
                        symbolNames = symbolNames + cs.getCommonName(symbolName) + " ";
                    }

                    payLineText.text = entireWinText
                       + dispcount + "/" + NumWins
                       + ": " + symbolNames.ToUpper() + "PAYS " + credstr + " ON LINE " + linestr;
                }

                // Outside free spins, a tumble win's value is added to the slot's payout only
                // once. rolledUpTumblerWins prevents a second add when the same win is shown
                // again, including wins already added by the first summary pass.
                if (!slot.freeSpinning && slot.isTumbleGame() && !rolledUpTumblerWins.Contains(currentWin))
                {
                    slot.lastPayout += win;
                    ((BaseGame)slot).SetUIWagerPayout(false);
                    rolledUpTumblerWins.Add(currentWin);
                }

                //list of stop positions
                // holds 2d array of stop# and y position of symbols
                Vector3 winPos = Vector3.zero;
                List<Vector3> pts = new List<Vector3>();
                float linePosZ = 1f;
                float xSpreadout = .01f;
                //first point is to the left of the first symbol on the payline
                if (payLines.ContainsKey(currentWin.line))
                {
                    bool boxIt = true;
                    int[,] stopYs = payLines[currentWin.line];
                    // Each row of the table holds a reel index and a row, so Length / 2 gives the
                    // stop count: a 5x2 table has 10 elements and 5 stops.
                    int numstops = stopYs.Length / 2;
                    for (int j = 0; j < numstops; ++j)
                    {
                        int reelnum = stopYs[j, 0];
                        int winposy = stopYs[j, 1];
                        SlotReel reel = slot.reels[reelnum];
                        GameObject symbol = getWinSymbol(reel, winposy);
                        float halfSymbolWidth = reel.symbolWidth / 2f;

                        SlotSymbol slotSym = symbol.GetComponent<SlotSymbol>();
                        int symData = slotSym.symbolIndex;
                        int resData = slotSym.resolveIndex;
                        string symName = symData < symbolsArr.Length ? symbolsArr[symData] : "undefined";
                        // A stop counts as wild if its symbol name is in the game's wilds or its
                        // index is in the paytable's symbolArray; both checks require wilds to be
                        // non-null.
                        bool isWildSymbol = wilds != null && (System.Array.IndexOf(wilds, symName) >= 0
                            || (paytable.symbolArray != null && System.Array.IndexOf(paytable.symbolArray, symData) >= 0));

                        if(j == 0)
                        {
                            //if first symbol, first point is to the left
                            Vector3 pos = symbol.transform.position;
                            winPos = new Vector3(pos.x - halfSymbolWidth - xSpreadout, pos.y, linePosZ);
                            pts.Add(winPos);
                        }
                        if (boxIt && ((symData == stopWithin || resData == stopWithin)
                                || (isWildSymbol)))
                        {
                            drawWinBox(symbol, currentWin.line);
                            Vector3 pos = symbol.transform.position;
                            winPos = new Vector3(pos.x, pos.y, linePosZ);
                            pts.Add(winPos);
                            drawPayLine(currentWin.line, pts);
                            pts.Clear();

                            pos = symbol.transform.position;
                            winPos = new Vector3(pos.x, pos.y, linePosZ);
                            pts.Add(winPos);
                            // The row plus one is passed as the stop, and playMultiSymbolAnim
                            // subtracts the one again.
                            playWinningAnim(symbol, reel, winposy + 1);
                        }
                        else
                        {
                            Vector3 pos = symbol.transform.position;
                            winPos = new Vector3(pos.x, pos.y, linePosZ);	//if we do this, but dont draw, we end up with not enough points to run Lines
                            pts.Add(winPos);
                            boxIt = false;
                        }

                        if(j == (numstops - 1))
                        {
                            //if last symbol we need last point to the right
                            Vector3 pos = symbol.transform.position;
                            winPos = new Vector3(pos.x + halfSymbolWidth + xSpreadout, pos.y, linePosZ);
                            pts.Add(winPos);
                            drawPayLine(currentWin.line, pts);
                            pts.Clear();
                        }
                    }
                }
            }
            else if (winningType == "payline_scatter")
            {
                // A single-symbol scatter with a retrigger dialog shows that overlay and stretches
                // both display times to ShowRetriggerRespinTime. Half a second later, a DOTween
                // delayed call raises the stored free-spin win's count by one.
                if(currentWin.count == 1)
                {
                    BaseGame bg = (BaseGame)this.slot;
                    if (bg != null && bg.introOutroDialog != null && bg.introOutroDialog is RetriggerFreespinIntroOutroDialog)
                    {
                        RetriggerFreespinIntroOutroDialog.LayoutTextOverlay(bg, null);
                        this.freespinShowPlayingTime = ShowRetriggerRespinTime;
                        this.showWinTime = ShowRetriggerRespinTime;

                        DOVirtual.DelayedCall(0.5f, delegate {
                            if(bg.wonFreespinSlotWinData != null)
                            {
                                bg.wonFreespinSlotWinData.count++;
                            }
                        });
                        this.showingRetriggerRespin = true;
                    }
                }

                // For scatters the paytable symbol is a symbol index. Every visible cell on every
                // reel whose symbol or resolved index equals it is boxed and animated.
                int numStops = currentWin.paytable.symbol;
                for (int i = 0; i < slot.numberOfReels; ++i)
                {
                    SlotReel reel = slot.reels[i];

                    for (int j = 0; j < slot.reelHeight; ++j)
                    {
                        GameObject symbol = getWinSymbol(reel, j);
                        if(symbol != null)
                        {
                            SlotSymbol ssym = symbol.GetComponent<SlotSymbol>();
                            int symData = ssym.symbolIndex;
                            int resData = ssym.resolveIndex;
                            if(symData == numStops || resData == numStops)
                            {
                                drawWinBox(symbol, null);
                                playWinningAnim(symbol, reel, j + 1);
                            }
                        }
                    }
                }
            }
            else if (winningType == "ways_left")
            {
                string entireWinText = "";
                if (slot.freeSpinning)
                {
                    entireWinText = "FREE SPIN WIN! ";
                }

                payLineText.text = entireWinText
                   + dispcount + "/" + NumWins
                   + ": " + currentWin.count + " X " + cmnName + " PAYS " + credstr;

                // Ways wins list one reel/row coordinate in coords for each counted symbol. A null
                // coords logs and draws nothing.
                for (int j = 0; j < currentWin.count; ++j)
                {
                    if (currentWin.coords == null)
                    {
                        Debug.Log("  SlotWins showWin Expected Coords, found null");
                        break;
                    }
                    int reelnum = currentWin.coords[j, 0];
                    int winposy = currentWin.coords[j, 1];
                    SlotReel reel = slot.reels[reelnum];
                    GameObject symbol = getWinSymbol(reel, winposy);
                    if (symbol != null)
                    {
                        drawWinBox(symbol, null);
                        playWinningAnim(symbol, reel, winposy + 1);
                    }
                }
            }
            else if (winningType == "tumbler_mutation") {
                // Shows the multiplier, then fades out the symbols queued as poofers. Each
                // symbol's disappear effect and fade start after 0.1 s times its reel index, so
                // reel 3 starts at 0.3 s, and the symbol is deactivated when its 0.5 s fade
                // completes. The appended callback runs after all inserted steps and applies the
                // multiplier to the slot.
                payLineText.text = ""+dispcount + "/" + NumWins + ":  " + "X" + currentWin.mutations.multiplier;

                Sequence mySequence = DOTween.Sequence();

                //remove the winning symbols
                for (int i = 0; i < poofers.Count; i++){
                    GameObject pobj = poofers[i];
                    SlotSymbol ssym = CommonExtensions.CommonExtensions.SafeComponent(pobj, typeof(SlotSymbol)) as SlotSymbol;//so we can get reel id
                    float t = 0f;
                    if (ssym != null)
                        t = .1f * ssym.reelIndex;   //just to add a little delay in disappearance time for better FX
                    
                    mySequence.InsertCallback(t, delegate () {
                        addDisappear(pobj);
                    });

                    SpriteRenderer renderer = CommonExtensions.CommonExtensions.SafeComponent(pobj, typeof(SpriteRenderer)) as SpriteRenderer;
                    if (renderer != null) {
				        mySequence.Insert(t, renderer.DOFade(100, 0.5f).OnComplete(() =>{ 
                            pobj.SetActive (false);
                        }));
			        }
                }

                mySequence.AppendCallback(delegate() {
                    slot.setTumbleMultiplier(currentWin.mutations.multiplier);
                });
            }
            else
            {
                Debug.Log("_SlotWins.showWin unknown currentWin.type="+currentWin.type+" currentWin="+currentWin.ToString());
            }
        }
        else
        {
			Debug.Log(" SlotWin.showWin currentWin==null!!!");
		}
        

        // Runs for every outcome, including a null win, so the timer always restarts. Starting at
        // alpha 0 lets the playing state fade the new visuals in.
        winTimeout = 0f;
        fadeWinBoxesAndWinLines(0f);
        startParticleSystem(currentWin);

        if (OnShowSlotWin != null && currentWin != null)
        {
            OnShowSlotWin(currentWin.type);
        }
    }

    public GameObject getWinSymbol(SlotReel reel, int reelY)
    {
        // Maps a visible row to the reel's symbols array by skipping numEdgeSymbols entries; with
        // one edge symbol, row 0 is symbols[1]. An index outside the array yields null instead of
        // throwing.
        GameObject winSymbol = null;
        try
        {
            winSymbol = reel.symbols[reelY + slot.numEdgeSymbols];
        }
        catch (Exception)
        {
            winSymbol = null;
        }

        return winSymbol;
    }

    private bool shouldShowAllWins()
    {
        // Decides whether the summary pass is used; one win or none skips it. Scanning in order, a
        // scatter rules it out. At the first tumbler_mutation, the answer is whether at least two
        // payline_left wins come before the first mutation. Otherwise the answer is true. For
        // payline_left, payline_left, tumbler_mutation it is true; for payline_left,
        // tumbler_mutation it is false.
        bool ret = true;

        if (lineResultData.Count <= 1)
        {
            return false;
        }

        for (int i = 0; i < lineResultData.Count; ++i)
        {
            currentWin = lineResultData[i] as SlotWinData;
            if (currentWin != null)
            {
                if(currentWin.type == "payline_scatter")
                {	//we cant handle this yet.
                    ret = false;
                    break;
                }
                else if (currentWin.type == "tumbler_mutation") {
                    int mult_count = 0;
                    int pl_count = 0;

                    for (int j = 0; j < lineResultData.Count; ++j) {
                        if (lineResultData[j] != null) {
                            if (lineResultData[j].type == "payline_left") {
                                pl_count++;
                            }
                            else if (lineResultData[j].type == "tumbler_mutation") {
                                mult_count++;
                                break;
                            }
                        }
                    }
                    if (pl_count >= 2) {
                        ret = true;
                        break;
                    }
                    else {
                        ret = false;
                        break;
                    }
                }
            }
        }

        return ret;
    }

    private bool showAllWins()
    {
        // Writes a totals line and draws every win at once. Returns true if any payline_left,
        // ways_left or scatter win was processed, and false when only tumbler_mutation or unknown
        // types were present, so the caller falls back to single wins.
        bool ret = false;

        winDisplayCount++;
        string credstr = Localization.GetFormattedNumber(slot.lastPayout);
        string wagerstr = Localization.GetFormattedNumber(slot.lastWager);
        // Free spins total each win's stake-scaled credits times the tumble multiplier instead of
        // using lastPayout.
        if (slot.freeSpinning)
        {
			long stake = slot.lastWager / slot.basicInfo.bet;
			long totalCreds = 0;
			int winCount = lineResultData.Count;
            for (int j = 0; j < lineResultData.Count; ++j)
            {
                currentWin = lineResultData[j] as SlotWinData;
                long winCreds = stake * currentWin.credits * slot.getTumblerGameMultiplier();
				totalCreds += winCreds;
			}
			string totalCredsStr = Localization.GetFormattedNumber(totalCreds);
            payLineText.text = "FREE SPIN! " + winCount + (winCount == 1 ? " WIN" : " WINS") + " PAYS " + totalCredsStr + " ON " + wagerstr + " BET!";
        }
        else if (slot.isTumbleGame())
        {
            long stake = slot.lastWager / slot.basicInfo.bet;
            long totalCreds = 0;
            int mult = slot.getTumblerGameMultiplier();
            int winCount = lineResultData.Count;
            for (int j = 0; j < lineResultData.Count; ++j)
            {
                currentWin = lineResultData[j] as SlotWinData;
                long winCreds = stake * currentWin.credits * mult;
                totalCreds += winCreds;

                // Tumble wins are added to the payout only on the first pass, while the countdown
                // still equals ShowAllWinsRepeatCount, and only once per win.
                if (numShowAllWinsRepeat == ShowAllWinsRepeatCount && !rolledUpTumblerWins.Contains(currentWin))
                {
                    slot.lastPayout += winCreds;
                    ((BaseGame)slot).SetUIWagerPayout(false);
                    rolledUpTumblerWins.Add(currentWin);
                }
            }

            string totalCredsStr = Localization.GetFormattedNumber(totalCreds);

            payLineText.text = "X" + mult + "! " + winCount + (winCount == 1 ? " WIN" : " WINS") + " PAYS " + totalCredsStr + " ON " + wagerstr + " BET!";
        }
        else
        {
            // Other games show the slot's own last payout.
            payLineText.text = NumWins + (NumWins == 1 ? " WIN" : " WINS") + " PAYS " + credstr + " ON " + wagerstr + " BET!";
        }

        //goes through all wins, drawing all lines and wins
        for (int i = 0; i < lineResultData.Count; ++i)
        {
            currentWin = lineResultData[i] as SlotWinData;

            if(currentWin == null) { continue; }

            SlotWinPaytable paytable = currentWin.paytable;
            int stopWithin = paytable.symbol;
            string[] symbolsArr = slot.symbols;
            string[] wilds = slot.basicInfo.wilds;

            Dictionary<string,int[,]> payLines = (slot.freeSpinning && slot.freespinGame != null ? slot.freespinGame.payLines : slot.payLines);
            string winningType = currentWin.type;

            // Multiplier entries have nothing to draw in the summary.
            if (winningType == "tumbler_mutation"){ continue; }
            else if (winningType == "payline_left")
            {
                // Uses the same polyline construction as showWin, but draws no boxes and plays no
                // animation. Matching symbols only get the line break, the tumble poofer queue and
                // the event.
                Vector3 winPos = Vector3.zero;
                List<Vector3> pts = new List<Vector3>();
                float linePosZ = 1f;
                float xSpreadout = .01f;
                //first point is to the left of the first symbol on the payline
                if (payLines.ContainsKey(currentWin.line))
                {
                    bool boxIt = true;
                    int[,] stopYs = payLines[currentWin.line];
                    int numstops = stopYs.Length / 2;
                    for (int j = 0; j < numstops; ++j)
                    {
                        int reelnum = stopYs[j, 0];
                        int winposy = stopYs[j, 1];
                        SlotReel reel = slot.reels[reelnum];
                        GameObject symbol = getWinSymbol(reel, winposy);
                        if (symbol != null)
                        {
                            float halfSymbolWidth = reel.symbolWidth / 2f;

                            SlotSymbol slotSym = symbol.GetComponent<SlotSymbol>();
                            int symData = slotSym.symbolIndex;
                            int resData = slotSym.resolveIndex;
                            string symName = symData < symbolsArr.Length ? symbolsArr[symData] : "undefined";
                            bool isWildSymbol = wilds != null && (System.Array.IndexOf(wilds, symName) >= 0
                                || (paytable.symbolArray != null && System.Array.IndexOf(paytable.symbolArray, symData) >= 0));

                            if(j == 0)
                            {
                                //if first symbol, first point is to the left
                                Vector3 pos = symbol.transform.position;
                                winPos = new Vector3(pos.x - halfSymbolWidth - xSpreadout, pos.y, linePosZ);
                                pts.Add(winPos);
                            }
                            if (boxIt && ((symData == stopWithin || resData == stopWithin)
                                    || (isWildSymbol)))
                            {
                                Vector3 pos = symbol.transform.position;
                                winPos = new Vector3(pos.x, pos.y, linePosZ);
                                pts.Add(winPos);
                                drawPayLine(currentWin.line, pts);
                                pts.Clear();

                                pos = symbol.transform.position;
                                winPos = new Vector3(pos.x, pos.y, linePosZ);
                                pts.Add(winPos);

                                if (slot.isTumbleGame())
                                {
                                    poofers.Add(symbol);
                                }

                                if(OnSymbolPlayWinningAnim != null && symbol != reel.symbols[0])
                                {
                                    OnSymbolPlayWinningAnim("showAllWins_payline_left", symbol);
                                }
                            }
                            else
                            {
                                Vector3 pos = symbol.transform.position;
                                winPos = new Vector3(pos.x, pos.y, linePosZ);	//if we do this, but dont draw, we end up with not enough points to run Lines
                                pts.Add(winPos);
                                boxIt = false;
                            }

                            if(j == (numstops - 1))
                            {
                                //if last symbol we need last point to the right
                                Vector3 pos = symbol.transform.position;
                                winPos = new Vector3(pos.x + halfSymbolWidth + xSpreadout, pos.y, linePosZ);
                                pts.Add(winPos);
                                drawPayLine(currentWin.line, pts);
                                pts.Clear();
                            }
                        }
                    }
                }
                else
                {
                    Debug.Log("_SlotWins.showAllWins slot.state=" + slot.state + " payLines didnt contain key currentWin.line=" + currentWin.line);
                }
                // Counts as drawn even when the line name is missing from the table.
                ret = true;
            }
            else if (winningType == "ways_left")
            {
                for (int j = 0; j < currentWin.count; ++j)
                {
                    if (currentWin.coords == null)
                    {
                        Debug.Log("  SlotWins showWin Expected Coords, found null");
                        break;
                    }
                    int reelnum = currentWin.coords[j, 0];
                    int winposy = currentWin.coords[j, 1];
                    SlotReel reel = slot.reels[reelnum];
                    GameObject symbol = getWinSymbol(reel, winposy);
                    // A symbol shared by several ways wins gets only one box. The box starts
                    // transparent, and the playingall fade brings it up.
                    if (symbol && !hasWinBox(symbol))
                    {
                        GameObject winboxobj = drawWinBox(symbol, null);
                        if(winboxobj != null) 
                        {
                            SpriteRenderer sprrend = winboxobj.GetComponent<SpriteRenderer>();
                            if(sprrend != null)
                            {
                                Color col = sprrend.color;
                                col.a = 0f;
                                sprrend.color = col;
                            }
                        }
                    }

                    if(OnSymbolPlayWinningAnim != null && symbol != reel.symbols[0])
                    {
                        OnSymbolPlayWinningAnim("showAllWins_ways_left", symbol);
                    }
                }
                ret = true;
            }
            else if (winningType == "payline_scatter")
            {
                int numStops = currentWin.paytable.symbol;
                for (int r = 0; r < slot.numberOfReels; ++r)
                {
                    SlotReel reel = slot.reels[r];

                    for (int j = 0; j < slot.reelHeight; ++j)
                    {
                        GameObject symbol = getWinSymbol(reel, j);
                        
                        // Unlike showWin, only the symbol index is compared here, and symbols that
                        // are already boxed are skipped.
                        if(symbol != null
                                && symbol.GetComponent<SlotSymbol>().symbolIndex == numStops && !hasWinBox(symbol))
                        {
                            drawWinBox(symbol, null);
                            playWinningAnim(symbol, reel, j + 1);
                        }
                    }
                }
                ret = true;
            }
        }

        if(ret && OnShowSlotWin != null)
        {
            OnShowSlotWin("showAllWins");
        }

        return ret;
    }

	private bool hasWinBox(GameObject winSymbol)
	{
		// Detects an existing win box by looking for a child whose name contains winbox in any
		// letter case.
		bool ret = false;
		int numWinnings = winSymbol.transform.childCount;
		for(int i = 0; i < numWinnings; i++)
		{
			if(winSymbol.transform.GetChild(i).gameObject.name.ToLower().IndexOf("winbox") >= 0)
			{
				return true;
			}
		}
		return ret;
	} 

    protected IEnumerator startWinCelebration(List<SlotWinData> currentWins, long overridePaysCredits = 0L)
    {
        // Coroutine started from the bigwinprompt state. It chooses the credits to celebrate and
        // the highest paytable kind, then shows the mega, big or five-of-a-kind effect and waits
        // for its duration. If none applies, it returns the slot to playingwins itself.
        if (currentWins == null || currentWins.Count <= 0 || cycled)
        {
            yield return null;
        }

        long creds = 0;
        int kind = 0;
        // A positive override is used outright and leaves kind at 0, so only the received labels
        // can trigger an effect in that case. Tournament machines use lastPayout. Otherwise the
        // total is stake times credits times each win's mutation multiplier, or 1 when a win has
        // none.
        if (overridePaysCredits > 0L)
        {
            creds = overridePaysCredits;
        }
        else if (Singleton<ApplicationManager>.Instance.User.Tournament != null
                && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine(null))
        {
            creds = slot.lastPayout;
            for (int i = 0; i < currentWins.Count; i++)
            {
                if (currentWins[i].paytable.kind > kind)
                {
                    kind = currentWins[i].paytable.kind;
                }
            }
        }
        else
        {
            long stake = slot.lastWager / slot.basicInfo.bet;

            for (int i = 0; i < currentWins.Count; i++)
            {
                int multiplier = (currentWins[i].mutations != null ? currentWins[i].mutations.multiplier : 1);
                creds += stake * currentWins[i].credits * multiplier;
                if (currentWins[i].paytable.kind > kind)
                {
                    kind = currentWins[i].paytable.kind;
                }
            }
        }

        BaseGame baseGame = (BaseGame)slot;

        // Labels are checked in priority order: mega_win, then big_win, then five of a kind based
        // on the highest kind.
        if (baseGame.receivedLabels != null && Array.IndexOf(baseGame.receivedLabels, "mega_win") >= 0)    //mega win
        {
            Logger.Info("showing mega win with " + creds);
            float duration = Singleton<BigWinEffects>.Instance.ShowBigWin(creds, BigWinEffects.BIG_WIN_TYPE.MEGA_WIN, SlotState.playingwins);
            yield return new WaitForSeconds(duration);
        }
        else if (baseGame.receivedLabels != null && Array.IndexOf(baseGame.receivedLabels, "big_win") >= 0)    //big win
        {
            Logger.Info("showing big win with " + creds);
            float duration = Singleton<BigWinEffects>.Instance.ShowBigWin(creds, BigWinEffects.BIG_WIN_TYPE.BIG_WIN, SlotState.playingwins);
            yield return new WaitForSeconds(duration);
        }
        else if (kind >= 5)  //five of a kind
        {
            Logger.Info("showing 5ofakind with " + creds);
            float duration = Singleton<BigWinEffects>.Instance.ShowBigWin(creds, BigWinEffects.BIG_WIN_TYPE.FIVE_OF_A_KIND, SlotState.playingwins);
            yield return new WaitForSeconds(duration);
        }
        else
        {
            //not any of these wins
            Logger.Info("setting state back to playing wins");
            slot.setState(SlotState.playingwins);
        }

        yield return null;
    }

    //*****                     Particle System below                   *****
    public ParticleSystem particles;
    private ParticlesController particlesController;
    public bool useShowConfettiOnWins = false;

    void startParticleSystem(SlotWinData currentWin)
    {
        // Confetti density scales with the stake-scaled win: emission is win / 10000 clamped to
        // 100..10000, so a win of 5,000,000 gives 500 and a win of 200 gives 100. Nothing plays
        // when the option is off, the win is null, or a cycle has completed.
        if (currentWin == null)
        {
            return;
        }

        if (!useShowConfettiOnWins)
        {
            return;
        }

        long stake = slot.lastWager / slot.basicInfo.bet;
        long win = stake * currentWin.credits * slot.getTumblerGameMultiplier();

        if (particles != null && particlesController != null && !cycled)
        {
            float emission = Mathf.Clamp(win / 10000f, 100f, 10000f);

            particlesController.play(emission);
        }
    }

    void stopParticleSystem()
    {
        // Does nothing if either particle reference is missing.
        if (particles != null && particlesController != null)
        {
            particlesController.stop();
        }
    }
    //*****                     Particle System above                   *****

    void fadeWinBoxesAndWinLines(float alpha)
    {
        // Sets one alpha on every tracked win box and on every alpha key of each line's gradient.
        // The gradient's key arrays are copies, so a new Gradient is built from them and assigned
        // back.
        int numWinBoxes = winboxes.Count;
        for (int i = 0; i < numWinBoxes; i++)
        {
            SpriteRenderer spriteRenderer = winboxes[i].GetComponent<SpriteRenderer>();
            Color col = spriteRenderer.color;
            col.a = alpha;
            spriteRenderer.color = col;
        }
        int numLines = lineboxes.Count;
        for (int i = 0; i < numLines; i++)
        {
            LineRenderer lineRenderer = lineboxes[i].GetComponent<LineRenderer>();
            GradientAlphaKey[] alphaKeys = lineRenderer.colorGradient.alphaKeys;
            GradientColorKey[] colorKeys = lineRenderer.colorGradient.colorKeys;
            for (int a = 0; a < alphaKeys.Length; a++)
            {
                alphaKeys[a].alpha = alpha;
            }

            Gradient gradient = new Gradient();
            gradient.SetKeys(colorKeys, alphaKeys);
            lineRenderer.colorGradient = gradient;
        }
    }

    /// <summary>
    /// Number of distinct vertical offsets used before lines start overlapping again.
    /// </summary>
    public int maxWinLinesPerWin = 15;

    Color getColorFromLineName(string lineName)
    {
        // Parses the line name after its first four characters as an index into the game's
        // PaylineColorTable, so a name ending in 7 uses colour index 7. A missing table or an
        // out-of-range index logs and falls back to white.
        Color ret = Color.white;
        int lineNumber = int.Parse(lineName.Substring(4));
        BaseGame baseGame = (BaseGame)this.slot;
        if (baseGame != null)
        {
            GameObject paylineColorsObj = baseGame.payLineColors;
            if (paylineColorsObj != null)
            {
                PaylineColorTable paylineColorTable = paylineColorsObj.GetComponent<PaylineColorTable>();
                if (paylineColorTable != null)
                {
                    Color[] paylineColors = paylineColorTable.paylineColors;
                    if (paylineColors != null && paylineColors.Length > lineNumber)
                    {
                        ret = paylineColors[lineNumber];
                    }
                    else
                    {
                        Debug.Log("_SlotWins.getColorFromLineName paylineColors was null or too small! lineNumber=" + lineNumber);
                    }
                }
                else
                {
                    Debug.Log("_SlotWins.getColorFromLineName paylineColorTable was null! lineNumber=" + lineNumber);
                }
            }
            else
            {
                Debug.Log("_SlotWins.getColorFromLineName gameobject payLineColors was null! lineNumber=" + lineNumber);
            }
        }
        else
        {
            Debug.Log("_SlotWins.getColorFromLineName basegame was null! lineNumber=" + lineNumber);
        }
        return ret;
    }

    /// <summary>
    /// Offset assigned to each line name in the current set of wins, so a line drawn in pieces or
    /// redrawn on each pass stays in one place.
    /// </summary>
    Dictionary<string, float> lineOffsetYs = new Dictionary<string, float>();
    int lineInstance = 0;
    private void resetLineOffsetYs()
    {
        lineOffsetYs.Clear();
        lineInstance = 0;
    }

    private float getNextLineOffsetYFromLineInstance(float lineWidth)
    {
        // Spreads lines alternately below and above centre. With integer division and line width
        // w, instance 0 gives 0, 1 gives -w, 2 gives +w, 3 gives -2w and 4 gives +2w.
        float ret = 0f;
        if (lineInstance == 0)
        {
            ret = 0f;
        }
        else if ((lineInstance & 1) != 0) //odd instance
        {
            ret = ((-lineInstance - 1) / 2) * lineWidth;
        }
        else
        {
            ret = (lineInstance) / 2 * lineWidth;
        }
        return ret;
    }

    private GameObject drawWinBox(GameObject winSymbol, string lineName = null)
    {
        // Takes a box from the slot's pool. If the pool returns null, nothing is tracked and null
        // is returned.
        GameObject winbox = slot.getWinboxFromPool();
        if ( winbox == null )
            return null;

        // Parenting the box to the symbol makes it move with the symbol and lets hasWinBox find
        // it.
        winbox.transform.parent = winSymbol.transform;
        Vector3 pos = winSymbol.transform.position;
        winbox.transform.position = pos;
        if (lineName != null)
        {
            Color col = getColorFromLineName(lineName);
            winbox.GetComponent<SpriteRenderer>().color = col;
        }
        winboxes.Add(winbox);

        return winbox;
    }

    private void drawPayLine(string lineName, List<Vector3> pts)
    {
        // Draws one polyline for a payline: shifts it by the line's cached offset, removes pairs
        // that are too short, cuts it around existing win boxes, then instantiates a coloured
        // LineRenderer under this component.
        float heightOffset = 0f; //get offset so the same lines are drawn next to each other instead of on top of each other
        if (lineOffsetYs.ContainsKey(lineName))
        {
            heightOffset = lineOffsetYs[lineName];
        }
        else
        {
            // A new line name takes the next offset, based on the prefab's start width (0.15 if
            // there is none) times this object's vertical scale. lineInstance wraps at
            // maxWinLinesPerWin.
            float lineWidth = (winLinePrefab && winLinePrefab.GetComponent<LineRenderer>() ?
                    winLinePrefab.GetComponent<LineRenderer>().startWidth : 0.15f);
            heightOffset = getNextLineOffsetYFromLineInstance(lineWidth * this.transform.localScale.y);

            lineOffsetYs[lineName] = heightOffset;

            lineInstance = (lineInstance + 1) % maxWinLinesPerWin;
        }

        //adjust points for whichever line we are drawing to make it more clear
        for (int i = 0; i < pts.Count; ++i)
        {
            Vector3 pnt = pts[i];
            pnt.y += heightOffset;
            pts[i] = pnt;
        }
        
        // Clipping runs after the offset so the box tests use the shifted points. It uses whatever
        // boxes winboxes holds at this moment.
        clipLinesTooShort(pts);
        clipLinesAroundWinBoxes(pts);

        //draw payline
        GameObject lineDraw = Instantiate(winLinePrefab
                , base.transform) as GameObject;
        CommonExtensions.CommonExtensions.ReapplyShaders(lineDraw);


        lineDraw.transform.parent = this.transform;
        lineDraw.name = lineName;
        lineboxes.Add(lineDraw);
        LineRenderer lineRenderer = lineDraw.GetComponent<LineRenderer>();
        // Lines are drawn at sorting order 15, numerically above the orders 0 and 1 used for
        // symbols.
        lineRenderer.sortingOrder = 15;
        Color lineColor = getColorFromLineName(lineName);
        lineRenderer.startColor = lineColor;
        lineRenderer.endColor = lineColor;
        lineRenderer.positionCount = pts.Count;
        for (int i = 0; i < pts.Count; ++i)
        {
            lineRenderer.SetPosition(i, pts[i]);
        }
        lineRenderer.widthMultiplier = lineRenderer.widthMultiplier * slot.transform.localScale.y
                    //matches the size of the slotwin to the slot,
                    //since the slotWins is a child of slot
                    ;
        lineRenderer.enabled = true;
    }

    //removes a pair of points on the end of the segment if theyre too close together
    void clipLinesTooShort(List<Vector3> pts, float tooShortDist = 0.1f)
    {
        // Walks the pairs from the end in steps of two and drops any pair closer than
        // tooShortDist. With three points it only tests points 1 and 2, since the next index would
        // be -1.
        if (pts.Count < 2) { return; }
        for (int i = pts.Count - 2; i >= 0; i -= 2)
        {
            if (Vector3.Distance(pts[i], pts[i + 1]) < tooShortDist)
            {
                pts.RemoveRange(i, 2);
            }
        }
    }

    void clipLinesAroundWinBoxes(List<Vector3> pts)
    {
        // Treats the points as segments 0-1, 2-3 and so on, and trims each against every win box,
        // using half the owning reel's symbol size as the box half-extent. A box whose parent has
        // no SlotSymbol keeps the size from the previous box, or 1.28 for the first.
        int numPts = pts.Count;
        if (numPts < 2) { return; }
        int numWinBoxes = winboxes.Count;
        if (numWinBoxes <= 0) { return; }
        float boxWidth = 1.28f;
        float boxHeight = 1.28f;

        Vector3 clip0 = new Vector3();
        Vector3 clip1 = new Vector3();
        Rect box = new Rect();
        for (int i = 0; i < numPts; i += 2)
        {
            // Inserting points grows the list, so the bound is checked against the current count.
            if (i > (pts.Count - 2)) { return; }
            Vector3 pt0 = pts[i];
            Vector3 pt1 = pts[i + 1];
            for (int j = 0; j < numWinBoxes; j++)
            {
                GameObject winbox = winboxes[j];
                GameObject parentsym = winbox.transform.parent.gameObject;
                if (parentsym != null && parentsym.GetComponent<SlotSymbol>() != null)
                {
                    int reelIndex = Mathf.Clamp(parentsym.GetComponent<SlotSymbol>().reelIndex, 0, slot.numberOfReels - 1);
                    SlotReel reel = slot.reels[reelIndex];
                    boxWidth = reel.symbolWidth / 2f;
                    boxHeight = reel.symbolHeight / 2f;
                }

                box.xMin = winbox.transform.position.x - boxWidth;
                box.xMax = winbox.transform.position.x + boxWidth;
                box.yMin = winbox.transform.position.y - boxHeight;
                box.yMax = winbox.transform.position.y + boxHeight;


                int result = LiangBarsky(box, pt0, pt1, out clip0, out clip1);

                // A segment passing through a box becomes two: the first part ends at the entry
                // point, and a new pair running from the exit point to the old end is inserted.
                if (result == 3) //both ends of line intersect box
                {
                    pts[i + 1] = clip0;
                    pts.Insert(i + 2, clip1);
                    pts.Insert(i + 3, pt1);
                }
                else if (result == 4)    //only last end point (pt1) of line intersects box
                {
                    // The segment ends inside the box, so its end moves back to the entry point.
                    // pt1 is updated so later boxes test the shortened segment.
                    pts[i + 1] = pt1 = clip0;
                }
                else if (result == 5)
                {
                    // The segment starts inside the box, so its start moves forward to the exit
                    // point.
                    pts[i] = pt0 = clip1;
                }
                else //without a result 3, 4, or 5
                {
                    //do nothing line didnt hit box at all
                }
            }
        }
    }

    //------------------------------------
    //	Liang-Barsky line clipping
    //--------------------------------------
    //this method below returns a value between 0 and 5:
    ///    0 = no part of the line should be drawn
    ///    1 = line lies outside the box
    ///    2 = line doesn't intersect the box
    ///    3 = both ends of line intersect box
    ///    4 = only last end point (x1,x2) of line intersects box
    ///    5 = only first end point (x0,x0) of line intersects box
    int LiangBarsky(Rect box, Vector3 pt0, Vector3 pt1, out Vector3 clip0, out Vector3 clip1)
    {
        // Parametric clipping: u0 and u1 bound the part of pt0→pt1 inside the box, starting at 0
        // and 1. For a box with x and y in [-1,1] and the segment (-3,0)→(3,0), u0 becomes 1/3 and
        // u1 becomes 2/3, so clip0 is (-1,0), clip1 is (1,0), and the result is 3. Both ends
        // inside leaves u0 at 0 and u1 at 1 and returns 0. Only x and y are clipped; z keeps the
        // input values.
        const int no = 0;
        const int outside = 1;
        const int missed = 2;
        const int both = 3;
        const int oze = 4;
        const int zoe = 5;

        float xmin = box.xMin;
        float xmax = box.xMax;
        float ymin = box.yMin;
        float ymax = box.yMax;

        float x0 = pt0.x;
        float y0 = pt0.y;
        float x1 = pt1.x;
        float y1 = pt1.y;

        clip0 = pt0;
        clip1 = pt1;

        float p, q, r;
        float u0 = 0f;
        float u1 = 1f;
        float dx = x1 - x0, dy = y1 - y0;

        for (int side = 0; side < 4; side++)
        {//test for 4 edges, clipping if necessary:
            switch (side)
            { //test left, right, top, bottom sides, respectively
                case 0: p = -dx; q = -(xmin - x0); break;
                case 1: p = dx; q = (xmax - x0); break;
                case 2: p = -dy; q = -(ymin - y0); break;
                case 3: p = dy; q = (ymax - y0); break;
                default: p = -dx; q = -(xmin - x0); break;
            }

            // A segment parallel to an edge and outside it cannot meet the box.
            if (p == 0 && q < 0) { return no; }  //don't draw line at all if parallel to bounding box
            if (p < 0)
            {  //potentially entering
                r = q / p;
                if (r > u1) { return outside; }   //don't draw line at all, we're on the outside
                else if (r > u0) { u0 = r; }  //entering
            }
            else if (p > 0)
            {  //potentially leaving
                r = q / p;
                if (r < u0) { return missed; }   //don't draw line at all, don't intersect with box
                else if (r < u1) { u1 = r; }  //leaving
            }
        } //end of side 'for'

        clip0.x = x0 + u0 * dx;   //first end point (x0,y0) is torn from line
        clip0.y = y0 + u0 * dy;

        clip1.x = x0 + u1 * dx;   //second end point (x0,y0) is torn from line
        clip1.y = y0 + u1 * dy;

        // u0 above 0 means pt0 lies outside the box, and u1 below 1 means pt1 lies outside; the
        // result names which ends were cut.
        if (u0 > 0 && u1 < 1)
        {
            return both;
        }
        if (u0 > 0)
        {
            return oze;
        }
        if (u1 < 1)
        {
            return zoe;
        }

        return no;   //to be consistent about which end is which
    }

    /// <summary>
    /// Frames left before win playback resumes after a pick'em popup. It only counts down once
    /// isPopupPickemClosed is set.
    /// </summary>
    private int waitingForPickem;
    private bool isPopupPickemClosed;

    private void popupPickem(SlotWinData lastWin)
    {
        // Turns autospin off, announces the feature, and lays out the pick'em dialog with string
        // parameters built from the win's pick'em data for the known feature names. Each known
        // feature then arms the 30-frame resume countdown; an unknown name only logs and does not
        // arm it.
        slot.autoSpin = false;

        if (OnPickemGameStarted != null)
        {
            OnPickemGameStarted(lastWin.paytable.feature_name);
        }

        if (lastWin.paytable.feature_name == "pick_multiplier")
        {
            BaseGame state = (BaseGame) this.slot;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["main1"] = Localization.GetLocString(Localization.STRINGS.PICK_A_BONUS);
            PickemGame.LayoutPickemGame(state, parameters);

            waitingForPickem = 30;
            isPopupPickemClosed = false;
        }
        else if (lastWin.paytable.feature_name == "pick_game")
        {
            BaseGame state = (BaseGame)this.slot;
            Dictionary<string, string> pickemDlgParms = new Dictionary<string, string>();
            pickemDlgParms["main1"] = "";
            // pick_game passes the prize count as numPrizes and each prize's credits as prize0,
            // prize1 and so on.
            int len = lastWin.pickemWinData.outcome.prizes.Count;
            pickemDlgParms["numPrizes"] = len.ToString();
            for (int i = 0; i < len; ++i)
            {
                pickemDlgParms["prize" + i] = lastWin.pickemWinData.outcome.prizes[i].credits.ToString();
            }

            PickemGame.LayoutPickemGame(state, pickemDlgParms);

            waitingForPickem = 30;
            isPopupPickemClosed = false;
        }
        else if (lastWin.paytable.feature_name == "pick_bonus_game")
        {
            BaseGame state = (BaseGame)this.slot;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["main1"] = "";
            parameters["prize_name"] = (lastWin.pickemWinData.outcome.prizes != null && lastWin.pickemWinData.outcome.prizes.Count > 0
                    ? lastWin.pickemWinData.outcome.prizes[0].name : "");
            parameters["reveal_name"] = (lastWin.pickemWinData.outcome.reveals != null && lastWin.pickemWinData.outcome.reveals.Count > 0
                    ? lastWin.pickemWinData.outcome.reveals[0].name : "");
            // For a nested pick game, the inner outcome's picks and paytable prizes are added with
            // their counts. outro_amt is always the outer outcome's credits.
            if (parameters["prize_name"] == "pickgame")
            {
                int picklen = lastWin.pickemWinData.outcome.outcome.picks.Count;
                for (int i = 0; i < picklen; ++i)
                {
                    parameters["pick" + i] = lastWin.pickemWinData.outcome.outcome.picks[i].credits.ToString();
                }
                parameters["numPickBonusGameOutcomePicks"] = picklen.ToString();

                int prizelen = lastWin.pickemWinData.outcome.outcome.paytable.prizes.Count;
                for (int i = 0; i < prizelen; ++i)
                {
                    parameters["prize" + i] = lastWin.pickemWinData.outcome.outcome.paytable.prizes[i].credits.ToString();
                }
                parameters["numPickBonusGameOutcomePaytablePrizes"] = prizelen.ToString();
            }
            parameters["outro_amt"] = lastWin.pickemWinData.outcome.credits.ToString();
            PickemGame.LayoutPickemGame(state, parameters);

            waitingForPickem = 30;
            isPopupPickemClosed = false;
        }
        else if (lastWin.paytable.feature_name == "wild_mapping")
        {
            BaseGame state = (BaseGame)this.slot;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["main1"] = "";
            parameters["prize_name"] = (lastWin.pickemWinData.outcome.prizes != null && lastWin.pickemWinData.outcome.prizes.Count > 0
                    ? lastWin.pickemWinData.outcome.prizes[0].name : "");
            parameters["reveal_name"] = (lastWin.pickemWinData.outcome.reveals != null && lastWin.pickemWinData.outcome.reveals.Count > 0
                    ? lastWin.pickemWinData.outcome.reveals[0].name : "");
            if (parameters["prize_name"] == "pick_game")
            {
                int picklen = lastWin.pickemWinData.outcome.outcome.picks.Count;
                for (int i = 0; i < picklen; ++i)
                {
                    parameters["pick" + i] = lastWin.pickemWinData.outcome.outcome.picks[i].credits.ToString();
                }
                parameters["numPickBonusGameOutcomePicks"] = picklen.ToString();

                int prizelen = lastWin.pickemWinData.outcome.outcome.paytable.prizes.Count;
                for (int i = 0; i < prizelen; ++i)
                {
                    parameters["prize" + i] = lastWin.pickemWinData.outcome.outcome.paytable.prizes[i].credits.ToString();
                }
                parameters["numPickBonusGameOutcomePaytablePrizes"] = prizelen.ToString();
            }
            parameters["outro_amt"] = lastWin.pickemWinData.outcome.credits.ToString();

            PickemGame.LayoutPickemGame(state, parameters);
            waitingForPickem = 30;
            isPopupPickemClosed = false;
        }
        else if (lastWin.paytable.feature_name == "outlaw_game_round1")
        {
	        BaseGame state = (BaseGame)this.slot;
	        Dictionary<string, string> parameters = new Dictionary<string, string>();
	        parameters["main1"] = "";
	        int round = 0;

			// Each nested outcome is one round, numbered from 1, with keys prefixed round1.,
			// round2. and so on.
			for(PickemOutcome po = lastWin.pickemWinData.outcome; po != null; po = po.outcome)
	        {
		        ++round;
		        parameters["round" + round + ".outcome.credits"] = po.credits.ToString();
		        int numPrizes = po.prizes.Count;
		        parameters["round" + round + ".numPrizes"] = numPrizes.ToString();
				long maxPrize = 0;
		        for(int i = 0; i < numPrizes; ++i)
		        {
			        PickemPrize prize = po.prizes[i];
			        // A group prize among the prizes marks the round won; its nonzero credits set
			        // the reward and prize i.
			        if(prize is PickemGroupPrize)
			        {
				        parameters["round" + round + ".winner"] = "true";
				        PickemGroupPrize pgp = prize as PickemGroupPrize;
				        int groupNumPrizes = pgp.prizes.Count;
				        for(int j = 0; j < groupNumPrizes; ++j)
				        {
					        PickemPrize gprize = pgp.prizes[j];
					        if (gprize.credits > 0) { //only overwrite with nonzero credits
						        parameters["round" + round + ".reward"] = gprize.credits.ToString();
						        parameters["round" + round + ".prize" + i] = gprize.credits.ToString();
					        }
							if(gprize.credits > maxPrize)
							{
								maxPrize = gprize.credits;
							}
				        }
			        }
			        else
			        {
				        parameters["round" + round + ".prize" + i] = prize.credits.ToString();
							if(prize.credits > maxPrize)
							{
								maxPrize = prize.credits;
							}
			        }
		        }
		        int numReveals = po.reveals.Count;
		        parameters["round" + round + ".numReveals"] = numReveals.ToString();
		        long maxReveal = 0;
				int maxRevealIndex = 0;
		        for(int i = 0; i < numReveals; ++i)
		        {
			        // Reveal keys are numbered after the prizes: with 3 prizes, the first reveal
			        // is reveal3.
			        int revealIndex = numPrizes + i;
			        PickemPrize reveal = po.reveals[i];
			        // A group among the reveals marks the round lost and flags the matching reveal
			        // as the outlaw.
			        if(reveal is PickemGroupPrize)
			        {
				        parameters["round" + round + ".winner"] = "false";
				        PickemGroupPrize pgp = reveal as PickemGroupPrize;
				        int groupNumPrizes = pgp.prizes.Count;
				        for(int j = 0; j < groupNumPrizes; ++j)
				        {
					        PickemPrize gprize = pgp.prizes[j];
					        if (gprize.credits > 0) {
						        parameters["round" + round + ".reward"] = gprize.credits.ToString();
						        parameters["round" + round + ".reveal" + revealIndex] = gprize.credits.ToString();
								parameters["round" + round + ".reveal" + revealIndex + ".outlaw"] = "true";
								if(gprize.credits > maxReveal)
								{
									maxReveal = gprize.credits;
									maxRevealIndex = i;
								}
							}
				        }
			        }
			        else
			        {
				        parameters["round" + round + ".reveal" + revealIndex] = reveal.credits.ToString();
						if(reveal.credits > maxReveal)
						{
							maxReveal = reveal.credits;
							maxRevealIndex = i;
						}
			        }
		        }

				// With no group prize found, the larger of the best prize and the best reveal
				// decides, and ties go to the reveal side. For a best prize of 100 and a best
				// reveal of 250 at reveal position 1, the round is lost with reward 250, and the
				// flag key uses the position plus one: reveal2.
				if(!parameters.ContainsKey("round" + round + ".reward"))
				{
					if(maxPrize > maxReveal)
					{
						parameters["round" + round + ".winner"] = "true";
						parameters["round" + round + ".reward"] = maxPrize.ToString();
					}
					else
					{
						parameters["round" + round + ".winner"] = "false";
						parameters["round" + round + ".reward"] = maxReveal.ToString();
						parameters["round" + round + ".reveal" + (maxRevealIndex+1) + ".outlaw"] = "true";
					}
				}
	        }

	        PickemGame.LayoutPickemGame(state, parameters);

	        waitingForPickem = 30;
	        isPopupPickemClosed = false;
		}
        else
        {
            Debug.Log("_SlotWins.popupPickem unknown feature_name! lastWin.paytable.feature_name = " + lastWin.paytable.feature_name);
        }
    }

    public void OnPickemGameClosed() {
        // Close callback that starts the resume countdown without changing the payline text.
        isPopupPickemClosed = true;
    }

    void popupPickemPicked1()
    {
        // Forwards the fixed choice 1 to popupPickemClosed; the two methods below do the same with
        // 2 and 3.
        popupPickemClosed(1);
    }

    void popupPickemPicked2()
    {
        popupPickemClosed(2);
    }

    void popupPickemPicked3()
    {
        popupPickemClosed(3);
    }

    public void popupPickemClosed(int choice)
    {
        // Shows the chosen free-spin multiple and lets Update's countdown run.
        payLineText.text = "BONUS GAME " + choice + "X FREESPINS!";

        isPopupPickemClosed = true;
    }

    void addDisappear(GameObject winSymbol)
    {
        // Needs a TumblerGame on this GameObject with a disappearPrefab. It spawns a copy of the
        // prefab as a child of the symbol, names it after the symbol, and tracks it so
        // releaseDisappears destroys it.
        TumblerGame tg = CommonExtensions.CommonExtensions.SafeComponent(this.gameObject, typeof(TumblerGame)) as TumblerGame;
        if (tg != null)
        {
            GameObject dp = (GameObject) tg.disappearPrefab;
            if (dp != null)
            {
                //add a disappearing copy of this symbol to disappears and over the winSymbol
                GameObject disappearObj = Instantiate(dp, winSymbol.transform) as GameObject;
                CommonExtensions.CommonExtensions.ReapplyShaders(disappearObj);
                disappearObj.name = disappearObj.name + "_" + winSymbol.name;
                disappears.Add(disappearObj);

                if(OnSymbolPlayDisappearAnim != null)
                {
                    OnSymbolPlayDisappearAnim(((BaseGame)slot).machineName + "_" + winSymbol.name, winSymbol);
                }
            }
            else
            {
                Debug.Log("_SlotWins.addDisappear TumblerGame disappearPrefab is null!");
            }
        }
        else
        {
            Debug.Log("_SlotWins.addDisappear no TumblerGame component!");
        }
    }

    protected void DoOnShowSlotWin(SlotWinData currentWin)
    {
        // Lets derived classes raise OnShowSlotWin, since C# only allows an event to be invoked
        // from its declaring class.
        if (OnShowSlotWin != null && currentWin != null)
        {
            OnShowSlotWin(currentWin.type);
        }
    }

    /// <summary>
    /// Wins whose value has already been added to slot.lastPayout in this spin; reset clears the
    /// list.
    /// </summary>
    List<SlotWinData> rolledUpTumblerWins = new List<SlotWinData>();
}
