/*
 * Runs the main slot machine's spin cycle from button press to parsed result. A spin press picks a
 * wager from the machine's allowed wagers and the current bet level, checks it against the
 * player's credits, starts the reels and the spin timeout, and sends a spin, tournament spin or
 * FTUE step request. The outcome comes back through event queue subscriptions made in Start and
 * removed in OnDestroy. SpinReceived decides on button locks and an optional delay, then
 * _SpinReceivedInternal swaps in new game data when the game name changes, stores stops, wager,
 * payout, anticipations and labels, and spins to the stops. It then builds a SlotWinData for each
 * win, using loadWin, loadOutcome, loadPickemOutcome and loadPrizes, which call each other
 * recursively for nested bonus outcomes. Landscape and portrait UI objects are chosen on each
 * access by comparing screen width with height.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using System;
using System.Linq;
using DG.Tweening;
using CommonExtensions;

public class BaseGame : Slot
{
	/// <summary>
	/// Raw JSON of the most recent spin outcome event; replaced each time _SpinReceivedInternal
	/// runs.
	/// </summary>
	JSONNode lastResult;
	/// <summary>
	/// Set in Awake from the current room name in lower case and passed to API.SPIN; if it is null,
	/// onSpinButton takes its local-only reel spin path instead.
	/// </summary>
	public string machineName;
	/// <summary>
	/// Each landscape/portrait pair is resolved through a property below, so callers always get the
	/// object that matches the current screen shape.
	/// </summary>
	public GameObject payoutTextLandscape;
	public GameObject payoutTextPortrait;
	public GameObject paylineTextLandscape;
	public GameObject paylineTextPortrait;
	/// <summary>
	/// Hidden by SetPlayingWinsState; its BonusGameBanner component is cached into BGB during
	/// Start.
	/// </summary>
	public GameObject BonusGameBanner;
	public StatsTracker StatsTrackerLandscape;
	public StatsTracker StatsTrackerPortrait;
	[HideInInspector]
	public BonusGameBanner BGB;
	[HideInInspector]
	public AudioClip backgroundMusic;
	[HideInInspector]
	public float backgroundMusicVolume;
	[HideInInspector]
	public Font gameFont;
	[HideInInspector]
	public AudioClip freespinMusic;
	[HideInInspector]
	public float freespinMusicVolume;
	[HideInInspector]
	public SpinDataScriptableObject SpinDataSO;
	[HideInInspector]
	public GameObject introOutroDialogPrefab;
	public IntroOutroDialog introOutroDialog;
	[HideInInspector]
	public GameObject pickemGamePrefab;
	public PickemGame pickemGame;
	[HideInInspector]
	public GameObject reelOverlayPrefab;
	[HideInInspector]
	public GameObject payTableDialogPrefab;
	public PayTableDialog payTableDialog;
	[HideInInspector]
	public DISABLED_OBJECTS DisableBitMask;
	public GameObject payLineColors;
	[HideInInspector]
	public GameObject landscapeIntroOutroDialogPrefab;
	[HideInInspector]
	public GameObject landscapePickemGamePrefab;
	[HideInInspector]
	public bool BaseGameInitialized = false;
	/// <summary>
	/// Static, so it is shared by every BaseGame. Once MessageErrorToUser has shown its dialog,
	/// later errors are silent until the next Start clears the flag.
	/// </summary>
	public static bool errorAlreadyReported = false;
	/// <summary>
	/// Delay in seconds before a received outcome is processed; SpinReceived sets it to 0 for each
	/// outcome, or to 3 on the machine_timeout FTUE step.
	/// </summary>
	float _spinTimeout = 0f;
	/// <summary>
	/// Labels from the latest outcome, or null when the outcome has none; startWinCelebration looks
	/// for "mega_win" and "big_win" here.
	/// </summary>
	public string[] receivedLabels = null;
	/// <summary>
	/// Name of the game whose grid, strips, paylines and paytables are loaded. It starts empty, so
	/// the first outcome carrying a different name loads its game data.
	/// </summary>
	public string gameName = string.Empty;
	/// <summary>
	/// Game name taken from the latest outcome; compared with gameName to decide whether game data
	/// must be reloaded.
	/// </summary>
	public string receivedGameName = string.Empty;

	/// <summary>
	/// Each value is a distinct power of two so several can be combined with |; for example
	/// AUTO_SPIN | STOP_SPIN is 3, and all six together are 63.
	/// </summary>
	[HideInInspector]
	[Flags]
	public enum DISABLED_OBJECTS
	{
		NONE = 0,
		AUTO_SPIN = 1,
		STOP_SPIN = 2,
		BACK_BUTTON = 4,
		PROFILE_BUTTON = 8,
		SETTINGS_BUTTON = 16,
		BUY_BUTTON = 32,
	}

	/// <summary>
	/// Evaluated on every read, so after a rotation it returns the other orientation's text; yields
	/// null when the chosen object is unassigned.
	/// </summary>
	[HideInInspector]
	public TMP_Text payoutText
	{
		get
		{
			return GetCorrectText(payoutTextLandscape, payoutTextPortrait);
		}
	}


	/// <summary>
	/// Same orientation rule as payoutText, applied to the payline message text.
	/// </summary>
	[HideInInspector]
	public TMP_Text paylineText
	{
		get
		{
			return GetCorrectText(paylineTextLandscape, paylineTextPortrait);
		}
	}


	/// <summary>
	/// Returns the tracker for the current orientation, or null if that one is unassigned;
	/// DeductWagerFromUI relies on the null case.
	/// </summary>
	[HideInInspector]
	public StatsTracker statsTracker
	{
		get
		{
			return GetCorrectGO(StatsTrackerLandscape, StatsTrackerPortrait);
		}
	}

	/// <summary>
	/// Landscape only when width is strictly greater than height, so a square screen counts as
	/// portrait; e.g. 1920x1080 picks Landscape, 1080x1080 picks Portrait. Returns null when the
	/// chosen object is missing.
	/// </summary>
	public TMP_Text GetCorrectText(GameObject Landscape, GameObject Portrait)
	{
		if (Screen.width > Screen.height)
		{
			return Landscape != null ? Landscape.GetComponent<TMP_Text>() : null;
		}
		else
		{
			return Portrait != null ? Portrait.GetComponent<TMP_Text>() : null;
		}
	}

	/// <summary>
	/// Same width-versus-height rule as GetCorrectText, but returns the StatsTracker itself.
	/// </summary>
	public StatsTracker GetCorrectGO(StatsTracker Landscape, StatsTracker Portrait)
	{
		if (Screen.width > Screen.height)
		{
			return Landscape != null ? Landscape : null;
		}
		else
		{
			return Portrait != null ? Portrait : null;
		}
	}

	/// <summary>
	/// The base Awake runs first; the machine name and spin timings are then set here, before Start
	/// subscribes to events.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		machineName = Singleton<ApplicationManager>.Instance.CurrentRoom.Name.ToLower();
		UpdateVarsFromSO();
	}

	/// <summary>
	/// Copies spin time, per-reel extra time, speed, ease-out time and ease from the scriptable
	/// asset into the inherited reel timing fields. If the asset can't be found, those fields keep
	/// their current values and only a warning is logged.
	/// </summary>
	public void UpdateVarsFromSO()
	{
		Logger.Warn("BaseGame.UpdateVarsFromSO setting SpinData accto scriptable SpinData");
		if (SpinDataSO == null)
		{
			// Lazy fallback used only when no asset was assigned in the inspector.
			SpinDataSO = (SpinDataScriptableObject)Resources.Load("ScriptableObjects/Asset/Spin/SpinData", typeof(ScriptableObject));
		}

		// Unity's object truthiness, so a failed load or a destroyed asset both take the warning
		// branch.
		if (SpinDataSO)
		{
			spinTime = SpinDataSO.SpinTime;
			extraSpinTimePerReel = SpinDataSO.ExtraSpinTimePerReel;
			spinSpeed = SpinDataSO.SpinSpeed;
			easeOutTime = SpinDataSO.EaseOutTime;
			reelEase = SpinDataSO.ReelEase;
		}
		else
		{
			Logger.Warn("SpinData scriptable not found");
		}
	}

	/// <summary>
	/// Registers the outcome, asset bundle and orientation handlers, caches the banner, and locks
	/// buttons during FTUE. BaseGameInitialized is set only after all of that.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		Logger.Info("Spin handler activated");

		//subscribe to incoming spin outcome event
		if (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine(null))
		{
			// Tournament outcomes are handled by the same SpinReceived method; this subscription
			// is only made when the current machine is a tournament machine at start.
			Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.TOURNAMENT_SPIN, SpinReceived);
		}

		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinReceived);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, AssetBundleLoaded);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED, OnOrntnChanged);

		//check if there is a bonus game banner
		BGB = BonusGameBanner.SafeComponent(typeof(BonusGameBanner)) as BonusGameBanner;

		//get the ftue data - enable buttons if we're at the right step
		if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
		{
			// Locks every control, 63 in total, while FTUE is available; SpinReceived loosens this
			// after outcomes arrive.
			DisableBitMask = DISABLED_OBJECTS.AUTO_SPIN | DISABLED_OBJECTS.STOP_SPIN | DISABLED_OBJECTS.BACK_BUTTON | DISABLED_OBJECTS.PROFILE_BUTTON | DISABLED_OBJECTS.SETTINGS_BUTTON | DISABLED_OBJECTS.BUY_BUTTON;
		}

		//done initializing
		BaseGameInitialized = true;
		// Clears the shared error flag so that an error in this new machine session can show its
		// dialog again.
		errorAlreadyReported = false;
	}

	/// <summary>
	/// Advances the slot out of a bonus screen. From bonusgameprompt it goes to playingwins. From
	/// bonusgamesummary it first sends the spin-end event with lastWager and lastPayout, then goes
	/// to ready. Other states are left as they are. In every case the banner and any intro/outro
	/// overlays are hidden.
	/// </summary>
	public void SetPlayingWinsState()
	{
		Logger.Info("SetPlayingWinsState State: " + state.ToString());
		if (state == SlotState.bonusgameprompt)
		{
			Logger.Log("set state to playing wins");
			setState(SlotState.playingwins);
		}
		else if (state == SlotState.bonusgamesummary)
		{
			// Sent before the state becomes ready, so listeners of the spin-end event see the
			// finished wager and payout of the bonus round.
			SendSpinEndEvent(lastWager,lastPayout);

			Logger.Log("set state to ready");
			setState(SlotState.ready);
		}

		//remove the banner if it was present
		//reset the win dialogs
		this.BonusGameBanner.SetActive(false);

		if (introOutroDialog != null && introOutroDialog.intro_overlay != null)
		{
			introOutroDialog.intro_overlay.SetActive(false);
		}

		if (introOutroDialog != null && introOutroDialog.outro_overlay != null)
		{
			introOutroDialog.outro_overlay.SetActive(false);
		}
	}

	/// <summary>
	/// Forwards to the orientation's stats tracker; does nothing when none is assigned.
	/// </summary>
	public void DeductWagerFromUI(long wager)	{
		if (statsTracker != null)
		{
			statsTracker.DeductWagerFromUI(wager);
		}
	}

	/// <summary>
	/// Waits one second, then keeps waiting until the slot is back to ready, so the level-up step
	/// never opens during a spin or win display.
	/// </summary>
	IEnumerator ftueLevelup(Dictionary<string,string> navDict)
	{
		yield return new WaitForSeconds(1.0f);
		yield return new WaitWhile(() => state != SlotState.ready);

		Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_LEVEL_UP, navDict);
	}

	/// <summary>
	/// One-shot handler for an FTUE_DIALOG event. It unsubscribes itself first, and onSpinButton
	/// unsubscribes before subscribing, so at most one copy is registered.
	/// </summary>
	void ftueDelegate(object o, System.EventArgs i)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.FTUE_DIALOG, ftueDelegate);

		// cast event to type of event
		EventQueueArgs e = (EventQueueArgs)i;
		// The dialog key decides both what happens now (the switch at the end) and what happens
		// when the current spin ends (the SPIN_ENDED handler).
		string dialogKey = e.Item.data["dialog_key"].sanitizeJSON();
		Logger.Info("Show ftue dialog key:" + dialogKey);
		Dictionary<string, string> navDict = new Dictionary<string, string>();
		navDict[NavigationManager.NAV_OPTIONS.HIDE_DEFAULT_BG.ToString()] = "true";

		//create it again to cause a sequence
		//this is because we do not have knowledge of the the final spin outcome yet b/c the event is leaked to here
		EventHandler _navDelegate = (no, ni) => { };
		// Runs on the next SPIN_ENDED event, once the spin outcome has been shown, and acts on the
		// same dialog key.
		_navDelegate = (no, ni) =>
		{
			switch (dialogKey)
			{
			case "level_up":
				Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_7", "spin_action", "ftue_1_step_7", "info_level_up", "dialog_view", "level_up", "", "", "", "");
				// Started as a coroutine so the level-up step waits for the ready state rather
				// than opening at once.
				StartCoroutine(ftueLevelup(navDict));
				break;
			case "leave_machine":
				Singleton<ApplicationManager>.Instance.API.TRACKEVENT( "events", "ftue", "ftue_1_step_8", "", "ftue_1_step_8", "info_special_package", "dialog_view", "special_package", "", "", "", "");
				// Moves navigation to the daily comp step and then asks the server to advance the
				// FTUE step.
				Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_DAILY_COMP, navDict);
				Singleton<ApplicationManager>.Instance.API.FTUESTEP( );
				break;
			default:
				break;
			}
			// Removes itself after any key, including unknown ones, so it fires for exactly one
			// SPIN_ENDED.
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_ENDED, _navDelegate);
		};
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_ENDED, _navDelegate);

		// Only intro_expanding_reels acts immediately, without waiting for the spin to end; every
		// other key does nothing here.
		switch (dialogKey)
		{
		case "intro_expanding_reels":
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_2", "spin_action", "ftue_1_step_2", "info_expanding_reels", "dialog_view", "expanding_reels_info", "", "", "", "");
			Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_EXPANDING_REELS,navDict);
			break;

		default:
			break;

		}
	}

	/**
	 * Message User that we are having an error on our end
	 * param m MachineData
	 */
	public static void MessageErrorToUser(MachineData m, int betLevelIndex)
	{
		if (errorAlreadyReported)
		{
			return;
		}
		errorAlreadyReported = true;

		Dictionary<string,string> dialogParams = new Dictionary<string, string>();
		dialogParams["title"] = "Oops! We had a hiccup on our end. Let's go back to the Lobby!";
		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, dialogParams,(String s) => {
			LobbySpecialItem.GotoLobbyStatic();
		});

		//log error to server
		Dictionary<string,string> errormsg = new Dictionary<string, string>();
		errormsg["machine"] = m.MACHINE.ToString();
		errormsg["source"] = "game_error";
		errormsg["bet_index"] = "" + betLevelIndex;
		errormsg["allowed_wagers_count"] = "" + m.AllowedWagers.Count();
		errormsg["allowed_wagers"] = string.Join(";", m.AllowedWagers.Select(x => x.ToString()).ToArray());

		// error messsage is called before API SPIN is sent, so we need to delay the logging
		Run.After (1, () => Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(errormsg));

		// collect mobile logs
		Run.After(1, () => Singleton<ApplicationManager>.Instance.API.MOBILELOG("bet-level"));
	}

	/// <summary>
	/// Tournament spins skip the wager lookup, credit check and UI deduction; the server is asked
	/// with the tournament key held in Globals.
	/// </summary>
	public void onTournamentSpinButton()
	{
		// Finishes every running tween at once, callbacks included, so animations left from the
		// previous spin reach their end state before the reels start.
		DOTween.CompleteAll(true);
		canSnap = false;
		setState(SlotState.spinning);
		resetSlotWins(false);

		spinReels(15f); // dump the input on the slot reel, 15 reels should be enough...
		StartSpinTimeoutTimer();
		Singleton<ApplicationManager>.Instance.API.TOURNAMENT_SPIN(Singleton<ApplicationManager>.Instance.Globals.TournamentKey);
	}

	/// <summary>
	/// Tournament machines are sent to onTournamentSpinButton. Otherwise the wager is chosen,
	/// checked against credits, and the request is sent, or, if the machine name or API is missing,
	/// the reels just spin locally.
	/// </summary>
	public void onSpinButton()
	{
		if (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine(null))
		{
			onTournamentSpinButton();
			return;
		}

		DOTween.CompleteAll(true);

		// Clears the payout text before the new spin; passing true always empties it.
		SetUIWagerPayout(true);
		//determine the intended wager for this spin
		//spin the reels with a backup of enough time to be ready for that numbers of reels
		if (machineName != null && Singleton<ApplicationManager>.Instance.API != null)
		{
			//set up default wager in case something goes wrong
			long wager = 100000L;

			//get the allowed wagers for this machine and bet level
			MachineData m = Singleton<LobbyData>.Instance.GetMachineData(Singleton<ApplicationManager>.Instance.CurrentRoom);
			GameDataLoader dataLoader = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent;
			try
			{
				// Wager choice: the first allowed wager is the default, replaced by the entry at
				// the current bet level index when that index is in range and positive. With
				// allowed wagers [100, 500, 1000], index 1 gives 500, and index 3 keeps 100 and
				// reports an error.
				if(m != null && m.AllowedWagers.Count > 0 && m.AllowedWagers[0] > 0)
				{
					//set the default wager as the smallest wager
					wager = m.AllowedWagers[0];

					//if we have a position held in the gameDataLoader
					if(dataLoader != null && m.AllowedWagers.Count > dataLoader.CurrentBetLevelIndex && m.AllowedWagers[dataLoader.CurrentBetLevelIndex] > 0)
					{
						wager = m.AllowedWagers[dataLoader.CurrentBetLevelIndex];
					}
					else
					{
						Logger.Error ("BaseGame onSpinButton illegal wager based on GameDataLoader and CurrentBetLevelIndex");
						MessageErrorToUser (m, dataLoader.CurrentBetLevelIndex);
					}
				}
				else
				{
					Logger.Error ("BaseGame onSpinButton illegal default wager");
					MessageErrorToUser (m, dataLoader.CurrentBetLevelIndex);
				}
			}
			catch(Exception e)
			{
				Logger.Error (" BaseGame onSpinButton bad wager lookup e=" + e);
				MessageErrorToUser (m, dataLoader.CurrentBetLevelIndex);
			}

			long credits = Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.CREDITS];

			//If this wager is higher than the player's credits abort the spin
			if (wager > credits)
			{
				//show the keep playing dialog
				Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.KEEP_PLAYING);
				if (paylineText)
				{
					paylineText.text = Localization.GetLocString(Localization.STRINGS.INSUFFICIENT_CREDITS);
				}
				return;
			}

			//spin the reels
			canSnap = false;
			setState( SlotState.spinning );

			DeductWagerFromUI(wager);

			resetSlotWins(false);

			//start the spin timeout for all spins
			StartSpinTimeoutTimer();
			spinReels(15f); // dump the input on the slot reel, 15 reels should be enough...
			// Client-side value; _SpinReceivedInternal overwrites it with the wager reported by
			// the server.
			lastWager = wager;

			//prepping the spin for ftue, testing the regular step
			if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
			{
				FTUEData ftueData = Singleton<ApplicationManager>.Instance.User.FTUEUserData;

				// On the FTUE machine at a machine or machine_timeout step, the spin is driven by
				// FTUESTEP instead of SPIN, and the reply is expected through an FTUE_DIALOG
				// event.
				if (ftueData.FTUE_MACHINE == Singleton<ApplicationManager>.Instance.CurrentRoom && (ftueData.StepScene == "machine" || ftueData.StepScene == "machine_timeout"))
				{
					Logger.Info ("FTUEData available, bypassing regular spin");
					Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.FTUE_DIALOG, ftueDelegate);
					Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.FTUE_DIALOG, ftueDelegate);

					Singleton<ApplicationManager>.Instance.API.FTUESTEP( );
				}
				else
				{
					Singleton<ApplicationManager>.Instance.API.SPIN(machineName, wager);
				}
			}
			else
			{
				Singleton<ApplicationManager>.Instance.API.SPIN(machineName, wager);
			}
		}
		else
		{
			// Local-only path. spinTime is forced to 1 for every reel, so each reel spins for
			// extraSpinTimePerReel times its reelIndex; with 0.2 extra, reel 0 gets 0 and reel 3
			// gets 0.6.
			for (int i = 0; i < reels.Count; ++i)
			{
				//for the regular spin, make the reels spin in the normal time for spin time
				spinTime = 1f;

				reels[i].GetComponent<SlotReel>().spinReel(spinTime + extraSpinTimePerReel * reels[i].reelIndex - 1);
			}
		}
	}


	/// <summary>
	/// Stopping coroutines here also drops an outcome still waiting out its delay in
	/// _SpinReceivedInternal, and any pending FTUE level-up wait.
	/// </summary>
	void OnDisable()
	{
		base.OnDisable();

		StopAllCoroutines();
	}

	/// <summary>
	/// Completes tweens, removes the click listeners of every Button found in the scene (not only
	/// this machine's), unsubscribes the four event handlers, and stops all music. Each singleton
	/// is checked first because it may already be gone during teardown.
	/// </summary>
	void OnDestroy()
	{
		base.OnDestroy();

		StopAllCoroutines();
		DOTween.CompleteAll(true);
		Logger.Info("Spin handler deactivated");

		Button[] objectsOfType = (Button[])FindObjectsOfType(typeof(Button)) as Button[];
		foreach (var obj in objectsOfType)
		{
			obj.onClick.RemoveAllListeners();
		}

		if(Singleton<ApplicationManager>.Instance)
		{
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinReceived);
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.TOURNAMENT_SPIN, SpinReceived);
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, AssetBundleLoaded);
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED, OnOrntnChanged);
		}

		if(Singleton<AudioManager>.Instance)
		{
			Singleton<AudioManager>.Instance.StopAllMusic();
		}
	}


	/// <summary>
	/// Shared handler for SPIN_OUTCOME and TOURNAMENT_SPIN. It sets the button-lock mask and the
	/// processing delay, then hands the event to _SpinReceivedInternal as a coroutine.
	/// </summary>
	private void SpinReceived(System.Object sender, System.EventArgs e)
	{
		_spinTimeout = 0;

		// for step with a spin timeout, ignore the spin outcome for serverTimeout seconds
		if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
		{
			FTUEData ftueData = Singleton<ApplicationManager>.Instance.User.FTUEUserData;

			if (ftueData != null) {
				// delay the spin outcome a bit if step has machine_timeout
				if (ftueData.StepScene == "machine_timeout")
				{
					_spinTimeout = 3.0f;
					Logger.Warn("ftue: machine timeout step, delaying spin for " + _spinTimeout);
				}

				// Adds five locks but leaves BUY_BUTTON as it was. The lobby step then clears
				// everything, and when FTUE is no longer available the else branch below clears
				// everything too.
				DisableBitMask |= DISABLED_OBJECTS.AUTO_SPIN | DISABLED_OBJECTS.STOP_SPIN | DISABLED_OBJECTS.BACK_BUTTON | DISABLED_OBJECTS.PROFILE_BUTTON | DISABLED_OBJECTS.SETTINGS_BUTTON;
				//if it is the last step, enable the buttons
				if (ftueData.StepScene == "lobby")
				{
					DisableBitMask = DISABLED_OBJECTS.NONE;
				}
			}
		}
		else
		{
			DisableBitMask = DISABLED_OBJECTS.NONE;
		}

		StartCoroutine(_SpinReceivedInternal(sender, e, _spinTimeout));
	}


	/// <summary>
	/// Parses one spin outcome into the slot's state and its list of wins, after waiting the given
	/// delay. Spin stops are applied with spinToStops before the wins are parsed.
	/// </summary>
	private IEnumerator _SpinReceivedInternal(System.Object sender, System.EventArgs e, float timeout = 0f)
	{
		yield return new WaitForSeconds(timeout);

		// The outcome has arrived, so the timeout started at the spin press is cleared.
		ResetSpinTimeoutTimer();

		EventQueueArgs v = ((EventQueueArgs)e);
		lastResult = v.Item.data;
		Logger.Info ("Spin Data: " + lastResult);

		//here we decide what slot setup to use
		//right now we use the receivedGameName to determine the spin setup
		JSONNode dto = lastResult;
		// Responses to a user action carry their fields at the top level; outcomes from any other
		// sender are wrapped in a "data" node.
		JSONNode dtoData = (string)sender == EventQueue.EVENT_SOURCE_USER_ACTION_RESPONSE ? dto : dto ["data"];

		// override for tournament spin
		if (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine(null))
		{
			// Tournament outcomes are nested one level deeper, under spin_outcome.
			dtoData = dtoData["spin_outcome"];
		}

		JSONNode engine = dtoData ["engine"];
		JSONNode stops = engine ["stops"];
		Logger.Info ("Spin Data stops: " + stops);
		// The stops buffer only ever grows. With an existing length of 5 and 3 new stops, only the
		// first 3 entries are overwritten and the last 2 keep earlier values.
		int stopsLength = stops.Count;
		if (stopsLength > spinDataStops.Length)
		{
			spinDataStops = new int[stopsLength];
		}

		for (int i = 0; i < stopsLength; ++i)
		{
			spinDataStops [i] = stops [i].AsInt;
		}

		lastWager = dtoData ["wager"].AsInt64;
		// for tournament result, points is included in spin_outcome
		lastPayout = (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine(null)) ? dtoData["points"].AsInt64 : dtoData ["payout"].AsInt64;
		// Keeps the server payout even when the tumble branch below sets lastPayout to 0.
		origLastPayout = lastPayout;

		Logger.Info (" wager=" + lastWager + " payout=" + lastPayout);

		receivedGameName = dtoData["game_name"];

		// Game data is reloaded only when the name changes. If the name isn't in the loader,
		// gameName is left unchanged, so the next outcome with that name tries again.
		if(gameName != receivedGameName)
		{
			int grid_size_x = engine["grid_size"][0].AsInt;
			int grid_size_y = engine["grid_size"][1].AsInt;

			GameData gameData;
			if (Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.TryGetValue (receivedGameName, out gameData))
			{
				// setGrid runs before setReelStrips so that numberOfReels is already updated when
				// strips are assigned to reels.
				setGrid (gameData.Grid);
				setReelStrips (gameData.ReelStrips);
				setPayLines (gameData.PayLines);
				setBasicInfo (gameData.BasicInfo);
				setPaytables (gameData.Paytables);
				setMutations (gameData.Mutations);

				//for any game with random expanding reels enable the component so it can set up the basic info
				RandomExpandingReels randomExpandingReels = gameObject.GetComponent<RandomExpandingReels> ();
				// The expanding-reels component is only touched when it is already active and
				// enabled; it gets the new reel height from grid_size.
				if(randomExpandingReels != null && randomExpandingReels.isActiveAndEnabled)
				{
					randomExpandingReels.enabled = true;
					randomExpandingReels.setReelHeight (grid_size_y);
				}

				gameName = receivedGameName;
			}
			else
			{
				Logger.Error ("Base game not found in game data. key: " + receivedGameName);
			}
		}

		//tumble is a special case, we dont want result (payout) displayed
		if(isTumbleGame())
		{
			lastPayout = 0L;
			// clear right away, regardless of faster or slower machine
			SetUIWagerPayout(true);
		}

		//hook for bonus games to override animations using anticipations
		JSONNode anticipations0 = engine["anticipations"];
		Logger.Info("Anticipations from Server: " + anticipations0);
		// Stored as null when the server sends no anticipations, otherwise as an int array in
		// server order. Existing reel anticipations are destroyed either way.
		int anticipations0Count = anticipations0.Count;
		//no anticipations present
		if(anticipations0Count == 0)
		{
			this.anticipations0 = null;
		}
		else
		{
			this.anticipations0 = new int[anticipations0Count];
			for(int i=0;i<anticipations0Count;i++)
			{
				this.anticipations0[i] = anticipations0[i].AsInt;
			}
		}
		Singleton<ReelAnticipationManager>.Instance.destroyAllReelAnticipations();

		//temporary hook for labels
		//this is an array of strings
		JSONNode rawLabels = dtoData["labels"];
		int rawLabelCount = rawLabels.Count;
		// No labels gives null rather than an empty array, so readers must check for null.
		if(rawLabelCount==0)
		{
			this.receivedLabels = null;
		}
		else
		{
			this.receivedLabels = new string[rawLabelCount];
			for(int i=0;i<rawLabelCount;i++)
			{
				this.receivedLabels[i] = rawLabels[i];
			}
		}

		// Reels are sent to their stops before the wins are parsed; the win list is filled while
		// the reels are still settling, and canSnap is raised only at the end.
		spinToStops (spinDataStops, false);

		JSONNode wins = engine ["wins"];
		int winsLength = wins.Count;

		// The previous spin's wins are cleared first, so the win list only ever describes this
		// outcome.
		clearSlotWins ();
		for (int i = 0; i < winsLength; ++i)
		{
			JSONNode win = wins [i];
			SlotWinData slotWin = new SlotWinData ();
			slotWin.line = win ["line"];
			slotWin.type = win ["type"];

			slotWin.paytable.prizeType = win["paytable"]["prize_type"];
			slotWin.paytable.credits = win["paytable"]["credits"].AsInt;
			slotWin.paytable.kind = win ["paytable"][ "kind" ].AsInt;
			slotWin.paytable.combinationType = win["paytable"]["combination_type"];
			slotWin.paytable.symbol = win["paytable"]["symbol"].AsInt;
			// The paytable symbol is stored both as a single int and as an array; the array is
			// null unless the JSON value is a non-empty array.
			slotWin.paytable.symbolArray = getIntArrayFromJSONArray(win["paytable"]["symbol"]);
			slotWin.symbol = win ["symbol"];
			slotWin.count = win ["count"].AsInt;
			slotWin.credits = win ["credits"].AsInt64;
			slotWin.symbolArray = getIntArrayFromJSONArray(win["symbol"]);

			// The win type picks the parser. payline_scatter then dispatches on the paytable
			// feature name, ways_left reads coordinates, payline_left needs nothing more, and any
			// other type is checked for a mutation.
			switch (slotWin.type)
			{
				case "payline_scatter":
					slotWin.paytable.feature_name = win["paytable"]["feature_name"];
					slotWin.paytable.feature_count = win["paytable"]["feature_count"].AsInt;
					slotWin.paytable.combinationSubType = win["paytable"]["combination_sub_type"];

					// The paylines list is only created when the paytable lists paylines;
					// otherwise it keeps its default.
					int paylinesSize = win["paytable"]["paylines"].Count;
					if (paylinesSize > 0)
					{
						slotWin.paytable.paylines = new List<string>();
						for (int j = 0; j < paylinesSize; ++j)
						{
							slotWin.paytable.paylines.Add(win["paytable"]["paylines"][j]);
						}
					}

					// pick_multiplier reads the pickem paytable and prizes, uses only the first
					// outcome prize, sets up the free spin game named by that prize, and loads the
					// nested spin outcomes.
					if (slotWin.paytable.feature_name == "pick_multiplier")
					{
						slotWin.isBonusGame = true;

						//set up the win data for the purposes of evolving it into the pickem win strings
						slotWin.pickemWinData = new PickemWinData();
						slotWin.pickemWinData.credits = win["outcome"]["credits"].AsInt;

						JSONNode rawPickemPaytable = win["outcome"]["paytable"];
						slotWin.pickemWinData.paytable = new PickemPaytable();
						slotWin.pickemWinData.paytable.prize_type = rawPickemPaytable["prize_type"];
						slotWin.pickemWinData.paytable.choices = rawPickemPaytable["choices"].AsInt;
						slotWin.pickemWinData.paytable.replacement_count = rawPickemPaytable["replacement_count"].AsInt;
						slotWin.pickemWinData.paytable.pickem_type = rawPickemPaytable["pickem_type"];

						//load up the prizes
						int rawPickemPaytablePrizesCount = rawPickemPaytable["prizes"].Count;
						slotWin.pickemWinData.paytable.prizes = new List<PickemPrize>(rawPickemPaytablePrizesCount);
						for (int j = 0; j < rawPickemPaytablePrizesCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemPaytable["prizes"][j]["name"];
							p.count = rawPickemPaytable["prizes"][j]["count"].AsInt;
							p.first = rawPickemPaytable["prizes"][j]["first"].AsBool;
							p.visible = rawPickemPaytable["prizes"][j]["visible"].AsBool;
							slotWin.pickemWinData.paytable.prizes.Add(p);
						}

						int rawPickemOutcomeCount = win["outcome"]["count"].AsInt;
						JSONNode rawPickemOutcome = win["outcome"];

						slotWin.pickemWinData.outcome = new PickemOutcome();
						slotWin.pickemWinData.outcome.credits = rawPickemOutcome["credits"].AsInt;
						slotWin.pickemWinData.outcome.prize = new PickemPrize();
						slotWin.pickemWinData.outcome.prize.name = rawPickemOutcome["prize"][0]["name"];
						slotWin.pickemWinData.outcome.prize.count = rawPickemOutcome["prize"][0]["count"].AsInt;
						slotWin.pickemWinData.outcome.prize.first = rawPickemOutcome["prize"][0]["first"].AsBool;
						slotWin.pickemWinData.outcome.prize.visible = rawPickemOutcome["prize"][0]["visible"].AsBool;

						//set up the free spin game
						FreespinGame freespinComponent = gameObject.GetComponent<FreespinGame>();

						string freespinGameName = slotWin.pickemWinData.outcome.prize.name;

						//attempt to get from the game data loader
						GameData gameData;
						if (Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.TryGetValue (freespinGameName, out gameData))
						{
							freespinComponent.setSymbols (gameData.Symbols);
							freespinComponent.setGrid (gameData.Grid);
							freespinComponent.setReelStrips (gameData.ReelStrips);
							freespinComponent.setPayLines (gameData.PayLines);
							freespinComponent.setBasicInfo (gameData.BasicInfo);
						}
						else
						{
							Debug.Log(" BaseGame SpinReceived pick_multiplier pickem freespinGameName=" + freespinGameName + " NOT FOUND!!!!");
						}

						int rawPickemOutcomeRevealsCount = rawPickemOutcome["reveals"].Count;
						slotWin.pickemWinData.outcome.reveals = new List<PickemPrize>(rawPickemOutcomeRevealsCount);
						for (int j = 0; j < rawPickemOutcomeRevealsCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemOutcome["reveals"][j]["name"];
							p.count = rawPickemOutcome["reveals"][j]["count"].AsInt;
							p.first = rawPickemOutcome["reveals"][j]["first"].AsBool;
							p.visible = rawPickemOutcome["reveals"][j]["visible"].AsBool;
							slotWin.pickemWinData.outcome.reveals.Add(p);
						}

						//load the outcome
						rawPickemOutcome = win["outcome"]["outcome"][0];
						slotWin.pickemWinData.outcome.count = rawPickemOutcome["count"].AsInt;
						int rawCombinedOutcomeCount = rawPickemOutcome["outcome"].Count;

						slotWin.count = rawCombinedOutcomeCount;

						slotWin.outcomes = new List<SpinOutcome>(rawCombinedOutcomeCount);
						JSONNode rawCombinedOutcome = rawPickemOutcome["outcome"];
						for (int j = 0; j < rawCombinedOutcomeCount; ++j)
						{
							SpinOutcome outcome = new SpinOutcome();
							JSONNode act = rawCombinedOutcome[j];

							//load the stops
							int rawCombinedOutcomeStopsCount = act["stops"].Count;
							outcome.stops = new int[rawCombinedOutcomeStopsCount];
							for(int k = 0;k < rawCombinedOutcomeStopsCount;k++)
							{
								outcome.stops[k] = act["stops"][k].AsInt;
							}

							//check if we have wins for this spin outcome
							outcome.wins = act["wins"] != null && act["wins"].Count > 0 ? new List<SlotWinData>() : null;
							if (outcome.wins != null)
							{
								int rawWinsCount = act["wins"].Count;
								for (int k = 0; k < rawWinsCount; ++k)
								{
									JSONNode w = act["wins"][k];
									SlotWinData sw = new SlotWinData();

									//load in values from raw win-based json
									sw.type = w["type"];
									sw.credits = w["credits"].AsInt;
									sw.line = w["line"];
									sw.symbol = w["symbol"];

									sw.paytable.prizeType = w["paytable"]["prize_type"];
									sw.paytable.credits = w["paytable"]["credits"].AsInt;
									sw.paytable.kind = w["paytable"]["kind"].AsInt;
									sw.paytable.symbol = w["paytable"]["symbol"].AsInt;
									sw.paytable.combinationType = w["paytable"]["combination_type"];

									sw.count = w["count"].AsInt;

									outcome.wins.Add (sw);

								} // for loop on length of act["wins"].Count
							}

							slotWin.outcomes.Add(outcome);

						} // for loop on rawCombinedOutcome

					}
					else if (slotWin.paytable.feature_name == "free_spins")
					{
						slotWin.isBonusGame = true;
						loadWin (slotWin, win);

						// determines if there is another level of freespins
						List<SpinOutcome> combinedOutcomes = new List<SpinOutcome>();
						// getCombinedOutcomes walks the outcomes depth first, so retriggered free
						// spins follow the spin that triggered them.
						getCombinedOutcomes(combinedOutcomes,slotWin);
						slotWin.outcomes = combinedOutcomes;
					}
					else if (slotWin.paytable.feature_name == "fs_5x3_1")
					{
						slotWin.isBonusGame = true;
						loadWin (slotWin, win);

						//determines if there is another level of freespins
						List<SpinOutcome> combinedOutcomes = new List<SpinOutcome>();
						getCombinedOutcomes(combinedOutcomes,slotWin);
						slotWin.outcomes = combinedOutcomes;
						slotWin.paytable.feature_count = slotWin.outcomes.Count;
						slotWin.count = slotWin.outcomes.Count;

						//set up the free spin game
						FreespinGame freespinComponent = gameObject.GetComponent<FreespinGame>();

						string freespinGameName = slotWin.paytable.feature_name;

						//attempt to get from the game data loader
						GameData gameData;
						if (Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.TryGetValue (freespinGameName, out gameData))
						{
							freespinComponent.setSymbols (gameData.Symbols);
							freespinComponent.setGrid (gameData.Grid);
							freespinComponent.setReelStrips (gameData.ReelStrips);
							freespinComponent.setPayLines (gameData.PayLines);
							freespinComponent.setBasicInfo (gameData.BasicInfo);
						}
						else
						{
							Debug.Log(" BaseGame SpinReceived freespinGameName=" + freespinGameName + " NOT FOUND!!!!");
						}

					}
					else if (slotWin.paytable.feature_name == "pick_game")
					{
						slotWin.isBonusGame = true;

						//set up the win data for the purposes of evolving it into the pickem win strings
						slotWin.pickemWinData = new PickemWinData();
						slotWin.pickemWinData.credits = win["outcome"]["credits"].AsInt;

						JSONNode rawPickemPaytable = win["outcome"]["paytable"];
						slotWin.pickemWinData.paytable = new PickemPaytable();
						slotWin.pickemWinData.paytable.prize_type = rawPickemPaytable["prize_type"];
						slotWin.pickemWinData.paytable.choices = rawPickemPaytable["choices"].AsInt;
						slotWin.pickemWinData.paytable.replacement_count = rawPickemPaytable["replacement_count"].AsInt;
						slotWin.pickemWinData.paytable.pickem_type = rawPickemPaytable["pickem_type"];

						//load up the prizes
						int rawPickemPaytablePrizesCount = rawPickemPaytable["prizes"].Count;
						slotWin.pickemWinData.paytable.prizes = new List<PickemPrize>(rawPickemPaytablePrizesCount);
						for (int j = 0; j < rawPickemPaytablePrizesCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemPaytable["prizes"][j]["name"];
							p.count = rawPickemPaytable["prizes"][j]["count"] != null ? rawPickemPaytable["prizes"][j]["count"].AsInt : 0;
							p.first = rawPickemPaytable["prizes"][j]["first"] != null ? rawPickemPaytable["prizes"][j]["first"].AsBool : false;
							p.visible = rawPickemPaytable["prizes"][j]["visible"] != null ? rawPickemPaytable["prizes"][j]["visible"].AsBool : false;
							p.credits = rawPickemPaytable["prizes"][j]["credits"] != null ? rawPickemPaytable["prizes"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.paytable.prizes.Add(p);
						}

						int rawPickemOutcomeCount = win["outcome"]["count"].AsInt;
						JSONNode rawPickemOutcome = win["outcome"];

						//load the pickem outcome
						slotWin.pickemWinData.outcome = new PickemOutcome();
						slotWin.pickemWinData.outcome.credits = rawPickemOutcome["credits"].AsInt;

						//load the pickem prize(s)
						int rawOutcomePrizeCount = rawPickemOutcome["prize"].Count;
						slotWin.pickemWinData.outcome.prizes = new List<PickemPrize>(rawOutcomePrizeCount);
						for (int j = 0; j < rawOutcomePrizeCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemOutcome["prize"][j]["name"];
							p.count = rawPickemOutcome["prize"][j]["count"] != null ? rawPickemOutcome["prize"][j]["count"].AsInt : 0;
							p.first = rawPickemOutcome["prize"][j]["first"] != null ? rawPickemOutcome["prize"][j]["first"].AsBool : false;
							p.visible = rawPickemOutcome["prize"][j]["visible"] != null ? rawPickemOutcome["prize"][j]["visible"].AsBool : false;
							p.credits = rawPickemOutcome["prize"][j]["credits"] != null ? rawPickemOutcome["prize"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.outcome.prizes.Add(p);
						}

						int rawPickemOutcomeRevealsCount = rawPickemOutcome["reveals"].Count;
						slotWin.pickemWinData.outcome.reveals = new List<PickemPrize>(rawPickemOutcomeRevealsCount);
						for (int j = 0; j < rawPickemOutcomeRevealsCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemOutcome["reveals"][j]["name"];
							p.count = rawPickemOutcome["reveals"][j]["count"] != null ? rawPickemOutcome["reveals"][j]["count"].AsInt : 0;
							p.first = rawPickemOutcome["reveals"][j]["first"] != null ? rawPickemOutcome["reveals"][j]["first"].AsBool : false;
							p.visible = rawPickemOutcome["reveals"][j]["visible"] != null ? rawPickemOutcome["reveals"][j]["visible"].AsBool : false;
							p.credits = rawPickemOutcome["reveals"][j]["credits"] != null ? rawPickemOutcome["reveals"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.outcome.reveals.Add(p);
						}
					}
					else if (slotWin.paytable.feature_name == "pick_bonus_game")
					{
						slotWin.isBonusGame = true;

						//set up the win data for the purposes of evolving it into the pickem win strings
						slotWin.pickemWinData = new PickemWinData();
						slotWin.pickemWinData.credits = win["outcome"]["credits"].AsInt64;

						JSONNode rawPickemPaytable = win["outcome"]["paytable"];
						slotWin.pickemWinData.paytable = new PickemPaytable();
						slotWin.pickemWinData.paytable.prize_type = rawPickemPaytable["prize_type"];
						slotWin.pickemWinData.paytable.choices = rawPickemPaytable["choices"].AsInt;
						slotWin.pickemWinData.paytable.replacement_count = rawPickemPaytable["replacement_count"].AsInt;
						slotWin.pickemWinData.paytable.pickem_type = rawPickemPaytable["pickem_type"];

						int rawPickemOutcomeCount = win["count"].AsInt;
						JSONNode rawPickemOutcome = win["outcome"];

						//load the pickem outcome
						slotWin.pickemWinData.outcome = new PickemOutcome();
						slotWin.pickemWinData.outcome.credits = rawPickemOutcome["credits"].AsInt64;

						// load the pickem prize(s)
						int rawOutcomePrizeCount = rawPickemOutcome["prize"].Count;
						slotWin.pickemWinData.outcome.prizes = new List<PickemPrize>(rawOutcomePrizeCount);
						for (int j = 0; j < rawOutcomePrizeCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemOutcome["prize"][j]["name"];
							p.count = rawPickemOutcome["prize"][j]["count"] != null ? rawPickemOutcome["prize"][j]["count"].AsInt : 0;
							p.first = rawPickemOutcome["prize"][j]["first"] != null ? rawPickemOutcome["prize"][j]["first"].AsBool : false;
							p.visible = rawPickemOutcome["prize"][j]["visible"] != null ? rawPickemOutcome["prize"][j]["visible"].AsBool : false;
							p.credits = rawPickemOutcome["prize"][j]["credits"] != null ? rawPickemOutcome["prize"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.outcome.prizes.Add(p);
						}

						// load the pickem reveal(s)
						int rawPickemOutcomeRevealsCount = rawPickemOutcome["reveals"].Count;
						slotWin.pickemWinData.outcome.reveals = new List<PickemPrize>(rawPickemOutcomeRevealsCount);
						for (int j = 0; j < rawPickemOutcomeRevealsCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemOutcome["reveals"][j]["name"];
							p.count = rawPickemOutcome["reveals"][j]["count"] != null ? rawPickemOutcome["reveals"][j]["count"].AsInt : 0;
							p.first = rawPickemOutcome["reveals"][j]["first"] != null ? rawPickemOutcome["reveals"][j]["first"].AsBool : false;
							p.visible = rawPickemOutcome["reveals"][j]["visible"] != null ? rawPickemOutcome["reveals"][j]["visible"].AsBool : false;
							p.credits = rawPickemOutcome["reveals"][j]["credits"] != null ? rawPickemOutcome["reveals"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.outcome.reveals.Add(p);
						}

						// no prizes available... this prize outcome is a miss of some sort
						if (rawOutcomePrizeCount > 0)
						{
							string prizeName = slotWin.pickemWinData.outcome.prizes[0].name;

							//pick_game
							if(prizeName == "pickgame")
							{
								slotWin.isBonusGame = true;

								rawPickemOutcomeCount = rawPickemOutcome["outcome"].Count;
								JSONNode rawCombinedOutcome = rawPickemOutcome["outcome"][0];

								//not really outcomes...
								PickemOutcome outcome = new PickemOutcome();
								outcome.credits = rawCombinedOutcome["credits"].AsInt64;

								//PickemPaytable
								outcome.paytable = new PickemPaytable();
								outcome.paytable.pickem_type = rawCombinedOutcome["paytable"]["pickem_type"];
								outcome.paytable.prize_type = rawCombinedOutcome["paytable"]["prize_type"];
								outcome.paytable.choices = rawCombinedOutcome["paytable"]["first"].AsInt;

								//prizes
								int rawPickemOutcomePrizesCount = rawCombinedOutcome["paytable"]["prizes"].Count;
								outcome.paytable.prizes = new List<PickemPrize>(rawPickemOutcomePrizesCount);
								for(int k = 0;k < rawPickemOutcomePrizesCount;k++)
								{
									PickemPrize prize = new PickemPrize();
									prize.credits = rawCombinedOutcome["paytable"]["prizes"][k]["credits"] != null ?
										rawCombinedOutcome["paytable"]["prizes"][k]["credits"].AsInt64 : 0L;
									outcome.paytable.prizes.Add(prize);
								}

								//picks
								int rawPicksCount = rawCombinedOutcome["picks"].Count;
								outcome.picks = new List<PickemGamePick>(rawPicksCount);
								for(int k = 0;k < rawPicksCount;k++)
								{
									PickemGamePick pick = new PickemGamePick();
									pick.credits = rawCombinedOutcome["picks"][k]["credits"] != null ?
										rawCombinedOutcome["picks"][k]["credits"].AsInt64 : 0L;
									outcome.picks.Add(pick);
								}

								slotWin.pickemWinData.outcome.outcome = outcome;
							}
							//free_spins
							else if(prizeName == "free_spins")
							{
								slotWin.isBonusGame = true;

								rawPickemOutcomeCount = rawPickemOutcome["outcome"].Count;
								JSONNode rawCombinedOutcome = rawPickemOutcome["outcome"][0];

								//not really outcomes...
								PickemOutcome outcome = new PickemOutcome();
								// Attached before it is filled; because it is a reference, the
								// fields set below are visible through slotWin.
								slotWin.pickemWinData.outcome.outcome = outcome;
								outcome.credits = rawCombinedOutcome["credits"].AsInt64;

								//PickemPaytable
								outcome.paytable = new PickemPaytable();
								outcome.paytable.pickem_type = rawCombinedOutcome["paytable"]["pickem_type"];
								outcome.paytable.prize_type = rawCombinedOutcome["paytable"]["prize_type"];
								outcome.paytable.choices = rawCombinedOutcome["paytable"]["first"].AsInt;

								//prizes
								int rawPickemOutcomePrizesCount = rawCombinedOutcome["paytable"]["prizes"].Count;
								outcome.paytable.prizes = new List<PickemPrize>(rawPickemOutcomePrizesCount);
								for(int k = 0;k < rawPickemOutcomePrizesCount;k++)
								{
									PickemPrize prize = new PickemPrize();
									prize.credits = rawCombinedOutcome["paytable"]["prizes"][k]["credits"] != null ?
										rawCombinedOutcome["paytable"]["prizes"][k]["credits"].AsInt64 : 0L;
									outcome.paytable.prizes.Add(prize);
								}


								//get the appropriate pickem freespin game
								FreespinGame freespinComponent = gameObject.GetComponent<FreespinGame>();
								string freespinGameName = prizeName;

								//attempt to get from the game data loader
								GameData gameData;
								if (Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.TryGetValue (freespinGameName, out gameData))
								{
									freespinComponent.setSymbols (gameData.Symbols);
									freespinComponent.setGrid (gameData.Grid);
									freespinComponent.setReelStrips (gameData.ReelStrips);
									freespinComponent.setPayLines (gameData.PayLines);
									freespinComponent.setBasicInfo (gameData.BasicInfo);
								}
								else
								{
									Debug.Log(" BaseGame SpinReceived pick_bonus_game free_spins freespinGameName=" + freespinGameName + " NOT FOUND!!!!");
								}

								//load the spin outcomes
								int rawOutcomeOutcomeCount = rawPickemOutcome["outcome"].Count;
								JSONNode rawOutcomeOutcome = rawPickemOutcome["outcome"][0]["outcome"];

								int rawOutcomeOutcomeOutcomeCount = rawPickemOutcome["outcome"][0]["outcome"].Count;
								slotWin.pickemWinData.outcome.spinOutcomes = new List<SpinOutcome>(rawOutcomeOutcomeOutcomeCount);

								for (int j = 0; j < rawOutcomeOutcomeOutcomeCount; ++j)
								{
									SpinOutcome spinOutcome = new SpinOutcome();
									JSONNode act = rawOutcomeOutcome[j];

									// grid_size is optional per inner spin; when it is absent
									// gridSize keeps its default.
									if (act["grid_size"] != null)
									{
										spinOutcome.gridSize = new Vector2(act["grid_size"][0].AsInt, act["grid_size"][1].AsInt);
									}

									//load the stops
									int rawOutcomeOutcomeOutcomeStopCount = act["stops"].Count;
									spinOutcome.stops = new int[rawOutcomeOutcomeOutcomeStopCount];
									for(int k = 0;k < rawOutcomeOutcomeOutcomeStopCount;k++)
									{
										spinOutcome.stops[k] = act["stops"][k].AsInt;
									}

									//check if we have wins for this spin outcome
									int rawSpinWinsCount = act["wins"] != null ? act["wins"].Count : 0;
									if (rawSpinWinsCount > 0)
									{
										spinOutcome.wins = new List<SlotWinData>(rawSpinWinsCount);

										for (int k = 0; k < rawSpinWinsCount; ++k)
										{
											JSONNode w = act["wins"][k];
											SlotWinData sw = new SlotWinData();

											//load in values from raw win-based json
											sw.type = w["type"];
											sw.credits = w["credits"].AsInt;
											sw.line = w["line"];
											sw.symbol = w["symbol"];

											sw.paytable.prizeType = w["paytable"]["prize_type"];
											sw.paytable.credits = w["paytable"]["credits"].AsInt;
											sw.paytable.kind = w["paytable"]["kind"].AsInt;
											sw.paytable.symbol = w["paytable"]["symbol"].AsInt;
											sw.paytable.combinationType = w["paytable"]["combination_type"];

											sw.count = w["count"].AsInt;

											// coords is sized from count, so the JSON must hold at
											// least count coordinate pairs.
											if (w["coords"] != null)
											{
												sw.coords = new int[sw.count, 2];
												for (int l = 0; l < sw.count; l++)
												{
													int row = w["coords"][l][0].AsInt;
													int col = w["coords"][l][1].AsInt;
													sw.coords[l, 0] = row;
													sw.coords[l, 1] = col;
												}
											}

											spinOutcome.wins.Add(sw);

										} // for loop on length of act["wins"].Count
									}

									slotWin.pickemWinData.outcome.spinOutcomes.Add(spinOutcome);
								} //for loop on each sub outcome

							} // prizeName == "free_spins"
							else
							{
								Debug.Log("_BaseGame.SpinReceived pick_bonus_game unknown prizeName=" + prizeName);
							}
						} // if there is a reveal present indicating a payline pay won base game or jackpot

					}
					else if (slotWin.paytable.feature_name == "wild_mapping")
					{
						//wild mapping

						slotWin.pickemWinData = new PickemWinData();
						slotWin.pickemWinData.credits = win["outcome"]["credits"].AsInt;

						JSONNode rawPickemPaytable = win["outcome"]["paytable"];
						slotWin.pickemWinData.paytable = new PickemPaytable();
						slotWin.pickemWinData.paytable.prize_type = rawPickemPaytable["prize_type"];
						slotWin.pickemWinData.paytable.choices = rawPickemPaytable["choices"].AsInt;
						slotWin.pickemWinData.paytable.replacement_count = rawPickemPaytable["replacement_count"].AsInt;
						slotWin.pickemWinData.paytable.pickem_type = rawPickemPaytable["pickem_type"];

						//load up the prizes
						int rawPickemPaytablePrizesCount = rawPickemPaytable["prizes"].Count;
						slotWin.pickemWinData.paytable.prizes = new List<PickemPrize>(rawPickemPaytablePrizesCount);
						for (int j = 0; j < rawPickemPaytablePrizesCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemPaytable["prizes"][j]["name"];
							p.count = rawPickemPaytable["prizes"][j]["count"] != null ? rawPickemPaytable["prizes"][j]["count"].AsInt : 0;
							p.first = rawPickemPaytable["prizes"][j]["first"] != null ? rawPickemPaytable["prizes"][j]["first"].AsBool : false;
							p.visible = rawPickemPaytable["prizes"][j]["visible"] != null ? rawPickemPaytable["prizes"][j]["visible"].AsBool : false;
							p.credits = rawPickemPaytable["prizes"][j]["credits"] != null ? rawPickemPaytable["prizes"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.paytable.prizes.Add(p);
						}

						int rawPickemOutcomeCount = win["outcome"]["count"].AsInt;
						JSONNode rawPickemOutcome = win["outcome"];

						//load the pickem outcome
						slotWin.pickemWinData.outcome = new PickemOutcome();
						slotWin.pickemWinData.outcome.credits = rawPickemOutcome["credits"].AsInt;

						//load the pickem prize(s)
						int rawOutcomePrizeCount = rawPickemOutcome["prize"].Count;
						slotWin.pickemWinData.outcome.prizes = new List<PickemPrize>(rawOutcomePrizeCount);
						for (int j = 0; j < rawOutcomePrizeCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemOutcome["prize"][j]["name"];
							p.count = rawPickemOutcome["prize"][j]["count"] != null ? rawPickemOutcome["prize"][j]["count"].AsInt : 0;
							p.first = rawPickemOutcome["prize"][j]["first"] != null ? rawPickemOutcome["prize"][j]["first"].AsBool : false;
							p.visible = rawPickemOutcome["prize"][j]["visible"] != null ? rawPickemOutcome["prize"][j]["visible"].AsBool : false;
							p.credits = rawPickemOutcome["prize"][j]["credits"] != null ? rawPickemOutcome["prize"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.outcome.prizes.Add(p);

							// determine if the user won a bonus game
							if (p.name == rawPickemPaytable["prizes"][0]["name"] || p.name == "pick_game")
							{
								slotWin.isBonusGame = true;
							}
						}

						int rawPickemOutcomeRevealsCount = rawPickemOutcome["reveals"].Count;
						slotWin.pickemWinData.outcome.reveals = new List<PickemPrize>(rawPickemOutcomeRevealsCount);
						for (int j = 0; j < rawPickemOutcomeRevealsCount; ++j)
						{
							PickemPrize p = new PickemPrize();
							p.name = rawPickemOutcome["reveals"][j]["name"];
							p.count = rawPickemOutcome["reveals"][j]["count"] != null ? rawPickemOutcome["reveals"][j]["count"].AsInt : 0;
							p.first = rawPickemOutcome["reveals"][j]["first"] != null ? rawPickemOutcome["reveals"][j]["first"].AsBool : false;
							p.visible = rawPickemOutcome["reveals"][j]["visible"] != null ? rawPickemOutcome["reveals"][j]["visible"].AsBool : false;
							p.credits = rawPickemOutcome["reveals"][j]["credits"] != null ? rawPickemOutcome["reveals"][j]["credits"].AsInt : 0;
							slotWin.pickemWinData.outcome.reveals.Add(p);
						}

						int rawPickemOutcomeCombinedOutcomeCount = rawPickemOutcome["outcome"].Count;
						JSONNode rawPickemOutcomeCombinedOutcome = rawPickemOutcome["outcome"][0];

						//load the combinedOutcome
						//this should only be for pick_game wins
						PickemOutcome outcome = new PickemOutcome();
						outcome.credits = rawPickemOutcomeCombinedOutcome["credits"].AsInt64;

						outcome.paytable = new PickemPaytable();
						outcome.paytable.pickem_type = rawPickemOutcomeCombinedOutcome["paytable"]["pickem_type"];
						outcome.paytable.prize_type = rawPickemOutcomeCombinedOutcome["paytable"]["prize_type"];
						outcome.paytable.choices = rawPickemOutcomeCombinedOutcome["paytable"]["first"].AsInt;

						//load the prizes
						int rawPickemOutcomeCombinedOutcomePrizesCount = rawPickemOutcomeCombinedOutcome["paytable"]["prizes"].Count;
						outcome.paytable.prizes = new List<PickemPrize>(rawPickemOutcomeCombinedOutcomePrizesCount);
						for(int k = 0;k < rawPickemOutcomeCombinedOutcomePrizesCount;k++)
						{
							PickemPrize prize = new PickemPrize();
							prize.credits = rawPickemOutcomeCombinedOutcome["paytable"]["prizes"][k]["credits"] != null ?
								rawPickemOutcomeCombinedOutcome["paytable"]["prizes"][k]["credits"].AsInt64 : 0L;
							outcome.paytable.prizes.Add(prize);
						}

						//load the picks... makes sure we have picks
						int rawOutcomePicksCount = rawPickemOutcomeCombinedOutcome["picks"].Count;
						outcome.picks = new List<PickemGamePick>(rawOutcomePicksCount);
						for(int k = 0;k < rawOutcomePicksCount;k++)
						{
							PickemGamePick pick = new PickemGamePick();
							pick.credits = rawPickemOutcomeCombinedOutcome["picks"][k]["credits"] != null ?
								rawPickemOutcomeCombinedOutcome["picks"][k]["credits"].AsInt64 : 0L;
							outcome.picks.Add(pick);
						}
						slotWin.pickemWinData.outcome.outcome = outcome;

						//if we dont have any bonus games remove this from pickemWinData
						if (slotWin.isBonusGame == false)
						{
							slotWin = null;
						}
					}
					else if (slotWin.paytable.feature_name == "outlaw_game_round1")
					{
						slotWin.isBonusGame = true;

						slotWin.pickemWinData = new PickemWinData();
						slotWin.pickemWinData.credits = win["credits"].AsInt64;

						slotWin.pickemWinData.outcome= new PickemOutcome();
						JSONNode rawOutcome = win["outcome"];

						loadPickemOutcome(slotWin.pickemWinData.outcome,rawOutcome);
					}
					else
					{
						// An unknown feature is only logged; the win is still added with its
						// common fields.
						Debug.Log(" BaseGame.SpinReceived unknown! win.paytable.feature_name=" + slotWin.paytable.feature_name);
					}
					break;

				case "ways_left":
					// ways_left wins have one row and column pair per counted symbol; e.g. a count
					// of 3 reads coords[0] to coords[2].
					slotWin.coords = new int[slotWin.count, 2];
					for (int j = 0; j < slotWin.count; ++j)
					{
						int row = win["coords"][j][0].AsInt;
						int col = win["coords"][j][1].AsInt;
						slotWin.coords[j, 0] = row;
						slotWin.coords[j, 1] = col;
					}
					break;

				case "payline_left":
					break;

				// Any other type is a tumble follow-up when "mutation" is true: it becomes
				// tumbler_mutation with zero credits, and its inner wins are loaded with loadWin.
				// Non-mutation unknown types are logged but still added.
				default:
					//follow up win - mutation
					if (win["mutation"].AsBool)
					{
						slotWin.type = "tumbler_mutation";
						slotWin.credits = 0;
						slotWin.mutations = new MutationWinData();
						slotWin.mutations.multiplier = win["multiplier"].AsInt;
						JSONNode mutStops = win["mutated_stops"];
						// Jagged array matching the JSON shape; [[1,2],[3]] gives rows of length 2
						// and 1.
						slotWin.mutations.mutated_stops = new int[mutStops.Count][];
						for (int j = 0; j < mutStops.Count; ++j)
						{
							slotWin.mutations.mutated_stops[j] = new int[mutStops[j].Count];
							for (int k = 0; k < mutStops[j].Count; ++k)
							{
								slotWin.mutations.mutated_stops[j][k] = mutStops[j][k].AsInt;
							}
						}

						JSONNode wins0 = win["wins"];
						int wins0Count = wins0.Count;
						slotWin.mutations.wins = new List<SlotWinData>(wins0Count);
						for(int j=0;j < wins0Count;j++)
						{
							JSONNode w = wins0[j];
							SlotWinData sw = new SlotWinData();

							loadWin(sw,w);

							// Inner free spin wins are flagged as bonus games so later win
							// handling can tell them apart.
							if (sw.paytable.feature_name == "free_spins")
							{
								sw.isBonusGame = true;
							}

							slotWin.mutations.wins.Add (sw);
						}
					}
					else
					{
						Debug.Log(" BaseGame SpinReceived unknown win.type=" + slotWin.type);
					}
					break;
			}

			//this is a hook for the slotwins,
			//which we mostly remove later in certain cases
			//we have all the data loaded at this point
			//so make sure to add it to slot wins
			if (slotWin != null)
			{
				addSlotWin (slotWin);
			}
		}

		// canSnap, cleared when the spin started, is set again only after the stops and every win
		// have been loaded.
		canSnap = true;
	}

	/*
	 * templated this section of code to support recursive calls in the event the pickemOutcome is chained
	 */
	private void loadPickemOutcome(PickemOutcome pickemOutcome,JSONNode rawPickemOutcome)
	{
		if(rawPickemOutcome["credits"] != null)
		{
			pickemOutcome.credits = rawPickemOutcome["credits"].AsInt64;
		}
		else
		{
			Debug.Log("_BaseGame loadPickemOutcome outlaw_game_round1 NO CREDITS!");
		}

		JSONNode rawPickemPaytable = rawPickemOutcome["paytable"];
		pickemOutcome.paytable = new PickemPaytable();
		pickemOutcome.paytable.prize_type = rawPickemPaytable["prize_type"];
		pickemOutcome.paytable.choices = rawPickemPaytable["choices"].AsInt;
		pickemOutcome.paytable.replacement_count = rawPickemPaytable["replacement_count"].AsInt;
		pickemOutcome.paytable.pickem_type = rawPickemPaytable["pickem_type"];

		//prizes... group prizes
		//load up the prizes
		pickemOutcome.paytable.prizes = loadPrizes(rawPickemPaytable["prizes"],"pickemOutcome.paytable");

		//the pickemOutcome.prize name is what defines what the next state will do (round1) based on these things:
		//outlaw_game_round1
		//outlaw_game_round2_fs1
		//outlaw_game_round2_fs3
		//outlaw_game_round2_lc
		pickemOutcome.prizes = loadPrizes(rawPickemOutcome["prize"],"pickemOutcome.prize");

		//NO prize was assigned... this will cause problems with chaining to the next outcome
		//which is indicated by the basename of the prize name
		if (pickemOutcome.prizes != null && pickemOutcome.prizes.Count > 0)
		{
			// The first prize becomes the single prize; whether another outcome follows is decided
			// only by the "outcome" node below.
			pickemOutcome.prize = pickemOutcome.prizes[0];
		}
		else
		{
			Debug.Log("_BaseGame.loadPickemOutcome no pickemOutcome.prize!");

		}

		pickemOutcome.reveals = loadPrizes(rawPickemOutcome["reveals"],"pickemOutcome.reveal");

		//load in the picks
		if (rawPickemOutcome["picks"] != null)
		{
			// The count is read into a long and cast to int for the list capacity.
			long pickemOutcomePicksCount = rawPickemOutcome["picks"].Count;
			pickemOutcome.picks = new List<PickemGamePick>((int)pickemOutcomePicksCount);
			for(int j=0;j < pickemOutcomePicksCount;j++)
			{
				PickemGamePick pick = new PickemGamePick();
				pick.credits = rawPickemOutcome["picks"][j]["credits"] != null ?
					rawPickemOutcome["picks"][j]["credits"].AsInt64 : 0L;
				pickemOutcome.picks.Add(pick);
			}
		}

		// for chained outcomes we need to pass back the appropriate freespin outcomes
		if (rawPickemOutcome["count"] != null)
		{
			pickemOutcome.count = rawPickemOutcome["count"].AsInt;
		}

		// for pickemOutcome
		if(rawPickemOutcome["outcome"] != null)
		{
			int rawPickemOutcomeCount = rawPickemOutcome["outcome"].Count;

			//load the outcome
			pickemOutcome.outcome = new PickemOutcome();

			// determines if there is another level of freespins
			loadPickemOutcome(pickemOutcome.outcome,rawPickemOutcome["outcome"][0]);
		}
	}

	/// <summary>
	/// Turns a JSON prize array into PickemPrize objects. Entries with "group": true become
	/// PickemGroupPrize objects holding their inner prizes. A group without a "prizes" node is
	/// logged and skipped, so 3 raw entries with one such group give a list of 2. Returns null when
	/// the node is missing or not an array.
	/// </summary>
	private List<PickemPrize> loadPrizes(JSONNode rawPrizes,string from="")
	{
		List<PickemPrize> prizes = null;

		if (rawPrizes == null || rawPrizes.AsArray == null)
		{
			Debug.Log ("_BaseGame.loadPrizes rawPrizes was null or not an array!");
			return null;
		}

		int totalPrizesCount = rawPrizes.Count;
		prizes = new List<PickemPrize>(totalPrizesCount);

		for(int i=0;i < totalPrizesCount;i++)
		{
			// Missing optional fields default to 0, false, or, for credits, 0L, matching the other
			// prize readers in this class.
			bool isGroup = rawPrizes[i]["group"] != null ? rawPrizes[i]["group"].AsBool : false;
			if(isGroup)
			{
				PickemGroupPrize prize = new PickemGroupPrize();
				JSONNode rawPickemPaytableGroupPrizes = rawPrizes[i]["prizes"];
				if(rawPickemPaytableGroupPrizes != null)
				{
					int rawPickemPaytableGroupPrizesCount = rawPickemPaytableGroupPrizes.Count;
					prize.prizes = new List<PickemPrize>(rawPickemPaytableGroupPrizesCount);
					for (int j = 0; j < rawPickemPaytableGroupPrizesCount; ++j)
					{
						PickemPrize p = new PickemPrize();
						p.credits = rawPickemPaytableGroupPrizes[j]["credits"] != null ? rawPickemPaytableGroupPrizes[j]["credits"].AsInt64 : 0L;
						p.name = rawPickemPaytableGroupPrizes[j]["name"];
						p.count = rawPickemPaytableGroupPrizes[j]["count"] != null ? rawPickemPaytableGroupPrizes[j]["count"].AsInt : 0;
						p.first = rawPickemPaytableGroupPrizes[j]["first"] != null ? rawPickemPaytableGroupPrizes[j]["first"].AsBool : false;
						p.visible = rawPickemPaytableGroupPrizes[j]["visible"] != null ? rawPickemPaytableGroupPrizes[j]["visible"].AsBool : false;
						prize.prizes.Add(p);
					}
					prizes.Add(prize);
				}
				else
				{
					Debug.Log ("_BaseGame.loadPrizes outlaw_game_round1 rawPickemPaytableGroupPrizes was null! from=" + from);
				}
			}
			else
			{
				PickemPrize p = new PickemPrize();
				p.credits = rawPrizes[i]["credits"] != null ? rawPrizes[i]["credits"].AsInt64 : 0L;
				p.name = rawPrizes[i]["name"];
				p.count = rawPrizes[i]["count"] != null ? rawPrizes[i]["count"].AsInt : 0;
				p.first = rawPrizes[i]["first"] != null ? rawPrizes[i]["first"].AsBool : false;
				p.visible = rawPrizes[i]["visible"] != null ? rawPrizes[i]["visible"].AsBool : false;
				prizes.Add(p);
			}

		}

		return prizes;
	}

	/// <summary>
	/// Returns null for a missing node, a non-array value or an empty array; [3,7] gives {3,7}, and
	/// a plain number such as 5 gives null.
	/// </summary>
	private int[] getIntArrayFromJSONArray (JSONNode jsonArray)
	{
		if (jsonArray == null)
		{
			return null;
		}
		JSONArray arr = jsonArray.AsArray;
		if (arr == null)
		{
			return null;
		}
		int len = arr.Count;
		if (len < 1)
		{
			return null;
		}
		int[] intArray = new int[len];
		for (int i = 0; i < len; ++i)
		{
			intArray[i] = arr[i].AsInt;
		}
		return intArray;
	}

	/// <summary>
	/// Appends each outcome and then, depth first, the outcomes of that outcome's wins. Outcomes A
	/// and B, where A has a win with outcome C, give A, C, B.
	/// </summary>
	private void getCombinedOutcomes(List<SpinOutcome> combinedOutcomes,SlotWinData win)
	{
		if (win == null || win.outcomes == null)
		{
			return;
		}
		int outcomesCount = win.outcomes.Count;
		for (int i = 0; i < outcomesCount; ++i)
		{
			SpinOutcome outcome = win.outcomes [i];
			combinedOutcomes.Add (outcome);
			if (outcome.wins != null)
			{
				int outcome0WinsCount = outcome.wins.Count;
				for (int i0 = 0; i0 < outcome0WinsCount; ++i0)
				{
					SlotWinData win0 = outcome.wins [i0];
					getCombinedOutcomes(combinedOutcomes,win0);
				}
			}
		}
	}

	/// <summary>
	/// Reads one win in full: common fields, paytable, coordinates, mutation data and nested
	/// outcomes. It calls loadOutcome for nested outcomes, which calls back into loadWin, so any
	/// depth of nesting is followed.
	/// </summary>
	private void loadWin(SlotWinData win, JSONNode rawWin)
	{
		if (win == null || rawWin == null)
		{
			Debug.Log (" BaseGame loadWin bad inputs!");
			return;
		}

		//normal win data
		win.type = rawWin ["type"];
		win.credits = rawWin ["credits"].AsInt;
		win.line = rawWin ["line"];
		win.symbol = rawWin ["symbol"]; // this will get overriden by the more correct paytable version in some cases

		//paytable is required for all wins
		win.paytable.prizeType = rawWin["paytable"]["prize_type"];
		win.paytable.credits = rawWin["paytable"]["credits"].AsInt;

		//sometimes api comes back with an array for kind
		if(rawWin["paytable"]["kind"].AsArray != null)
		{
			win.paytable.kind = rawWin["paytable"]["kind"][0].AsInt;
		}
		else
		{
			win.paytable.kind = rawWin["paytable"]["kind"].AsInt;
		}

		//similarly api comes back with array for some payline pays symbols
		if(rawWin["paytable"]["symbol"].AsArray != null)
		{
			win.paytable.symbol = rawWin["paytable"]["symbol"][0].AsInt;
		}
		else
		{
			win.paytable.symbol = rawWin["paytable"]["symbol"].AsInt;
		}

		win.paytable.combinationType = rawWin["paytable"]["combination_type"];
		win.paytable.feature_name = rawWin["paytable"]["feature_name"];
		win.paytable.feature_count = rawWin["paytable"]["feature_count"].AsInt;
		win.paytable.combinationSubType = rawWin["paytable"]["combination_sub_type"];

		int paylinesSize = rawWin["paytable"]["paylines"].Count;
		if(paylinesSize > 0)
		{
			win.paytable.paylines = new List<string>();
			for (int i = 0; i < paylinesSize; ++i)
			{
				win.paytable.paylines.Add(rawWin["paytable"]["paylines"][i]);
			}
		}

		// Read before coords, because coords is sized from this count.
		win.count = rawWin ["count"].AsInt;
		if(rawWin["coords"] != null)
		{
			win.coords = new int[win.count, 2];
			for (int j = 0; j < win.count; ++j)
			{
				int row = rawWin["coords"][j][0].AsInt;
				int col = rawWin["coords"][j][1].AsInt;
				win.coords[j, 0] = row;
				win.coords[j, 1] = col;
			}
		}

		//check for mutations
		if(rawWin["mutation"].AsBool)
		{
			// A mutation win is relabelled whatever its original type was; unlike the default case
			// in _SpinReceivedInternal, its credits are kept.
			win.type = "tumbler_mutation";

			win.mutations = new MutationWinData ();
			win.mutations.multiplier = rawWin["multiplier"].AsInt;
			JSONNode mutStops = rawWin ["mutated_stops"];
			win.mutations.mutated_stops = new int[mutStops.Count][];
			for (int i = 0; i < mutStops.Count; ++i)
			{
				win.mutations.mutated_stops [i] = new int[mutStops [i].Count];
				for (int j = 0; j < mutStops [i].Count; ++j)
				{
					win.mutations.mutated_stops[i][j] = mutStops [i] [j].AsInt;
				}
			}

			JSONNode wins = rawWin ["wins"];
			int winsCount = wins.Count;
			win.mutations.wins = new List<SlotWinData> (winsCount);
			for (int i = 0; i < winsCount; ++i)
			{
				JSONNode w = wins [i];
				SlotWinData sw = new SlotWinData ();

				sw.line = w ["line"];
				sw.type = w ["type"];
				sw.paytable.feature_name = w["paytable"]["feature_name"];
				sw.paytable.feature_count = w["paytable"]["feature_count"].AsInt;
				sw.paytable.prizeType = w["paytable"]["prize_type"];
				sw.paytable.credits = w["paytable"]["credits"].AsInt;
				sw.paytable.kind = w["paytable"]["kind"].AsInt;
				sw.paytable.combinationType = w["paytable"]["combination_type"];
				sw.paytable.symbol = w["paytable"]["symbol"].AsInt;
				sw.symbol = w ["symbol"];
				sw.count = w ["count"].AsInt;
				sw.credits = w ["credits"].AsInt;
				win.mutations.wins.Add (sw);
			}
		}

		//bonus game outcomes
		if(rawWin["outcome"] != null)
		{
			JSONNode rawOutcome = rawWin["outcome"];
			int rawOutcomeCount = rawWin["outcome"].Count;
			win.outcomes = new List<SpinOutcome> (rawOutcomeCount);
			for (int i = 0; i < rawOutcomeCount; ++i)
			{
				SpinOutcome outcome = new SpinOutcome();
				JSONNode r = rawOutcome [i];
				loadOutcome (outcome, r);
				win.outcomes.Add(outcome);
			}
		}
	}

	/// <summary>
	/// Reads the stops, optional grid size and wins of one nested spin; a missing "stops" node
	/// leaves stops unset.
	/// </summary>
	private void loadOutcome(SpinOutcome outcome,JSONNode rawOutcome)
	{
		if (outcome == null || rawOutcome == null)
		{
			Debug.Log (" BaseGame loadOutcome bad inputs!");
			return;
		}

		//load the stops
		if (rawOutcome["stops"] != null)
		{
			int rawOutcomeStopsCount = rawOutcome["stops"].Count;
			outcome.stops = new int[rawOutcomeStopsCount];
			for(int j = 0;j < rawOutcomeStopsCount;j++)
			{
				outcome.stops[j] = rawOutcome["stops"][j].AsInt;
			}
		}

		//randomly changing grid size
		if (rawOutcome["grid_size"] != null)
		{
			outcome.gridSize = new Vector2(rawOutcome["grid_size"][0].AsInt,rawOutcome["grid_size"][1].AsInt);
		}

		//check if we have wins for this spin outcome
		outcome.wins = rawOutcome["wins"] != null && rawOutcome["wins"].Count > 0 ? new List<SlotWinData>() : null;
		if (outcome.wins != null)
		{
			int rawOutcomeWinsCount = rawOutcome["wins"].Count;
			for (int j = 0; j < rawOutcomeWinsCount; ++j)
			{
				JSONNode w = rawOutcome["wins"][j];
				SlotWinData sw = new SlotWinData();

				loadWin(sw, w);

				outcome.wins.Add(sw);
			}
		}
	}

	#region AssetBundleEventListener

	/// <summary>
	/// Starts the background music only when a clip has been assigned; otherwise the asset bundle
	/// event is ignored.
	/// </summary>
	void AssetBundleLoaded(System.Object sender, System.EventArgs e)
	{
		// Sound
		if (backgroundMusic != null)
		{
			Logger.Log("Playing background music " + backgroundMusic.name);
			Singleton<AudioManager>.Instance.PlayMusic((AudioClip)backgroundMusic, backgroundMusicVolume, true);
		}
	}

	#endregion


	/// <summary>
	/// Clears the payout text when reset is true or lastPayout is 0. Otherwise it animates the text
	/// from the number currently shown up to lastPayout over 1 unit of time through
	/// CommonExtensions.To, formatting each step with Localization.
	/// </summary>
	public void SetUIWagerPayout(bool reset = false)
	{
		TMP_Text tmptPayout = payoutText;
		if (tmptPayout == null)
		{
			return;
		}

		if (reset || (lastPayout == 0))
		{
			tmptPayout.text = "";
			return;
		}

		long startPayout = lastPayout;
		long prevCount = 0L;
		try
		{
			// Keeps only digit characters, so "1,250" parses as 1250. Empty text makes Convert
			// throw, and the catch turns that into 0.
			prevCount = Convert.ToInt64(new string(tmptPayout.text.Where(Char.IsDigit).ToArray()));
		}
		catch (Exception)
		{
			//  happens when ther is nothing to parse
			prevCount = 0L;
		}

		long endPayout = startPayout;

		CommonExtensions.CommonExtensions.To(
				(double x) => {
							tmptPayout.text = Localization.GetFormattedNumber(Convert.ToInt64(x)) + "";
				},
				prevCount, endPayout, 1f);
	}


	/// <summary>
	/// After a rotation payoutText resolves to the other orientation's text. In ready and
	/// playingwins the payout is shown again (counting up from whatever that text holds); in any
	/// other state the text is cleared.
	/// </summary>
	private void OnOrntnChanged(System.Object sender, System.EventArgs eventArgs)
	{
		Logger.Warn("Dimension change, state: " + this.state);
		switch (state)
		{
			case SlotState.ready:
			case SlotState.playingwins:
				SetUIWagerPayout(false);
				break;
			default:
				SetUIWagerPayout(true);
				break;
		}
	}


	/**
	 * Set the reel height of this slot machine, and remember the width
	 * Note, width is fixed throughout the entire game, so width change is done just once here.
	 */
	public void setGrid(Vector2 grid)
	{
		if(reelHeight != (int)grid.y) // note, height change is possible in bonus games
		{
			// height delta
			float modifier = grid.y - (float)reelHeight;

			reelHeight = (int)grid.y;
			numberOfReels = (int)grid.x;


			// move all the reels to center within a new active height
			for(int i = 0;i < numberOfReels;++i)
			{
				if(reels.ContainsKey(i))
				{
					SlotReel currentReel = reels[i];
					currentReel.transform.localPosition = new Vector3 (0, modifier * currentReel.symbolHeight / 2f, 0);
				}
			}

			//make sure to update the symbols on the reels using the new symbols
			if(this.symbolPrefabs.Count >= this.symbols.Length)
			{
				// The shared symbol pool is rebuilt only when there are at least as many symbol
				// prefabs as symbols.
				this.initGlobalSymbolPool();// can be expensive, works anyway though
			}
		}

		numberOfReels = (int)grid.x;
		reelHeight = (int)grid.y;
	}



	/**
	 * Set the reel strips
	 */
	public void setReelStrips(int[][] reelstrips)
	{
		reelStrips = reelstrips;

		for (int i = 0; i < numberOfReels; ++i)
		{
			if (reels.ContainsKey(i))
			{
				SlotReel currentReel = reels[i];
				currentReel.reelStrip = reelStrips[i];
			}
		}
	}

	public void DebugLogMyReelStrips()
	{
		DebugLogReelStrips(reelStrips);
	}

	/// <summary>
	/// Logs the strip count, each strip's length and every stop value, one line each; a null array
	/// logs a single message.
	/// </summary>
	static void DebugLogReelStrips(int[][] reelstrips)
	{
		Debug.Log ("  DebugLogReelStrips:");
		if(reelstrips == null)
		{
			Debug.Log ("  reelstrips=null!");
			return;
		}
		int numStrips = reelstrips.GetLength(0);
		Debug.Log("   numStrips=" + numStrips);
		for (int i = 0; i < numStrips; ++i)
		{
			int numStops = reelstrips[i].GetLength(0);
			Debug.Log("    numStops for reelstrips[" + i + "]=" + numStops);
			for (int j = 0; j < numStops; ++j)
			{
				Debug.Log("    reelstrips[" + i + "][" + j + "]=" + reelstrips[i][j]);
			}
		}
	}


	/**
	 * Set the symbols sequence for this slot machine
	 */
	public void setSymbols(string[] symbols)
	{
		this.symbols = symbols;
	}


	/**
	 * Set the paylines
	 */
	public void setPayLines(Dictionary<string, int[,]> paylines)
	{
		payLines = paylines;
	}


	/**
	 * Set the Basic Info
	 */
	public void setBasicInfo(GameDataBasicInfo info)
	{
		basicInfo = info;
	}


	public void setPaytables(GameDataPaytable[] paytables)
	{
		this.paytables = paytables;
	}


	public void setMutations(GameDataMutations mutations)
	{
		this.mutations = mutations;
	}


	/*
	 * Pops up the paytable, by default legend command might trigger this
	 */
	public void LayoutPayTableDialog()
	{
		SlotWins currentSlotWins = this.gameObject.GetComponent<SlotWins>();
		if (currentSlotWins != null)
		{
			currentSlotWins.pauseWins();
		}

		//if we succeed then popup the paytable
		//else(we get an alert dialog), then dont popup the paytable
		if (!PayTableDialog.LayoutPayTable(this) && currentSlotWins != null)
		{
			currentSlotWins.resumeWins();
		}
	}

	/// <summary>
	/// Guards ShowKeepPlayingDialog so that overlapping calls don't open the dialog twice; it is
	/// cleared on both paths.
	/// </summary>
	bool kpdOn = false;
	/// <summary>
	/// Uses the same wager choice as onSpinButton, but falls back to -1 instead of an error when
	/// there is no valid default wager. The keep-playing dialog is shown and awaited only when a
	/// wager was found and exceeds the credits.
	/// </summary>
	public IEnumerator ShowKeepPlayingDialog()
	{
		if(kpdOn)
		{
			yield break;
		}
		kpdOn = true;

		long wager = -1;
		long credits = Singleton<ApplicationManager>.Instance.User.Wallet [Constants.CURRENCY.CREDITS];
		//determine the intended wager for this spin
		//get the allowed wagers for this machine and bet level
		MachineData m = Singleton<LobbyData>.Instance.GetMachineData(Singleton<ApplicationManager>.Instance.CurrentRoom);
		GameDataLoader dataLoader = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent;

		if(m != null && m.AllowedWagers.Count > 0 && m.AllowedWagers[0] > 0)
		{
			//set the default wager as the smallest wager
			wager = m.AllowedWagers[0];

			//if we have a position held in the gameDataLoader
			if(dataLoader != null && m.AllowedWagers.Count > dataLoader.CurrentBetLevelIndex && m.AllowedWagers[dataLoader.CurrentBetLevelIndex] > 0)
			{
				wager = m.AllowedWagers[dataLoader.CurrentBetLevelIndex];
			}
		}

		//If this wager is higher than the player's credits show the keep playing dialog
		if (wager != -1 && wager > credits)
		{
			Logger.Warn("Current Wager > credits, showing KPD");

			Dictionary<string, object> dialogParams = new Dictionary<string, object> { };
			yield return new WaitForDialogCompletion(DialogData.DIALOG.KEEP_PLAYING, dialogParams).ShowGeneric();
			kpdOn = false;
		}
		else
		{
			kpdOn = false;
		}
		yield return null;
	}

	/// <summary>
	/// mega_win is checked before big_win, so labels with both show only the mega win. It waits for
	/// the duration returned by the effect, and ends at once when there are no labels or neither
	/// label is present.
	/// </summary>
	public IEnumerator startWinCelebration(long paysCredits)
	{

		if(receivedLabels != null && Array.IndexOf(receivedLabels,"mega_win") >= 0)
		{

			Logger.Info("BaseGame.startWinCelebration showing mega win with " + paysCredits);
			float duration = Singleton<BigWinEffects>.Instance.ShowBigWin(paysCredits, BigWinEffects.BIG_WIN_TYPE.MEGA_WIN, state);
			yield return new UnityEngine.WaitForSeconds(duration);

		}
		else if (receivedLabels != null && Array.IndexOf(receivedLabels, "big_win") >= 0)
		{

			Logger.Info("BaseGame.startWinCelebration showing big win with " + paysCredits);
			float duration = Singleton<BigWinEffects>.Instance.ShowBigWin(paysCredits, BigWinEffects.BIG_WIN_TYPE.BIG_WIN, state);
			yield return new UnityEngine.WaitForSeconds(duration);

		}
	}

}
