using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

/// <summary>
/// Owns the symbols of one reel column. The symbols list runs from the top (index 0) to the bottom
/// (last index): new symbols are inserted at index 0, and removeSymbolOffBottom takes them off the
/// end.
/// </summary>
public class SlotReel : MonoBehaviour
{
    public int reelIndex;       // Set by the game script.
    private float speed;
    private bool snapped = false;
    public bool stopped = false;
    public float symbolHeight;  // Height of one symbol.
    public float symbolWidth;   // Width of on symbol.
    public float heightOffset;  // Distance to move budget necessary to hide new symbols.
    public float widthOffset;   // Distance to move reel to hide leading symbols between reels.
    public float symbolPadding; // Distance between symbols.
    public float reelPadding;   // Distance between reels.
    private Slot slot;          // Reference to slots object.
    private int symbolsSpinRemaining; // Count of next symbols created, used to know when to stop creating new symbols.

    public int[] reelStrip = null;

    // If true, repositionSymbols() will reposition the reel symbols whenever the reel has moved
    public bool requestRepositionSymbols = true;

    private int numReelStops;
    public int reelStop;
    private int reelSymbolIndex;
    /// <summary>
    /// Set by OnReelStopped, which leaves one symbol more than the normal count. The next
    /// OnNextSymbol that continues spinning removes two symbols instead of one, so the count
    /// returns to reelHeight + numEdgeSymbols.
    /// </summary>
    private bool extraSymbol = false;  // Used to add an extra symbol to get to the max num of symbols when there is an initial terminal tic - see OnReelStopped()

    public static event Action<int> OnReelDoneSpinning;

    public static event Action<string, GameObject> OnPlayTeaseSymbol;

    public static event Action<string> OnPlayTumbleSymbolLanded;

    // Initialize variables
    void OnEnable()
    {

        // Needs a Slot component on the parent object. Every size below is read from it.
        slot = transform.parent.gameObject.GetComponent<Slot>();
        if (slot.symbolPrefabs.Count == 0)
        {
            Logger.Error("ERROR: You must specify at least one reel symbol in Symbol Setup.");
            return;
        }
        if (slot.symbolPrefabs[0] == null)
            return;
        // A temporary instance of the first prefab, used only to measure symbol size. All symbols
        // are taken to share this size.
        GameObject firstreelsymbol = (GameObject)Instantiate(slot.symbolPrefabs[0]);

        // If the reel was scaled at 2.0x in the scene to make as HD - then reel symbols were not scaled to full size - so
        // making reel symbols half size and overlapping base game symbols in normal screen resolution.
        // Multiply sub-component size by the current local scale so that it is scaled the way the inspector shows it.
        firstreelsymbol.transform.localScale = Vector3.Scale(firstreelsymbol.transform.localScale, transform.parent.transform.localScale);

        // Get symbol size (this size is all of the symbols are the same size).
        if (firstreelsymbol.GetComponent<SpriteRenderer>())
        {
            Vector3 partSymbolsSize = firstreelsymbol.GetComponent<SpriteRenderer>().sprite.bounds.size;
            symbolHeight = partSymbolsSize.y * firstreelsymbol.transform.localScale.y;
            symbolWidth = partSymbolsSize.x * firstreelsymbol.transform.localScale.x;
        }
        else if (firstreelsymbol.GetComponent<MeshFilter>())
        {
            // symbolHeight and symbolWidth pick up the slot scaling so that scaled reels keep the symbols in place.
            symbolHeight = firstreelsymbol.GetComponent<MeshFilter>().mesh.bounds.size.y * slot.transform.localScale.y;
            symbolWidth = firstreelsymbol.GetComponent<MeshFilter>().mesh.bounds.size.x * slot.transform.localScale.y;
        }
        else
        {
            Logger.Error("ERROR: One of your symbol prefabs is missing a SpriteRenderer or MeshFilter.");
            return;
        }

        reelPadding = symbolWidth * (slot.horizontalReelPaddingPercent / 100f);
        symbolPadding = symbolHeight * (slot.verticalSymbolPaddingPercent / 100f);

        // Half the reel in symbol counts. For example, a reelHeight of 3 gives 1.5.
        float reelHeight = (slot.reelHeight) / 2f;
        float reelWidth = (slot.numberOfReels) / 2f;

        // Calculate extra position for moving slot symbols when not "reelCenter.y".
        heightOffset = -transform.parent.transform.position.y - symbolHeight / 2f + (symbolHeight * reelHeight) + (symbolPadding * reelHeight);
        // Same centring across the reels. numberOfReels / 2 plays the role that reelHeight / 2
        // plays for height.
        widthOffset = -transform.parent.transform.position.x - symbolWidth / 2f + (symbolWidth * reelWidth) + (reelPadding * reelWidth);

        Destroy(firstreelsymbol);

        createReelSymbols();
        // Symbols were just placed by createReelSymbols, so no repositioning is pending.
        requestRepositionSymbols = false;
    } // End onEnable


