/*
 * Switches a UI image between enabled and disabled sprites, together with the related Button's
 * interactable flag, to follow the slot machine state. It subscribes to Slot.OnSlotStateChangeTo
 * while enabled and unsubscribes on disable, destroy or quit. trackChange mirrors that
 * subscription so layout callbacks are ignored while detached. The "back_button" type also honours
 * the game's disable bit mask; any other type defers to a parent BetLevel. On layout changes
 * outside the lobby it replays the game's current state and asks SlotWins to refresh its objects.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ReferenceObjectCopier : MonoBehaviour
{
    public Sprite disabledSprite;
    public Sprite enabledSprite;

    /// <summary>
    /// Selects the branch in slotChange; only "back_button" is special-cased, any other value takes
    /// the default branch.
    /// </summary>
    public string type;

    private BaseGame baseGame;
    bool trackChange = true;

    void Start()
    {
        Slot.OnSlotStateChangeTo += slotChange;
       
        GameObject gameBase = Common.SafeFind("SlotsBaseGame");
        baseGame = Common.SafeComponent(gameBase, typeof(BaseGame)) as BaseGame;
        // At startup only the back button is checked: it starts disabled when the mask bit is set
        // and is left as is otherwise.
        switch (type)
        {
            case "back_button":
                if ((baseGame.DisableBitMask & BaseGame.DISABLED_OBJECTS.BACK_BUTTON) != 0)
                {
                    disableSprite();
                }
                break;
        }
    }

    void OnDestroy()
    {
        trackChange = false;
        Slot.OnSlotStateChangeTo -= slotChange;
    }
    private void OnApplicationQuit()
    {
        trackChange = false;
        Slot.OnSlotStateChangeTo -= slotChange;
    }
    private void OnDisable()
    {
        trackChange = false;
        Slot.OnSlotStateChangeTo -= slotChange;
    }
    private void OnEnable()
    {
        trackChange = true;
        Slot.OnSlotStateChangeTo += slotChange;
    }
    /// <summary>
    /// Runs when the RectTransform size changes, such as on orientation change; the guards skip it
    /// while unsubscribed or inactive.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        if (!trackChange) return;
        if (!gameObject.activeSelf || !gameObject.activeInHierarchy) return;
       
        if (ApplicationManager.Instance && ApplicationManager.Instance.CurrentRoom != Machines.Lobby)
        { 
            GameObject gameBase = null;
            gameBase = Common.SafeFind("SlotsBaseGame");
            if (gameBase)
            {
                BaseGame baseGame = Common.SafeComponent(gameBase, typeof(BaseGame)) as BaseGame;
                if (baseGame)
                {
                    // Passes false for freeSpinning, so a layout change replays the state as if
                    // not free spinning.
                    slotChange(baseGame.state, false);
                }
                SlotWins slotWins = Common.SafeComponent(gameBase, typeof(SlotWins)) as SlotWins;
                if (slotWins)
                {
                    slotWins.updateObjectsDuetoOrientationChange();
                }
            }
        }
    }
    private void slotChange(SlotState state, bool freeSpinning = false)
    {
        // Resolves the game lazily because OnEnable subscribes before Start runs, so an event can
        // arrive before baseGame is set.
        if (baseGame == null)
        {
            GameObject gameBase = Common.SafeFind("SlotsBaseGame");
            baseGame = Common.SafeComponent(gameBase, typeof(BaseGame)) as BaseGame;
        }
        
        // Controls are enabled only when idle, ready or playing wins outside free spins. Any other
        // state, or free spinning, disables the sprite whatever the type.
        if (freeSpinning == false && (state == SlotState.idle || state == SlotState.ready || state == SlotState.playingwins) )
        {
            switch (type)
            {
                case "back_button":
                        // The mask is read again on each enabling state, so setting or clearing
                        // the BACK_BUTTON bit takes effect at the next such state.
                        if ((baseGame.DisableBitMask & BaseGame.DISABLED_OBJECTS.BACK_BUTTON) != 0)
                        {
                            disableSprite();
                        }
                        else
                        {
                            enableSprite();
                        }
                    break;
                default:
                    // Other types leave the look to setBetLevel on the nearest parent BetLevel;
                    // without one, nothing changes in an enabling state.
                    BetLevel betLevelScript = GetComponentInParent<BetLevel>();
                    if (betLevelScript)
                    {
                        betLevelScript.setBetLevel();
                    }
                    break;
            }
        }
        else
        {
            disableSprite();
        }
    }
  
    public void disableSprite()
    {
        var currentSprite = GetComponent<Image>().sprite;
        // Uses the Button on this object if there is one, else the nearest in its parents; the
        // sprite still changes when no button is found.
        var button = GetComponent<Button>() ?? GetComponentInParent<Button>();
        GetComponent<Image>().sprite = disabledSprite;
        if ( button )
        {
            button.interactable = false;
        }
    }

    public void enableSprite()
    {
        // Mirrors disableSprite; both need an Image on this object.
        var currentSprite = GetComponent<Image>().sprite;
         var button = GetComponent<Button>() ?? GetComponentInParent<Button>();
        GetComponent<Image>().sprite = enabledSprite;
        if ( button )
        {
            button.interactable = true;
        }
    }

}
