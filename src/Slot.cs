using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// The slot machine: holds the reels (SlotReel objects under this one, keyed 0..numberOfReels-1),
/// spins them and stops each on the server's stop, keeps the machine state, hands the spin's wins
/// to SlotWins, and plays the features that come with a spin (tumbles, free spins).
///
/// A spin: BaseGame.onSpinButton sets spinning and calls spinReels; the server's outcome comes to
/// spinToStops and addSlotWin; each reel reports reelLanded; once every reel has stopped the spin
/// is ended (SPIN_ENDED) and the state goes to bigwinprompt, from where SlotWins celebrates and
/// plays the wins. When SlotWins has shown every win once it calls completedWinDisplayCycle, and
/// the next tumble, the free spins, or the next auto spin starts from there; with nothing to
/// follow, the slot is ready again, as after a bonus game (BaseGame.SetPlayingWinsState). A spin
/// without wins goes on the same way after a short pause.
/// </summary>
public class Slot : MonoBehaviour
{
    public static event Action<int> OnReelLand;
    public static event Action<int> OnFreespinGameStarted;
    public static event Action<int> OnFreespinGameEnded;
    public static event Action<SlotState, bool> OnSlotStateChangeTo;
    public static event Action<int> OnExpandingReelsUnlockRows;
    public static event Action<string> OnShowBonusGameIntro;
    public static event Action<long> OnShowBonusGameSummary;

    [HideInInspector]
    public SlotState state = SlotState.ready;
    [HideInInspector]
    public bool autoSpin = false;
    [HideInInspector]
    public bool freeSpinning = false;
    [HideInInspector]
    public bool freespinPending = false;
    [HideInInspector]
    public bool canSnap = false;
    [HideInInspector]
    public bool isTumbling = false;
    public bool usePool = true;

    [HideInInspector]
    public long lastWager;
    [HideInInspector]
    public long lastPayout;
    [HideInInspector]
    public long origLastPayout;

    // Grid
    public int numberOfReels = 5;
    public int reelHeight = 3;
    public int numEdgeSymbols = 1;
    public Dictionary<int, SlotReel> reels = new Dictionary<int, SlotReel>();

    // Game data
    public string machineName;
    public string[] symbols;
    public List<GameObject> symbolPrefabs = new List<GameObject>();
    public int[][] reelStrips;
    public Dictionary<string, int[,]> payLines;
    public GameDataBasicInfo basicInfo;
    public GameDataPaytable[] paytables;
    public GameDataMutations mutations;

    // Spin
    public int[] spinDataStops = new int[8];
    public int[] anticipations0;
    public float spinTime = 1f;
    public float extraSpinTimePerReel = 0.3f;
    public float spinSpeed = 0.05f;
    public float easeOutTime = 0.3f;
    public Ease reelEase = Ease.OutBack;
    public Ease tumblerReelEase = Ease.OutBounce;

    // Layout
    public float horizontalReelPaddingPercent;
    public float verticalSymbolPaddingPercent;
    public float bottomFrameSpacing;
    public Rect clipRect;
    // Overrides where the symbols are centred; null centres them on the reels.
    public Transform reelCenter { get; set; }

    // Wins and features
    public SlotWins slotWins;
    public FreespinGame freespinGame;
    [HideInInspector]
    public SlotWinData wonFreespinSlotWinData;
    [HideInInspector]
    public int freespinCurOutcomeIndex = -1;

    // How long a spin waits for the server's outcome.
    private float spinTimeoutSeconds = 30f;
    // Extra spin time for each reel that the server marked for anticipation.
    private float anticipationSpinTime = 1.5f;
    // Pause after a result without wins before the next free or auto spin.
    private float noWinContinueDelay = 1f;

    // The wins of the result on the reels, as handed to SlotWins.
    private List<SlotWinData> currentWins = new List<SlotWinData>();
    private int[] currentStops;
    private List<int> landedReels = new List<int>();
    private bool waitingForReels = false;
    private bool spinEndSent = false;
    private bool displayCycleHandled = false;
    private bool spinOver = false;
    private int tumbleMultiplier = 1;
    private SlotWinData playedBonusWin;
    private List<SpinOutcome> freespinOutcomes;
    private Vector2 baseGrid;
    private bool anticipationsShown = false;
    private List<int> anticipationsToShow = new List<int>();
    private Coroutine spinTimeoutCoroutine;
    private Coroutine continueCoroutine;