    public void createReelSymbols()
    {

        destroyReelSymbols();

        // Wraps the backwards walk in getSymbol. Without a reel strip, the prefab count is used
        // instead.
        numReelStops = (reelStrip != null) ? reelStrip.Length : slot.symbolPrefabs.Count;

        reelStop = 0;
        // Starts the walk above the stop, past the edge symbols. For example, stop 0 with 1 edge
        // symbol on a 20-stop strip gives -2, which wraps to 18.
        reelSymbolIndex = reelStop - 1 - slot.numEdgeSymbols;
        if (reelSymbolIndex < 0)
            reelSymbolIndex += (reelStrip != null) ? reelStrip.Length : slot.symbolPrefabs.Count;

        // Places reel 1 at -widthOffset. Each later reel is one symbol width plus reelPadding
        // further right.
        transform.position = new Vector3(-widthOffset + symbolWidth * (reelIndex - 1) + (reelPadding * (reelIndex - 1)), transform.position.y, transform.position.z);
        // Create the symbols for this reel.
        for (int i = 0; i < slot.reelHeight + slot.numEdgeSymbols; i++)
            createSymbol(i);

        extraSymbol = false;
    }

    public void destroyReelSymbols()
    {
        retatchBackgrounds();
        // Removes from the end first, so returnToPool, which always takes the last entry, pools
        // the same symbol that RemoveAt then drops.
        while (symbols.Count > 0)
        {
            if (slot.usePool)
                returnToPool();
            else
                Destroy(symbols[symbols.Count - 1]);
            symbols.RemoveAt(symbols.Count - 1);
        }
    }

    /// <summary>
    /// Counts how many symbols on this reel show the given symbol index.
    /// </summary>
    int getSymbolCountCurrentlyOnReel(int index)
    {
        int nu = 0;
        for (int i = 0; i < symbols.Count; i++)
        {
            if (symbols[i].GetComponent<SlotSymbol>().symbolIndex == index)
                nu++;
        }
        return nu;
    }

    /// <summary>
    /// Returns the next symbol to place and moves the strip cursor one stop backwards, wrapping
    /// from 0 to the last stop. Free spins take symbols from the free-spin game instead and leave
    /// the cursor alone.
    /// </summary>
    public int getSymbol()
    {
        int symbol;
        if (slot.freeSpinning)
        {
            symbol = slot.freespinGame.getNextSymbol(reelIndex - 1);
        }
        else if (reelStrip != null && reelStrip.Length > 0)
        {
            symbol = reelStrip[reelSymbolIndex];
            reelSymbolIndex = (reelSymbolIndex == 0) ? reelStrip.Length - 1 : reelSymbolIndex - 1;
        }
        else
        {
            Debug.Log("  SlotReel getSymbol NO reelstip??");
            // Without a strip, the cursor is itself the prefab index.
            symbol = reelSymbolIndex;
            reelSymbolIndex = (reelSymbolIndex == 0) ? slot.symbolPrefabs.Count - 1 : reelSymbolIndex - 1;
        }

        return symbol;
    }

    // CreateSymbol
    private GameObject createSymbol(int slotIndex)
    {
        // Each call uses up one step of the strip cursor, so the call order decides which symbols
        // appear.
        int symbol = getSymbol();
        GameObject completeSymbol;
        if (slot.usePool)
        {
            completeSymbol = getFromPool(symbol);
            completeSymbol.GetComponent<SlotSymbol>().reelIndex = reelIndex;
        }
        else
        {
            completeSymbol = (GameObject)Instantiate(slot.symbolPrefabs[symbol]);
            slot.SetSymbolIndex(completeSymbol, symbol, reelIndex);

            // If the reel was scaled at 2.0x in the scene to make as HD - then reel symbols were not scaled to full size - so
            // making reel symbols half size and overlapping base game symbols in normal screen resolution.
            // Multiply sub-component size by the current local scale so that it is scaled the way the inspector shows it.
            completeSymbol.transform.localScale = Vector3.Scale(completeSymbol.transform.localScale, transform.parent.transform.localScale);
        }

        SetSymbolPosition(completeSymbol, this, slot, slotIndex);

        // Index 0 is the top slot, which matches where createSymbol is called from: always the top
        // slotIndex.
        symbols.Insert(0, completeSymbol);

        return completeSymbol;
    }

    private GameObject createSpecificSymbol(int slotIndex, int symbolIndex)
    {
        GameObject completeSymbol;
        if (slot.usePool)
        {
            completeSymbol = getFromPool(symbolIndex);
            completeSymbol.GetComponent<SlotSymbol>().reelIndex = reelIndex;
        }
        else
        {
            completeSymbol = (GameObject)Instantiate(slot.symbolPrefabs[symbolIndex]);
            slot.SetSymbolIndex(completeSymbol, symbolIndex, reelIndex);

            // If the reel was scaled at 2.0x in the scene to make as HD - then reel symbols were not scaled to full size - so
            // making reel symbols half size and overlapping base game symbols in normal screen resolution.
            // Multiply sub-component size by the current local scale so that it is scaled the way the inspector shows it.
            completeSymbol.transform.localScale = Vector3.Scale(completeSymbol.transform.localScale, transform.parent.transform.localScale);
        }

        SetSymbolPosition(completeSymbol, this, slot, slotIndex);

        // Return the symbol that it is replacing if not null
        GameObject previousSymbol = symbols[slotIndex];
        if (previousSymbol != null)
        {
            slot.returnSymbolToPool(previousSymbol);
        }

        symbols[slotIndex] = completeSymbol;
        return completeSymbol;
    }


