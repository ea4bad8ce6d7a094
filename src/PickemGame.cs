/*
 * Runs a pick-em bonus round as a UI prefab placed under the machine canvas. The static
 * LayoutPickemGame destroys any earlier instance on the BaseGame, instantiates a landscape or
 * portrait prefab and locks screen orientation. It then calls the instance's layoutPickemGame,
 * which fills the texts, resets the totals and closes every pick. Each OnPickItem reveals one
 * pick, takes the next prize from the data dictionary in pick order, scales it by the wager and
 * animates the running total, and the animation's completion shows the outro once no picks remain.
 * OnCloseOutro destroys the instance, unlocks orientation, restores the hidden machine UI and
 * hands the payout back to the base game.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;
using CommonExtensions;
using UnityEngine.UI;

public class PickemGame : MonoBehaviour
{
	/// <summary>
	/// Playable panel holding the picks; layoutPickemGame shows it and LayoutOutro hides it when
	/// the summary appears.
	/// </summary>
	public GameObject pickemPanel;
	/// <summary>
	/// Pick slots indexed by the number passed to OnPickItem; each should carry a Button with an
	/// Image and a child TextMeshProUGUI that holds the revealed prize.
	/// </summary>
	public List<GameObject> picks = new List<GameObject>();
	public TextMeshProUGUI gameTmptMain1;
	public TextMeshProUGUI gameTmptMain2;
	public TextMeshProUGUI gameTmptSub;
	public TextMeshProUGUI gameTmptPicks;
	public TextMeshProUGUI gameTmptAmt;

	public GameObject outroPanel;
	public TextMeshProUGUI outroTmptMain1;
	public TextMeshProUGUI outroTmptSub;
	public TextMeshProUGUI outroTmptAmt;
	public TextMeshProUGUI outroButtonOk;

	/// <summary>
	/// Round settings read by key: main1, main2, sub, numPrizes, prize0 upward, outro_main1,
	/// outro_sub and outro_ok; a missing key leaves the prefab's text or falls back to a default.
	/// </summary>
	public Dictionary<string, string> data;

	/// <summary>
	/// Sum of the scaled prizes revealed so far; LayoutOutro copies it into bg.lastPayout.
	/// </summary>
	public long   totalWin          = 0;
	/// <summary>
	/// Index of the next "prize" key to consume, so prizes follow the order of picking rather than
	/// which slot was touched.
	/// </summary>
	public int    pickOrder         = 0;
	/// <summary>
	/// Picks left before the outro; reaching zero when a total animation completes triggers
	/// LayoutOutro.
	/// </summary>
	public int    numPicks          = 0;
	public BaseGame bg;
	/// <summary>
	/// Kept after layoutPickemGame hides it, because GameObject.Find cannot locate an inactive
	/// object when OnCloseOutro needs to show it again.
	/// </summary>
	GameObject paylineText;

	/// <summary>
	/// Recorded just before the orientation lock and only logged when it is unlocked.
	/// </summary>
	private ScreenOrientation oldScreenOrientation = ScreenOrientation.AutoRotation;

	/// <summary>
	/// Raised with "pickem" at layout and "outro" at the summary so listeners can hide animators
	/// that would cover the panels.
	/// </summary>
	public static event System.Action<string> OnIntroOutroDialogView;
	/// <summary>
	/// The item string must be a decimal index into picks; int.Parse and the list indexer throw on
	/// anything else.
	/// </summary>
	public virtual void OnPickItem(string item)
	{
		// figure out what is picked
		int   pickNumber = int.Parse(item);
		
		GameObject pickGameObject = picks[pickNumber];
		if(pickGameObject != null)
		{
			Button pickButton = Common.SafeComponent(pickGameObject, typeof(Button)) as Button;
			if(pickButton != null)
			{
				// pretend its disabled
				pickButton.interactable = false;

				Image pickButtonImage = Common.SafeComponent(pickButton.gameObject, typeof(Image)) as Image;
				if(pickButtonImage != null)
				{
					// get the one that is currently garbage
					TextMeshProUGUI tmpt = pickGameObject.GetComponentInChildren<TextMeshProUGUI>(true);
					if(tmpt != null)
					{
						// Get the prize value for the pick
						string prizeValue = tmpt.text;
						// Without a next prize key the pick still opens, showing the child's
						// current text, and neither the total nor the remaining count changes.
						if(data != null && data.ContainsKey("prize" + pickOrder))
						{
							prizeValue = data["prize" + pickOrder];
							pickOrder++;
							
							int prizeValueInt = int.Parse(prizeValue);
							// Integer ratio of the last wager to the base bet, falling back to 1
							// when there is no game or the bet is zero; e.g. prize 500, lastWager
							// 250, bet 50 gives factor 5 and a win of 2500.
							long betFactor    = bg == null || bg.basicInfo.bet == 0 ? 1 : bg.lastWager / bg.basicInfo.bet;
							long prizeWinInt  = prizeValueInt * betFactor;
							
							prizeValue = Localization.GetFormattedNumber(prizeWinInt);
							
							long totalWinBeforeAnim = totalWin;
							long totalWinAfterAnim  = totalWin + prizeWinInt; 
							totalWin += prizeWinInt;

							// Counts the displayed total from the old value to the new one over
							// one second, formatting each intermediate value.
							CommonExtensions.CommonExtensions.To(x => {
								if(gameTmptAmt)
								{   
									gameTmptAmt.text = Localization.GetFormattedNumber(System.Convert.ToInt64(x)).ToString();
								}
							}, totalWinBeforeAnim, totalWinAfterAnim, 1).OnComplete(() => {  
								if(gameTmptAmt)
								{   
									gameTmptAmt.text = Localization.GetFormattedNumber(totalWin);
								}
								if(numPicks == 0)
								{								
									LayoutOutro (bg, data);
								}
							});		

							// Decrement clamped at zero so extra reveals never drive the count
							// negative.
							numPicks = numPicks - 1 >= 0 ? numPicks - 1 : 0;
							gameTmptPicks.text = Localization.GetFormattedNumber(numPicks);
						}
						
						// Change the text to the given numerical value
						tmpt.text = prizeValue;
						
						// open up and show it
						tmpt.enabled = true;
						tmpt.gameObject.SetActive(true);
						
						// hide the button and let the opened piece rule
						pickButtonImage.enabled = false;
					}
					else
					{
						Debug.Log(" PickemGame OnPickItem cant find TMPT? pickNumber="+pickNumber);
					}
				}
			}
			else
			{
				Debug.Log(" PickemGame OnPickItem pick not a Button? pickNumber="+pickNumber);
			}
		}
		else
		{
			Debug.Log(" PickemGame OnPickItem bad pickNumber="+pickNumber);
		}
	}

	/// <summary>
	/// Static entry point that always replaces any existing round. A landscape prefab is used when
	/// the screen is wider than tall and one is assigned. Otherwise the portrait prefab is used,
	/// loaded from Resources "UI/PickemGame" and cached on bg if unassigned. Returns false when a
	/// step fails or when the instance's layout fails.
	/// </summary>
	public static bool LayoutPickemGame(BaseGame bg, Dictionary<string, string> data = null)
	{
		bool success = true;
		// clean up any existing game object
		if(bg.pickemGame != null)
		{
			Destroy(bg.pickemGame.gameObject);
		}
		bg.pickemGame = null;
		
		if(bg.pickemGame == null)
		{
			// if screen is horizontal and the landscape prefab is available...
			if(Screen.width > Screen.height && bg.landscapePickemGamePrefab != null)
			{
				// fetch the main canvas
				GameObject mainCanvas = GameObject.Find("Machine Canvas/Root");
				if(mainCanvas != null)
				{
					// instantiate and initialize the new dialog box
					GameObject go = GameObject.Instantiate(bg.landscapePickemGamePrefab) as GameObject;
					if(go != null)
					{
						go.ReapplyShaders();
						// Passing false keeps the prefab's local layout relative to the canvas
						// instead of preserving its world position.
						go.transform.SetParent(mainCanvas.transform, false);
						bg.pickemGame = go.GetComponent<PickemGame>();
						if(bg.pickemGame != null)
						{
							// Stores the current orientation before locking it to the device
							// orientation for the rest of the round.
							bg.pickemGame.oldScreenOrientation = Screen.orientation;
							Logger.Info(" PickemGame InstantiatePrefab Landscape Screen.orientation="+Screen.orientation+" Input.deviceOrientation="+Input.deviceOrientation, "LayoutPickemGame");
							Common.LockScreenOrientationToDeviceOrientation();
						}
						else
						{
							Debug.Log(" PickemGame LayoutPickemGame WARNING Landscape GetComponent<PickemGame> is null!");
							success = false;
						}
					}
					else
					{
						Debug.Log(" IntroOutroDialog LayoutPickemGame WARNING Landscape Instantiate returned null go!");
						success = false;
					}
				}
				else
				{
					Debug.Log(" IntroOutroDialog LayoutPickemGame WARNING Landscape Instantiate couldnt find mainCanvas!");
					success = false;
				}
			}
			else
			{
				// load up the prefab route for the portrait mode
				if(bg.pickemGamePrefab == null)
				{
					// component has not been assigned...get it from the resource, in our newer thinking
					bg.pickemGamePrefab = (GameObject) Resources.Load("UI/PickemGame", typeof(GameObject));
				}
				if(bg.pickemGamePrefab != null)
				{
					// fetch the main canvas
					GameObject mainCanvas = GameObject.Find("Machine Canvas/Root");
					if(mainCanvas != null)
					{
						// instantiate and initialize the new dialog box
						GameObject go = GameObject.Instantiate(bg.pickemGamePrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity) as GameObject;
						if(go != null)
						{
							go.ReapplyShaders();
							go.transform.SetParent(mainCanvas.transform, false);
							bg.pickemGame = go.GetComponent<PickemGame>();
							if(bg.pickemGame != null)
							{
								bg.pickemGame.oldScreenOrientation = Screen.orientation;
								Logger.Info(" PickemGame InstantiatePrefab Portrait Screen.orientation="+Screen.orientation+" Input.deviceOrientation="+Input.deviceOrientation, "LayoutPickemGame");
								Common.LockScreenOrientationToDeviceOrientation();
							}
							else
							{
								Debug.Log(" PickemGame LayoutPickemGame WARNING Portrait GetComponent<PickemGame> is null!");
								success = false;
							}
						}
						else
						{
							Debug.Log(" PickemGame LayoutPickemGame WARNING Instantiate returned null go!");
							success = false;
						}
					}
					else
					{
						Debug.Log(" PickemGame LayoutPickemGame WARNING Instantiate couldnt find mainCanvas!");
						success = false;
					}
				}
				else
				{
					Debug.Log(" PickemGame LayoutPickemGame pickemGamePrefab is still null!");
					success = false;
				}
			}
		}
		
		// init the info
		if(bg.pickemGame != null)
		{
			PickemGame pickemGameScript = bg.pickemGame.GetComponent<PickemGame>();
			if(pickemGameScript != null)
			{
				bg.pickemGame.bg   = bg;
				bg.pickemGame.data = data;
				
				// The instance's layout result replaces success, so an earlier true is overridden
				// by a failed layout.
				success = pickemGameScript.layoutPickemGame(bg, data);
			}
			else
			{
				Debug.Log(" PickemGame LayoutPickemGame pickemGameScript is null!");
				success = false;
			}
		}
		else
		{
			Debug.Log(" PickemGame LayoutPickemGame bg.pickemGame is null!");
		}
		return success;
	}

	/// <summary>
	/// Fills the intro texts and pulses main1. It resets totalWin and pickOrder and sets the
	/// remaining count from numPrizes, or from the number of picks when that key is absent. It
	/// closes every pick, then hides the bottom bar, the cage and the payline text so the round has
	/// the screen.
	/// </summary>
	public virtual bool layoutPickemGame(BaseGame bg, Dictionary<string, string> data = null)
	{
		bool success = true;
		if(bg.pickemGame != null)
		{
			bg.pickemGame.bg   = bg;
			bg.pickemGame.data = data;

			// leaving these hard coded for now
			string main1 = data != null && data.ContainsKey("main1") ? data["main1"] : "";
			string main2 = data != null && data.ContainsKey("main2") ? data["main2"] : "";
			string sub   = data != null && data.ContainsKey("sub")   ? data["sub"]   : "";
		
			// if something was specified, use it...
			if(main1 != "")
			{
				bg.pickemGame.gameTmptMain1.text = main1;
			}
			// Endless yoyo between the current scale and 0.7 every 0.8 seconds; LayoutOutro kills
			// it.
			gameTmptMain1.transform.DOScale(0.7f, 0.8f).SetLoops(-1, LoopType.Yoyo);
		
			if(main2 != "")
			{
				bg.pickemGame.gameTmptMain2.text = main2;
			}
			
			if(sub != "")
			{
				bg.pickemGame.gameTmptSub.text = sub;
			}
			
			bg.pickemGame.gameObject.SetActive(true);

			// get the playable panel ready...
			bg.pickemGame.pickemPanel.SetActive(true);
			bg.pickemGame.outroPanel.SetActive(false);

			bg.pickemGame.totalWin = 0;
			if(bg.pickemGame.gameTmptAmt)
				bg.pickemGame.gameTmptAmt.text = Localization.GetFormattedNumber(bg.pickemGame.totalWin);
			bg.pickemGame.pickOrder = 0;

			// e.g. nine picks with numPrizes "3" end the round after three reveals, leaving six
			// unopened.
			bg.pickemGame.numPicks = data != null && data.ContainsKey("numPrizes") ? int.Parse(data["numPrizes"]) : bg.pickemGame.picks.Count;

			if(bg.pickemGame.gameTmptPicks)
				bg.pickemGame.gameTmptPicks.text = Localization.GetFormattedNumber(bg.pickemGame.numPicks);
			
			// set the picks
			for(int i=0; i<bg.pickemGame.picks.Count; i++)
			{
				GameObject pickGameObject = bg.pickemGame.picks[i];
				if(pickGameObject != null)
				{
					// active the button
					Button pickButton = Common.SafeComponent(pickGameObject, typeof(Button)) as Button;
					if(pickButton != null)
					{
						Image pickButtonImage = Common.SafeComponent(pickButton.gameObject, typeof(Image)) as Image;
						if(pickButtonImage != null)
						{
							// set each of the pickables
							TextMeshProUGUI tmpt = pickGameObject.GetComponentInChildren<TextMeshProUGUI>(true);
							if(tmpt != null)
							{
								// start with closed versions
								tmpt.text = "1,000,000";

								// closed items are not visible
								tmpt.enabled = false;
								tmpt.gameObject.SetActive(false);

								// but their buttons are...
								pickButtonImage.enabled = true;
								// Brings the button image alpha back to full almost at once.
								pickButtonImage.GetComponent<Image>().DOFade(1,0.02f);
							}
							else
							{
								Debug.Log(" PickemGame LayoutPickemGame cant find TMPT? i="+i);
							}
						}
						else
						{
							Debug.Log(" PickemGame LayoutPickemGame cant find pickButtonImage? i="+i);
						}
					}
					else
					{
						Debug.Log(" PickemGame LayoutPickemGame cant find pickButton? i="+i);
					}				
				}
				else
				{
					Debug.Log(" PickemGame LayoutPickemGame cant find pickGameObject? i="+i);
				}
			}

			// hide any intro/cycle animators that might occlude the game
			if(OnIntroOutroDialogView != null)
			{
				OnIntroOutroDialogView("pickem");
			}
			
			
			// GameObject.Find only returns active objects, so this works only while the bottom bar
			// is still shown.
			GameObject bottomBarMachine = GameObject.Find("BottomBarMachine");
			if(bottomBarMachine != null)
			{
				bottomBarMachine.SetActive(false);
			}
			else
			{
				Debug.Log(" PickemGame LayoutPickemGame WARNING bottomBarMachine null!");
			}

			GameObject cage = GameObject.Find("Cage");
			if(cage != null)
			{
				AutoResize ar = cage.GetComponent<AutoResize>();
				if(ar != null)
				{
					// Asks the cage's AutoResize to slide away; OnCloseOutro sets requestSlideOn
					// to bring it back.
					ar.requestSlideOff = true;
				}
				else
				{
					Debug.Log(" PickemGame LayoutPickemGame WARNING ar null!");
				}
			}
			else
			{
				Debug.Log(" PickemGame LayoutPickemGame WARNING cage null!");
			}
			

			paylineText = GameObject.Find("PaylineText");
			if(paylineText != null)
			{
				paylineText.SetActive(false);
			}
			else
			{
				Debug.Log(" PickemGame LayoutPickemGame WARNING PaylineText null!");
			}
		}
		else
		{
			Debug.Log(" PickemGame LayoutPickemGame WARNING pickemGame still null!");
			success = false;
		}
		return success;
	}

	/// <summary>
	/// Called from the total animation's completion once no picks remain. Fills the outro texts,
	/// shows the final total and swaps the play panel for the outro panel. It then raises "outro"
	/// and moves the game to the bonus summary state.
	/// </summary>
	private static bool LayoutOutro(BaseGame bg, Dictionary<string, string> data = null)
	{
		bool success = true; 
		// pull out the info for the panel
		string outro_main1 = data != null && data.ContainsKey("outro_main1") ? data["outro_main1"] : "";
		string outro_sub   = data != null && data.ContainsKey("outro_sub")   ? data["outro_sub"]   : "";
		string outro_ok    = data != null && data.ContainsKey("outro_ok")    ? data["outro_ok"]    : "";
			
		// if something was specified, use it...
		if(outro_main1 != "")
		{
			bg.pickemGame.outroTmptMain1.text = outro_main1;
		}
		if(outro_sub != "")
		{
			bg.pickemGame.outroTmptSub.text = outro_sub;
		}
		if(outro_ok != "")
		{
			bg.pickemGame.outroButtonOk.text = outro_ok;
		}
		bg.pickemGame.outroTmptAmt.text = Localization.GetFormattedNumber(bg.pickemGame.totalWin);
		// OnCloseOutro reads this to decide whether to start a win celebration.
		bg.lastPayout = bg.pickemGame.totalWin;
		
		bg.pickemGame.gameObject.SetActive(true);

		// get the playable panel ready...
		bg.pickemGame.pickemPanel.SetActive(false);
		if(bg.pickemGame.gameTmptMain1 != null)
		{
			// Stops the endless pulse started in layoutPickemGame.
			bg.pickemGame.gameTmptMain1.transform.DOKill();
		}

		// make these final settings
		bg.pickemGame.outroPanel.SetActive(true);		

		// hide any intro/cycle animators that might occlude the game
		if(OnIntroOutroDialogView != null)
		{
			OnIntroOutroDialogView("outro");
		}
		bg.setState(SlotState.bonusgamesummary);

		return success;
	}

	protected void unlockScreenOrientation()
	{
		Logger.Info(" PickemGame.OnCloseOutro oldScreenOrientation="+this.bg.pickemGame.oldScreenOrientation+" setting Screen.orientation to ScreenOrientation.AutoRotation");
		Common.UnlockScreenOrientation();
	}

	/// <summary>
	/// Destroy only takes effect at the end of the frame, so the rest of this method still runs on
	/// this instance. The method unlocks orientation, restores the bottom bar, cage and payline
	/// text, notifies SlotWins, returns the game to its wins state and clears the free-spin flags.
	/// Last, it starts a celebration only for a positive payout.
	/// </summary>
	public virtual void OnCloseOutro()
	{
		bg.pickemGame.outroPanel.SetActive(false);
		
		Destroy(bg.pickemGame.gameObject);
		
		unlockScreenOrientation();

		GameObject mainCanvas = GameObject.Find("Machine Canvas/Root");
		if(mainCanvas != null)
		{
			// Transform.Find also searches inactive children, which is needed because
			// layoutPickemGame deactivated the bottom bar.
			GameObject bottomBarMachine = mainCanvas.transform.Find("BottomBarMachine").gameObject;
			if(bottomBarMachine != null)
			{
				bottomBarMachine.SetActive(true);
			}
			else
			{
				Debug.Log(" PickemGame OnCloseOutro WARNING bottomBarMachine null!");
			}
		}

		GameObject cage = GameObject.Find("Cage");
		if(cage != null)
		{
			AutoResize ar = cage.GetComponent<AutoResize>();
			if(ar != null)
			{
				ar.requestSlideOn = true;
			}
			else
			{
				Debug.Log(" PickemGame OnCloseOutro WARNING ar null!");
			}
		}
		else
		{
			Debug.Log(" PickemGame OnCloseOutro WARNING cage null!");
		}
		
		SlotWins slotWins = Common.SafeComponent(bg.gameObject, typeof(SlotWins)) as SlotWins;
		slotWins.OnPickemGameClosed();
		if(paylineText != null)
		{
			paylineText.SetActive(true);
		}
		
		bg.SetPlayingWinsState();
		bg.freeSpinning     = false;
		bg.freespinPending  = false;
		if(bg.lastPayout > 0)
		{
			StartCoroutine(bg.startWinCelebration(bg.lastPayout));
		}
	}

	/// <summary>
	/// Update this in another function and in Enable for when joining from the lobby
	/// </summary>
	public virtual void SetCanvasScale()
	{
		float widthScale = 1f / CanvasInitializer.AdjustedScale;
		float heightScale = CanvasInitializer.AdjustedScale;
		// Shrinks panels on wide layouts but never enlarges them; e.g. AdjustedScale 1.25 gives
		// 0.8, while 0.8 gives 1.25, which is clamped to 1.
		float scale = widthScale < 1f ? widthScale : 1f;

		if (pickemPanel != null)
		{
			pickemPanel.transform.localScale = new Vector3(scale, scale, scale);
		}

		if (outroPanel != null)
		{
			outroPanel.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	void Start()
	{
		SetCanvasScale();
	}
	
	protected virtual void OnEnable()
	{
		SetCanvasScale();
	}

	/// <summary>
	/// Rescales whenever the rect or canvas hierarchy changes, as well as at Start and OnEnable.
	/// </summary>
	private void OnRectTransformDimensionsChange()
	{
		SetCanvasScale();
	}

    private void OnCanvasHierarchyChanged()
    {
		SetCanvasScale();
    }
}
