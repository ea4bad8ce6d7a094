/*
 * Downloads a remote app config, checks it for maintenance and minimum-version blocks, and copies
 * its URLs and file paths into Constants. It then downloads the config files and finally opens a
 * WebSocket to the configured host. Awake starts the DownloadAppConfig coroutine, which calls
 * StartConnection only after every essential file has arrived. StartConnection reuses a stored
 * token or requests a new one, and initConnection then waits out the current backoff and opens the
 * socket. The status, lastTimeout, isConnInitDone and backoffSeconds fields are shared by the
 * socket callbacks, Update and Reconnect, and together they drive the retry loop.
 */
using BestHTTP;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using BestHTTP.WebSocket;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using System.Text;
using BestHTTP.Caching;
using CommonExtensions;

/// <summary>
/// Holds one WebSocket per component and rebuilds it through StartConnection whenever a retry or
/// reconnect happens.
/// </summary>
public class ConnectionManager : MonoBehaviour {
	private UTF8Encoding utf8;

	/// <summary>
	/// Stays null until the first initConnection runs, and Send queues messages for as long as it
	/// is null.
	/// </summary>
	private WebSocket m_connection;
	private Uri wsUri;

	/// <summary>
	/// Update acts only on RETRYING; the other values record progress for callers of STATUS and for
	/// OnApplicationQuit.
	/// </summary>
	public enum ConnectionStatus {
		INACTIVE = 0,
		IN_PROGRESS = 1,
		CONNECTED = 2,
		DISCONECTED = 3,
		RETRYING = 4
	}

	/// <summary>
	/// The setter ignores its value, so status changes only through this class's own methods, such
	/// as SetRetryStatus.
	/// </summary>
	public ConnectionStatus STATUS {
		get {return status; }
		set {}
	}

	/// <summary>
	/// Messages passed to Send before any socket object exists; FlushMessages drains them in their
	/// original order.
	/// </summary>
	List<string> StoredMessages = new List<string>();

	ConnectionStatus status = ConnectionStatus.INACTIVE;
	/// <summary>
	/// Reference time for Update's retry delay; it is reset when a token request fails, when the
	/// socket opens and on each retry.
	/// </summary>
	DateTime lastTimeout = DateTime.Now;
	/// <summary>
	/// Reconnect returns early until this is set, which happens after a failed token request, an
	/// opened socket or a socket error.
	/// </summary>
	bool isConnInitDone = false;
	/// <summary>
	/// Milliseconds that must pass since lastTimeout before Update retries a connection in the
	/// RETRYING state.
	/// </summary>
	const int wsTimeout = 3000;

	bool applicationQutting = false;
	/// <summary>
	/// Seconds that initConnection waits before opening the socket; each Reconnect without
	/// resetBackoff adds 2 (three errors in a row give 2, 4, 6) and OnWebSocketOpen resets it to 0.
	/// </summary>
	int backoffSeconds;

	/// <summary>
	/// A placeholder that initConnection replaces with a handler able to unsubscribe itself by
	/// referring to this field.
	/// </summary>
	private EventHandler _internalErrorDelegate = (object o, EventArgs i) => {
	};