    // Pools
    private Transform poolRoot;
    private Dictionary<int, Stack<GameObject>> symbolPool = new Dictionary<int, Stack<GameObject>>();
    private Stack<GameObject> winboxPool = new Stack<GameObject>();
    private GameObject winboxPrefab;
    private Sprite blankSprite;

    protected virtual void Awake()
    {
        slotWins = GetComponent<SlotWins>();
        freespinGame = GetComponent<FreespinGame>();

        // Reels already placed under the machine are taken by their index.
        foreach (Component component in GetComponentsInChildren(typeof(SlotReel), true))
        {
            SlotReel reel = (SlotReel)component;
            if (reel.reelIndex > 0 && !reels.ContainsKey(reel.reelIndex - 1))
            {
                reels[reel.reelIndex - 1] = reel;
            }
        }
    }

    protected virtual void Start()
    {
        getSlotWins();

        // SlotReel reads the machine name from here to key its tease sounds.
        BaseGame baseGame = this as BaseGame;
        if (baseGame != null)
        {
            machineName = baseGame.machineName;
        }
    }

    protected virtual void OnDisable()
    {
        ResetSpinTimeoutTimer();
    }

    protected virtual void OnDestroy()
    {
        ResetSpinTimeoutTimer();
        foreach (KeyValuePair<int, SlotReel> entry in reels)
        {
            if (entry.Value != null)
            {
                entry.Value.transform.DOKill();
            }
        }
    }

    void Update()
    {
        while (anticipationsToShow.Count > 0)
        {
            int reel0 = anticipationsToShow[0];
            anticipationsToShow.RemoveAt(0);
            anticipationsShown = true;
            Singleton<ReelAnticipationManager>.Instance.createAndPositionReelAnticipation(reel0);
        }

        // The reels report stopped once their last symbol is in place.
        if (waitingForReels && allReelsStopped())
        {
            waitingForReels = false;
            onReelsStopped();
        }

        // The free spin intro has been closed (or there was none to show).
        if (freespinPending && !freeSpinning && state == SlotState.playingwins)
        {
            startFreespins();
        }

        // The spin is over and its wins have been shown: the machine is ready for the next spin. A popup that held the
        // machine (the level-up display) hands it back in playingwins, so this is checked every frame until the next spin.
        if (spinOver && state == SlotState.playingwins)
        {
            setState(SlotState.ready);
        }
    }

    #region State

    public void setState(SlotState newState)
    {
        Logger.Info("Slot state " + state + " -> " + newState);
        state = newState;
        if (OnSlotStateChangeTo != null)
        {
            OnSlotStateChangeTo(state, freeSpinning);
        }
    }

    /// <summary>
    /// The bonus game won by the spin on the reels (free spins or a pick game), or null.
    /// </summary>
    public SlotWinData hasBonusGame()
    {
        for (int i = 0; i < currentWins.Count; i++)
        {
            if (currentWins[i] != null && currentWins[i].isBonusGame)
            {
                return currentWins[i];
            }
        }
        return null;
    }

    #endregion

    #region Spinning

    /// <summary>
    /// Starts every reel spinning; each keeps spinning for spinTime seconds (plus its stagger)
    /// unless spinToStops gives it a stop first. A tumble game's reels do not spin: the result
    /// drops in when it comes.
    /// </summary>
    public void spinReels(float spinTime)
    {
        beginSpin();
        if (isTumbleGame())
        {
            return;
        }

        for (int i = 0; i < numberOfReels; i++)
        {
            if (reels.ContainsKey(i))
            {
                reels[i].spinReel(spinTime + extraSpinTimePerReel * i);
            }
        }
    }

