/*
 * Sets up the app's shared services and routes the server-driven session flow through an event
 * queue. Awake collects components from the PersistentLoader object, creates the UserData and
 * EventQueue, and subscribes handlers. The INIT_SESSION handler fills user, wager and asset
 * settings, then feeds the same event to each sub-handler while advancing the downloader bar, and
 * waits for SESSION_INITIALIZED (enqueued by the LOBBY_POPULATED handler) to set up purchases and
 * ad networks. Later GAME_USER_CHANGES, QUEST_CHANGES and LEVEL_UP events update the same UserData
 * and enqueue follow-up events for the UI. OnDestroy calls CleanUp to unsubscribe handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DeadMosquito.AndroidGoodies;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class ApplicationManager : Singleton<ApplicationManager>
{
	[HideInInspector]
	public Machine CurrentRoom = Machines.Invalid;
	[HideInInspector]
	public GameDataLoader GameDataLoaderComponent;
	[HideInInspector]
	public ConnectionManagerHTTP ConnManComponent;
	[HideInInspector]
	public EventLoop EvtLoop;
	[HideInInspector]
	public EventQueue EvtQueue;
	[HideInInspector]
	public APIHandler API;
	[HideInInspector]
	public UserData User;
	[HideInInspector]
	public Logger Log;
	[HideInInspector]
	public Localization Loc;
	[HideInInspector]
	public Globals Globals = new Globals();
	[HideInInspector]
	public IAPManager IAP;
	[HideInInspector]
	public PushNotification PN;
	public DateTime LastGameTime;
	public Scene LobbyScene;
	[HideInInspector]
	public LobbyData Lobby;
	[HideInInspector]
	public HeartData Heart;
	[HideInInspector]
	public NavigationManager NavMan;
	public DialogManager DialogMan;
	
	public void OnDestroy()
	{
		// Handlers are unsubscribed before coroutines stop and the base singleton tears down, so
		// no queued event reaches a handler on a destroyed manager.
		CleanUp();
		base.StopAllCoroutines();
		base.OnDestroy();
	}

	public void OnDisable()
	{
		base.StopAllCoroutines();
	}

	public void Awake()
	{
		// -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on for the whole session.
		Screen.sleepTimeout = -1;
		
		// The log level stored in persistent data wins; when none is stored the current
		// Logger.MODE is kept as the default.
		Logger.MODE = (Logger.Level)PersistentDataManager.GetInt(Constants.PPREF.LOGGER_LEVEL, (int)Logger.MODE);
		Logger.PrintDefaults();
		
		// Lobby and Invalid are added to the list that machine-key lookups search, as the LEVEL_UP
		// handler does with GetMachine.
		Constants.AllMachines.Add(Machines.Lobby);
		Constants.AllMachines.Add(Machines.Invalid);
		CurrentRoom = Machines.Lobby;

		GameObject persistentLoader = Common.SafeFind("PersistentLoader");
		Log = Common.SafeComponent(persistentLoader, typeof(Logger)) as Logger;
		GameDataLoaderComponent = Common.SafeComponent(persistentLoader, typeof(GameDataLoader)) as GameDataLoader;
		ConnManComponent = Common.SafeComponent(persistentLoader, typeof(ConnectionManagerHTTP)) as ConnectionManagerHTTP;
		EvtLoop = Common.SafeComponent(persistentLoader, typeof(EventLoop)) as EventLoop;
		API = Common.SafeComponent(persistentLoader, typeof(APIHandler)) as APIHandler;
		Loc = Common.SafeComponent(persistentLoader, typeof(Localization)) as Localization;
		PN = Common.SafeComponent(persistentLoader, typeof(PushNotification)) as PushNotification;
		IAP = Common.SafeComponent(persistentLoader, typeof(IAPManager)) as IAPManager;
		Lobby = Common.SafeComponent(persistentLoader, typeof(LobbyData)) as LobbyData;
		Heart = Common.SafeComponent(persistentLoader, typeof(HeartData)) as HeartData;
		DialogMan = Common.SafeComponent(persistentLoader, typeof(DialogManager)) as DialogManager;
		// NavMan is the one service taken from the loading canvas rather than from
		// PersistentLoader; the handlers read its MigrationPending flag.
		NavMan = Common.SafeComponent(Common.SafeFind("LoadingCanvas/Root/Navigation"), typeof(NavigationManager)) as NavigationManager;

		// May be null; the handlers below capture it and check it before each call.
		var SessionInit = Common.SafeComponent(persistentLoader, typeof(SessionInitializer)) as SessionInitializer;
		if (SessionInit)
		{
			SessionInit.ShowDownloader();
			SessionInit.UpdateDownloader(0.1f);
		}
		
		User = new UserData();
		EvtQueue = new EventQueue();

		// A profile is applied only when its user_id equals the UserId that INIT_SESSION stored; a
		// profile for any other id is ignored.
		_userProfile = (o, i) => {
			JSONNode response = ((EventQueueArgs)i).Item.data;
			long user_id = response["user_id"].AsInt64;
			if (User.UserId == user_id)
			{
				Logger.Info("UserID: " + user_id);
				// While a migration is pending, profile data is left alone so it does not
				// overwrite the local user.
				if (!NavMan.UserData.MigrationPending)
				{
				User.SetUserData(response);
				}
			}
		};
		EvtQueue.Subscribe(Constants.EVENT_TYPE.USER_PROFILE, _userProfile);

		_referralCode = (o, i) =>
		{
			// The cast yields null when referral_code is missing, and that null is then stored
			// unless a migration is pending.
			string code = (string) ((EventQueueArgs) i).Item.data["referral_code"];
			Logger.Info("ReferralCode: " + code);
			if (!NavMan.UserData.MigrationPending)
			{
			User.ReferralCode = code;
			}
		};
		EvtQueue.Subscribe(Constants.EVENT_TYPE.REFERRAL_CODE, _referralCode);

		_initSession = (o, i) =>
		{
			if (SessionInit) SessionInit.UpdateDownloader(0.2f);
			
			Event e = ((EventQueueArgs) i).Item;
			JSONNode response = e.data;

			// A response without a session enqueues INTERNAL_ERROR and returns, so none of the
			// wallet, lobby or user sub-handlers below run.
			if(response["data"]["session"] != null)
			{
				User.UserId = response["data"]["session"]["user_id"].AsInt;
				User.JoinedMonth= CommonExtensions.CommonExtensions.sanitizeJSON(response["data"]["session"]["join_month"]);
				User.JoinedYear= CommonExtensions.CommonExtensions.sanitizeJSON(response["data"]["session"]["join_year"]);
				User.ReferralCode= CommonExtensions.CommonExtensions.sanitizeJSON(response["data"]["session"]["referral_code"]);
				User.ReferralCodeUsed= response["data"]["session"]["referral_code_used"].AsBool;
				// Only the exact string "basic" maps to 0; any other value, missing included, maps
				// to 1 (for example "premium" becomes 1).
				User.Type =  (UserData.USER_TYPE)(CommonExtensions.CommonExtensions.sanitizeJSON(response["data"]["session"]["user_type"]) == "basic" ? 0:1);
				if (!NavMan.UserData.MigrationPending)
				{
				User.FirstName= CommonExtensions.CommonExtensions.sanitizeJSON(response["data"]["session"]["first_name"]);
					Logger.Info($"init_session: name: {User.FirstName} joinedM: {User.JoinedMonth} joinedY: {User.JoinedYear}");
					Logger.Info($"Referral Code:{User.ReferralCode} Used:{User.ReferralCodeUsed}");
				}
				else
				{
					Logger.Warn("Migration Pending, not updating names ");
				}
				Logger.Info("User Type: " + User.Type.ToString());

				// For non-basic users outside a migration, the full profile is requested; its
				// reply arrives later as a USER_PROFILE event.
				if (!User.isBasicUser() && !NavMan.UserData.MigrationPending)
				{
					API.GETUSERPROFILE(Constants.SOURCE.INIT_SESSION);
				}
			}
			else
			{
				string message = "Invalid data, consider rotating token";
				Event InvalidEvent = new Event(this,true,Constants.EVENT_TYPE.INTERNAL_ERROR,message);
				this.EvtQueue.Enqueue(InvalidEvent);
				Logger.Error("Invalid data, consider rotating token");
				return;
			}
			
			// Get Max Wager
			JSONNode maxWager = response["data"]["session"]["max_wager_amount"];
			JSONNode lastWager = response["data"]["session"]["last_wagered_amount"];
			// Convert.ToInt64 turns a null string into 0, so a missing field yields 0, while a
			// non-numeric string throws and stops the rest of this handler.
			GameDataLoaderComponent.MaxWagerAllowed = Convert.ToInt64((String)maxWager);
			GameDataLoaderComponent.LastWageredAmount = Convert.ToInt64((String)lastWager);

			JSONNode SharedAssets = response["data"]["session"]["shared_assets"];
			if (SharedAssets["asset_bundle_common"] != null)
			{
				JSONNode asset_bundle_common = SharedAssets["asset_bundle_common"];
				// The quality enum name is lowercased to form the key, so QUALITY.LOW looks up
				// "low" before the "default" fallback.
				string quality = (Constants.GetGraphicsQuality()).ToString().ToLower();
				Constants.COMMON_ASSET_PATH = (string) asset_bundle_common[quality];
				if (Constants.COMMON_ASSET_PATH == null)
				{
					// retry default
					Constants.COMMON_ASSET_PATH = (string) asset_bundle_common["default"];
				}
				Logger.Info("Set Common Asset Path to  " + Constants.COMMON_ASSET_PATH);
			}
			
			Logger.Info("Max Wager set to: " + (String)maxWager);
			
			Logger.Info("Last Wager: " + GameDataLoaderComponent.LastWageredAmount);

			if (SessionInit) SessionInit.UpdateDownloader(0.3f);
			
			// Each sub-handler receives the same INIT_SESSION arguments with the flag true, while
			// GAME_USER_CHANGES passes false; the downloader bar rises from 0.3 to 0.8 between the
			// calls.
			Wallet.Handle(o, i, true);

			if (SessionInit) SessionInit.UpdateDownloader(0.4f);
			
			Experience.Handle(o, i, true);
			
			if (SessionInit) SessionInit.UpdateDownloader(0.45f);
			
			User.UpdateFriendRequest(o, i, true);

			if (SessionInit) SessionInit.UpdateDownloader(0.5f);
			
			User.NotifPending(o, i, true);
			
			if (SessionInit) SessionInit.UpdateDownloader(0.55f);
			
			Lobby.Handle(o, i);
			
			if (SessionInit) SessionInit.UpdateDownloader(0.6f);
			
			User.UpdateFTUEData(o, i, true);
			
			if (SessionInit) SessionInit.UpdateDownloader(0.65f);
			
			User.UpdateGifting(o, i, true);
			
			if (SessionInit) SessionInit.UpdateDownloader(0.7f);
			
			User.UpdateTournamentData(o, i, true);
			
			if (SessionInit) SessionInit.UpdateDownloader(0.75f);
			
			User.TimedBonuses.Handle(o, i, true);
			
			if (SessionInit) SessionInit.UpdateDownloader(0.8f);
			
			User.UpdateQuestsData(o, i, true);
				User.UpdateBoostsData(o, i, true);

			// This closure captures the INIT_SESSION arguments o, i and e rather than o2 and i2,
			// so the W2E, IAP and ad placement data all come from the session response.
			EvtQueue.SubscribeAndForget(Constants.EVENT_TYPE.SESSION_INITIALIZED, (o2, i2) =>
			{
				if (SessionInit) SessionInit.UpdateDownloader(1.0f);
				
				User.UpdateW2EData(o, i, true);
				
				// IAP setup runs only when the session includes an iap node.
				if (e.data["data"]["session"]["iap"] != null)
					IAP.InitializeWith(e.data["data"]["session"]["iap"]);


				User.UpdateAdPlacementData(o, i, true);
				
					// Ad networks are configured only for non-basic users, each in turn in the
					// order shown.
					if (!Singleton<ApplicationManager>.Instance.User.isBasicUser())
					{
						Logger.Warn("AdColony: Starting configure");
						Singleton<AdColonyConfig>.Instance.ConfigureAds();

						Logger.Warn("UnityAds: Starting configure");
						Singleton<UnityAdsConfig>.Instance.ConfigureAds();

						Logger.Warn("FbAudience: Starting configure");
						Singleton<FBAudienceConfig>.Instance.ConfigureAds();

						Logger.Warn("VungleAds: Starting configre");
						Singleton<VungleConfig>.Instance.ConfigureAds();

						Logger.Warn("Applovin: Starting configure");
						Singleton<ApplovinConfig>.Instance.ConfigureAds();

						Logger.Warn("Chartboost: Starting configure");
						Singleton<ChartboostConfig>.Instance.ConfigureAds();

						Logger.Warn("AdMob: Starting configure");
						Singleton<AdMobConfig>.Instance.ConfigureAds();
					}
			});
			
			// FindGameObjectWithTag returns null when no object has the tag, so this step expects
			// the lobby's bottom navigator to be present.
			var ct = GameObject.FindGameObjectWithTag("Lobby.BottomNav");
			ct.GetComponent<BottomNavigator>().GoToLobby(true);
		};
		EvtQueue.Subscribe(Constants.EVENT_TYPE.INIT_SESSION, _initSession);

		
		// Raises the bar to 0.8 and then enqueues SESSION_INITIALIZED, which drives the captured
		// closure above to 1.0.
		_lobbyPopulated = (o, i) =>
		{
			if (SessionInit) SessionInit.UpdateDownloader(0.8f);
			
			// At this point all is loaded so fire this event
			Event initialized = new Event(
				this,
				Constants.EVENT_TYPE.SESSION_INITIALIZED
			);
			EvtQueue.Enqueue(initialized);

			// Runs after SESSION_INITIALIZED is queued, so a pending bug-report dialog opens once
			// the lobby is populated.
			CheckForRAB();
		};
		EvtQueue.Subscribe(Constants.EVENT_TYPE.LOBBY_POPULATED, _lobbyPopulated);
		
		_gameUserChanges = (o, i) =>
		{
			// Unlike INIT_SESSION, these updates use the false flag; quests are handled by
			// QUEST_CHANGES instead.
			Wallet.Handle(o, i, false);
			Experience.Handle(o, i, false);
			User.TimedBonuses.Handle(o, i, false);
			User.UpdateGifting(o, i, false);
			User.UpdateFTUEData(o, i, false);
			User.UpdateFriendRequest(o, i, false);
			User.NotifPending(o, i, false);
			User.UpdateW2EData(o, i, false);
			User.UpdateTournamentData(o, i, false);

			User.UpdateBoostsData(o, i, false);
			User.UpdateAdPlacementData(o, i, false);
			
			// STATS_UPDATE is enqueued only after every update above has run, so listeners see the
			// new values.
			Event stats = new Event(
				this,
				Constants.EVENT_TYPE.STATS_UPDATE
			);
			EvtQueue.Enqueue(stats);
		};
		EvtQueue.Subscribe(Constants.EVENT_TYPE.GAME_USER_CHANGES, _gameUserChanges);
		
		_questChanges = (o, i) =>
		{
			// QUEST_UPDATE follows the quest data update in the same way STATS_UPDATE follows user
			// changes.
			User.UpdateQuestsData(o, i, false);
			Event stats = new Event(
				this,
				Constants.EVENT_TYPE.QUEST_UPDATE
			);
			EvtQueue.Enqueue(stats);
		};
		EvtQueue.Subscribe(Constants.EVENT_TYPE.QUEST_CHANGES, _questChanges);
		
		
		_levelUp = (o, i) =>
		{
			Event e = ((EventQueueArgs) i).Item;
			// When the sender is the string EVENT_SOURCE_USER_ACTION_RESPONSE, the payload sits at
			// e.data; otherwise it sits one level down under "data".
			JSONNode response = (string) o == EventQueue.EVENT_SOURCE_USER_ACTION_RESPONSE ? e.data : e.data["data"];
			long level = response["new_level"]["level"].AsInt64;
			Logger.Warn("New Level Reached " + level);
			
			// Without rewards, the level is only logged and no display event is built.
			if (response["rewards"] != null)
			{
				LevelUpDisplayEvent evtLUP = new LevelUpDisplayEvent(this);
				evtLUP.LevelReached = level;
				
				foreach (JSONNode reward in response["rewards"].AsArray)
				{
					string type = (string) reward["type"];
					JSONNode currency;
					long amount;
					Constants.CURRENCY curr;

					switch (type)
					{
						case "currency":
							currency = reward["currency_name"];
							amount = reward["amount"].AsInt64;
							curr = Constants.ParseCurrency((string) currency);
							Logger.Info("Reward: " + curr + ":" + amount);

							// With several currency rewards, the last amount overwrites the
							// earlier ones.
							evtLUP.CoinAmount = amount;
							break;
						case "max_wager_unlock":
							amount = reward["wager"].AsInt64;
							// A wager unlock raises MaxWagerAllowed immediately, even when no
							// display event is enqueued later.
							GameDataLoaderComponent.MaxWagerAllowed = amount;
							Logger.Info("Max Wager Unlock: " + GameDataLoaderComponent.MaxWagerAllowed);

							evtLUP.HasBetUnlock = true;
							evtLUP.BetAmount = amount;
							break;
						case "unlock_machine":
						// Both spellings of the machine unlock type are handled the same way; any
						// other reward type is ignored.
						case "machine_unlock":
							JSONNode machine = reward["machine_key"];
							Machine unlock = CommonExtensions.CommonExtensions.GetMachine(Constants.AllMachines, (string) machine, false);
							// A key that does not resolve to a known machine yields Invalid and is
							// skipped, so nothing is unlocked.
							if (unlock != Machines.Invalid)
							{
								MachineData mData = Lobby.GetMachineData(unlock);
								Lobby.LastUnlockedMachine = unlock;
								mData.setLock(false);
								Logger.Info("Machine Unlock: " + unlock.Name);
								
								evtLUP.HasGameUnlock = true;
								evtLUP.MachineUnlocked = unlock;
							}

							break; 
					}
				}

				// In the lobby, or with no room, the reward effects above still apply but no
				// level-up display is queued.
				if (CurrentRoom != Machines.Lobby && CurrentRoom != Machines.Invalid)
				{
					ApplicationManager.Instance.EvtQueue.Enqueue(evtLUP);
				}
			}
		};
		EvtQueue.Subscribe(Constants.EVENT_TYPE.LEVEL_UP, _levelUp);
	}

	public void CleanUp()
	{
		UnsubscribeEvents();
	}
	
	private void UnsubscribeEvents()
	{
		// The null check covers a destroy that happens before Awake has created the queue.
		if (EvtQueue != null)
		{
			EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_PROFILE, _userProfile);
			EvtQueue.Unsubscribe(Constants.EVENT_TYPE.INIT_SESSION, _initSession);
			EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOBBY_POPULATED, _lobbyPopulated);
			EvtQueue.Unsubscribe(Constants.EVENT_TYPE.GAME_USER_CHANGES, _gameUserChanges);
			EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LEVEL_UP, _levelUp);
			EvtQueue.Unsubscribe(Constants.EVENT_TYPE.QUEST_CHANGES, _questChanges);
		}
	}
	
	/// <summary>
	/// Handlers are kept in fields so the same delegate instances can be passed to Unsubscribe.
	/// </summary>
	EventHandler _referralCode;
	EventHandler _userProfile;
	EventHandler _initSession;
	EventHandler _lobbyPopulated;
	EventHandler _gameUserChanges;
	EventHandler _levelUp;
	/// <summary>
	/// Awake replaces this empty lambda before subscribing it.
	/// </summary>
	EventHandler _questChanges = (o, i) => {};

	private void CheckForRAB()
	{
		try
		{
			// The flag is stored as text such as "True" or "False"; any other text makes
			// Convert.ToBoolean throw, and the catch below logs it.
			if (Convert.ToBoolean((PersistentDataManager.GetString(Constants.PPREF.SHOW_RAB_ON_INIT, false.ToString()))))
			{
				DialogMan.Show(DialogData.DIALOG.REPORT_A_BUG);
			}
			// The flag is reset after each check, so the dialog shows once per time the flag is
			// set; when parsing throws, this reset is skipped.
			PersistentDataManager.SetString(Constants.PPREF.SHOW_RAB_ON_INIT, false.ToString());
		}
		catch(Exception e)
		{
			Logger.Warn("Cannot get status of SHOW_RAB_ON_INIT");
		}
	}
	
	/// <summary>
	/// The distribution and OS IDs are fixed values here, whatever the device.
	/// </summary>
	public Constants.DIST GetDistributionID() => Constants.DIST.GOOG;

	public Constants.OS GetOSID() => Constants.OS.DROID;

	public Constants.FORM_FACTOR GetFormFactorID()
	{
		Constants.FORM_FACTOR device = Constants.FORM_FACTOR.NONE;
		switch (SystemInfo.deviceType)
		{
			case DeviceType.Unknown:
				device = Constants.FORM_FACTOR.NONE;
				break;
			// A handheld whose natural orientation is landscape counts as a tablet; every other
			// handheld counts as a phone.
			case DeviceType.Handheld:
				NaturalOrientation no = new NaturalOrientation();
				if (no.GetDeviceDefaultOrientation() == NaturalOrientation.LANDSCAPE)
				{
					device = Constants.FORM_FACTOR.TABLET;
				}
				else
				{
					device = Constants.FORM_FACTOR.PHONE;
				}

				break;
			case DeviceType.Console:
				device = Constants.FORM_FACTOR.TV;
				break;
			case DeviceType.Desktop:
				device = Constants.FORM_FACTOR.COMP;
				break;
		}

		return device;
	}
	
	public void EnterLobby()
	{
		// CurrentRoom changes before the scene loads, so level-up displays stop at once.
		CurrentRoom = Machines.Lobby;
		StartCoroutine(_enterLobby());
	}
	
	public IEnumerator _enterLobby()
	{
		string lobbyScene = Constants.GetEnumDescription(Constants.SCENES.LOBBY);
		
		AsyncOperation lobbyLoading = SceneManager.LoadSceneAsync(lobbyScene);
		yield return lobbyLoading;
		
		var sceneLoaded = SceneManager.GetSceneByName(lobbyScene);
		// Lobby setup runs only when the load produced a valid, loaded scene; otherwise the
		// coroutine just ends.
		if (sceneLoaded.IsValid() && sceneLoaded.isLoaded)
		{
			SceneManager.SetActiveScene(sceneLoaded);
			
			QualitySettings.vSyncCount = 1;
			// Lobby data loading is halted and heart exchanges are cleared each time the lobby is
			// re-entered.
			Singleton<LobbyData>.Instance.DataLoadingHalted = true;
			Singleton<HeartData>.Instance.ClearExchanges();

			var bn = GameObject.FindGameObjectWithTag("Lobby.BottomNav");
			// GoToLobby waits until the BottomNavigator has finished starting up, checked once per
			// frame.
			yield return new WaitWhile(() => bn.GetComponent<BottomNavigator>().Started == false);
			bn.GetComponent<BottomNavigator>().GoToLobby(true);
			
		}
		yield return null;
	}
	
	public void LeaveGame()
	{
		EnterLobby();
	}

	public void OpenNativeShare()
	{
		Logger.Warn("Native Share");
		// The localized template receives the user's referral code as its {0} argument.
		string share = string.Format(Localization.GetLocString("native_share_android_text"), Singleton<ApplicationManager>.Instance.User.ReferralCode);
		AGShare.ShareText("Confetti Casino",share, true, "Share via...");
	}
}

/// <summary>
/// Holds shared flags and the current tournament key; the key starts empty.
/// </summary>
public sealed class Globals
{
	public string TournamentKey = String.Empty;
	public bool AboutToDownloadAndPlay;
	public bool DisableHideLoader;
}