    public void spinReel(float spinTime)
    {
        snapped = false;
        stopped = false;
        speed = slot.spinSpeed;
        retatchBackgrounds();
        // Number of symbol steps before stopping. For example, a spinTime of 2 with speed 0.1
        // gives 20.
        symbolsSpinRemaining = (int)(spinTime / speed);

        // A reel still tweening keeps its running chain of OnNextSymbol steps. Only the counters
        // change, so a second chain is never started.
        if (!DOTween.IsTweening(this.transform, false))
        {
            // Start spinning if this is the first time, otherwise will spin until snapped.
            this.transform.DOMoveY(-symbolHeight, speed)
              .OnComplete(OnNextSymbol)
              .SetRelative(true)
              .SetEase(Ease.Linear);
        }
    }


    // Slowly spins reel to stop.
    // stopAt : the reelIndex to stop at
    // spinTime : suggested amount of time to spin
    // secsPerSymbol : suggested amount of time per symbol
    public float spinToStop(int stopToSpinTo, float spinTime, float secsPerSymbol)
    {
        speed = secsPerSymbol;
        retatchBackgrounds();
        int numSymbolsToSpinPast = (int)(spinTime / speed);
        // Spins past at least two reel heights. For example, a reelHeight of 3 forces at least 6
        // symbols, even for a short spinTime.
        if (numSymbolsToSpinPast < (slot.reelHeight * 2))
            numSymbolsToSpinPast = (slot.reelHeight * 2);

        // Freespin reelstrips
        if (slot.freeSpinning)
        {
            if (slot.freespinGame == null)
            {
                slot.freespinGame = slot.GetComponent<FreespinGame>();
                Debug.Log(" SlotReel spinToStop slot.freespinGame was null, now is=" + slot.freespinGame);
            }
            slot.freespinGame.calcSpinToNumStops((reelIndex - 1), stopToSpinTo, numSymbolsToSpinPast);
        }
        else if (reelStrip != null && reelStrip.Length > 0)
        {
            // After numSymbolsToSpinPast backwards steps the strip is back at stopToSpinTo. For
            // example, stop 5 plus 6 on a 20-stop strip gives 11.
            reelStop = stopToSpinTo + numSymbolsToSpinPast;
            while (reelStop >= reelStrip.Length)
                reelStop -= reelStrip.Length;
            // Same edge-symbol offset as createReelSymbols. The while loops cover offsets larger
            // than one strip length.
            reelSymbolIndex = reelStop - 1 - slot.numEdgeSymbols;
            while (reelSymbolIndex < 0)
                reelSymbolIndex += reelStrip.Length;
        }
        snapped = false;
        stopped = false;
        symbolsSpinRemaining = numSymbolsToSpinPast;

        if (!DOTween.IsTweening(this.transform, false))
        {
            // Start spinning if this is the first time, otherwise will spin until snapped.
            this.transform.DOMoveY(-symbolHeight, speed)
              .OnComplete(OnNextSymbol)
              .SetRelative(true)
              .SetEase(Ease.Linear);

            SetMovingReelSymbolsAnimTo("Blurring");
        }

        // Expected spin duration in seconds. For example, 6 symbols at 0.1 gives 0.6.
        return numSymbolsToSpinPast * speed;
    } // End spinToStop

    /// <summary>
    /// Plays the animation state with the specified name on all the reel symbols that have it.
    /// </summary>
    /// <param name="stateName"></param>
    private void SetMovingReelSymbolsAnimTo(string stateName = "Spinning")
    {
        // Only symbols whose Animator has the state are changed. Others keep their current
        // animation.
        for (int i = symbols.Count, s = 0; s < i; s++)
        {
            SetReelSymbolAnimTo(symbols[s], stateName);
        }
    }

    private void SetReelSymbolAnimTo(GameObject symb, string stateName = "Spinning")
    {

        if (symb != null)
        {
            Animator anim = symb.GetComponent<Animator>();
            if (((symb.activeSelf == true)) &&
                (anim != null)
                && anim.HasState(0, Animator.StringToHash(stateName)))
            {
                anim.Play(stateName, -1, 0f);
            }
        }
    }

    // Speedup's spin to make it end in given time.
    public void snapReel(int stopAt)
    {
        // Once snapped, later calls do nothing until a new spin clears the flag.
        if (snapped)
            return;

        // Reelstrips
        if (reelStrip != null && reelStrip.Length > 0)
        { // Need to change speed to stop quickier.
            // Allows one step per visible row plus one. For example, reelHeight 3 at spinSpeed
            // 0.05 gives 0.2.
            float time = (slot.reelHeight + 1) * slot.spinSpeed; // Change back to numSymbolsRemaining for dynamically changing reel speed.
            float spacer = 0.1f;  // Add a small delay to stagger reels stoping.
            // For example, reel 3 adds 0.2, giving a total of 0.4, so reels land left to right.
            time += spacer * (reelIndex - 1);

            spinToStop(stopAt, time, slot.spinSpeed);
        }
        else
        {
            // With no strip, the next OnNextSymbol brings the count to 0 and stops the reel.
            symbolsSpinRemaining = 1; // If in mid spin it will stop otherwise.
        }
    }

    private GameObject getFromPool(int symbolIndex)
    {
        return slot.getSymbolFromPool(symbolIndex);
    }