	/// <summary>
	/// Prefers the stored full token, falls back to the basic token, and returns false when neither
	/// is stored so the caller requests a new one. StopAllCoroutines cancels any coroutine on this
	/// component, so only one initConnection is waiting at a time.
	/// </summary>
	bool readTokenAndInit(bool reconnect = false)
	{
		string token = PersistentDataManager.GetString(Constants.PPREF.USER_TOKEN, "");
		string fullToken = PersistentDataManager.GetString(Constants.PPREF.FULL_TOKEN, "");
		if(fullToken != ""){
   		 Singleton<ApplicationManager>.Instance.User.FullToken = fullToken;
        Singleton<ApplicationManager>.Instance.User.Token = token;
			Logger.Info("Reusing full token from before");
			StopAllCoroutines();
			StartCoroutine(initConnection(reconnect));
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "token_lookup", "", "token_found", "full", "", "", "", "");
			return true;
		}
		else if(token != ""){
			// fullToken is empty on this branch, so FullToken becomes empty and initConnection
			// chooses Token for the socket URL.
			Singleton<ApplicationManager>.Instance.User.FullToken = fullToken;
			Singleton<ApplicationManager>.Instance.User.Token = token;
			Logger.Info("Reusing basic token from before");
			StopAllCoroutines();
			StartCoroutine(initConnection(reconnect));
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "token_lookup", "", "token_found", "basic", "", "", "", "");
			return true;
		}

		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "token_lookup", "", "token_not_found", "", "", "", "", "");
		return false;
	}

	/// <summary>
	/// Also called from the error dialog's button to restart startup; StopAllCoroutines cancels any
	/// earlier config attempt first.
	/// </summary>
	void Awake () {
        StopAllCoroutines();
        StartCoroutine (DownloadAppConfig ());

		// Cache maintenance removes entries older than 14 days and keeps the HTTP cache under 50
		// MiB (50 * 1024 * 1024 = 52,428,800 bytes).
		HTTPCacheService.BeginMaintainence (new HTTPCacheMaintananceParams(TimeSpan.FromDays (14), 50ul * 1024 * 1024));
	}

	IEnumerator DownloadAppConfig () {
		// The config path depends on the game id and the distribution id, so each distribution can
		// get its own appConfig.json.
		string url=string.Format("https://static-01.studio-cdn.example/{0}/{1}/appConfig.json", (int)GameIdData.GameId.Game, (int)Singleton<ApplicationManager>.Instance.GetDistributionID());
		Logger.Warn("Prod Build");

        Logger.Info("Downloading appConfig: " + url);
		WWW req = new WWW(url);
		int count = 0;

		// Tries the request at most three times; if the third attempt also fails the coroutine ends
		// without config, so no connection is ever started.
		do {
			if(count > 0) {
				req = new WWW(url);
			}
			yield return req;
			if(++count >= 3 && !string.IsNullOrEmpty(req.error)) {
				Logger.Warn("Failed to get appConfig: " + url);
				yield break;
			}
		} while(!string.IsNullOrEmpty(req.error));

		// When parsing yields null, nothing is configured, and the coroutine only yields once
		// more, so no connection is started.
		JSONNode appConfig = JSON.Parse(req.text);
		if(appConfig != null) {
			string auth = appConfig["auth_url"].sanitizeJSON();
			string api = appConfig["api_url"].sanitizeJSON();
			string websocket = appConfig["socket_url"].sanitizeJSON();
			string asset = appConfig["asset_url"].sanitizeJSON();
			string machineAsset = appConfig["machine_asset_url"].sanitizeJSON();
			string configsPath = appConfig["configs_path"].sanitizeJSON();
			bool maintenanceMode = appConfig["maintenance_mode"].AsBool;
			int minVersion = appConfig["min_version"].AsInt;
			JSONArray gameFiles = appConfig["game_files"].AsArray;
			string privacyURL = appConfig["privacy_policy_url"].sanitizeJSON();
			string tosURL = appConfig["terms_of_service_url"].sanitizeJSON();
			string tournamentRulesURL = appConfig["tournament_rules_url"].sanitizeJSON();
			string specificTournamentRulesURL = appConfig["specific_tournament_rules_url"].sanitizeJSON();
			string supportURL = appConfig["support_url"].sanitizeJSON();
			JSONNode mobileLogFilter = appConfig["mobile_log_filter"];
			string marqueeAssetURL = appConfig["marquee_asset_url"].sanitizeJSON();
			string marketURL = appConfig["market_url"].sanitizeJSON();
			string clientVars = appConfig["client_vars"].sanitizeJSON();
			JSONNode deviceBlacklist = appConfig["device_blacklist"];

			Logger.Warn(appConfig.ToString());
			// The blacklist entries are added before DetectDeviceQuality runs, so the detection
			// can take them into account.
			if(deviceBlacklist != null){
				foreach (JSONNode device in deviceBlacklist.AsArray) {
					Constants.DeviceBlacklist.Add((string)device);
					Logger.Info("Added " + (string)device + " to the device list");
				}
				Common.DetectDeviceQuality ();
			}

			// Stops before any Constants are written; the dialog's accept button is disabled, so
			// the app stays on this screen.
			if(maintenanceMode) {
				Logger.Warn("Maintenance Mode is On");
				Dictionary<string, string> opts = new Dictionary<string, string>();
				opts.Add ("title", "Confetti Casino is undergoing maintenance, please try again later.");
				opts.Add ("disable_accept", true.ToString());
				Singleton<DialogManager>.Instance.Show (DialogData.DIALOG.ONE_BUTTON, opts, null, null);
				yield break;
			}

			// Compares the build's own version, 46, with the server's min_version; for example, a
			// min_version of 47 blocks the app while 46 lets it through. The dialog cannot be
			// closed, and its button opens market_url.
			if(46 < minVersion) {
				Logger.Warn(string.Format("Min Version check failed. Reqd: {0} Current: {1}", minVersion, 46));
				Dictionary<string, string> opts = new Dictionary<string, string>();
				opts.Add ("title", "Amazing new features and fun await you in our newest version, please update now!");
				opts.Add ("dont_close", true.ToString());
				Singleton<DialogManager>.Instance.Show (DialogData.DIALOG.ONE_BUTTON, opts, delegate(string s) {
          Application.OpenURL(marketURL);
        }, null);

				yield break;
			}

			// A missing or empty client_vars becomes an empty JSON object, so Constants.ClientVars
			// always holds a parsed node.
			if (string.IsNullOrEmpty (clientVars)) {
				Constants.ClientVars = JSON.Parse("{}");
			} else {
				Constants.ClientVars = JSON.Parse(clientVars);
			}

			// A format string whose {0} and {1} placeholders take the source and target tokens
			// when it is used.
			Constants.MIGRATE_PATH = api + "migrate/?fromToken={0}&toToken={1}";
			Constants.TOKEN_HOST = auth;
			Constants.WEBSOCKET_HOST = websocket;
			Constants.MACHINE_DATA_URL = machineAsset;
			Constants.MARQUEE_DATA_URL = marqueeAssetURL;
			Constants.ASSET_BUNDLE_URL = asset;
			Constants.URL_PRIVACY = privacyURL;
			Constants.URL_SUPPORT = supportURL;
			Constants.URL_TOURNAMENT_RULES = tournamentRulesURL;
			Constants.URL_SPECIFIC_TOURNAMENT_RULES = specificTournamentRulesURL;
			Constants.URL_TOS = tosURL;
			Constants.MLFilter = new Constants.MobileLogFilter(mobileLogFilter);

			// Maps each entry by file_name to configs_path + asset (for example, "cfg/" +
			// "loc_2.json" gives "cfg/loc_2.json"). An absent "essential" key counts as true,
			// unknown names are ignored, and a later entry with the same name overwrites an
			// earlier one.
			for(int i=0;i<gameFiles.Count;++i)
			{
				JSONNode gameFile = gameFiles [i];
				string asset_location = "";
				asset_location = gameFile ["asset"];

				bool essential = true;
				if(gameFile["essential"] != null)
				{
					essential = gameFile ["essential"].AsBool;
				}

				switch (gameFile ["file_name"].sanitizeJSON()) {
				case "common.json":
					Constants.COMMON_DATA_PATH = configsPath + asset_location;
					Constants.COMMON_DATA_ESSENTIAL = essential;
					break;
				case "loc.json":
					Constants.LOC_DATA_PATH = configsPath + asset_location;
					Constants.LOC_DATA_ESSENTIAL = essential;
					break;
				case "userProfile.json":
					Constants.GENERAL_DATA_PATH = configsPath + asset_location;
					Constants.GENERAL_DATA_ESSENTIAL = essential;
					break;
				default:
					break;
				}
			}

			// Essential files block startup until they download; a failure shows the error dialog and
			// ends startup. The others retry in the background 3 times, 3 seconds apart, without
			// holding up the connection.
			bool essentialFailed = false;
			// The downloads go in the order loc, common, general. essentialFailed is shared by the
			// three failure callbacks and is read right after each yield, so the first failure
			// ends startup.
			if (Constants.LOC_DATA_ESSENTIAL) {
				Logger.Info("Downloading Loc: Essential");
				yield return new WaitForDownload (Constants.LOC_DATA_PATH, (HTTPRequest request) => {
					Logger.Info ("Loc finished downloading");
					Singleton<Localization>.Instance.OnLocDataDownloaded(request, request.Response);
				}, () => {
					Logger.Info ("Essential Loc file failed to download ");
					essentialFailed = true;
					ShowErrorDialog("loc");
				});
				if (essentialFailed) {
					yield break;
				}
			} else {
				Retry.Do (Singleton<Localization>.Instance.DownloadLocData, TimeSpan.FromSeconds (3), 3);
			}

			if (Constants.COMMON_DATA_ESSENTIAL) {
				Logger.Info("Downloading CommonData: Essential");
				yield return new WaitForDownload (Constants.COMMON_DATA_PATH, (HTTPRequest request) => {
					Logger.Info ("CommonData finished downloading");
					Singleton<GameDataLoader>.Instance.OnCommonDataDownloaded(request, request.Response);
				}, () => {
					Logger.Info ("Essential CommonData file failed to download ");
					essentialFailed = true;
					ShowErrorDialog("common");
				});
				if (essentialFailed) {
					yield break;
				}
			} else {
				Retry.Do (Singleton<GameDataLoader>.Instance.DownloadCommonData, TimeSpan.FromSeconds (3), 3);
			}

			if (Constants.GENERAL_DATA_ESSENTIAL) {
				Logger.Info("Downloading GeneralData: Essential");
				yield return new WaitForDownload (Constants.GENERAL_DATA_PATH, (HTTPRequest request) => {
					Logger.Info ("GeneralData finished downloading");
					Singleton<DialogManager>.Instance.OnGeneralDataDownloaded(request, request.Response);
				}, () => {
					Logger.Info ("Essential GeneralData file failed to download ");
					essentialFailed = true;
					ShowErrorDialog("general");
				});
				if (essentialFailed) {
					yield break;
				}
			} else {
				Retry.Do (Singleton<DialogManager>.Instance.DownloadGeneralData, TimeSpan.FromSeconds (3), 3);
			}

            StartConnection (); // only start connection when configdata is parsed and all required downloads are done
		}

		yield return null;
	}

	/// <summary>
	/// Reports to the server which file failed ("loc", "common" or "general"), then shows a dialog
	/// whose button reruns Awake to start the whole config download again.
	/// </summary>
	void ShowErrorDialog(string failsystem)
	{
		Dictionary<string, string> meta = new Dictionary<string, string>();
		meta.Add("essential_file_download_failed", failsystem);
		Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(meta);
		Dictionary<string, string> opts = new Dictionary<string, string>();
		opts.Add ("title", "An essential file failed to download, Please check your internet connection!");
		Singleton<DialogManager>.Instance.Show (DialogData.DIALOG.ONE_BUTTON, opts, delegate(string s) {
			Awake();//works as a retry method on errors, same as a restart
		}, null);
	}

	/// <summary>
	/// Resets status to INACTIVE and returns early when a stored token is found. Otherwise it POSTs
	/// a body such as
	/// {"type":"issue_token","data":{"dist_id":..,"ff_id":..,"game_id":..,"os_id":..}}, extended
	/// with Logger's system defaults, to TOKEN_HOST.
	/// </summary>
	void StartConnection(bool reconnect = false) {
		status = ConnectionStatus.INACTIVE;
		int distId = (int)Singleton<ApplicationManager>.Instance.GetDistributionID ();
		int osId = (int)Singleton<ApplicationManager>.Instance.GetOSID ();
		int formFactorId = (int)Singleton<ApplicationManager>.Instance.GetFormFactorID ();
		string token = string.Empty;
		
		if (readTokenAndInit(reconnect)) {
			return;
		}

		Dictionary<string, object> dict = new Dictionary<string, object> ();
		dict["type"] = "issue_token";
		dict["data"] = new Dictionary<string, object>();
		Dictionary<string, object> data = (Dictionary<string, object>)dict["data"];
		data["dist_id"] = distId;
		data["ff_id"] = formFactorId;
		data["game_id"] = (int)GameIdData.GameId.Game;
		data["os_id"] = osId;
		Logger.GetSystemDefaults ().ToList ().ForEach (x => data.Add (x.Key, x.Value));

		Logger.Info("Requesting Token from " + Constants.TOKEN_HOST);

		// A missing response or an unparsable body sets RETRYING with a fresh lastTimeout, so
		// Update retries about 3 s later. On success only the basic token is persisted before the
		// socket is opened.
		HTTPRequest request = new HTTPRequest (new Uri (Constants.TOKEN_HOST), HTTPMethods.Post, (req, resp) => {
			Logger.Info("issue_token response received");
			JSONNode parsed = null;
			if(resp != null) {
				try {
					parsed = JSON.Parse(resp.DataAsText);
				} catch(Exception e) {
					Logger.Error(e.Message);
				}
			}
			if(parsed == null) {
				Logger.Error("issue_token request failed");
				isConnInitDone = true;
				lastTimeout = DateTime.Now;
				status = ConnectionStatus.RETRYING;
				return;
			}
			token = (string)parsed["data"]["token"];
			int userId = parsed["data"]["userId"].AsInt;
			string email = (string)parsed ["data"] ["emailAddress"];

			Singleton<ApplicationManager>.Instance.User.Token = token;
			Singleton<ApplicationManager>.Instance.User.Email = email;
			Singleton<ApplicationManager>.Instance.User.UserId = userId;
			PersistentDataManager.SetString(Constants.PPREF.USER_TOKEN, token);
			PersistentDataManager.Save ();
			StopAllCoroutines();
			StartCoroutine(initConnection());
		});

		string postData = JsonWriter.Serialize (dict);
		
		Logger.Info("POST Data: " + postData);
		request.RawData = Encoding.UTF8.GetBytes (postData);
		request.Send ();
	}

	public bool isWSConnectionOpen() {
		return m_connection != null && m_connection.IsOpen;
	}

	/// <summary>
	/// WaitForSecondsRealtime makes the backoff independent of Time.timeScale. The socket URL
	/// carries the token plus the distribution, OS, form-factor, game and build-version ids as
	/// query parameters.
	/// </summary>
	IEnumerator initConnection(bool reconnect = false) {
		Logger.Warn("Backoff second: " + backoffSeconds);
		yield return new WaitForSecondsRealtime(backoffSeconds);
		// start some standard event listeners
		_internalErrorDelegate = (object o, EventArgs i) => {
      Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.INTERNAL_ERROR, _internalErrorDelegate);
      if((string)((EventQueueArgs)i).Item.data == "Invalid Token"){
        Logger.Warn("WSS Connection failed because of invalid token, rotating..");
        PersistentDataManager.DeleteKey (Constants.PPREF.FULL_TOKEN);
        PersistentDataManager.DeleteKey (Constants.PPREF.USER_TOKEN);
        PersistentDataManager.Save ();
        PlayerPrefs.DeleteAll();
        StopAllCoroutines();
        Logger.ReloadGame("invalid_token");
      }
    };
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.INTERNAL_ERROR, _internalErrorDelegate);

		TextAsset buildManifest = (TextAsset)Resources.Load ("UnityCloudBuildManifest.json");
		if(buildManifest) {
			try {
				int buildNumber = JSON.Parse (buildManifest.text)["buildNumber"].AsInt;
			} catch(System.Exception e) {
				Logger.Error (e.Message);
				Logger.Error("Failed to parse build manifest");
			}
		}
		// Uses FullToken when it is non-empty and otherwise the basic Token.
		string wsToken = (Singleton<ApplicationManager>.Instance.User.FullToken == string.Empty) ? Singleton<ApplicationManager>.Instance.User.Token : Singleton<ApplicationManager>.Instance.User.FullToken;
		int distId = (int)Singleton<ApplicationManager>.Instance.GetDistributionID ();
		int osId = (int)Singleton<ApplicationManager>.Instance.GetOSID ();
		int formFactorId = (int)Singleton<ApplicationManager>.Instance.GetFormFactorID ();
		// AddOrUpdateParameter replaces any parameter with the same name that socket_url already
		// contains instead of adding it twice.
		wsUri = new Uri(Constants.WEBSOCKET_HOST);
		wsUri = wsUri.AddOrUpdateParameter ("token", wsToken);
		wsUri = wsUri.AddOrUpdateParameter ("distId", distId.ToString ());
		wsUri = wsUri.AddOrUpdateParameter ("osId", osId.ToString ());
		wsUri = wsUri.AddOrUpdateParameter ("ffId", formFactorId.ToString ());
		wsUri = wsUri.AddOrUpdateParameter ("gameId", ((int)GameIdData.GameId.Game).ToString ());
		wsUri = wsUri.AddOrUpdateParameter ("buildVersion", Constants.RELEASE_VERSION.ToString ());

		Logger.Info("Initiating WebSocket Connection to " + Constants.WEBSOCKET_HOST);

		m_connection = new WebSocket (wsUri);
		m_connection.StartPingThread = true;
		// The ping thread sends a ping every 500 ms to keep the connection alive.
		m_connection.PingFrequency = 500;
		m_connection.OnOpen	    	+= OnWebSocketOpen;
		m_connection.OnClosed   	+= OnWebSocketClosed;
		m_connection.OnMessage  	+= OnMessageReceived;
		m_connection.OnError 			+= OnError;

		// Set before Open, so that a callback fired by Open can overwrite it with CONNECTED or
		// DISCONECTED.
		status = ConnectionStatus.IN_PROGRESS;

		m_connection.Open ();
		
		yield return null;
	}
	
	void Start () {
	}
	/// <summary>
	/// Polled every frame; after more than 3000 ms in RETRYING it switches to DISCONECTED so the
	/// retry fires only once, then forces a reconnect, which also adds 2 s of backoff.
	/// </summary>
	void Update() {
		if (status == ConnectionStatus.RETRYING)
		{
			if((DateTime.Now - lastTimeout).TotalMilliseconds >  wsTimeout) {
				Logger.Info("Retrying connection");
				status = ConnectionStatus.DISCONECTED;
				lastTimeout = DateTime.Now;
				this.Reconnect(true);
			}
		}
	}

    /// <summary>
    /// A successful open clears the backoff and starts flushing any messages queued before the
    /// socket existed.
    /// </summary>
    void OnWebSocketOpen(WebSocket webSocket) {
		backoffSeconds = 0;
		isConnInitDone = true;
		status = ConnectionStatus.CONNECTED;
		Logger.Info("Succesfully connected to " + Constants.WEBSOCKET_HOST);
		lastTimeout = DateTime.Now;
		if(StoredMessages.Count > 0) {
			StartCoroutine(FlushMessages());
		}
	}

	/// <summary>
	/// Waits for the SESSION_INITIALIZED event before sending, so queued messages go out only after
	/// the server has set up the session.
	/// </summary>
	IEnumerator FlushMessages() {
		SubscribeAsync authResponse = new SubscribeAsync(Constants.EVENT_TYPE.SESSION_INITIALIZED);
		yield return authResponse.Fire();
		Logger.Warn("Flusing all messages that came before connect");
		foreach(string msg in StoredMessages) {
			Send(msg);
		}

		StoredMessages.Clear();
	}

    /// <summary>
    /// Event.ParseEvents turns each text frame into game events.
    /// </summary>
    void OnMessageReceived(WebSocket webSocket, string message) {
		int length = message.Length;
		Logger.Info("Message Received: " + message.Substring(0, length) + " ...");
		Event.ParseEvents(message);
	}

	void OnBinaryMessageReceived(WebSocket webSocket, byte[] message) {
		Logger.Info("Binary Message Received: " + message);
	}


	/// <summary>
	/// Only the "reconnect" close reason, which Reconnect(true) sends, starts a new connection;
	/// closes for "app_reload" or "app quit" do not.
	/// </summary>
	void OnWebSocketClosed(WebSocket webSocket, UInt16 code, string message) {
		status = ConnectionStatus.DISCONECTED;
		Logger.Info ("Closed WebSocket Connection");
		if(message == "reconnect") {
			StartConnection (true);
		}
	}

	
	/// <summary>
	/// Ignored while the app is quitting. Otherwise it marks initialisation as done so Reconnect
	/// may proceed, then reconnects with 2 more seconds of backoff.
	/// </summary>
	public void OnError(WebSocket webSocket, Exception ex) {
		if(applicationQutting) {
			return;	
		}
		isConnInitDone = true;
		Logger.Error(string.Format("An error occured: {0}\n", ex != null ? ex.Message : "Unknown Error ") + " \n Timeout(secs): " + (DateTime.Now - lastTimeout).TotalSeconds);
		
		Singleton<InternetChecker>.Instance.Check();
		Reconnect ();
	}

	void OnErrorDesc(WebSocket ws, string error) {
		if(applicationQutting) {
			return;	
		}
		Logger.Error("Connection Manager Error: " + error);
	}


	/// <summary>
	/// The backoff changes even when the method returns early; two calls before isConnInitDone is
	/// set leave backoffSeconds at 4 without reconnecting. A non-forced call on an open socket does
	/// nothing.
	/// </summary>
	public void Reconnect(bool force = false, bool resetBackoff = false) {
		if(resetBackoff) {
			backoffSeconds = 0;
		} else {
			backoffSeconds += 2;
		}
		if(!isConnInitDone) {
			return;
		}

		if(m_connection != null && m_connection.IsOpen) {
			if(force) {
				m_connection.Close(0, "reconnect");
			} else {
				return;
			}
		}

		StartConnection(true);
	}

	/// <summary>
	/// Disconnect to enable switching to another host.
	/// </summary>
	public void Disconnect() {
		// The "app_reload" close reason does not match OnWebSocketClosed's "reconnect" check, so
		// no automatic reconnect follows.
		if(m_connection != null && m_connection.IsOpen) {
			m_connection.Close(1, "app_reload");
		}
	}

	/// <summary>
	/// lastTimeout is left unchanged, so Update may retry on the next frame if more than 3 s have
	/// passed since it was last reset.
	/// </summary>
	public void SetRetryStatus() {
		status = ConnectionStatus.RETRYING;
	}

	public void PrintHTTPStats() {
		Logger.Warn("HTTP Stats: ");
		Logger.Warn(string.Format("Cache Size: {0}, Count: {1}", HTTPCacheService.GetCacheSize (), HTTPCacheService.GetCacheEntityCount ()));
	}
	
	/// <summary>
	/// The quitting flag stops OnError from reconnecting while the app closes; batched API requests
	/// are flushed only if the socket was connected.
	/// </summary>
	void OnApplicationQuit() {
		applicationQutting = true;
		if(status == ConnectionStatus.CONNECTED) {
			Singleton<ApplicationManager>.Instance.API.BatchRequest();
			if(m_connection != null) {
				m_connection.Close(1, "app quit");	
			}
			status = ConnectionStatus.DISCONECTED;
			Logger.Info("WebSocket disconnected");
		}
		Singleton<ApplicationManager>.Instance.CleanUp();
	}

	void OnApplicationPause(bool pauseStatus) {
	}

	void OnApplicationFocus(bool focusStatus) {

	}
				
	/// <summary>
	/// Messages are queued only while no socket object exists; once one has been created, later
	/// messages go straight to m_connection.
	/// </summary>
	public void Send(string message) {
		Logger.Info("Sending Message: " + message);
		if(m_connection != null) {
			m_connection.Send(message);
		} else {
			//we have not successfully connected yet, let's just resend it later
			StoredMessages.Add(message);
			Logger.Warn("websocket unavailable, will send on successful connect");
		}
	}
}
