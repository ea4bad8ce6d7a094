/*
 * Shows the level-up popup in a landscape or portrait copy and steps the player through coin,
 * bet-unlock and game-unlock panels before handing control back to the slot game. A
 * LEVEL_UP_DISPLAY event stores its payload in the static LDEvent and starts _HandleLeveUp. That
 * coroutine waits for any earlier popup, pauses auto-spin, waits for the game to settle, holds it
 * in SlotState.dirty and fills the texts. The button handlers CollectCoin, CollectBet, CollectGame
 * and PlayGame move between panels with TweenAnimation.RunSHI. Disable restores the saved game
 * state and auto-spin, and _Disable hides everything, clears ldRunning and raises
 * OnLevelUpComplete.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

public class LevelUpDisplay4 : MonoBehaviour
{
    /// <summary>
    /// Each list is one step handed to RunSHI. CoinHide, BetShow, BetHide and GameShow are played
    /// by the button handlers, and DisableLevelUp by _Disable through RunSHIAndDisable.
    /// </summary>
    [Header("Tween References")]
    public List<ShowHideInfo> DisableLevelUp = new List<ShowHideInfo>();
    public List<ShowHideInfo> CoinHide = new List<ShowHideInfo>();
    public List<ShowHideInfo> BetShow = new List<ShowHideInfo>();
    public List<ShowHideInfo> BetHide = new List<ShowHideInfo>();
    public List<ShowHideInfo> GameShow = new List<ShowHideInfo>();
    /// <summary>
    /// GetTweenAnimation picks one of these by the current screen shape on every call, so a
    /// rotation during the popup changes which master is killed and played.
    /// </summary>
    public TweenAnimation TweenMasterLandscape;
    public TweenAnimation TweenMasterPortrait;

    /// <summary>
    /// Each master sits two levels below the object that is switched on and off, which
    /// GetLevelUpGameObjectRoot reaches. Its direct children are what ResetTweenTransforms hides.
    /// </summary>
    public GameObject LevelUpLandscapeMaster;
    public GameObject LevelUpPortraitMaster;

    [Header( "Setter GameObjects" )]
    public TMP_Text[] LevelUpNumber = new TMP_Text[2];
    public TMP_Text[] CoinAmount = new TMP_Text[2];
    public TMP_Text[] BetAmount = new TMP_Text[2];
    public RawImage[] GameUnlockImage = new RawImage[2];

    private bool hasBetUnlock = false;
    private bool hasGameUnlock = false;
    /// <summary>
    /// Static, so all instances share the most recent event; PlayGame still reads it after the
    /// popup has been filled.
    /// </summary>
    private static LevelUpDisplayEvent LDEvent;

    private bool wasAuto = false;
    /// <summary>
    /// Set by _HandleLeveUp and cleared only at the end of _Disable, so a second level-up waits
    /// until the first popup has fully closed.
    /// </summary>
    private bool ldRunning = false;
    private SlotState wasState;
    /// <summary>
    /// Raised right after the popup root is activated; OnLevelUpComplete is raised after the hide
    /// animation finishes.
    /// </summary>
    public static Action OnShowLevelUp;
    public static Action OnLevelUpComplete;

    void Start()
    {

    }

    void OnEnable()
    {
        hasBetUnlock = false;
        hasGameUnlock = false;
        // Drops any leftover orientation handler; it is added again only when a level-up event
        // arrives, so rotation is ignored while no popup is showing.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED, HandleOrientation);

        // Unsubscribing before subscribing keeps repeated enables from registering the handler
        // twice.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe( Constants.EVENT_TYPE.LEVEL_UP_DISPLAY, HandleLevelUpDisplay );
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe( Constants.EVENT_TYPE.LEVEL_UP_DISPLAY, HandleLevelUpDisplay );
        ResetTweenTransforms();
    }

    void OnDisable()
    {
        // Unsubscribing is skipped when the ApplicationManager instance is null.
        if( Singleton<ApplicationManager>.Instance != null )
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe( Constants.EVENT_TYPE.LEVEL_UP_DISPLAY, HandleLevelUpDisplay );
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe( Constants.EVENT_TYPE.ORIENTATION_CHANGED, HandleOrientation);
        }
    }

    void OnDestroy()
    {
        if (Singleton<ApplicationManager>.Instance != null)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LEVEL_UP_DISPLAY, HandleLevelUpDisplay);
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED, HandleOrientation);
        }
    }

    private void HandleOrientation(object sender, EventArgs ea)
    {
        // Strictly wider counts as landscape: 1920x1080 shows the landscape root, while 1080x1920
        // or a square 1080x1080 shows the portrait root.
        if ( Screen.width > Screen.height)
        {
            GetLevelUpGameObjectRoot(LevelUpPortraitMaster).SetActive(false);
            GetLevelUpGameObjectRoot(LevelUpLandscapeMaster).SetActive(true);
        }
        else
        {
            GetLevelUpGameObjectRoot(LevelUpPortraitMaster).SetActive(true);
            GetLevelUpGameObjectRoot(LevelUpLandscapeMaster).SetActive(false);
        }

    }

    private void SetUIValuesFromEvent()
    {

        for( int i = 0; i < 2; i++ )
        {
            LevelUpNumber[i].text = LDEvent.LevelReached.ToString();
            CoinAmount[i].text = LDEvent.CoinAmount.ToString();
            // hasBetUnlock gets the same value on both passes; only the bet texts need the loop.
            if (LDEvent.HasBetUnlock)
            {

                hasBetUnlock = true;
                BetAmount[i].text = Localization.GetFormattedNumber(LDEvent.BetAmount);

            }
            else
            {
                hasBetUnlock = false;
            }
        }
        if (LDEvent.HasGameUnlock)
        {
            hasGameUnlock = true;

            Machine machine = LDEvent.MachineUnlocked;
            LobbyLayoutItem lbitem = Singleton<LobbyData>.Instance.GetLobbyItem(machine, LobbyLayoutItem.ITEM_TYPE.MACHINE_ITEM);
            // The image arrives asynchronously, so the game panel can appear before its texture is
            // set. The callback ignores done and cached and assigns lbitem's texture to both
            // images whenever it runs.
            StartCoroutine(lbitem.downloadImages(( bool done, bool cached ) =>
            {
                for (int i = 0; i < 2; i++)
                {
                    GameUnlockImage[i].texture = lbitem.GetTexture();
                }
            }, machine, null, 0f, false));

        }
        else
        {
            hasGameUnlock   = false;
        }
    }

    void HandleLevelUpDisplay( object sender, EventArgs ea )
    {
        // The cast throws if the event item is not a LevelUpDisplayEvent.
        LDEvent = (LevelUpDisplayEvent)((EventQueueArgs)ea).Item;
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe( Constants.EVENT_TYPE.ORIENTATION_CHANGED, HandleOrientation );
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe( Constants.EVENT_TYPE.ORIENTATION_CHANGED, HandleOrientation );
        StartCoroutine(_HandleLeveUp());
    }

    IEnumerator _HandleLeveUp()
    {
        yield return new WaitWhile(() => { return ldRunning; });
        ldRunning = true;

        GameObject game = Common.SafeFind("SlotsBaseGame");
        if (game)
        {
            var baseGame = game.GetComponent<BaseGame>();
            // Auto-spin is switched off so no new spin starts under the popup; wasAuto lets
            // Disable switch it back on.
            if (baseGame.autoSpin)
            {
                baseGame.autoSpin = false;
                wasAuto = true;
            }
            // Waits out any spin in progress until the game is either showing wins or ready.
            yield return new WaitWhile(() => { return (baseGame.state != SlotState.playingwins && baseGame.state != SlotState.ready); });

            // When a bonus game is pending, waits through to its summary and then until the game
            // is ready again.
            if( baseGame.hasBonusGame() != null )
            {
                yield return new WaitWhile( ( ) => { return (baseGame.state != SlotState.bonusgamesummary); } );
                if (baseGame.state == SlotState.bonusgamesummary)
                {

                    yield return new WaitWhile(() => { return (baseGame.state != SlotState.ready); });
                }

            }

            // The state saved here is restored by Disable; until then the game is held in
            // SlotState.dirty.
            wasState = baseGame.state;
            baseGame.setState(SlotState.dirty);
        }

        // Hides the panels and kills stale tweens before filling in new values.
        ResetTweenTransforms();

        SetUIValuesFromEvent();

        // Only the root matching the current screen shape is activated; HandleOrientation swaps
        // roots on later rotations.
        GetLevelUpGameObjectRoot(GetLevelUpGameObject()).SetActive(true);

        if( OnShowLevelUp != null )
        {
            OnShowLevelUp();
        }

        yield return null; // this will wait 1 frame if you call it before LevelUpLandscapeMaster or Portrait has been set active above
                       // and it's going to cause PlayHierarchyAnimation .GetStartState out of bounds exception
    }

    private void ResetTweenTransforms()
    {
        // Only direct children are hidden and have their transform tweens killed, so the next
        // showing starts from a hidden state.
        foreach (Transform child in LevelUpLandscapeMaster.transform )
        {
            child.gameObject.SetActive(false);
            child.transform.DOKill();
        }
        foreach (Transform child in LevelUpPortraitMaster.transform)
        {
            child.gameObject.SetActive(false);
            child.transform.DOKill();
        }
    }

    private TweenAnimation GetTweenAnimation()
    {
        if (Screen.width > Screen.height)
        {
            return TweenMasterLandscape;
        }
        else
        {
            return TweenMasterPortrait;
        }
    }

    private GameObject GetLevelUpGameObjectRoot(GameObject lustatic)
    {
        // Returns the grandparent, so the master needs at least two ancestors or this throws.
        return lustatic.transform.parent.parent.gameObject;
    }

    private GameObject GetLevelUpGameObject()
    {
        if (Screen.width > Screen.height)
        {
            return LevelUpLandscapeMaster;
        }
        else
        {
            return LevelUpPortraitMaster;
        }
    }

    public void CollectCoin()
    {
        // Kills the running tweens first so the old animation does not fight the panel change that
        // follows.
        GetTweenAnimation().KillAllTweens();
        // The tapped button is disabled against repeat taps; HideCoin turns it back on about a
        // second later.
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (go != null)
        {
            go.GetComponent<Button>().enabled = false;
        }

        StartCoroutine(HideCoin(go));
    }

    public IEnumerator HideCoin( GameObject go )
    {
        // The coin hide is not awaited, so the next panel starts at the same moment. A bet unlock
        // takes priority, and the game unlock follows through CollectBet and HideBet.
        StartCoroutine(GetTweenAnimation().RunSHI( CoinHide ));
        if (hasBetUnlock)
        {
            StartCoroutine(ShowBet());
        }
        else if (hasGameUnlock)
        {
            StartCoroutine(ShowGame());
        }
        else
        {
            Disable(go);
        }

        yield return null;
        yield return new WaitForSeconds(1.0f);
        if (go)
        {
            go.GetComponent<Button>().enabled = true;
        }
    }

    public IEnumerator ShowBet()
    {
        yield return StartCoroutine(GetTweenAnimation().RunSHI( BetShow ));
    }

    public void CollectBet()
    {
        GetTweenAnimation().KillAllTweens();
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (go != null)
        {
            go.GetComponent<Button>().enabled = false;
        }

        // After a bet is collected, the game panel comes next only if a game was unlocked;
        // otherwise the popup closes.
        if (hasGameUnlock)
        {
            StartCoroutine(HideBet(go));
        }
        else
        {
            Disable(go);
        }
    }

    public IEnumerator HideBet( GameObject go )
    {
        // Waits for the bet hide to finish before the game panel starts, unlike HideCoin.
        yield return StartCoroutine(GetTweenAnimation().RunSHI(BetHide));
        StartCoroutine(ShowGame());
        yield return new WaitForSeconds(1.0f);
        if (go)
        {
            go.GetComponent<Button>().enabled = true;
        }
    }

    public IEnumerator ShowGame()
    {
        yield return StartCoroutine( GetTweenAnimation().RunSHI(GameShow));
    }

    public void CollectGame()
    {
        GetTweenAnimation().KillAllTweens();
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (go != null)
        {
            go.GetComponent<Button>().enabled = false;
        }
        Disable(go);
    }

    private void Disable(GameObject go)
    {
        // The flags are cleared so the next popup starts with no unlocks until
        // SetUIValuesFromEvent sets them.
        hasGameUnlock = false;
        hasBetUnlock = false;

        StartCoroutine(_Disable(go));

        GameObject game = Common.SafeFind("SlotsBaseGame");
        if (game)
        {
            var baseGame = game.GetComponent<BaseGame>();
            baseGame.setState(wasState);
            // When the popup interrupted a win display, SlotWins is reset after the state is
            // restored.
            if (wasState == SlotState.playingwins)
            {
                SlotWins sw = game.GetComponent<SlotWins>();
                if (sw != null)
                {
                    sw.reset();
                }
            }
            // Falls back to ready so a later Disable without a fresh save restores a ready game.
            wasState = SlotState.ready;

            if (wasAuto)
            {
                wasAuto = false;
                baseGame.autoSpin = true;
                // Restores auto-spin and immediately starts the next spin.
                baseGame.onSpinButton();
            }
        }
    }

    IEnumerator _Disable( GameObject go )
    {
        // The orientation handler is removed first so a rotation during the hide cannot reactivate
        // a root.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED, HandleOrientation);
        yield return StartCoroutine( GetTweenAnimation().RunSHIAndDisable(DisableLevelUp) );
        yield return new WaitForSeconds(1.0f);
        if (go)
        {
            go.GetComponent<Button>().enabled = true;
        }
        ResetTweenTransforms();
        // Stops the other coroutines this component started, such as a pending image download or
        // the delayed button re-enable in HideCoin or HideBet.
        StopAllCoroutines();
        // Clearing this releases any _HandleLeveUp that is waiting to show the next level-up.
        ldRunning = false;

        if (OnLevelUpComplete != null)
        {
            OnLevelUpComplete();
        }
    }


    public void PlayGame()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (go != null)
        {
            go.GetComponent<Button>().enabled = false;
        }

        // When the unlocked machine is already the current room, the popup just closes.
        if (LDEvent.MachineUnlocked == Singleton<ApplicationManager>.Instance.CurrentRoom) // you're playing the game
        {
            Logger.Warn( "Same room, bailing", "PlayGame", "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/LevelUpDisplay/LevelUpDisplay4.cs" );
            Disable( go );
            return;
        }

        Run.Coroutine(_PlayGame(go));
    }

    IEnumerator _PlayGame( GameObject go )
    {

        if (go)
        {
            go.GetComponent<Button>().enabled = true;
        }

        // Leaves the current room first unless it is already the lobby.
        if( Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Lobby )
        {
            Singleton<ApplicationManager>.Instance.API.LEAVEROOM();
        }

        Singleton<ApplicationManager>.Instance.Globals.AboutToDownloadAndPlay = true;
        Singleton<SessionInitializer>.Instance.ShowLoader( );
        Singleton<ApplicationManager>.Instance.EnterLobby();

        // StartMachine runs only after SESSION_INITIALIZED fires, which follows the EnterLobby
        // call above.
        yield return new SubscribeAsync(Constants.EVENT_TYPE.SESSION_INITIALIZED).Fire(false);
        Singleton<NavigationManager>.Instance.StartMachine(LDEvent.MachineUnlocked);

    }

    private void StopAllParticleSystems()
    {
        // Collects the particle systems under the parent of the master matching the current screen
        // shape.
        ParticleSystem[] parts = GetLevelUpGameObject().transform.parent.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem part in parts)
        {
            part.Stop();
        }
    }
}