    // Return the last symbol on the list to the pool.
    private void returnToPool()
    {
        if (symbols.Count == 0)
        {
            Logger.Error("ERROR: You must specify at least one reel symbol in Symbol Setup.");
            return;
        }
        // Does not remove the entry from the list. The caller must call RemoveAt afterwards.
        GameObject symb = symbols[symbols.Count - 1];
        slot.returnSymbolToPool(symb);
    }

    /// <summary>
    /// Moves each symbol's children up to the reel, recording the old parent at the same list index
    /// as the child. retatchBackgrounds depends on the two lists staying the same length and order.
    /// </summary>
    private void detatchBackgrounds()
    {

        for (int i = 0; i < symbols.Count; i++)
        {
            GameObject symb = symbols[i];
            for (int c = symb.transform.childCount - 1; c >= 0; c--)
            {
                Transform child = symb.transform.GetChild(c);
                symbolsParents.Add(child.parent);
                child.parent = child.parent.transform.parent;
                symbolsChildren.Add(child);
            }
        }
    }

    private void retatchBackgrounds()
    {
        for (int i = 0; i < symbolsChildren.Count; i++)
        {
            // Parents are restored by matching index, then both lists are emptied so a later
            // detach starts fresh.
            symbolsChildren[i].parent = symbolsParents[i];
        }
        symbolsChildren.Clear();
        symbolsParents.Clear();
    }

    // Sets the position of the passed in symbol to the position representing this slotIndex
    // Takes into account the overriden ReelCenter from the Slot for setting positions of slot symbols versus repositioning the screen.
    // Uses local offsets computed from slot.reelCenter together with the reel's heightOffset.
    public static void SetSymbolPosition(GameObject symb, SlotReel reel, Slot slot, int slotIndex)
    {
        // Reparents to the reel first, so the localPosition values below are relative to the reel.
        symb.transform.parent = reel.transform;

        float ovd_width = (slot.reelCenter != null) ? slot.reelCenter.position.x : 0;
        float ovd_pos = (slot.reelCenter != null) ? slot.reelCenter.position.y : 0;

        if (symb.GetComponent<SpriteRenderer>())
        {
            float x = ovd_width + 0;
            // Sprite symbols sit one symbol higher than mesh symbols ((slotIndex + 1) against
            // slotIndex) and also add bottomFrameSpacing. Each slot is one symbolHeight plus
            // symbolPadding above the one below.
            float y = ovd_pos + slot.bottomFrameSpacing + (-reel.heightOffset + ((((slotIndex + 1) * reel.symbolHeight) - reel.transform.position.y) + reel.symbolPadding * slotIndex));
            float z = 0.0f;
            symb.transform.localPosition = new Vector3(x, y, z);
        }
        else if (symb.GetComponent<MeshFilter>())
        {                                               //take in account padding
            symb.transform.localPosition = new Vector3(ovd_width + 0, ovd_pos + (-reel.heightOffset + (((slotIndex) * reel.symbolHeight) - reel.transform.position.y) + reel.symbolPadding * slotIndex), 0);
        }
        else
        {

            Debug.Log(" SlotReel reel.reelIndex=" + reel.reelIndex + " SetSymbolSize ASSERT no spriterenderer for symbol symb.name=" + symb.name);
        }
    }


    // Repositions symbols if requestRepositionSymbols == true.
    // Necessary for resolution changes.
    private void repositionSymbols()
    {
        if (requestRepositionSymbols)
        {
            // Resize alignment
            for (int i = 0; i < symbols.Count; i++)
            {
                GameObject symb = symbols[i];
                // List index 0 maps to the highest slotIndex, so the top of the list is the top of
                // the reel.
                int slotIndex = slot.reelHeight + slot.numEdgeSymbols - 1 - i;
                SetSymbolPosition(symb, this, slot, slotIndex);
            }
            requestRepositionSymbols = false;
        }
    }

    // Remove Symbol off the end of symbol list and return to the pool.
    private void removeSymbolOffBottom()
    {
        if (symbols.Count == 0)
        {
            Logger.Error("ERROR: You must specify at least one reel symbol in Symbol Setup.");
            return;
        }
        GameObject symb = symbols[symbols.Count - 1];
        if (slot.usePool)
            slot.returnSymbolToPool(symb);
        else
            Destroy(symb);
        symbols.RemoveAt(symbols.Count - 1);
    }