    /// <summary>
    /// Stops each reel on the given stop, reels further right later. freeSpin marks a free spin's
    /// stops, which have no anticipation.
    /// </summary>
    public void spinToStops(int[] stops, bool freeSpin = false)
    {
        currentStops = stops;
        landedReels.Clear();
        if (!freeSpin)
        {
            spinEndSent = false;
        }

        // Reels from the first anticipated one on spin longer, one anticipation time more each.
        int firstAnticipation = -1;
        if (!freeSpin && anticipations0 != null && anticipations0.Length > 0)
        {
            firstAnticipation = anticipations0[0];
            for (int i = 1; i < anticipations0.Length; i++)
            {
                firstAnticipation = Math.Min(firstAnticipation, anticipations0[i]);
            }
        }

        for (int i = 0; i < numberOfReels && i < stops.Length; i++)
        {
            if (reels.ContainsKey(i))
            {
                float time = spinTime + extraSpinTimePerReel * i;
                if (firstAnticipation >= 0 && i >= firstAnticipation)
                {
                    time += anticipationSpinTime * (i - firstAnticipation + 1);
                }
                if (isTumbleGame())
                {
                    reels[i].tumbleToStop(stops[i], time, spinSpeed);
                }
                else
                {
                    reels[i].spinToStop(stops[i], time, spinSpeed);
                }
            }
        }

        waitingForReels = true;
    }

    /// <summary>
    /// Player's stop: every reel still spinning stops on its stop as soon as it can. Dropping
    /// (tumbling) symbols are not stopped.
    /// </summary>
    public void snap()
    {
        if (!canSnap || isTumbleGame())
        {
            return;
        }

        setState(SlotState.snapping);
        for (int i = 0; i < numberOfReels && i < currentStops.Length; i++)
        {
            if (reels.ContainsKey(i) && !reels[i].stopped && !landedReels.Contains(reels[i].reelIndex))
            {
                reels[i].snapReel(currentStops[i]);
            }
        }
    }

    /// <summary>
    /// Called by a reel when its last symbol comes in (reel is the 1-based reelIndex). A reel may
    /// report twice; listeners hear each reel once per spin.
    /// </summary>
    public void reelLanded(int reel)
    {
        if (landedReels.Contains(reel))
        {
            return;
        }
        landedReels.Add(reel);

        // The next reel (0-based index reel) starts its anticipation as this one lands.
        if (anticipations0 != null && Array.IndexOf(anticipations0, reel) >= 0 && reels.ContainsKey(reel) && !freeSpinning)
        {
            anticipationsToShow.Add(reel);
        }

        if (OnReelLand != null)
        {
            OnReelLand(reel);
        }
    }

    private void beginSpin()
    {
        landedReels.Clear();
        anticipationsToShow.Clear();
        currentStops = null;
        waitingForReels = false;
        spinEndSent = false;
        displayCycleHandled = false;
        spinOver = false;
        if (continueCoroutine != null)
        {
            StopCoroutine(continueCoroutine);
            continueCoroutine = null;
        }

        if (!freeSpinning)
        {
            isTumbling = false;
            playedBonusWin = null;
            if (isTumbleGame() && tumbleMultiplier != 1)
            {
                setTumbleMultiplier(1);
            }
        }
    }

