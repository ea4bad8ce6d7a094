/*
 * Runs a pick-em bonus round: the player taps pick buttons, each revealed color adds a head to one
 * jackpot, and the first jackpot with all heads filled is zoomed to the centre before an outro
 * panel shows the wager-scaled payout. layoutPickemGame is the entry point; it calls layoutPickem,
 * which fills texts from the data dictionary, resets the counters, builds the jackpots and
 * pickInfos arrays from child objects, fades them in and opens the curtain. OnPick maps the
 * outcome for the current pick to a prize index and starts that color's AnimateImages, renamed to
 * that index. The static finished event then calls back with that name. When the pick counter
 * reaches zero, the handler unsubscribes, picks the winner and shows the outro. The outro close
 * path hides everything behind a curtain close and reopen, hands control back to the base game and
 * destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using static Common;
using TMPro;
using UnityEngine.EventSystems;
using CommonExtensions;

using System;


/// <summary>
/// Holds the per-round arrays built at layout time; jackpot entries follow child order, while pick
/// entries follow the number in each pick's name.
/// </summary>
public class Eight88RichesPickemGame : PickemGame
{
	// jackpots & picks objects are under the JackpotsGO & PicksGO objects respectively.
	public GameObject JackpotsGO = null;
	/// <summary>
	/// Children here must be named "Pick" followed by digits, because InitializePickObjects parses
	/// everything after the first four characters as the slot index.
	/// </summary>
	public GameObject PicksGO = null;

	/// <summary>
	/// One entry per child of JackpotsGO in child order; the index also serves as the prize index,
	/// so jackpots[i] shows "prize"+i and receives a head when an animation named i finishes.
	/// </summary>
	JackpotInfo[] jackpots = null;
	/// <summary>
	/// Indexed by the number parsed from each pick object's name, not by child order; OnPick looks
	/// entries up with the same number taken from pickName.
	/// </summary>
	PickInfo[] pickInfos = null;

  public GameObject CurtainAnimation;
  public GameObject PickemJackpotWinAnimation;

  public float fadeInDuration = 0.5f;
  public float extraDelayForJackpots = 0.3f;
  /// <summary>
  /// Pick i starts fading in at extraDelayForPicks + i*extraDelayPerPick, so with the defaults pick
  /// 4 starts at 0.5 + 4*0.075 = 0.8 s.
  /// </summary>
  public float extraDelayForPicks = 0.5f; //here to prevent a double-click problem.
  public float extraDelayPerPick = 0.075f;
  public float extraDelayForSubText = 1.75f;

	void Start()
	{
		SetCanvasScale();
		// The event is static, so this handler receives every AnimateImages finish while
		// subscribed; it is removed in OnDestroy and again after the last pick resolves.
		AnimateImages.OnAnimateImagesAnimationFinished += OnAnimateImagesAnimationFinished;
	}

	void OnDestroy()
	{
		AnimateImages.OnAnimateImagesAnimationFinished -= OnAnimateImagesAnimationFinished;
	}


	//NOTE: here we scale so that the game fits in a 16:9 window (1920x1080)
	public override void SetCanvasScale()
	{
		// With AdjustedScale 1.25 this gives 0.8, and with AdjustedScale 0.8 it gives 1.25.
		float scaleForLongScreen = 1f/CanvasInitializer.AdjustedScale;
		float scaleForWideScreen = CanvasInitializer.AdjustedScale;
		float scaleToUse = (((CanvasInitializer.ScreenWidth > CanvasInitializer.ScreenHeight))? scaleForLongScreen : scaleForWideScreen);
		// Panels use scaleForLongScreen capped at 1, so they can shrink but never grow: 0.8 stays
		// 0.8, while 1.25 becomes 1.
		scaleToUse = ((scaleForLongScreen < 1f) ? scaleForLongScreen : 1f);

		if (pickemPanel != null)
			pickemPanel.transform.localScale = new Vector3(scaleToUse,scaleToUse,1f);
		
		if (outroPanel != null)
			outroPanel.transform.localScale = new Vector3(scaleToUse,scaleToUse,1f);

    if (CurtainAnimation != null)
	  {
  		// The curtain is stretched only vertically, and by the uncapped factor, so it can grow
  		// past 1 even when the panels do not.
  		CurtainAnimation.transform.localScale = new Vector3(1f, scaleForLongScreen, 1f);

      if (scaleForLongScreen > 1f)
      {
        TweenAnimation tweenAnimation = CurtainAnimation.GetComponent<TweenAnimation>();

        foreach (TweenInfo tweenInfo in tweenAnimation.Tweens)
        {
          if (tweenInfo.TweenType == TweenInfo.TWEEN_TYPE.MOVE)
          {
            // Only move tweens whose start or end y is exactly 2560 are retargeted to the screen
            // height. The tween data is changed in place, so a later call only touches values that
            // still equal 2560.
            if (tweenInfo.EndPosition.y == 2560f)
            {
              tweenInfo.EndPosition.y = CanvasInitializer.ScreenHeight;
            }
            if (tweenInfo.StartPosition.y == 2560f)
            {
              tweenInfo.StartPosition.y = CanvasInitializer.ScreenHeight;
            }
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Unity calls this when the rect size changes, so the scale is recomputed after a resize or
  /// rotation.
  /// </summary>
  void OnRectTransformDimensionsChange()
  {
    SetCanvasScale();
  }

  /// <summary>
  /// Re-runs the scaling when the object moves under a different canvas.
  /// </summary>
  void OnCanvasHierarchyChanged()
  {
    SetCanvasScale();
  }

  /**
  * Initialize the jackpot objects in the JackpotsGO gameobject.  
  * data isn't passed in when we are doing testing studio setup for it.
  **/
  void InitializeJackpotObjects(Dictionary<string, string> data = null)
  {
		if (JackpotsGO != null)
		{
			int numChildren = JackpotsGO.transform.childCount;
			jackpots = new JackpotInfo[numChildren];
			for (int i = 0; i < numChildren; i++)
			{
				jackpots[i].jackpotGO = JackpotsGO.transform.GetChild(i).gameObject;
				// Inactive children stay in the array with only jackpotGO set, which keeps each
				// slot's index lined up with its prize number.
				if ((jackpots[i].jackpotGO != null) && (jackpots[i].jackpotGO.activeSelf))
				{					
					{
						Image img = jackpots[i].jackpotGO.GetComponent<Image>();
						pickemFadeIn(img,fadeInDuration,extraDelayForJackpots);
					}

					//text fade-in effects
					Component[] txts = jackpots[i].jackpotGO.GetComponentsInChildren(typeof(TMP_Text), true);
					foreach (TMP_Text atext in txts)
					{
						pickemFadeIn(atext,fadeInDuration,extraDelayForJackpots);
					}

					//reset the head heads
					jackpots[i].pickemJackpotScript = jackpots[i].jackpotGO.GetComponent<PickemJackpot>();
					if (jackpots[i].pickemJackpotScript)
					{
						// Clears any shown heads so each layout starts with empty jackpots.
						jackpots[i].pickemJackpotScript.resetHeads();
					}
					
					{
						Transform jpAmtTransform = jackpots[i].jackpotGO.transform.Find("tmpt_jackpot_amt");
						if (jpAmtTransform != null)
						{
							jackpots[i].tmpt_jackpot_amt = jpAmtTransform.gameObject.GetComponent<TextMeshProUGUI>();
							if (jackpots[i].tmpt_jackpot_amt != null)
							{
								if (data != null)
								{
									if (data.ContainsKey("prize"+i))
									{
										long val = long.Parse(data["prize"+i]);
										// The prize is scaled by lastWager / bet using integer
										// division. For example, prize 500 with lastWager 250 and
										// bet 50 gives multiplier 5, so 2500 is shown; lastWager
										// 120 with bet 50 gives 2. With no bg, or a bet of 0, the
										// multiplier is 1.
										long multiplier = ((bg == null || bg.basicInfo.bet == 0) ? 1 : bg.lastWager / bg.basicInfo.bet);

										long payout = val * multiplier;
										jackpots[i].tmpt_jackpot_amt.text = Localization.GetFormattedNumber(payout);
									}
								}
							}
							else
							{ Debug.Log("  Eight88RichesPickemGame.InitializeJackpotObjects jackpots[i].tmpt_jackpot_amt was null for i=" + i); }
						}
						else
						{ Debug.Log("  Eight88RichesPickemGame.InitializeJackpotObjects couldnt find tmpt_jackpot_amt!"); }
					}					
				}
				else
				{ Debug.Log(" Eight88RichesPickemGame.InitializeJackpotObjects jackpots[i].jackpotGO was null for i=" + i); }
			}
		}

  }  

  /**
  * Initialize the pick objects in the PicksGO gameobject.  
  * these have an expected name of "Pick%%%" where %%% is a zero padded number.
  **/
	void InitializePickObjects()
	{
		if (PicksGO != null)
		{
			int numChildren = PicksGO.transform.childCount;
			pickInfos = new PickInfo[numChildren];
			for (int i = 0; i < numChildren; i++)
			{
				GameObject pickGo = PicksGO.transform.GetChild(i).gameObject;
				string pickGoName = pickGo.name;
				// For example, "Pick007" becomes "007", which parses to 7. A name whose tail is
				// not numeric makes short.Parse throw.
				int pickGoIndex = short.Parse(pickGoName.Substring(4)); //NOTE: removes Pick text
				pickInfos[pickGoIndex].pickGO = pickGo;
				
				if (pickGo)
				{
					//always enable the buttons!
					Button pickButton = pickGo.GetComponent<Button>();
					// pickemFadeIn then turns the button off again until its fade ends and
					// restores this true value, so picks cannot be tapped mid-fade.
					pickButton.interactable = true;

					//fade this sucker in!
					{
						Image img = pickGo.GetComponent<Image>();
						pickemFadeIn(img,fadeInDuration,extraDelayForPicks + (i*extraDelayPerPick));
					}

					// Child AnimateImages are taken in hierarchy order; position j is the
					// color/prize index that OnPick selects with colorIndex.
					Component[] pickImages = pickGo.GetComponentsInChildren(typeof(AnimateImages), true) as Component[];
					pickInfos[pickGoIndex].pickAnim = new AnimateImages[pickImages.Length];
					for (int j = 0; j<pickImages.Length;j++)
					{
						pickInfos[pickGoIndex].pickAnim[j] = pickImages[j] as AnimateImages;
						if (pickInfos[pickGoIndex].pickAnim[j])
						{
							// The init_ name keeps untouched animations non-numeric; only OnPick
							// renames the chosen one to a bare index, which
							// OnAnimateImagesAnimationFinished parses.
							string nname = "init_" + pickInfos[pickGoIndex].pickAnim[j].gameObject.name + "_" + pickGoName + "_" + pickGoIndex + "_" + j;
							pickInfos[pickGoIndex].pickAnim[j].name = nname;
							// Each animation starts hidden, stopped and reset; only OnPick
							// activating it with animatem true starts it.
							pickInfos[pickGoIndex].pickAnim[j].gameObject.SetActive(false);
							pickInfos[pickGoIndex].pickAnim[j].animatem = false;
							pickInfos[pickGoIndex].pickAnim[j].reset();
						}
						else
						{ Debug.Log(" Eight88RichesPickemGame.InitializePickObjects pickInfos[pickIndex].pickScripts[j] was null! for i=" + i + " j=" + j); }
					}
				}
				else
				{ Debug.Log(" Eight88RichesPickemGame.InitializePickObjects pickInfos[pickIndex].pickGO was null! for i=" + i + " pickIndex=" + pickGoIndex); }
			}
		}
	}

  /// <summary>
  /// Title texts are overwritten only when data supplies a non-empty value, otherwise the prefab
  /// text stays. The method always returns true.
  /// </summary>
  bool layoutPickem(BaseGame bg, Dictionary<string, string> data = null)
  {
    bool didCancel = true;
		Eight88RichesPickemGame pickemGame = (Eight88RichesPickemGame)bg.pickemGame;

    string pickem_main1 = ((data != null && data.ContainsKey("main1"))? data["main1"]: "");
    string pickem_main2 = ((data != null && data.ContainsKey("main2"))? data["main2"]: "");
    string pickem_sub = ((data != null && data.ContainsKey("sub"))? data["sub"]: "");
    if (pickem_main1 != "" && pickemGame.gameTmptMain1)
    {
      pickemGame.gameTmptMain1.text = pickem_main1;
    }
    if (pickem_main2 != "" && pickemGame.gameTmptMain2)
    {
      pickemGame.gameTmptMain2.text = pickem_main2;
    }
    if (pickem_sub != "" && pickemGame.gameTmptSub)
    {
      pickemGame.gameTmptSub.text = pickem_sub;
    }
 
    pickemGame.gameObject.SetActive(true);
    pickemGame.pickemPanel.SetActive(true);
    pickemGame.outroPanel.SetActive(false);
    
		if (pickemGame.gameTmptSub)
			pickemFadeIn(pickemGame.gameTmptSub,fadeInDuration,extraDelayForSubText);

    pickemGame.totalWin = 0;
    if (pickemGame.gameTmptAmt != null)
      pickemGame.gameTmptAmt.text = Localization.GetFormattedNumber(pickemGame.totalWin);

    // This first value feeds only the picks display; it is replaced two lines below.
    pickemGame.numPicks = ((data != null && data.ContainsKey("numPrizes"))? int.Parse(data["numPrizes"]) : pickemGame.picks.Count);
    if (pickemGame.gameTmptPicks != null)
      pickemGame.gameTmptPicks.text = Localization.GetFormattedNumber(pickemGame.numPicks);

    // pickOrder selects which "pick"+n outcome the next tap reveals, starting from pick0.
    pickemGame.pickOrder = 0;
    // This is the counter OnAnimateImagesAnimationFinished counts down to end the round; it
    // defaults to 4 when data lacks the key.
    pickemGame.numPicks = ((data != null && data.ContainsKey("numPickBonusGameOutcomePicks"))? int.Parse(data["numPickBonusGameOutcomePicks"]) : 4);

		InitializeJackpotObjects(data);
		InitializePickObjects();

		//open the curtains as the player can now pick!
    if ((CurtainAnimation) && (CurtainAnimation.GetComponent<TweenAnimation>()))
    {
      // Tween index 1 is the same one openCurtain plays; closeCurtain uses index 2.
      CurtainAnimation.GetComponent<TweenAnimation>().PlayTweenAtIdx(1);
    }
	
    return didCancel;
 }

	//Called by the UI when user clicks one of the pick buttons.
	public void OnPick(string pickName)
	{
    // A tap on a pick whose button is already non-interactable is ignored. A parse or index
    // exception is only logged, and execution continues to the checks below.
    try
    {
			UnityEngine.UI.Button pickButton = Common.SafeComponent(pickInfos[int.Parse(pickName)].pickGO, typeof(Button)) as Button;
			if (pickButton && !pickButton.interactable)
			{
        Debug.Log(" Eight88RichesPickemGame pickName=" + pickName + " OnPick wat? ");
        return;
			}
    }
    catch (Exception e)
    {
      Debug.Log(" Eight88RichesPickemGame " + pickName + " OnPick wat? e=" + e.ToString() );
    }

    int numPicks = ((data != null && data.ContainsKey("numPickBonusGameOutcomePicks"))? int.Parse(data["numPickBonusGameOutcomePicks"]) : 0);
    // Once pickOrder reaches the outcome count (0 when the key is missing), further taps do
    // nothing.
    if (pickOrder >= numPicks)
    {
      return;
    }

		int pickedIndex = int.Parse(pickName);
		PickInfo pickInfo = pickInfos[pickedIndex];
		if (pickInfo.pickGO != null)
		{
			pickInfo.pickGO.transform.SetAsLastSibling(); //move on top!  
			Button pickButton = Common.SafeComponent(pickInfo.pickGO, typeof(Button)) as Button; 
			if (pickButton)
			{
				// Disabled before the reveal so the same pick cannot be taken twice.
				pickButton.interactable = false;
			}
			else
			{ Debug.Log(" Eight88RichesPickemGame.OnPick pickName=" + pickName + " pickButton was null!"); }


			int colorIndex = -1;
			if ((data != null) && (data.ContainsKey("pick"+pickOrder)))
			{
				//determine which color to show based on the paytable prizes
				int numPaytablePrizes = int.Parse(data["numPickBonusGameOutcomePaytablePrizes"]);
				for (int i=0;i<numPaytablePrizes;i++)
				{
					// Prize and pick values are compared as strings, and the first match wins. For
					// example, prize0 "100" and prize1 "500" with pick0 "500" gives colorIndex 1;
					// duplicate prize values resolve to the lowest index.
					if (data["prize"+i] == data["pick"+pickOrder])
					{
						colorIndex = i;
						break;
					}
				}

				if ((colorIndex >= 0) && (colorIndex < pickInfo.pickAnim.Length) && (pickInfo.pickAnim[colorIndex] != null))
				{
					// The bare index name is what the finished event reports back, so
					// jackpots[colorIndex] gets the head.
					pickInfo.pickAnim[colorIndex].name = colorIndex.ToString();
					pickInfo.pickAnim[colorIndex].gameObject.SetActive(true);
					
					//NOTE: this will trigger the pick
					pickInfo.pickAnim[colorIndex].animatem = true;

					// The sub text stays visible only when the round has more than one outcome
					// pick.
					if (gameTmptSub)
					{ gameTmptSub.gameObject.SetActive((numPicks > 1)); }

					// pickOrder advances only when an animation actually starts. A pick whose
					// value matches no prize still loses its button but uses up no outcome.
					pickOrder++;
				}
				else
				{ Debug.Log(" ForestFairies01PickemGame.OnPick pickInfo.pickScripts[colorIndex] was null for colorIndex=" + colorIndex + " pickOrder=" + pickOrder + " and pickName="+ pickName); }
			}
			else
			{ Debug.Log(" Eight88RichesPickemGame.OnPick colorIndex was negative for colorIndex=" + colorIndex + " pickOrder=" + pickOrder + " and pickName="+ pickName); }

		}
		else
		{ Debug.Log(" Eight88RichesPickemGame.OnPick pickInfo was null for pickOrder=" + pickOrder + " and pickName="+ pickName); }
	}


	/// <summary>
	/// n is the name OnPick gave the animation, so "2" adds the next head to jackpots[2].
	/// </summary>
	private void OnAnimateImagesAnimationFinished(string n)
	{
		int numPick = int.Parse(n);

		//fill in the next open head spot
		GameObject nextAvailableHead = jackpots[numPick].pickemJackpotScript.getNextAvailableHead();
		if (nextAvailableHead != null)
		{
			nextAvailableHead.SetActive(true);
			// A punch scale of 2 over 1.25 s with 8 vibrations makes the new head pop.
			nextAvailableHead.transform.DOPunchScale(new Vector3(2.0f,2.0f,2.0f),1.25f,8,0f);
		}
		
		// Each finished animation counts one pick down; at zero the round ends and the counter is
		// clamped to 0.
		numPicks -= 1;
    if (numPicks <= 0)
    {
			numPicks = 0;
	    AnimateImages.OnAnimateImagesAnimationFinished -= OnAnimateImagesAnimationFinished;

      GameObject winningJackpot = null;
			// The first jackpot in child order whose heads are all filled is the winner.
			for (int i=0;i<jackpots.Length;i++)
			{
				if ((jackpots[i].pickemJackpotScript) && (jackpots[i].pickemJackpotScript.allHeadsFilled()))
				{
					winningJackpot = jackpots[i].jackpotGO;
					break;
				}
			}

			if (winningJackpot != null)
			{				
				// Moving the jackpot container last draws it above the picks while the winner
				// grows.
				JackpotsGO.transform.SetAsLastSibling();

				float useScale = 4f; //NOTE: default value
				RectTransform rt = winningJackpot.GetComponent<RectTransform>();
				if (rt != null)
				{
					//determine scale we want to use to make this pickem game full screen without distorting the image!
					float canvasScaleOverWidth = CanvasInitializer.ScreenWidth *0.8f/ rt.rect.width;
					float canvasScaleOverHeight = CanvasInitializer.ScreenHeight *0.8f/ rt.rect.height;
					useScale = Mathf.Min(canvasScaleOverWidth,canvasScaleOverHeight);

					//expand it to make it the focus of attention
					useScale = Mathf.Clamp(useScale, 2.0f, 5.0f);
				}

				Sequence seq = DOTween.Sequence();
				// The move and scale tweens all start at time 0 and run 0.8 s in parallel, sending
				// the jackpot to world origin.
				seq.Insert(0.0f, winningJackpot.transform.DOMoveX(0.0f, 0.8f));
				seq.Insert(0.0f, winningJackpot.transform.DOMoveY(0.0f, 0.8f));
				seq.Insert(0.0f, winningJackpot.transform.DOScaleX(useScale, 0.8f));
				seq.Insert(0.0f, winningJackpot.transform.DOScaleY(useScale, 0.8f));
				// At 1.0 s, after the zoom ends, the win animation fades in over 0.2 s at the same
				// scale.
				seq.InsertCallback(1.0f, delegate{
          if (PickemJackpotWinAnimation)
          {
            PickemJackpotWinAnimation.FadeIn(0.2f);

						//NOTE: so it doesn't get distorted by the prefab scale.
						PickemJackpotWinAnimation.transform.DOScaleX(useScale, 0.2f);
						PickemJackpotWinAnimation.transform.DOScaleY(useScale, 0.2f);
          }
				});
				// At 2.0 s the outro appears and the base game's free-spin flags are cleared.
				seq.InsertCallback(2.0f, delegate{
          layoutOutro();
          bg.freeSpinning = false;
          bg.freespinPending = false;
				});

				for (int i=0;i<jackpots.Length;i++)
				{
					if (jackpots[i].jackpotGO != winningJackpot)
					{
						// The losing jackpots fade out over 1 s while the winner zooms.
						jackpots[i].jackpotGO.FadeOut(1.0f); //NOTE: this is to make the winning jackpot stand out
					}
				}
			}
			else
			{
				Debug.Log(" Eight88RichesPickemGame.OnAnimateImagesAnimationFinished winningJackpot was null!");
        // With no winner, the round goes straight to the outro without the zoom sequence.
        layoutOutro();
        bg.freeSpinning = false;
        bg.freespinPending = false;
			}
      return;
    }
  }

  /// <summary>
  /// Fills the outro texts from data, sets totalWin and bg.lastPayout to the scaled amount and
  /// moves the base game to bonusgamesummary. The close coroutine later reads lastPayout to decide
  /// on a win celebration. The method always returns true.
  /// </summary>
  bool layoutOutro()
  {
    Eight88RichesPickemGame pickemGame = (Eight88RichesPickemGame)bg.pickemGame;

    string outro_main1 = ((data != null && data.ContainsKey("outro_main1"))? data["outro_main1"]: "");
    string outro_sub = ((data != null && data.ContainsKey("outro_sub"))? data["outro_sub"]: "");
    string outro_amt = ((data != null && data.ContainsKey("outro_amt"))? data["outro_amt"]: "");
    string outro_button_ok = ((data != null && data.ContainsKey("outro_button_ok"))? data["outro_button_ok"]: "");

    if (outro_main1 != "" && pickemGame.outroTmptMain1)
    {
      pickemGame.outroTmptMain1.text = outro_main1;
    }

    if (outro_sub != "" && pickemGame.outroTmptSub)
    {
      pickemGame.outroTmptSub.text = outro_sub;
    }
 
		//adjust the payout (server always multiplies times 1 coin bet)
		long baseVal = ((outro_amt != "") ? long.Parse(outro_amt) : 0);
		long multiplier = ((bg == null || bg.basicInfo.bet == 0)? 1 : bg.lastWager / bg.basicInfo.bet);
		long newOutroAmt = baseVal * multiplier;

    if (outro_amt != "" && pickemGame.outroTmptAmt)
    {
	    pickemGame.outroTmptAmt.text = Localization.GetFormattedNumber(newOutroAmt);
		}
    pickemGame.totalWin = newOutroAmt;

		//this will approximately add to meters - might have slight sync issues if it isn't slow enough...
		bg.lastPayout = newOutroAmt;

		//change the stop button to ok
    if (outro_button_ok != "" && pickemGame.outroButtonOk)
		{
      pickemGame.outroButtonOk.text = outro_button_ok;
		}

		pickemGame.gameObject.SetActive(true);
    pickemGame.outroPanel.FadeIn(1.0f);
    bg.setState(SlotState.bonusgamesummary);
    return true;
  }

  /// <summary>
  /// Entry point: it activates this object, hides both panels and lets layoutPickem re-show the
  /// pick panel and build the round.
  /// </summary>
  public override bool layoutPickemGame(BaseGame bg, Dictionary<string, string> data)
  {
    bool didCancel = true;
		Eight88RichesPickemGame pickemGame = (Eight88RichesPickemGame)bg.pickemGame;

    string pickem_main1 = ((data != null && data.ContainsKey("main1"))? data["main1"]: "");
    string pickem_main2 = ((data != null && data.ContainsKey("main2"))? data["main2"]: "");
    string pickem_numPicks = ((data != null && data.ContainsKey("fs_count"))? data["fs_count"]: "");

    pickemGame.gameObject.SetActive(true);
    pickemGame.pickemPanel.SetActive(false);
    pickemGame.outroPanel.SetActive(false);

    layoutPickem(bg,data);    

    return didCancel;
  }

  /// <summary>
  /// Waits for tween 1 to finish so callers can sequence after the curtain opens.
  /// </summary>
  private IEnumerator openCurtain()
  {
    if ((CurtainAnimation) && (CurtainAnimation.GetComponent<TweenAnimation>()))
    {
      yield return CurtainAnimation.GetComponent<TweenAnimation>().PlayTweenAtIdxCoroutine(1);
    }
    else
    {
      Debug.Log(" Eight88RichesPickemGame.openCurtain CurtainAnimation UNDEFINED!");
    }    
  }

  /// <summary>
  /// Waits for tween 2, the closing animation, before returning.
  /// </summary>
  private IEnumerator closeCurtain()
  {
    if ((CurtainAnimation) && (CurtainAnimation.GetComponent<TweenAnimation>()))
    {
      yield return CurtainAnimation.GetComponent<TweenAnimation>().PlayTweenAtIdxCoroutine(2);
    }
    else
    {
      Debug.Log(" Eight88RichesPickemGame.closeCurtain CurtainAnimation UNDEFINED!");
    }    
  }

  public void OnCloseEight88RichesPickemGameOutro()
  {
    StartCoroutine(_OnCloseEight88RichesPickemGameOutro());
  }

  /// <summary>
  /// Order matters. The curtain closes first, the panels are hidden behind it, and after 1 s it
  /// reopens. Orientation and win state are then restored, SlotWins is notified, a celebration
  /// starts if lastPayout is positive, and finally this object and bg.pickemGame are destroyed and
  /// the reference cleared.
  /// </summary>
  private IEnumerator _OnCloseEight88RichesPickemGameOutro()
  {
    yield return StartCoroutine(closeCurtain());
      
    if (outroPanel)
    {
      outroPanel.SetActive(false);
    }

    if (pickemPanel)
    {
      pickemPanel.SetActive(false);
    }
		
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(openCurtain());
		
		unlockScreenOrientation();
    bg.SetPlayingWinsState();

    SlotWins w = Common.SafeComponent(bg.gameObject, typeof(SlotWins)) as SlotWins;
    if (w)
    {
      w.OnPickemGameClosed();
    }
    if (bg.lastPayout > 0)
    {
      StartCoroutine(bg.startWinCelebration(bg.lastPayout)); 
    }
    
    gameObject.SetActive(false);
    // Destroy takes effect after the current frame's update, so the lines below still run.
    Destroy(gameObject);
    if (bg.pickemGame != null ) {
			Destroy(bg.pickemGame.gameObject);
		}
    bg.pickemGame = null;
  }

	/// <summary>
	/// Sets alpha to 0, activates the object and fades to 1 after the delay. A Button on the same
	/// object is disabled meanwhile and its earlier interactable state is restored when the fade
	/// completes; without a button, only the fade runs.
	/// </summary>
	void pickemFadeIn(Image img, float fadeInDuration, float delayBeforeFadeInStarts)
	{
		//try to hack selectables so that they are not enabled until the end of the animation.
		Button btn = img.gameObject.GetComponent<UnityEngine.UI.Button>();
		bool wasInteractable = false;
  	if (btn != null)
  	{
  		wasInteractable = btn.interactable;
  		btn.interactable = false;
  	}

    GameEffects.changeAlpha(img, 0.0f);
    img.gameObject.SetActive(true);
    img.DOFade(1.0f, fadeInDuration).SetDelay(delayBeforeFadeInStarts)
    	.OnComplete(() =>	{
				if (btn != null)
				{
					btn.interactable = wasInteractable;
				}
    	}); 
	}

  /// <summary>
  /// Same behaviour as the Image overload, applied to TextMeshPro text.
  /// </summary>
  void pickemFadeIn(TMP_Text txt, float fadeInDuration, float delayBeforeFadeInStarts)
	{
		//try to hack selectables so that they are not enabled until the end of the animation.
		Button btn = txt.gameObject.GetComponent<UnityEngine.UI.Button>();
		bool wasInteractable = false;
  	if (btn != null)
  	{
  		wasInteractable = btn.interactable;
  		btn.interactable = false;
  	}
		
    GameEffects.changeAlpha(txt, 0.0f);
    txt.gameObject.SetActive(true);
    txt.DOFade(1.0f, fadeInDuration).SetDelay(delayBeforeFadeInStarts)
    	.OnComplete(() =>	{
				if (btn != null)
				{
					btn.interactable = wasInteractable;
				}
    	}); 
	}


	/// <summary>
	/// A struct, so OnPick's local pickInfo is a copy, but pickAnim is an array reference, so
	/// changes to its elements reach the stored entry.
	/// </summary>
	public struct PickInfo
	{
		public GameObject pickGO;
		public AnimateImages[] pickAnim;
	}
}