    private void OnNextSymbol()
    {
        if (symbols.Count == 0)
        {
            Logger.Error("ERROR: You must specify at least one reel symbol in Symbol Setup.");
            return;
        }

        // The new symbol enters at the top slot, above the visible window.
        GameObject completeSymbol = createSymbol(slot.reelHeight + slot.numEdgeSymbols - 1);
        // Moves one stop back for each symbol created, in step with getSymbol's backward walk.
        reelStop = reelStop == 0 ? numReelStops - 1 : reelStop - 1;

        repositionSymbols();

        // As we add it as blurring - play that animator
        SetReelSymbolAnimTo(completeSymbol, "Blurring");

        symbolsSpinRemaining--;
        // Count 0 or an external stop ends the reel at once, with no ease-out.
        if (symbolsSpinRemaining == 0 || stopped)
        {
            stopped = true;
            OnReelStopped();
            // Can fire again after the call at count 1. The handler must tolerate being called
            // twice for the same reel.
            slot.reelLanded(reelIndex);
            // Switch all the others who were blurring back to plain spinning
            SetMovingReelSymbolsAnimTo("Spinning");
        }
        // Last symbol
        // Each reel animates its own ease out playing the reelEase animation-curve and also calls slot.reelLanded()
        else if (symbolsSpinRemaining == 1)
        {
            // At very large frame rates this can fire land callback multiple times for same reel - make sure HandleReelLand does not execute multiple times per reel.
            slot.reelLanded(reelIndex);

            // The last step uses the inspector ease curve instead of linear motion, and ends in
            // OnReelStopped rather than another step.
            this.transform.DOMoveY(-symbolHeight - symbolPadding, slot.easeOutTime)
              .OnComplete(OnReelStopped)
              .SetRelative(true)  // forces reel up a bit to add some bounce when doing tic_terminal slot.reelEase
              .SetEase(this.slot.reelEase); // the ease is set as AnimationCurve in the inspector


            // Switch the current animation being played by all the reel symbols to spinning
            SetMovingReelSymbolsAnimTo("Spinning");
        }
        else
        {
            // Drops the bottom symbol each step, so the count stays at reelHeight + numEdgeSymbols
            // while spinning.
            removeSymbolOffBottom();
            if (extraSymbol)
            {
                // Comes in when terminalTic is not 0 so we are 1 too many symbols - so remove 1 extra one
                removeSymbolOffBottom();
                extraSymbol = false;
            }

            // Continue spinning.
            this.transform.DOMoveY(-symbolHeight - symbolPadding, speed)
              .OnComplete(OnNextSymbol)
              .SetRelative(true)
              .SetEase(Ease.Linear);

        }
    }


    // After all symbols have been snapped into place, send message that reel is done spinning.
    private void OnReelStopped()
    {
        stopped = true;

        // Swaps the bottom symbol for a new top one. extraSymbol tells the next spin to remove an
        // extra symbol.
        removeSymbolOffBottom();
        createSymbol(slot.reelHeight + slot.numEdgeSymbols - 1); // Add one more symbol to be overlaped by bottom frame.
        extraSymbol = true;
        for (int i = 0; i < symbols.Count; i++)
        {
            // A symbol that started a tease keeps its Teasing animation. All others return to
            // Spinning.
            if (teaseSymbol(symbols[i], i) == false)
            {
                SetReelSymbolAnimTo(symbols[i], "Spinning");
            }
        }

        // lets update this as we need it elsewhere
        reelStop = reelStop == 0 ? numReelStops - 1 : reelStop - 1;

        if (OnReelDoneSpinning != null)
        {
            OnReelDoneSpinning(reelIndex);
        }
        // To make the symbols have a higher z axis then the background.
        detatchBackgrounds();

        repositionSymbols();
    }

    /// <summary>
    /// Throws away all current symbols on the reel, including the edge symbols, and drops in
    /// a new wave of symbols ending at the given stop.
    /// Returns the time it will take for all symbols to tumble.
    /// </summary>
    /// <param name="stopToSpinTo"></param>
    /// <param name="spinTime"></param>
    /// <param name="secsPerSymbol">Near instant - but not instant</param>
    /// <returns></returns>
    public float tumbleToStop(int stopToSpinTo, float spinTime, float secsPerSymbol)
    {
        retatchBackgrounds();
        // Destroy all previous symbols.
        while (symbols.Count > 0)
        {
            // We are tumbling into a new wave of symbols.
            if (slot.usePool)
                returnToPool();
            else
                Destroy(symbols[symbols.Count - 1]);
            symbols.RemoveAt(symbols.Count - 1);
        }

        speed = secsPerSymbol;

        // One symbol per visible row plus the edge symbols.
        int numSymbolsToTumble = slot.reelHeight + slot.numEdgeSymbols;

        // Freespin reelstrips
        if (slot.freeSpinning)
        {
            if (slot.freespinGame == null)
            {
                slot.freespinGame = slot.GetComponent<FreespinGame>();
                Debug.Log(" SlotReel tumbleToStop slot.freespinGame was null, now is=" + slot.freespinGame);
            }
            slot.freespinGame.calcSpinToNumStops((reelIndex - 1), stopToSpinTo, numSymbolsToTumble);
        }
        else if (reelStrip != null && reelStrip.Length > 0)
        {
            reelStop = stopToSpinTo + numSymbolsToTumble;
            while (reelStop >= reelStrip.Length)
                reelStop -= reelStrip.Length;
            // Starts two stops above the computed stop, rather than 1 + numEdgeSymbols as in
            // spinToStop.
            reelSymbolIndex = reelStop - 2;
            while (reelSymbolIndex < 0)
                reelSymbolIndex += reelStrip.Length;
        }
        snapped = false;
        stopped = false;
        // -1 because we destroyed 1 symbol from above
        symbolsSpinRemaining = (numSymbolsToTumble - 1);



        var seq = DOTween.Sequence();

        // Number of tumble starting sprites to create.
        int r = slot.reelHeight;
        const float tweenBetweenDelay = 0.1f; // small delay between symbols
        float longestMoveTime = tweenBetweenDelay;
        // Only reelHeight symbols are dropped here. OnTumbleReelStopped fills in the edge symbols
        // afterwards.
        for (int i = 0; i < r; i++)
        {
            GameObject symb = createSymbol(slot.reelHeight + slot.numEdgeSymbols - 1);
            symb.transform.parent = this.transform; // Needs to be in parent transform so that it does not get detached when syncing to match camera position.
            symb.SetActive(true);
            if (DOTween.IsTweening(symb, false) == false)
            {
                // Uses symbols.Count after the insert. The first symbol (count 1) falls reelHeight
                // + numEdgeSymbols - 1 slots, and each later one falls one slot less.
                float yPos = (symbolHeight + symbolPadding) * (slot.reelHeight + slot.numEdgeSymbols - symbols.Count); // calc from top edge of reel to current bottom visible 
                // Staggers drops by 0.1 seconds per symbol, so the first one starts at 0.1 and the
                // rest follow in turn.
                float delay = 0f + tweenBetweenDelay * symbols.Count;
                // Time grows with distance, so every symbol falls at the same speed.
                float time = (yPos) * secsPerSymbol;  // seconds - equal speed across board
                seq.Insert(delay, symb.transform.DOMoveY(-yPos, time).OnComplete(() => OnTumbleSymbolDropped(symb)).SetRelative(true).SetEase(slot.tumblerReelEase));
                if (time > longestMoveTime)
                    longestMoveTime = time;
            }
            else
            {
                Debug.Log(" SlotReel.tumbleToStop Index=" + reelIndex + " tumbleToStop symb=" + symb.name + " was already tweening?!");
            }
        }

        // The Sequence and all tweens complete after the longest one.
        seq.AppendInterval(tweenBetweenDelay + longestMoveTime);

        // The expected stop index for each visible row, wrapped once into the strip. This assumes
        // stopToSpinTo lies within one strip length of the valid range.
        int[] mutatedStyle = new int[slot.reelHeight];
        for (int i = 0; i < slot.reelHeight; i++)
        {
            int s = stopToSpinTo + i;
            if (slot.freeSpinning && slot.freespinGame)
            {
                int mod = slot.freespinGame.reelStrips[reelIndex - 1].Length;
                if (s < 0)
                    s += mod;
                else if (s >= mod)
                    s -= mod;
                mutatedStyle[i] = s;
            }
            else
            {
                if (s < 0)
                    s += numReelStops;
                else if (s >= numReelStops)
                    s -= numReelStops;
                mutatedStyle[i] = s;
            }
        }
        // Reel is done moving so do action.
        seq.AppendCallback(() => OnTumbleReelStopped(mutatedStyle));

        // Return time in seconds. For example, 4 symbols at 0.1 plus a 1.2 longest move gives 1.6.
        return numSymbolsToTumble * speed + longestMoveTime;
    }