    private bool allReelsStopped()
    {
        for (int i = 0; i < numberOfReels; i++)
        {
            if (reels.ContainsKey(i) && reels[i].isActiveAndEnabled && !reels[i].stopped)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every reel has stopped on the result: the spin ends (unless a feature follows) and the wins
    /// are handed to SlotWins through the bigwinprompt state.
    /// </summary>
    private void onReelsStopped()
    {
        anticipationsToShow.Clear();
        if (isLastTumble())
        {
            isTumbling = false;
        }

        if (!freeSpinning && !spinEndSent && !hasPendingFeature())
        {
            SendSpinEndEvent(lastWager, lastPayout);
        }

        // The spin's payout counts up in the payout text once the reels show the result (a bonus
        // game shows its own total).
        BaseGame baseGame = this as BaseGame;
        if (baseGame != null && !freeSpinning && hasBonusGame() == null)
        {
            baseGame.SetUIWagerPayout(false);
        }

        // A free spin without wins has nothing to show: the next one follows.
        if (freeSpinning && currentWins.Count == 0)
        {
            continueAfter(noWinContinueDelay);
        }
        else
        {
            setState(SlotState.bigwinprompt);

            // Without wins SlotWins never finishes a display cycle, so the spin goes on from here.
            if (currentWins.Count == 0)
            {
                continueAfter(noWinContinueDelay);
            }
        }

        if (anticipationsShown)
        {
            anticipationsShown = false;
            Singleton<ReelAnticipationManager>.Instance.releaseReelAnticipations();
        }
    }

    /// <summary>
    /// True while the result on the reels still leads to a tumble or a bonus game.
    /// </summary>
    private bool hasPendingFeature()
    {
        return !isLastTumble() || hasBonusGame() != null;
    }

    public void SendSpinEndEvent(long wager, long payout)
    {
        spinEndSent = true;
        Logger.Info("Spin ended, wager=" + wager + " payout=" + payout);
        Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(new SpinEndedEvent(this, wager, payout));
    }

    #endregion

    #region Spin timeout

    /// <summary>
    /// Starts waiting for the server's outcome; ResetSpinTimeoutTimer stops the wait when it comes.
    /// </summary>
    public void StartSpinTimeoutTimer()
    {
        ResetSpinTimeoutTimer();
        spinTimeoutCoroutine = StartCoroutine(spinTimeout());
    }

    public void ResetSpinTimeoutTimer()
    {
        if (spinTimeoutCoroutine != null)
        {
            StopCoroutine(spinTimeoutCoroutine);
            spinTimeoutCoroutine = null;
        }
    }

    private IEnumerator spinTimeout()
    {
        yield return new WaitForSeconds(spinTimeoutSeconds);
        spinTimeoutCoroutine = null;

        // No outcome came: the spin cannot finish, so the player is sent back to the lobby.
        Logger.Error("Slot spin timed out after " + spinTimeoutSeconds + "s, machine=" + machineName + " state=" + state);
        autoSpin = false;
        canSnap = false;

        Dictionary<string, string> dialogParams = new Dictionary<string, string>();
        dialogParams["title"] = "Oops! We had a hiccup on our end. Let's go back to the Lobby!";
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, dialogParams, (string s) =>
        {
            LobbySpecialItem.GotoLobbyStatic();
        });
    }

    #endregion

    #region Wins

    /// <summary>
    /// Restarts the win display; clearWins also drops the wins themselves.
    /// </summary>
    public void resetSlotWins(bool clearWins)
    {
        SlotWins wins = getSlotWins();
        if (wins != null)
        {
            wins.reset();
        }
        if (clearWins)
        {
            clearSlotWins();
        }
    }

    public void clearSlotWins()
    {
        currentWins.Clear();
        displayCycleHandled = false;
        SlotWins wins = getSlotWins();
        if (wins != null)
        {
            wins.lineResultData.Clear();
        }
    }

    public void addSlotWin(SlotWinData win)
    {
        currentWins.Add(win);
        SlotWins wins = getSlotWins();
        if (wins != null)
        {
            wins.lineResultData.Add(win);
        }
    }

    /// <summary>
    /// SlotWins has shown every win once (count is its running display count). The first cycle of
    /// a result moves the machine on: the next tumble, the free spins, or the end of the spin.
    /// </summary>
    public void completedWinDisplayCycle(int count)
    {
        if (displayCycleHandled)
        {
            return;
        }
        displayCycleHandled = true;
        continueAfter(0f);
    }

    /// <summary>
    /// The live SlotWins of this machine; the asset bundle may have swapped the component.
    /// </summary>
    private SlotWins getSlotWins()
    {
        foreach (SlotWins wins in GetComponents<SlotWins>())
        {
            if (wins.enabled)
            {
                slotWins = wins;
                return wins;
            }
        }
        return slotWins;
    }

    private void continueAfter(float delay)
    {
        if (continueCoroutine != null)
        {
            StopCoroutine(continueCoroutine);
        }
        continueCoroutine = StartCoroutine(continueSpinning(delay));
    }

    private IEnumerator continueSpinning(float delay)
    {
        // At least a frame later, so SlotWins finishes the update that reported the cycle.
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        else
        {
            yield return null;
        }
        continueCoroutine = null;

        if (isTumbleGame() && startNextTumble())
        {
            yield break;
        }

        if (freeSpinning)
        {
            nextFreespin();
            yield break;
        }

        SlotWinData bonus = findFreespinBonus();
        if (bonus != null)
        {
            showFreespinIntro(bonus);
            yield break;
        }

        isTumbling = false;
        if (!spinEndSent)
        {
            SendSpinEndEvent(lastWager, lastPayout);
        }

        if (autoSpin && (state == SlotState.playingwins || state == SlotState.ready))
        {
            BaseGame baseGame = this as BaseGame;
            if (baseGame != null)
            {
                baseGame.onSpinButton();
            }
        }
        else
        {
            spinOver = true;
        }
    }

    #endregion

    #region Tumbles

    /// <summary>
    /// A tumble game is one whose TumblerGame is switched on (the bundle brought its multiplier).
    /// </summary>
    public bool isTumbleGame()
    {
        TumblerGame tumblerGame = GetComponent<TumblerGame>();
        return tumblerGame != null && tumblerGame.enabled;
    }

    /// <summary>
    /// True when the result on the reels tumbles no further.
    /// </summary>
    public bool isLastTumble()
    {
        for (int i = 0; i < currentWins.Count; i++)
        {
            if (currentWins[i] != null && currentWins[i].type == "tumbler_mutation" && currentWins[i].mutations != null)
            {
                return false;
            }
        }
        return true;
    }

    public int getTumblerGameMultiplier()
    {
        return tumbleMultiplier;
    }

    public void setTumbleMultiplier(int multiplier)
    {
        tumbleMultiplier = multiplier;
        TumblerGame tumblerGame = GetComponent<TumblerGame>();
        if (tumblerGame != null && tumblerGame.multiplierPanel != null)
        {
            tumblerGame.multiplierPanel.Multiplier = multiplier;
        }
    }

    /// <summary>
    /// The removed symbols are refilled from above and the tumbled grid's wins become the wins on
    /// the reels. Returns false when the result does not tumble.
    /// </summary>
    private bool startNextTumble()
    {
        SlotWinData mutation = null;
        for (int i = 0; i < currentWins.Count; i++)
        {
            if (currentWins[i] != null && currentWins[i].type == "tumbler_mutation" && currentWins[i].mutations != null)
            {
                mutation = currentWins[i];
                break;
            }
        }
        if (mutation == null)
        {
            return false;
        }

        Logger.Info("Slot tumble, multiplier=" + mutation.mutations.multiplier);
        isTumbling = true;
        canSnap = false;
        displayCycleHandled = false;
        landedReels.Clear();

        resetSlotWins(true);
        if (mutation.mutations.wins != null)
        {
            for (int i = 0; i < mutation.mutations.wins.Count; i++)
            {
                addSlotWin(mutation.mutations.wins[i]);
            }
        }

        setState(SlotState.spinning);

        int[][] mutatedStops = mutation.mutations.mutated_stops;
        for (int i = 0; i < numberOfReels; i++)
        {
            if (reels.ContainsKey(i))
            {
                int[] stops = (mutatedStops != null && i < mutatedStops.Length) ? mutatedStops[i] : null;
                reels[i].tumbleAgain(stops, spinTime, spinSpeed, extraSpinTimePerReel);
            }
        }
        waitingForReels = true;
        return true;
    }

    #endregion

    #region Free spins

    /// <summary>
    /// The won free spins not played yet: a bonus win with its spins, or a pick game whose prize
    /// is free spins.
    /// </summary>
    private SlotWinData findFreespinBonus()
    {
        for (int i = 0; i < currentWins.Count; i++)
        {
            SlotWinData win = currentWins[i];
            if (win != null && win.isBonusGame && win != playedBonusWin && getFreespinOutcomes(win) != null)
            {
                return win;
            }
        }
        return null;
    }

    private List<SpinOutcome> getFreespinOutcomes(SlotWinData win)
    {
        if (win.outcomes != null && win.outcomes.Count > 0)
        {
            return win.outcomes;
        }
        if (win.pickemWinData != null && win.pickemWinData.outcome != null
            && win.pickemWinData.outcome.spinOutcomes != null && win.pickemWinData.outcome.spinOutcomes.Count > 0)
        {
            return win.pickemWinData.outcome.spinOutcomes;
        }
        return null;
    }

    /// <summary>
    /// Announces the free spins; they start when the intro is closed (state back to playingwins).
    /// </summary>
    private void showFreespinIntro(SlotWinData bonus)
    {
        playedBonusWin = bonus;
        wonFreespinSlotWinData = bonus;
        freespinOutcomes = getFreespinOutcomes(bonus);
        // The count shown counts down on the spin button; retriggers add to it as they are shown.
        bonus.count = bonus.paytable != null && bonus.paytable.feature_count > 0 ? bonus.paytable.feature_count : freespinOutcomes.Count;
        freespinCurOutcomeIndex = -1;
        freespinPending = true;
        autoSpin = false;

        Logger.Info("Slot free spins won: " + bonus.count);
        setState(SlotState.bonusgameprompt);

        if (OnShowBonusGameIntro != null)
        {
            OnShowBonusGameIntro(bonus.count + " Spins");
        }

        BaseGame baseGame = this as BaseGame;
        if (baseGame == null || !IntroOutroDialog.LayoutIntro(baseGame, "", "", "", bonus.count.ToString()))
        {
            setState(SlotState.playingwins);
        }
    }

    private void startFreespins()
    {
        freespinPending = false;
        freeSpinning = true;
        baseGrid = new Vector2(numberOfReels, reelHeight);
        if (freespinGame == null)
        {
            freespinGame = GetComponent<FreespinGame>();
        }

        if (OnFreespinGameStarted != null)
        {
            OnFreespinGameStarted(wonFreespinSlotWinData.count);
        }

        BaseGame baseGame = this as BaseGame;
        if (baseGame != null && baseGame.freespinMusic != null)
        {
            Singleton<AudioManager>.Instance.PlayMusic(baseGame.freespinMusic, baseGame.freespinMusicVolume, true);
        }

        nextFreespin();
    }

    private void nextFreespin()
    {
        freespinCurOutcomeIndex++;
        if (freespinOutcomes == null || freespinCurOutcomeIndex >= freespinOutcomes.Count)
        {
            endFreespins();
            return;
        }

        SpinOutcome outcome = freespinOutcomes[freespinCurOutcomeIndex];
        Logger.Info("Slot free spin " + (freespinCurOutcomeIndex + 1) + "/" + freespinOutcomes.Count);

        // A free spin may play on a taller (or shorter) grid.
        int height = (int)outcome.gridSize.y;
        if (height > 0 && height != reelHeight)
        {
            changeGridHeight(outcome.gridSize);
        }

        resetSlotWins(true);
        setState(SlotState.spinning);
        spinReels(spinTime);
        spinToStops(outcome.stops, true);
        if (outcome.wins != null)
        {
            for (int i = 0; i < outcome.wins.Count; i++)
            {
                addSlotWin(outcome.wins[i]);
            }
        }
        canSnap = true;
    }

    private void endFreespins()
    {
        int numSpins = freespinOutcomes != null ? freespinOutcomes.Count : 0;
        Logger.Info("Slot free spins ended after " + numSpins + " spins, payout=" + lastPayout);
        freeSpinning = false;
        freespinOutcomes = null;
        resetSlotWins(false);

        if (baseGrid.y > 0 && (int)baseGrid.y != reelHeight)
        {
            changeGridHeight(baseGrid);
        }

        if (OnFreespinGameEnded != null)
        {
            OnFreespinGameEnded(numSpins);
        }

        BaseGame baseGame = this as BaseGame;
        if (baseGame != null && baseGame.backgroundMusic != null)
        {
            Singleton<AudioManager>.Instance.PlayMusic(baseGame.backgroundMusic, baseGame.backgroundMusicVolume, true);
        }

        setState(SlotState.bonusgamesummary);

        if (OnShowBonusGameSummary != null)
        {
            OnShowBonusGameSummary(lastPayout);
        }

        // Closing the summary ends the spin (BaseGame.SetPlayingWinsState).
        if (baseGame != null && !IntroOutroDialog.LayoutOutro(baseGame, "", "", "", Localization.GetFormattedNumber(lastPayout)))
        {
            baseGame.SetPlayingWinsState();
        }
    }

    private void changeGridHeight(Vector2 grid)
    {
        int height = (int)grid.y;
        if (height > reelHeight && OnExpandingReelsUnlockRows != null)
        {
            OnExpandingReelsUnlockRows(height);
        }

        RandomExpandingReels randomExpandingReels = GetComponent<RandomExpandingReels>();
        if (randomExpandingReels != null && randomExpandingReels.isActiveAndEnabled)
        {
            randomExpandingReels.setReelHeight(height);
        }

        BaseGame baseGame = this as BaseGame;
        if (baseGame != null)
        {
            baseGame.setGrid(grid);
        }
    }

    #endregion

    #region Pools

    /// <summary>
    /// (Re)builds the symbol pool from symbolPrefabs and lays the reels out again for the current
    /// grid and reel strips. Run once the symbol prefabs are loaded, and whenever the grid changes.
    /// </summary>
    public void initGlobalSymbolPool()
    {
        if (symbolPrefabs == null || symbolPrefabs.Count == 0 || symbolPrefabs[0] == null)
        {
            Logger.Warn("Slot.initGlobalSymbolPool no symbol prefabs yet");
            return;
        }

        if (poolRoot == null)
        {
            GameObject poolObject = new GameObject("SymbolPool");
            poolObject.transform.SetParent(transform, false);
            poolRoot = poolObject.transform;
        }

        // Pooled objects may come from older prefabs.
        clearPools();
        getSlotWins();

        for (int i = 0; i < symbolPrefabs.Count; i++)
        {
            if (symbolPrefabs[i] != null)
            {
                prepareSymbolPrefab(symbolPrefabs[i]);
            }
        }
        winboxPrefab = findWinboxPrefab();

        // Build the reels and let each one measure its symbols and fill itself again.
        for (int i = 0; i < numberOfReels; i++)
        {
            SlotReel reel = getOrCreateReel(i);
            reel.transform.DOKill();
            if (reelStrips != null && i < reelStrips.Length)
            {
                reel.reelStrip = reelStrips[i];
            }
            reel.gameObject.SetActive(false);
            reel.gameObject.SetActive(true);
        }

        // Reels beyond the grid are not shown.
        foreach (KeyValuePair<int, SlotReel> entry in reels)
        {
            if (entry.Key >= numberOfReels && entry.Value != null)
            {
                entry.Value.gameObject.SetActive(false);
            }
        }
    }

    public GameObject getSymbolFromPool(int symbolIndex)
    {
        GameObject symbol = null;
        Stack<GameObject> stack;
        if (symbolPool.TryGetValue(symbolIndex, out stack))
        {
            while (symbol == null && stack.Count > 0)
            {
                symbol = stack.Pop();
            }
        }

        if (symbol == null)
        {
            GameObject prefab = symbolPrefabs[symbolIndex];
            symbol = (GameObject)Instantiate(prefab);
            symbol.name = prefab.name;
            symbol.transform.localScale = Vector3.Scale(prefab.transform.localScale, transform.localScale);
            SetSymbolIndex(symbol, symbolIndex, 0);
        }

        symbol.SetActive(true);
        return symbol;
    }

    public void returnSymbolToPool(GameObject symbol)
    {
        if (symbol == null)
        {
            return;
        }

        SlotSymbol slotSymbol = symbol.GetComponent<SlotSymbol>();
        if (slotSymbol == null || poolRoot == null)
        {
            Destroy(symbol);
            return;
        }

        symbol.transform.DOKill();
        symbol.SetActive(false);
        symbol.transform.SetParent(poolRoot, false);

        Stack<GameObject> stack;
        if (!symbolPool.TryGetValue(slotSymbol.symbolIndex, out stack))
        {
            stack = new Stack<GameObject>();
            symbolPool[slotSymbol.symbolIndex] = stack;
        }
        stack.Push(symbol);
    }

    public GameObject getWinboxFromPool()
    {
        GameObject winbox = null;
        while (winbox == null && winboxPool.Count > 0)
        {
            winbox = winboxPool.Pop();
        }

        if (winbox == null)
        {
            if (winboxPrefab == null)
            {
                winboxPrefab = findWinboxPrefab();
            }
            winbox = (GameObject)Instantiate(winboxPrefab);
            winbox.name = "winbox";
            winbox.transform.localScale = Vector3.Scale(winboxPrefab.transform.localScale, transform.localScale);
        }

        winbox.SetActive(true);
        return winbox;
    }

    public void returnWinboxToPool(GameObject winbox)
    {
        if (winbox == null)
        {
            return;
        }
        if (poolRoot == null)
        {
            Destroy(winbox);
            return;
        }

        winbox.SetActive(false);
        winbox.transform.SetParent(poolRoot, false);
        winboxPool.Push(winbox);
    }

    /// <summary>
    /// Marks a symbol object with its symbol and reel (SlotReel's 1-based index).
    /// </summary>
    public void SetSymbolIndex(GameObject symbol, int symbolIndex, int reel)
    {
        SlotSymbol slotSymbol = symbol.GetComponent<SlotSymbol>();
        if (slotSymbol == null)
        {
            slotSymbol = symbol.AddComponent<SlotSymbol>();
        }

        slotSymbol.symbolIndex = symbolIndex;
        slotSymbol.resolveIndex = symbolIndex;
        slotSymbol.reelIndex = reel;
        slotSymbol.isWild = basicInfo != null && basicInfo.wilds != null && symbols != null
            && symbolIndex >= 0 && symbolIndex < symbols.Length
            && Array.IndexOf(basicInfo.wilds, symbols[symbolIndex]) >= 0;
    }

    private SlotReel getOrCreateReel(int reel0)
    {
        SlotReel reel;
        if (reels.TryGetValue(reel0, out reel) && reel != null)
        {
            return reel;
        }

        // Created inactive, so the reel measures its symbols only once it has its index and strip.
        GameObject reelObject = new GameObject("Reel" + (reel0 + 1));
        reelObject.SetActive(false);
        reelObject.transform.SetParent(transform, false);
        reel = reelObject.AddComponent<SlotReel>();
        reel.reelIndex = reel0 + 1;
        reels[reel0] = reel;
        return reel;
    }

    private void clearPools()
    {
        foreach (KeyValuePair<int, Stack<GameObject>> entry in symbolPool)
        {
            foreach (GameObject symbol in entry.Value)
            {
                if (symbol != null)
                {
                    Destroy(symbol);
                }
            }
        }
        symbolPool.Clear();

        foreach (GameObject winbox in winboxPool)
        {
            if (winbox != null)
            {
                Destroy(winbox);
            }
        }
        winboxPool.Clear();
    }

    /// <summary>
    /// Symbols are sized and placed by their sprite (or mesh); a symbol prefab without either gets
    /// a SpriteRenderer, and a sprite if it has none.
    /// </summary>
    private void prepareSymbolPrefab(GameObject prefab)
    {
        if (prefab.GetComponent<SpriteRenderer>() == null && prefab.GetComponent<MeshFilter>() == null)
        {
            prefab.AddComponent<SpriteRenderer>();
        }

        SpriteRenderer spriteRenderer = prefab.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null && spriteRenderer.sprite == null)
        {
            spriteRenderer.sprite = getBlankSprite();
        }
    }

    /// <summary>
    /// Win boxes are copies of the "Winbox" symbol; a machine without one gets a plain box.
    /// </summary>
    private GameObject findWinboxPrefab()
    {
        if (symbols != null)
        {
            for (int i = 0; i < symbols.Length && i < symbolPrefabs.Count; i++)
            {
                if (symbols[i] == "Winbox" && symbolPrefabs[i] != null)
                {
                    return symbolPrefabs[i];
                }
            }
        }

        if (winboxPrefab == null)
        {
            GameObject box = new GameObject("winbox");
            box.SetActive(false);
            box.transform.SetParent(poolRoot != null ? poolRoot : transform, false);
            box.AddComponent<SpriteRenderer>().sprite = getBlankSprite();
            return box;
        }
        return winboxPrefab;
    }

    private Sprite getBlankSprite()
    {
        if (blankSprite == null)
        {
            // 128 px at 100 px per unit: 1.28 units, the size SlotWins assumes for a box.
            blankSprite = Sprite.Create(new Texture2D(128, 128), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f);
            blankSprite.name = "blank-symbol";
        }
        return blankSprite;
    }

    #endregion
}
