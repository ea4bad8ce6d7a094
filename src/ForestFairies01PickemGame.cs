/*
 * Runs a two-stage bonus feature. Stage one is a choice between two bunny buttons. Stage two is
 * either a free-spins award screen or a door-picking round in which flying fairies fill the heads
 * on jackpot panels. layoutPickemGame shows the bunny panel, and OnPickBunny reveals both labels
 * and then either calls layoutPickem or enables the panel's close button. Each door click in
 * OnPickDoor spawns a fairy aimed at a free head. OnReachTarget counts the landings down through
 * the shared numPicks field, then plays the winning jackpot's reveal and calls layoutOutro. The
 * outro's close handler hands the payout to the base game and destroys the pick-game objects.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using CommonExtensions;

/// <summary>
/// Game-specific override of pick-me games for ForestFairies01.  
/// </summary>
public class ForestFairies01PickemGame : PickemGame 
{
	public GameObject JackpotsGO;	// GameObject that is parent to all the child jackpot game Objects.
	public GameObject PicksGO;      // GameObject that is parent to all the child picks game Objects.
	public GameObject FairyPrefabs; // GameObject that is parent to prefabs of the fairy.
	public GameObject DoorOpeningPrefabs;	// GameObject that is contains the prefab of the door in ready/coming_out/opened state (selected/prize reveal).
	public GameObject bonusPickGamePanel;
	public TextMeshProUGUI bonusPickTmptMain1;
	public TextMeshProUGUI bonusPickTmptMain2;
	public TextMeshProUGUI bonusPickTmptAmt;
	/// <summary>
	/// Fairy clones spawned by OnPickDoor. They are kept so that head targeting can see which heads
	/// are already claimed, and so that all of them can be destroyed together once the last one
	/// lands.
	/// </summary>
	private List<GameObject> flyingFairies = new List<GameObject>();
	private bool bunnyPicked = false;	// set once a bunny has been chosen.
	private JackpotInfo[] jackpots;		// list of jackpots.
	private PickDoorInfo[] pickDoors;	// list of pick door info.
	private GameObject[] fairies;       // list of fairies.
	/// <summary>
	/// Fade timings in seconds. With the defaults, jackpots start fading in at 3.3, doors at 3.5
	/// plus 0.075 per door in hierarchy order, and the sub text at 4.75.
	/// </summary>
	public float fadeInDuration = 0.5f;
	public float delayForPan = 3f;
	public float extraDelayForJackpots = 0.3f;
	public float extraDelayForPicks = 0.5f;
	public float extraDelayPerPick = 0.075f;
	public float extraDelayForSubText = 1.75f;

	/// <summary>
	/// Applies the scale once on start. The two Unity callbacks below reapply it whenever the rect
	/// size or canvas hierarchy changes.
	/// </summary>
	void Start() 
	{
		SetCanvasScale();
	}

	public override void SetCanvasScale()
	{						
		float targetScale = 1f / CanvasInitializer.AdjustedScale; 
		float canvasScale = CanvasInitializer.AdjustedScale;		
		// The inverse canvas scale, capped at 1, so the panel is only ever shrunk. An
		// AdjustedScale of 1.25 gives 0.8, while 0.8 gives 1.25, which becomes 1.
		float defaultScaleValue = ((targetScale) < 1f) ? targetScale : 1f ;

		// Adjust scale of whole pickem game			
		base.SetCanvasScale();

		// Only the bonus pick panel gets this counter-scale; the rest of the game relies on the
		// base class scaling.
		if (bonusPickGamePanel != null)
		{	
			// We need to adjust the size of scene with Horizontal/Vertical Layout Group components attached which have problems with Canvas based scaling
			bonusPickGamePanel.transform.localScale = new Vector3(defaultScaleValue , defaultScaleValue, defaultScaleValue);
		}
	}
	void OnRectTransformDimensionsChange()
	{
		SetCanvasScale();
	}
	void OnCanvasHierarchyChanged()
	{
		SetCanvasScale();
	}      
  
    // initializes the jackpot game objects that have a pick me.
    void InitializeJackpotObjects(Dictionary<string, string> data = null)
    {
       
        // Child order under JackpotsGO defines the jackpot index. OnPickDoor uses the same index
        // for the fairy prefab and the door prize animation, so these three hierarchies must list
        // the colours in the same order.
        if (JackpotsGO != null)
        {
            int numJackpots = JackpotsGO.transform.childCount;
            // The array is rebuilt on every layout, so its length always equals the current child
            // count, including inactive children.
            jackpots = new JackpotInfo[numJackpots];
            for (int i = 0; i < numJackpots; i++)
            {
                jackpots[i].jackpotGO = JackpotsGO.transform.GetChild(i).gameObject; // jackpot  
                if (jackpots[i].jackpotGO != null && jackpots[i].jackpotGO.activeSelf == true)
                {                                   
                    // Jackpot image and texts start transparent and fade in together after the pan
                    // delay; inactive jackpots are skipped and only logged.
                    pickemFadeIn(jackpots[i].jackpotGO.GetComponent<Image>(), fadeInDuration, delayForPan + extraDelayForJackpots);
                    foreach (TMP_Text txt in jackpots[i].jackpotGO.GetComponentsInChildren(typeof(TMP_Text), true /* including inactive */ ))
                    {
                        pickemFadeIn(txt, fadeInDuration, delayForPan + extraDelayForJackpots);
                    }                    
                    // resetHeads clears the filled heads from any earlier round before the fairies
                    // start filling them again.
                    jackpots[i].pickemJackpotScript = jackpots[i].jackpotGO.GetComponent<PickemJackpot>();
                    if (jackpots[i].pickemJackpotScript)
                        jackpots[i].pickemJackpotScript.resetHeads();
                    // the text of the jackpot is to be set.
                    Transform goChildTmpt_jackpot_amt = jackpots[i].jackpotGO.transform.Find("tmpt_jackpot_amt");
                    if (goChildTmpt_jackpot_amt != null)
                    {
                        jackpots[i].tmpt_jackpot_amt = goChildTmpt_jackpot_amt.gameObject.GetComponent<TextMeshProUGUI>();
                        if (jackpots[i].tmpt_jackpot_amt != null)
                        {
                            // Prize values come from the keys "prize0", "prize1", … matching the
                            // child order. A jackpot with no key keeps whatever text it already
                            // has.
                            if (data != null && data.ContainsKey("prize" + i) == true)
                            {
                                long prize = long.Parse(data["prize" + i]);
                                // The bet multiplier uses integer division of the last wager by
                                // the base bet, falling back to 1 when there is no game or the bet
                                // is 0. A wager of 500 on a bet of 100 gives 5, so a prize of 200
                                // displays 1000.
                                long wager = (bg == null || bg.basicInfo.bet == 0) ? 1 : bg.lastWager / bg.basicInfo.bet;
                                long result = prize * wager;
                                jackpots[i].tmpt_jackpot_amt.text = Localization.GetFormattedNumber(result);
                            }   
                        }
                        else
                        {
                            Debug.Log("  ForestFairies01PickemGame.InitializeJackpotObjects jackpots[i].tmpt_jackpot_amt was null for i=" + i);
                        }
                    }
                    else
                    {
                        Debug.Log("  ForestFairies01PickemGame.InitializeJackpotObjects couldnt find tmpt_jackpot_amt!");
                    }
                }
                else
                {
                    Debug.Log(" ForestFairies01PickemGame.InitializeJackpotObjects jackpots[i].jackpotGO was null for i=" + i);
                }
            }
        }
    }
    
    // initializes the pick door game objects.
    void InitializePickDoorObjects()
    {       
        if (PicksGO != null)
        {                              
            // Unlike the jackpots, doors are not stored by child position but by the number in
            // their name.
            int numPicks = PicksGO.transform.childCount;
            pickDoors = new PickDoorInfo[numPicks];
            for (int i = 0; i < numPicks; i++)
            {
                GameObject goChild = PicksGO.transform.GetChild(i).gameObject;
                // The characters after the fourth are parsed as the array slot, so a child whose
                // name has a four-character prefix followed by 3 fills pickDoors[3]. The parsed
                // number must be below the child count, and a name without a numeric suffix throws
                // here.
                int doorName = System.Int16.Parse(goChild.name.Substring(4));
                pickDoors[doorName].doorGO = goChild;
                if (pickDoors[doorName].doorGO)
                {
                    Button pickButton = (Button)goChild.GetComponent<Button>();
                    // The door is made interactable here, and pickemFadeIn then holds it disabled
                    // until its fade ends and restores this true value. As a result, doors cannot
                    // be clicked before they are visible.
                    pickButton.interactable = true;
                    // The stagger uses the loop index, not the door number. With the defaults, the
                    // third child in the hierarchy starts at 3 + 0.5 + 2 × 0.075 = 3.65 seconds.
                    pickemFadeIn(pickDoors[doorName].doorGO.GetComponent<Image>(), fadeInDuration, delayForPan + extraDelayForPicks + i * extraDelayPerPick);
                    // Each door holds one AnimateImages per colour. The order returned here is the
                    // order that OnPickDoor indexes with the colour index.
                    Component[] scripts = pickDoors[doorName].doorGO.GetComponentsInChildren(typeof(AnimateImages), true /* including inactive */);
                    pickDoors[doorName].doorScripts = new AnimateImages[scripts.Length];
                    for (int j = 0; j < scripts.Length; j++)
                    {
                        pickDoors[doorName].doorScripts[j] = scripts[j] as AnimateImages;
                        if (pickDoors[doorName].doorScripts[j])
                        {
                            // All prize animations are hidden, stopped and rewound so that a door
                            // shows nothing until it is picked.
                            pickDoors[doorName].doorScripts[j].gameObject.SetActive(false);
                            pickDoors[doorName].doorScripts[j].animatem = false;
                            pickDoors[doorName].doorScripts[j].reset();
                        }
                        else
                        {
                            Debug.Log(" ForestFairies01PickemGame.InitializePickDoorObjects pickDoors[i].doorScripts[j] was null! for i=" + i +" j=" + j);
                        }
                    }                                          
                }
                else
                {
                    Debug.Log(" ForestFairies01PickemGame.InitializePickDoorObjects pickDoors[i].doorGO was null! for i=" + i);
                }
            }
        }
    }
  
    // initializes the fairy objects.
    void InitializeFairyObjects()
    {
        if (FairyPrefabs != null)
        {
            int numFairies = FairyPrefabs.transform.childCount;
            // Prefab order is the colour order; these are templates that are cloned per pick,
            // never shown themselves.
            fairies = new GameObject[numFairies];
            for (int i = 0; i < numFairies; i++)
            {
                fairies[i] = FairyPrefabs.transform.GetChild(i).gameObject;            
                fairies[i].SetActive(false);
            }            
        }
        // Clones from an earlier round are forgotten here; they are destroyed in OnReachTarget
        // when the round ends.
        flyingFairies.Clear();
        // Subscribes to the static landing event. OnReachTarget removes this handler when the
        // count reaches zero, so each layout adds exactly one subscription for the round.
        FairyFlying.OnReachTarget += OnReachTarget;
    }
    // Layout the pickem game.  The data will have the layout data.
    bool layoutPickem(BaseGame bg, Dictionary<string, string> data = null)
    {
        // Sets up the door-picking round; OnPickBunny calls it 2 seconds after a bunny is chosen
        // whose prize is the pick game.
        bool res = true;
        // Works through the game's current pickem instance rather than this, so texts and panels
        // land on the object registered with the base game.
        ForestFairies01PickemGame pickemGame = (ForestFairies01PickemGame)bg.pickemGame;

        // Missing message keys leave the existing text untouched, because empty strings are not
        // written.
        string msg1 = (data != null && data.ContainsKey("main1")) ? data["main1"] : ""; // collect_of complete the blank with a cherry_dress completes
        string msg2 = (data != null && data.ContainsKey("main2")) ? data["main2"] : ""; // picks_left:
        string msg3 = (data != null && data.ContainsKey("sub")) ? data["sub"] : "";  	// sub        
        if (msg1 != "" && pickemGame.gameTmptMain1)
        {
            pickemGame.gameTmptMain1.text = msg1;
        }        
        if (msg2 != "" && pickemGame.gameTmptMain2)
        {
            pickemGame.gameTmptMain2.text = msg2;
        }        
        if (msg3 != "" && pickemGame.gameTmptSub)
        {            
            pickemGame.gameTmptSub.text = msg3;
        }             
        // layout pickem game
        pickemGame.gameObject.SetActive(true);
        pickemGame.pickemPanel.SetActive(true);
        pickemGame.outroPanel.SetActive(false);
        // Only the picking panel is visible during the round; the bunny panel and the outro are
        // hidden.
        pickemGame.bonusPickGamePanel.SetActive(false);

        // fade in

        
        if (pickemGame.gameTmptSub)
            pickemFadeIn(pickemGame.gameTmptSub, fadeInDuration, delayForPan + extraDelayForSubText);
        
        // The running win starts at 0; the real payout is computed later in layoutOutro.
        pickemGame.totalWin = 0;
        if (pickemGame.gameTmptAmt != null)
        {
            pickemGame.gameTmptAmt.text = Localization.GetFormattedNumber(pickemGame.totalWin);
        }
        // This first value only feeds the picks counter text. It is then replaced below by the
        // number of picks the round will count down.
        pickemGame.numPicks = (data.ContainsKey("numPrizes") == true) ? int.Parse(data["numPrizes"]) : pickemGame.picks.Count;
        if (pickemGame.gameTmptPicks != null)
        {
            pickemGame.gameTmptPicks.text = Localization.GetFormattedNumber(pickemGame.numPicks);        
        }                               
        pickemGame.pickOrder = 0;

        // This value is what OnReachTarget decrements, one per landed fairy, and the round ends at
        // 0. When the key is missing, 4 picks are expected.
        pickemGame.numPicks = (data.ContainsKey("numPickBonusGameOutcomePicks") == true) ? int.Parse(data["numPickBonusGameOutcomePicks"]) : 4;
        InitializeJackpotObjects(data);
        InitializePickDoorObjects();
        InitializeFairyObjects();                

        return res;
    }
    // Called when a pick door has been picked.
    // Finds the colorIndex of the color picked.        
    public void OnPickDoor(string doorName)
    {
        // A door whose button is already non-interactable was clicked before, so the call returns.
        // If the lookup throws, for example on an unparsable name, the error is only logged and
        // the method carries on.
        try
        {
            Button b1 = Common.SafeComponent(pickDoors[System.Int32.Parse(doorName)].doorGO, typeof(Button)) as Button;
            if (b1.interactable == false)
            {
                Debug.Log(" ForestFairies01PickemGame doorName=" + doorName + " OnPickDoor wat? " );
                return; // double click here.
            }
        }
        catch(System.Exception e)
        {
            Debug.Log(" ForestFairies01PickemGame " + doorName + " OnPickDoor wat? e=" + e.ToString());
        }       
        // Reads the pick limit again from the data, with a default of 0. Without the key, every
        // click returns here.
        int numPicks = (data != null && data.ContainsKey("numPickBonusGameOutcomePicks")) ? int.Parse(data["numPickBonusGameOutcomePicks"]) : 0;
        if (pickOrder >= numPicks)
        {
            return;
        }

        // find the colorIndex of the pick.
        int d = int.Parse(doorName);
        // The door name is the same number that InitializePickDoorObjects used as the array slot.
        PickDoorInfo doorInfo = pickDoors[d];        
        if (doorInfo.doorGO != null)
        {
            // Mark the button as invalid to prevent clicking again.
            Button pickButton = Common.SafeComponent(doorInfo.doorGO, typeof(Button)) as Button;
            if (pickButton)
            {
                // Disabling the button first stops a second click on the same door during the
                // animations that follow.
                pickButton.interactable = false;
            }
            else
            {
                Debug.Log(" ForestFairies01PickemGame.OnPickDoor doorName=" + doorName + " pickButton was null!");
            }

            // The colour is found by matching the current pick's prize text ("pick" + pickOrder)
            // against each "prize" + i. The comparison is on strings, and if two jackpots share a
            // prize value, the first index wins. No match leaves -1, and the pick is only logged.
            int colorIndex = -1;
            if (data != null && data.ContainsKey("pick" + pickOrder))
            {
                // The loop bound comes from numPickBonusGameOutcomePaytablePrizes, so every prize0
                // to prize(n-1) key must exist or the lookup throws.
                int numPrizes = int.Parse(data["numPickBonusGameOutcomePaytablePrizes"]);
                for (int i = 0; i < numPrizes; i++)
                {
                    if (data["prize" + i] == data["pick" + pickOrder])
                    {    
                        colorIndex = i;
                        break;
                    }
                }
            }
            
            // spawn fairy and explode of colorIndex is >= 0.
            if (colorIndex >= 0)
            {
                // The colour index selects the fairy prefab, the jackpot and the door animation,
                // so it must be in range for all three arrays.
                if (fairies != null && fairies.Length > colorIndex)
                {
                    GameObject fairyGO = null;                    
                    GameObject fairyPrefab = fairies[colorIndex];
                    if (fairyPrefab != null)
                    {
                        // Spawn fairy
                        fairyGO = (GameObject)Instantiate(fairyPrefab, doorInfo.doorGO.transform);
                        fairyGO.ReapplyShaders();
                        if (fairyGO != null)
                        {
                            // The colour index is prefixed to the clone's name.
                            fairyGO.name = colorIndex.ToString() + fairyGO.name;                            
                            // The clone is listed before its target is set, so the head search
                            // below also scans the new fairy itself.
                            flyingFairies.Add(fairyGO);
                            fairyGO.SetActive(true);
                            // Make the fairy spawned fly towards the next available head of the jackpot.
                            FairyFlying flying = fairyGO.GetComponent<FairyFlying>();
                            if (flying != null)
                            {                                
                                // Set the target head object.
                                if (jackpots != null && jackpots.Length > colorIndex && jackpots[colorIndex].pickemJackpotScript != null)
                                {
                                    // The jackpot script proposes a head. The loop then moves the
                                    // choice whenever another flying fairy already aims at that
                                    // head, because heads only become active on landing and
                                    // several fairies can be in flight at once.
                                    GameObject nextHeadGenerated = jackpots[colorIndex].pickemJackpotScript.getNextAvailableHead();
                                    GameObject prevHeadGenerated = null;
                                    // The loop repeats until a full pass over the fairies leaves
                                    // the choice unchanged. If no head is free, the target ends up
                                    // null.
                                    while (prevHeadGenerated != nextHeadGenerated)
                                    {
                                        prevHeadGenerated = nextHeadGenerated;
                                        for (int j = 0; j < flyingFairies.Count; j++)
                                        {
                                            if (flyingFairies[j] &&
                                                flyingFairies[j].GetComponent<FairyFlying>() &&
                                                flyingFairies[j].GetComponent<FairyFlying>().targetGO == nextHeadGenerated)
                                            {
                                                bool foundHead = false;
                                                // The fallback takes the first head that exists, is
                                                // still inactive (unfilled) and is not aimed at by
                                                // any flying fairy.
                                                int numHeads = jackpots[colorIndex].pickemJackpotScript.heads.Length;
                                                for (int k = 0; k < numHeads; k++)
                                                {
                                                    GameObject nextHead = jackpots[colorIndex].pickemJackpotScript.heads[k];
                                                    if (nextHead != null && nextHead != nextHeadGenerated && nextHead.activeSelf == false && !isHeadTargeted(nextHead))
                                                    {
                                                        nextHeadGenerated = nextHead;
                                                        foundHead = true;
                                                        break;
                                                    }                                                   
                                                }
                                                if (foundHead == false)
                                                {
                                                    nextHeadGenerated = null;
                                                    break;
                                                }

                                            }
                                        }
                                    }

                                    // The target is set even when it is null; OnReachTarget logs a
                                    // null target and still counts the landing.
                                    flying.setTargetObject(nextHeadGenerated);
                                    // Show the prize.
                                    if (colorIndex < doorInfo.doorScripts.Length && doorInfo.doorScripts[colorIndex] != null)
                                    {                                        
                                        doorInfo.doorScripts[colorIndex].gameObject.SetActive(true);
                                        doorInfo.doorScripts[colorIndex].animatem = true;
                                        if (gameTmptSub)
                                        {
                                            // The sub text stays visible only while more than one
                                            // landing is still outstanding in numPicks.
                                            gameTmptSub.gameObject.SetActive(this.numPicks > 1);
                                        }                                       
                                        // pickOrder advances only when the door's prize animation
                                        // could be shown. On any earlier failure the same "pick"
                                        // key is used for the next door.
                                        pickOrder++;
                                    }
                                    else
                                    {
                                        Debug.Log(" ForestFairies01PickemGame.OnPickDoor doorInfo.doorScripts[colorIndex] was null for colorIndex=" + colorIndex + " pickOrder=" + pickOrder + " and doorName=" + doorName);
                                    }
                                }
                                else
                                {
                                    Debug.Log(" ForestFairies01PickemGame.OnPickDoor problem with jackpot something was null colorIndex=" + colorIndex + " pickOrder=" + pickOrder + " and doorName=" + doorName);
                                }
                            }
                            else
                            {
                                Debug.Log(" ForestFairies01PickemGame.OnPickDoor flying was null for pickOrder=" + pickOrder + " and doorName=" + doorName);
                            }                                                        
                        }
                        else
                        {
                            Debug.Log(" ForestFairies01PickemGame.OnPickDoor fairy was null for colorIndex=" + colorIndex + " pickOrder=" + pickOrder + " and doorName=" + doorName);
                        }                        
                    }
                    else
                    {
                        Debug.Log(" ForestFairies01PickemGame.OnPickDoor fairyPrefab was null! for colorIndex=" + colorIndex);
                    }
                }               
                else
                {
                    Debug.Log(" ForestFairies01PickemGame.OnPickDoor fairies was null for colorIndex=" + colorIndex + " pickOrder=" + pickOrder + " and doorName=" + doorName);
                }
            }
            else
            {
                Debug.Log(" ForestFairies01PickemGame.OnPickDoor colorIndex was negative for colorIndex=" + colorIndex + " pickOrder=" + pickOrder + " and doorName=" + doorName);
            }            
        }
        else
        {
            Debug.Log(" ForestFairies01PickemGame.OnPickDoor doorGO was null for pickOrder=" + pickOrder + " and doorName=" + doorName);
        }        
    }    
    // Returns true if a flying fairy is already aimed at the given head.
    private bool isHeadTargeted(GameObject head)
    {
        // A clone that has already been destroyed tests as false and is skipped.
        for (int j = 0; j < flyingFairies.Count; j++)
        {
            FairyFlying ff = flyingFairies[j] ? flyingFairies[j].GetComponent<FairyFlying>() : null;
            if (ff && ff.targetGO == head)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Shows the result screen. OnReachTarget calls it after the round's last landing, once the
    /// jackpot reveal finishes or straight away when no jackpot is full.
    /// </summary>
    bool layoutOutro()
    {
        // Like layoutPickem, this writes to the base game's registered pickem instance. It reads
        // the inherited data dictionary and game reference, not parameters.
        ForestFairies01PickemGame pickemGame = (ForestFairies01PickemGame)bg.pickemGame;

        string outroMsg1 = (data != null && data.ContainsKey("outro_main1")) ? data["outro_main1"] : ""; // collect_of complete the blank with a cherry_dress completes
        string outroMsg2 = (data != null && data.ContainsKey("outro_sub")) ? data["outro_sub"] : "";  // sub        
        string outroAmt = (data != null && data.ContainsKey("outro_amt")) ? data["outro_amt"] : "";    // amount won for completing
        string outroOk = (data != null && data.ContainsKey("outro_button_ok")) ? data["outro_button_ok"] : ""; // text for ok button.
        

        if (outroMsg1 != "" && pickemGame.outroTmptMain1)
        {
            pickemGame.outroTmptMain1.text = outroMsg1;
        }
        if (outroMsg2 != "" && pickemGame.outroTmptSub)
        {
            pickemGame.outroTmptSub.text = outroMsg2;
        }

        // A missing "outro_amt" gives a payout of 0. A non-numeric value throws here, before any
        // panel changes.
        long amt = (outroAmt != "") ? long.Parse(outroAmt) : 0;
        // This is the same bet multiplier used for the jackpot labels, so the amount shown on a
        // jackpot and the outro amount scale the same way.
        long wager = (bg == null || bg.basicInfo.bet == 0) ? 1 : bg.lastWager / bg.basicInfo.bet;  // lastWager has the last wager amount.
        long result = amt * wager ;

        if (outroAmt != "" && pickemGame.outroTmptAmt)
        {            
            pickemGame.outroTmptAmt.text = Localization.GetFormattedNumber(result);
        }
        // Both the local total and the base game's lastPayout are set here. The close handler
        // later reads lastPayout to decide whether to start a win celebration.
        pickemGame.totalWin = result;
        bg.lastPayout = result;
        if (outroOk != "" && pickemGame.outroButtonOk)
        {
            pickemGame.outroButtonOk.text = outroOk;
        }
        // The free-spins texts from the bunny stage are hidden so they cannot show through behind
        // the outro.
        if (pickemGame.bonusPickTmptMain2)
        {
            pickemGame.bonusPickTmptMain2.gameObject.SetActive(false);
        }
        if (pickemGame.bonusPickTmptAmt)
        {
            pickemGame.bonusPickTmptAmt.gameObject.SetActive(false);
        }
        // This is a hack, by some reason this button is interactible when entering here.
        if (bonusPickGamePanel != null)
        {
            Button b = bonusPickGamePanel.GetComponent<Button>();
            if (b)
                b.interactable = false;
        }

        // Show the outro.
        pickemGame.gameObject.SetActive(true);
        // The picking panel fades out while the outro fades in over the same second, rather than
        // switching instantly.
        pickemGame.bonusPickGamePanel.SetActive(false);
        pickemGame.pickemPanel.FadeOut(1.0f);                  
        pickemGame.outroPanel.FadeIn(1.0f);
        // Moves the slot game into its bonus summary state; it stays there until the outro is
        // closed.
        bg.setState(SlotState.bonusgamesummary);
        return true;
    }
    /// <summary>
    /// Handler for the static FairyFlying event. Each landing fills its head, hides the fairy and
    /// counts one pick down; the last landing starts the reveal and then the outro.
    /// </summary>
    void OnReachTarget(GameObject fairygo, GameObject targetgo)
    {    
        if (targetgo != null)
        {
            targetgo.SetActive(true);
        }
        else
        {
            Debug.Log(" ForestFairies01PickemGame.OnReachTarget targetgo was null!");
        }
        if (fairygo != null)
        {
            fairygo.SetActive(false);
        }
        else
        {
            Debug.Log(" ForestFairies01PickemGame.OnReachTarget fairygo was null!");
        }
        // numPicks counts landings, not clicks, so the round ends only after every fairy has
        // arrived.
        numPicks--;
        if (numPicks <= 0)
        {
            // The count is clamped at 0 and the handler is removed, so landings after the end
            // cannot trigger a second reveal.
            numPicks = 0;                       
            FairyFlying.OnReachTarget -= OnReachTarget;
            // The clones are destroyed only now, because the head search in OnPickDoor needs them
            // while any are in flight.
            CommonExtensions.CommonExtensions.DestroyAll(flyingFairies);
            flyingFairies.Clear();            
            GameObject winningJackpot = null;            
            // The winner is the first jackpot in child order whose heads are all filled.
            for (int i = 0; i <  jackpots.Length; i++)
            {
                if (jackpots[i].pickemJackpotScript && jackpots[i].pickemJackpotScript.allHeadsFilled())
                {
                    winningJackpot = jackpots[i].jackpotGO;
                    break;
                }
            }

            // Show the full screen reveal animation of the winning jackpot object.            
            if (winningJackpot != null)
            {
                // Moving the whole jackpots container to the end of its parent draws it above the
                // other panels during the enlargement.
                JackpotsGO.transform.SetAsLastSibling(); // guarantees that the winningJackpot will be revealved above other jackpot prefabs.

                // The default scale of 4 is used when the jackpot has no RectTransform.
                float x = 4f;
                RectTransform rt = winningJackpot.GetComponent<RectTransform>();
                if (rt != null)
                {
                    Rect canvasRect = rt.rect;
                                                           
                    // Calculate scale factor
                    float screenPercentage = 0.8f;
                    // Scales the jackpot to fill 80% of the screen on its tighter axis. For a
                    // 1920×1080 screen and a 600×400 jackpot, the factors are 2.56 and 2.16, so
                    // 2.16 is used; for a 300×200 jackpot, they are 5.12 and 4.32, which clamps to
                    // 4.
                    float scaleFactorX = (CanvasInitializer.ScreenWidth * screenPercentage) / rt.rect.width;
                    float scaleFactorY = (CanvasInitializer.ScreenHeight * screenPercentage) / rt.rect.height;
                    x = Mathf.Min(scaleFactorX, scaleFactorY);
                    x = Mathf.Clamp(x, 2f, 4f); // keep within range.                                                                       
                }

                // Timeline: from 0 to 0.8 seconds, the jackpot moves to world x and y 0 and grows;
                // from 1.8 to 2.0 seconds, every image and text under it fades out; at 2.0 seconds
                // the outro is laid out and free spinning is cleared.
                Sequence s = DOTween.Sequence();
                s.Insert(0f, winningJackpot.transform.DOMoveX(0, 0.8f));
                s.Insert(0f, winningJackpot.transform.DOMoveY(0, 0.8f));
                s.Insert(0f, winningJackpot.transform.DOScaleX(x, 0.8f));
                s.Insert(0f, winningJackpot.transform.DOScaleY(x, 0.8f));
                
                Image[] images = winningJackpot.GetComponentsInChildren<Image>();
                TMP_Text[] tmpts = winningJackpot.GetComponentsInChildren<TMP_Text>();
                foreach(Image i in images)
                {
                    s.Insert(1.8f, i.DOFade(0f, 0.2f));
                }
                foreach (TMP_Text t in tmpts)
                {
                    s.Insert(1.8f, t.DOFade(0f, 0.2f));
                }       
                
                s.InsertCallback(2f, () => {
                   layoutOutro();
                   bg.freeSpinning = false;  // over.
                   bg.freespinPending = false; // over.
               });
            }
            else
            {
                Debug.Log(" ForestFairies01PickemGame.OnReachTarget winningJackpot was null!");
                // With no full jackpot there is no reveal, so the outro follows immediately with
                // the same end-of-bonus flags.
                layoutOutro();
                bg.freeSpinning = false;  // over.
                bg.freespinPending = false; // over.
            }
            
        }     
    }

    // Layout the pick-me games.
    // This is a hook for when a game layout differs from the default layout provided in the base class - PickemGame .
    public override bool layoutPickemGame(BaseGame bg, Dictionary<string, string> data)
    {
        // Entry point for the bonus feature: it shows the two bunny buttons with hidden labels and
        // resets the pick guard.
        bool res = true;
       
        // Texts are written to the registered pickem instance; the free-spins number is stored now
        // but shown only if the free-spins branch is taken.
        ForestFairies01PickemGame pickemGame = (ForestFairies01PickemGame)bg.pickemGame;
        string bonusPickMsg1 = (data != null && data.ContainsKey("main1")) ? data["main1"] : "";     // collect_of complete the blank with a cherry_dress completes
        string bonusPickMsg2 = (data != null && data.ContainsKey("main2")) ? data["main2"] : "";     // freespins.
        string bonusPickYourNumber = (data != null && data.ContainsKey("fs_count")) ? data["fs_count"] : "";  // 4

        if (bonusPickMsg1 != "" && pickemGame.bonusPickTmptMain1)
        {
            pickemGame.bonusPickTmptMain1.text = bonusPickMsg1;
        }
        if (bonusPickMsg2 != "" && pickemGame.bonusPickTmptMain2)
        {
            pickemGame.bonusPickTmptMain2.text = bonusPickMsg2;
        }
        if (bonusPickYourNumber != "" && pickemGame.bonusPickTmptAmt)
        {
            pickemGame.bonusPickTmptAmt.text = bonusPickYourNumber;
        }
        // Only the first message is visible at the start; the second message and the spin count
        // are revealed by OnPickBunny's free-spins branch.
        if (pickemGame.bonusPickTmptMain2)
        {
            pickemGame.bonusPickTmptMain2.gameObject.SetActive(false);
        }
        if (pickemGame.bonusPickTmptAmt)
        {
            pickemGame.bonusPickTmptAmt.gameObject.SetActive(false);
        }
        if (pickemGame.bonusPickTmptMain1)
        {
            pickemGame.bonusPickTmptMain1.gameObject.SetActive(true);
        }
        // Clearing the guard allows exactly one bunny pick for this layout.
        pickemGame.bunnyPicked = false;
        showBunny("Button1");
        showBunny("Button2");
        revealBunnyButtonDesc("Button1",false);
        revealBunnyButtonDesc("Button2",false);
        // The panel's own button stays non-interactable until OnPickBunny's free-spins branch
        // enables it, so a click on the panel cannot act before a result is shown.
        Button b = bonusPickGamePanel.GetComponent<Button>();
        if (b)
            b.interactable = false;


        // Show the bonus pick panel.
        pickemGame.gameObject.SetActive(true);
        pickemGame.pickemPanel.SetActive(false);
        pickemGame.outroPanel.SetActive(false);
        // Only the bunny panel is active at this point; the picking panel and the outro are
        // hidden.
        pickemGame.bonusPickGamePanel.SetActive(true);
        return res;
    }
    /// <summary>
    /// Finds a direct child of the bonus panel by name and toggles it; a missing panel or child is
    /// ignored.
    /// </summary>
    void showBunny(string button, bool show = true)
    {
        GameObject bunny = (bonusPickGamePanel && bonusPickGamePanel.transform.Find(button)) ? bonusPickGamePanel.transform.Find(button).gameObject : null;
        if (bunny)
        {
            bunny.SetActive(show);
        }
    }
    /// <summary>
    /// Shows or hides the "tmpt_desc" child of a bunny button, and optionally writes text into it.
    /// </summary>
    void revealBunnyButtonDesc(string button, bool active = true, string str = null)
    {
        GameObject bunny = (bonusPickGamePanel && bonusPickGamePanel.transform.Find(button)) ? bonusPickGamePanel.transform.Find(button).gameObject : null;
        if (bunny)
        {
            GameObject temp = (bunny.transform.Find("tmpt_desc")) ? bunny.transform.Find("tmpt_desc").gameObject : null;                        
            if (temp)
            {
                temp.SetActive(active);
            }
            // Text is written only when a non-empty string is passed, so calling with the default
            // null just toggles visibility.
            if ((str != null) && (str != "") && (str != string.Empty) && (temp.GetComponent<TextMeshProUGUI>() != null))
            {
                temp.GetComponent<TextMeshProUGUI>().text = str;
            }
        }
    }
    /// <summary>
    /// Handles the bunny choice. The chosen button shows the awarded prize at once, the other
    /// button shows the alternative after 0.75 seconds, and the result is acted on after 2 seconds.
    /// </summary>
    public void OnPickBunny(string bunnyName)
    {   
        // Repeated clicks on either bunny are ignored after the first; layoutPickemGame is the
        // only place the flag is cleared.
        if (bunnyPicked)
        {
            return;
        }
        bunnyPicked = true;
        string prizeName = data["prize_name"];
        string pickgame = "PICK GAME";
        string freespins = "FREE SPINS";
        string revealImmediately;
        string revealAfterTime;
        // Any prize name other than the two pick-game spellings labels the chosen bunny as free
        // spins.
        if (prizeName == "pickgame" || prizeName == "pick_game" )
        {
            revealAfterTime = pickgame;
            revealImmediately = freespins;
        }
       else
        {
            revealAfterTime = freespins;
            revealImmediately = pickgame;
        }        
        // Immediately show the button description of the chosen bunny.
        revealBunnyButtonDesc("Button" + bunnyName , true, revealAfterTime);
        // Any name other than "1" makes the other button Button1, so names are expected to be "1"
        // or "2".
        Run.After(0.75f, () => {
            revealBunnyButtonDesc("Button" + ((bunnyName == "1") ? "2" : "1"), true, revealImmediately);
        });       
       
       // Act on result after 2 seconds.
        Run.After(2f, () => {            
            switch (prizeName)
            {
                case "pickgame":
                case "pick_game":
                   
                    // Passes the inherited game reference and data into the round setup, which
                    // switches from the bunny panel to the picking panel.
                    layoutPickem(bg, data);
                    break;

                case "free_spins":
                    // hide the Button1 and Button2 objects.
                    GameObject go = (bonusPickGamePanel && bonusPickGamePanel.transform.Find("Button1")) ? bonusPickGamePanel.transform.Find("Button1").gameObject : null;
                    if (go)
                    {
                        go.SetActive(false);
                    }
                    go = (bonusPickGamePanel && bonusPickGamePanel.transform.Find("Button2")) ? bonusPickGamePanel.transform.Find("Button2").gameObject : null;
                    if (go)
                    {
                        go.SetActive(false);
                    }
                    // Show the number of free spins to play.
                    if (bonusPickTmptMain1)
                    {
                        bonusPickTmptMain1.gameObject.SetActive(false);
                    }
                    if (bonusPickTmptMain2)
                    {
                        bonusPickTmptMain2.gameObject.SetActive(true);
                    }
                    if (bonusPickTmptAmt)
                    {
                        bonusPickTmptAmt.gameObject.SetActive(true);
                    }
                    // make the 'bonusPickGamePanel' clickable, after which it will close the pick game panel.
                    Button b = bonusPickGamePanel.GetComponent<Button>();
                    if (b)
                        b.interactable = true;
                    break;

                // An unknown prize name only logs, leaving the panel with both labels shown and no
                // way forward from here.
                default:
                    Debug.Log(" ForestFairies01PickemGame OnPickBunny unk! bunnyName=" + bunnyName + "prizeName=" + prizeName);
                    break;
            }            
        });        
    }    
    /// <summary>
    /// Closes the bonus after a free-spins award: it hides this object and lets SlotWins continue.
    /// </summary>
    public void OnCloseBonusPickPanel()
    {
        this.gameObject.SetActive(false);
        // Close the pickem panel.
        SlotWins slotWins = Common.SafeComponent(bg.gameObject, typeof(SlotWins)) as SlotWins;
        if (slotWins)
        {
            slotWins.OnPickemGameClosed();
        }
    }
    /// <summary>
    /// Closes the outro and returns control to the slot game, then destroys the pick-game objects.
    /// </summary>
    public void OnCloseForestFairiesPickemGameOutro()
    {
        if (outroPanel)
        {
            outroPanel.SetActive(false);
        }
        
        // The screen orientation is released before the base game resumes its win-playing state.
        unlockScreenOrientation();       
        
        bg.SetPlayingWinsState();

        SlotWins slotWins = Common.SafeComponent(bg.gameObject, typeof(SlotWins)) as SlotWins;
        // Closing notifies SlotWins before the celebration starts. The celebration itself runs on
        // BigWinEffects, so it keeps running after this object is destroyed below.
        if (slotWins)
        {
            slotWins.OnPickemGameClosed();
        }
        
        // The celebration uses the payout stored by layoutOutro, and only runs when that payout is
        // positive.
        if (bg.lastPayout > 0)
        {
            StartCoroutine(bg.startWinCelebration(bg.lastPayout));
        }

        // Destroy the prefabs
        this.gameObject.SetActive(false);
        // Both this object and the registered pickem instance are destroyed, and the reference is
        // cleared so the base game no longer points at a destroyed object.
        Destroy(this.gameObject);
        if (bg.pickemGame != null)
        {
            Destroy(bg.pickemGame.gameObject);
        }
        bg.pickemGame = null;
    }

    /// <summary>
    /// Fades an image from transparent to opaque after a delay. While the fade runs, a Button on
    /// the same object is disabled and then restored to its earlier state.
    /// </summary>
    void pickemFadeIn(Image img,float fadeInDuration, float delayBeforeFadeInStarts)
    {                  
        // The button's state is captured before it is disabled, so the completion callback
        // restores the real prior state.
        Button btn = img.gameObject.GetComponent<Button>();
        bool wasInteractable = false;
        if (btn != null)
        {
            wasInteractable = btn.interactable; // keep previous state to set it later on.
            btn.interactable = false;           // Temporarily disable buttons.
        }
        
        // Alpha is forced to 0 before activation, so the object never flashes at full opacity for
        // a frame.
        GameEffects.changeAlpha(img, 0);  // set clear.
        img.gameObject.SetActive(true);
        // The delay is part of the tween. The object is active but invisible, and its button stays
        // disabled, until the delay plus the fade duration has passed.
        img.DOFade(1, fadeInDuration)
            .SetDelay(delayBeforeFadeInStarts)
            .OnComplete(() => {
                if (btn != null)
                {
                    btn.interactable = wasInteractable; // reset interactivity to original state.
                }
            });
    }
    /// <summary>
    /// Same fade-in as the image overload, applied to a TextMeshPro text and any Button on its
    /// object.
    /// </summary>
    void pickemFadeIn(TMP_Text txt, float fadeInDuration, float delayBeforeFadeInStarts)
    {
        
        Button btn = txt.gameObject.GetComponent<Button>();
        bool wasInteractable = false;
        if (btn != null)
        {
            wasInteractable = btn.interactable; // keep previous state to set it later on.
            btn.interactable = false;           // Temporarily disable buttons.
        }

        GameEffects.changeAlpha(txt, 0);  // set clear.
        txt.gameObject.SetActive(true);
        txt.DOFade(1, fadeInDuration)
            .SetDelay(delayBeforeFadeInStarts)
            .OnComplete(() => {
                if (btn != null)
                {
                    btn.interactable = wasInteractable; // reset interactivity to original state.
                }
            });
    }
}