    /**
     * returns true if we issued a Teasing anim request
     */
    private bool teaseSymbol(GameObject symb, int index = -1)
    {

        // No anticipations configured means no teasing on this reel.
        if (slot.anticipations0 == null || slot.anticipations0.Length == 0)
            return false;
        if (symb == null)
        {

            Debug.Log(" SlotReel teaseSymbol ASSERT symb=null!");
            return false;
        }
        // Symbols with a known list index below numEdgeSymbols are never teased.
        if (index >= 0 && index < slot.numEdgeSymbols) // do not call teaseSymbol on the bottom edge symbols
            return false;
        if (symb.activeSelf == false)
            return false;

        Animator animator = symb.GetComponent<Animator>();

        if ((animator != null) && animator.HasState(0, Animator.StringToHash("Teasing")))
        {
            animator.Play("Teasing", -1, 0f);
            SpriteRenderer spr = symb.GetComponent<SpriteRenderer>();
            if (spr != null)
                if (spr.sortingOrder < 1)
                    spr.sortingOrder = 1; // bring on top of the other symbols
            // Index 0 plays the animation without raising the event.
            if (OnPlayTeaseSymbol != null && index != 0)
                OnPlayTeaseSymbol(slot.machineName + "_" + symb.name, symb);
            return true;
        }
        else
        {
            // not direct - check if is a big symbol that needs to tease next to a symbol above it
            string syn = symb.name;
            // Big symbol pieces carry a '-' in their name. A second-part name whose second
            // character is A or B teases the symbol one list index earlier. That name must have at
            // least two characters.
            if (syn.IndexOf("-") >= 0) // A,B,C1,C2,C3 etc are the parts of a big symbol
            {
                GameObject bigParentSymb = null;
                string[] bigpieces = syn.Split('-');
                string sname = bigpieces[1];
                char swho = sname[1];
                if ((swho == 'A') || (swho == 'B'))
                {
                    if (index > 0 && symbols.Count > index)
                        bigParentSymb = symbols[index - 1];
                }
                else
                    Logger.Warn(" SlotReel teaseSymbol unknown big symbol letter let=" + swho);

                // now tease it from the parent
                if (bigParentSymb)
                {
                    Animator parentAnimator = bigParentSymb.GetComponent<Animator>();
                    if ((parentAnimator != null) && parentAnimator.HasState(0, Animator.StringToHash("Teasing")))
                    {
                        parentAnimator.Play("Teasing", -1, 0f);
                    }
                    SpriteRenderer spr = bigParentSymb.GetComponent<SpriteRenderer>();
                    if (spr != null)
                        if (spr.sortingOrder < 1)
                            spr.sortingOrder = 1; // bring on top of the other symbols
                    if (OnPlayTeaseSymbol != null && index != 0)
                        OnPlayTeaseSymbol(slot.machineName + "_" + symb.name, symb);  // Also plays the teaser sound
                    return true;
                }
            }
        }

        return false;
    }

    private void OnTumbleSymbolDropped(GameObject symb)
    {
        teaseSymbol(symb);
        // Landing is reported only when the symbol at the end of the list finishes its drop.
        if (symb != null && symb == symbols[symbols.Count - 1]) // we have landed on the last one in the reel so now this reel is landed! 
        {
            slot.reelLanded(reelIndex);
        }
    }

    private void OnTumbleReelStopped(int[] mutatedStops = null)
    {

        // Tops the reel up to the full count, which adds the edge symbols the drop loop did not
        // create.
        while (symbols.Count < slot.reelHeight + slot.numEdgeSymbols)
        {

            createSymbol(slot.reelHeight + slot.numEdgeSymbols - 1); // Add one more symbol to be overlaped by bottom frame.

        }
        for (int i = 0; i < symbols.Count; i++)
        {
            if (symbols[i].transform.parent != this.transform)
            {
                Debug.Log("  !!!! SlotReel Index=" + reelIndex + " OnTumbleReelStopped ASSERT symb.transform.parent!=this.transform!!!");
            }
        }
        if (symbols.Count != (slot.reelHeight + slot.numEdgeSymbols))
        {
            Debug.Log("  !!!! SlotReel Index=" + reelIndex + " OnTumbleReelStopped ASSERT symbols.Count=" + symbols.Count + " slot.reelHeight=" + slot.reelHeight + " slot.numEdgeSymbols=" + slot.numEdgeSymbols);
        }

        // Check the final values are as we desired -- check at every spin end
        // do it for tumbler reels
        if (mutatedStops != null)
        {
            // Compares list indices 1 to reelHeight against the expected stops. It only logs
            // mismatches and changes nothing.
            for (int m = 1; m <= slot.reelHeight; m++)
            {
                int s = mutatedStops[m - 1];
                int[] reelToFollow = reelStrip;
                if (slot.freeSpinning && slot.freespinGame)
                    reelToFollow = slot.freespinGame.reelStrips[reelIndex - 1];
                int symbval = reelToFollow[s];
                int asymbol = symbols[m].GetComponent<SlotSymbol>().symbolIndex;
                if (symbval != asymbol)
                {
                    bool freespin = slot.freeSpinning && slot.freespinGame;
                    Debug.Log("  !!!! SlotReel Index=" + reelIndex + " OnTumbleReelStopped freespin=" + freespin + " ASSERT i=" + m + " m=" + mutatedStops[m - 1] + " s=" + symbval + " si=" + asymbol + " !!");
                }
            }
        }
        if (OnReelDoneSpinning != null)
        {
            OnReelDoneSpinning(reelIndex);
        }
        // To make the symbols have a higher z axis then the background.
        detatchBackgrounds();
        repositionSymbols();
        // Set last, so the reel reports stopped only after events and repositioning are done.
        stopped = true;
    }

    /// <summary>
    /// Plays the given animation state on every active reel symbol that has an animator,
    /// putting the symbols back into their spinning / default pose.
    /// </summary>
    private void ResetReelSymbolAnimation(string stateName = "Spinning")
    {
        // Unlike SetMovingReelSymbolsAnimTo, this does not check that the state exists.
        for (int i = symbols.Count, s = 0; s < i; s++)
        {
            GameObject symb = symbols[s];
            Animator animator = symb.GetComponent<Animator>();
            if ((symb.activeSelf == true) && (animator != null))
            {
                animator.Play(stateName);
            }
        }
    }

    /// <summary>
    /// Tweens current symbols down the reel, and when all symbols get the chance to
    /// fall through the empty spaces created by waterfall, allows a new fresh wave of random symbols to take thier place.
    /// Scrolls like this because it is a queue of fresh waves that cycle though until all symbols have chance to hit thier 
    /// desired ending place.
    /// </summary>
    public float tumbleAgain(int[] mutatedStopsToTumbleTo, float spinTime, float secsPerSymbol, float desiredExtraSpinTimePerReel)
    {
        speed = secsPerSymbol;

        // Already spun by another function.
        snapped = false;
        stopped = false;

        // Reel-based start delay. For example, 0.1 per reel puts reel 3 at 0.2.
        float offset = desiredExtraSpinTimePerReel * (reelIndex - 1);  // This is how you stagger reels in a seiqeunce
        float relativeMaxTime = 0;

        retatchBackgrounds();
        ResetReelSymbolAnimation(); // places all symbols into thier spin/default animations

        var seq = DOTween.Sequence();

        float nextStartTime = offset;  // Start off with the reel offset amount - likely 0 or 0.1f

        // Scans upwards from the lowest visible row. Index reelHeight is the bottom limit for
        // falling.
        int at = slot.reelHeight - 1;
        bool finished = false;


        // start at the bottom visible symbol sprite and work towards the top moving symbols over to blanks
        // we exit the do loop when an entire wave does an iteration with no blanks remaining
        do
        {
            GameObject atSymbol = symbols[at];

            if (atSymbol != null && atSymbol.activeSelf == true) // proceed if not empty and visible.
            {
                int fallTo = at;
                // Find the hole further below, and fall only until where the last hole was found.

                // ===== BEGIN COMPUTE HOW FAR TO FALL, THEN USE TWEEN CODE
                // compute where we will fall to - and delete any blank symbols we fell through so no excessive symbols accumulate
                int blankAt = at + 1;
                // A null entry is an empty slot. An inactive symbol is a hole, which is pooled or
                // destroyed and set to null. An active symbol stops the fall.
                while (blankAt <= slot.reelHeight)
                {
                    GameObject downSymbol = symbols[blankAt];
                    if (downSymbol == null) // hole below is big enough for us to fall, keep looping
                    {
                        fallTo = blankAt;
                        blankAt++;
                        continue;
                    }
                    // found a symbol that is real, so stop and leave it!
                    if (downSymbol.activeSelf)
                        break;

                    // it is a hole - make current symbol fall a bit further, delete that hole
                    if (slot.usePool)
                        slot.returnSymbolToPool(downSymbol);
                    else
                        Destroy(downSymbol);
                    symbols[blankAt] = null;
                    fallTo = blankAt;
                    blankAt++;
                }

                if (fallTo > at) // it needs to fall - so do the fall animation code
                {
                    if (DOTween.IsTweening(atSymbol, false) == false)
                    {
                        // Found a blank space to fall through. 
                        float moveAmount = (symbolHeight + symbolPadding) * (fallTo - at);
                        // Time scales with distance. For example, a two-slot fall takes twice as
                        // long.
                        float time = moveAmount * secsPerSymbol;  // Equal speed across board
                        seq.Insert(nextStartTime, atSymbol.transform.DOMoveY(-moveAmount, time)
                          .OnComplete(() => OnTumbleAgainSymbolDropped(atSymbol, at, blankAt, fallTo))
                          .SetRelative(true)
                          .SetEase(slot.tumblerReelEase));

                        // Because floating point tolerance errors could make two tweens be played in the wrong order when using two Insert calls with nearly the same insertion time, you have to keep at least 0.0001 seconds between two different timings, or use the Prepend and Join commands.
                        nextStartTime += 0.15f;

                        // want the longest time so that when done animaing all the moves the remaining tweens can start
                        relativeMaxTime = System.Math.Max(relativeMaxTime, nextStartTime + time);
                    }
                    else
                    {
                        // Something bad happened, seq.Insert will fail without it's delay being greater than previous delay.
                        Debug.Log(" SlotReel Index=" + reelIndex + " tumbleAgain tumble3 symb=" + atSymbol.name + " was already tweening?!");
                    }
                    // Move this symbol.
                    symbols[fallTo] = atSymbol;
                    symbols[at] = null;
                }
                // ===== END COMPUTE HOW FAR TO FALL AND DO FALL ANIM => TWEENS
            }

            // if no empty spaces left we are exiting this do loop - so we set finished here
            finished = true;

            // Finished only when every slot from 1 to reelHeight holds an active symbol.
            for (int i = 1; i <= slot.reelHeight; i++) // top one is an edge symbol
            {
                if (symbols[i] == null || symbols[i].activeSelf == false)
                {
                    finished = false;
                    break;
                }
            }

            // Move up one symbol, or at the top start a new wave if not finished.
            if (at > 0)
            {
                at--;
            }
            else
            {
                // At the top, the head entry is dropped. A new top symbol is created only when
                // holes remain, which keeps the list length fixed and starts the next wave.
                symbols.RemoveAt(0);
                if (!finished)
                {
                    // Add another member to the tumbling queue
                    GameObject newSymbol = createSymbol(slot.reelHeight + slot.numEdgeSymbols - 1);
                    newSymbol.transform.parent = this.transform; // Needs to be in parent transform so that it does not get detached when syncing to match camera position.
                }
            }
            // One wave of fall animations done.
        } while (finished == false);

        // Wait out the remaining spin time before finishing.
        float remainingMoveTime = System.Math.Max(0.1f, spinTime - relativeMaxTime);
        float lastDelay = 0;
        seq.AppendInterval(remainingMoveTime + lastDelay);

        // Calls after all reels have finished stopping.
        seq.AppendCallback(() => OnTumbleReelStopped(mutatedStopsToTumbleTo));
        // Total seconds until OnTumbleReelStopped runs.
        return relativeMaxTime + remainingMoveTime + lastDelay;
    }

    private void OnTumbleAgainSymbolDropped(GameObject symb, int at, int blankAt, int fallTo)
    {
        teaseSymbol(symb);

        if (symb != null)
        {
            // Landing is reported for the symbol at the end of the list. Every other symbol raises
            // the tumble-landed event instead.
            if (symb == symbols[symbols.Count - 1]) // we have landed on the last one in the reel so now this reel is landed! 
            {
                slot.reelLanded(reelIndex);
            }
            else
            {
                if (OnPlayTumbleSymbolLanded != null)
                    OnPlayTumbleSymbolLanded(symb.name);
            }
        }
    }

    /// <summary>
    /// Ordered from the top (index 0) to the bottom. During tumbleAgain, an entry may be null for
    /// an empty slot.
    /// </summary>
    public List<GameObject> symbols = new List<GameObject>();       // Holds the symbol prefab for the current reel, and detaches them to parent as needed.
    List<Transform> symbolsParents = new List<Transform>(); // Holds the background transform, and reattaches when needed.
    List<Transform> symbolsChildren = new List<Transform>(); // Holds the background transform, and reattaches when needed.
}
