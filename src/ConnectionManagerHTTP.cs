/*
 * Boots the client's network layer and carries every later API message. Awake sets global HTTP
 * options and starts DownloadAppConfig, which fetches a remote JSON config, applies maintenance
 * and minimum-version gates, stores hosts and URLs in Constants, downloads data files, then calls
 * StartInitSequence. That sequence reuses or requests a token and runs InitSession, whose reply
 * supplies the ConnectionKey; until then Send buffers messages in StoredMessages, and
 * FlushMessages later stamps and re-sends them. Keyed messages go through MessageQueue, which
 * Update drains one at a time into _send under sendLock, with retries and a shared backoff, while
 * a heartbeat schedule sends periodic connection messages.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using BestHTTP.Caching;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;
using System.Threading;

public class ConnectionManagerHTTP : MonoBehaviour
{
    private HTTPRequest PingRequest;
    /// <summary>
    /// Only one heartbeat schedule is kept: StartPingThread aborts this one before creating the
    /// next.
    /// </summary>
    private Run PingRun;
    /// <summary>
    /// Set when the app is paused and compared on resume; it starts at creation time, so a resume
    /// with no earlier pause measures from when this component was created.
    /// </summary>
    DateTime lastBackgroundTime = DateTime.Now;
    /// <summary>
    /// Static and shared: GetConnectionFields clears and refills this one dictionary and returns
    /// it, so any reference kept from an earlier call shows the newest contents.
    /// </summary>
    private static Dictionary<string, object> ConnectionFields = new Dictionary<string, object>();
    /// <summary>
    /// Empty means no session yet, and Send then stores messages instead of queueing them.
    /// StartInitSequence clears it and InitSession sets it from the init_session reply.
    /// </summary>
    private string ConnectionKey = string.Empty;
    /// <summary>
    /// Messages held while ConnectionKey is empty; FlushMessages rewrites their connection fields,
    /// sends them and then empties the list.
    /// </summary>
    private List<APIWrapperData> StoredMessages = new List<APIWrapperData>();
    private System.Random rng = new System.Random();
    /// <summary>
    /// Seconds to wait before the next retry, shared by _send and RecoverAfterEror; each wait adds
    /// 2, and resetBackoff puts it back to 1.
    /// </summary>
    private int backoff = 1;
    /// <summary>
    /// Sum of seconds spent over all request attempts and the count of _send calls; PrintHTTPStats
    /// divides one by the other for a mean.
    /// </summary>
    private double totalSecs;
    private long totalSends;

    /// <summary>
    /// Reused for every heartbeat; its connection fields are replaced on each tick before Send
    /// serializes it.
    /// </summary>
    private APIWrapperData apiWrapper = new APIWrapperData();

    void Awake()
    {
        // Stops any coroutine already running on this component so a second config download does
        // not run beside this one.
        StopAllCoroutines();
        StartCoroutine(DownloadAppConfig());
        // Passes a 14-day age and the 50 MB cap to the cache maintenance run.
        HTTPCacheService.BeginMaintainence(new HTTPCacheMaintananceParams(TimeSpan.FromDays(14), (52428800u))); // 50 MB      
        // These HTTPManager settings are global, so they apply to every request made here,
        // including each _send attempt.
        HTTPManager.KeepAliveDefaultValue = true;
		HTTPManager.MaxConnectionPerServer = 100;
        HTTPManager.ConnectTimeout = TimeSpan.FromSeconds(10); //10s
        HTTPManager.RequestTimeout = TimeSpan.FromSeconds(10); //10s
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Logger.Warn("App is being backgrounded/paused");
            // Only the pause time is recorded; the idle check happens on resume.
            lastBackgroundTime = DateTime.Now;
        }
        else
        {
            Logger.Warn("App is being resumed");
            // Example: with a limit of 900 seconds, a 900-second background reaches the limit and
            // reloads the game, because the test is greater-or-equal. The limit can be raised by
            // the app config.
            TimeSpan backgrounded = DateTime.Now - lastBackgroundTime;

            Logger.Warn("Time backgrounded: " + backgrounded.ToString());

            if (backgrounded.TotalSeconds >= Constants.MAX_INACTIVE_INTERVAL_SECONDS)
            {
                Logger.ReloadGame("Session Idle Timeout (secs): " + backgrounded.TotalSeconds);
            }
        }
    }

    IEnumerator FlushMessages()
    {
        if (StoredMessages.Count > 0)
        {
            var initSessionReq = new SubscribeAsync(Constants.EVENT_TYPE.SESSION_INITIALIZED);

            // Waits for the SESSION_INITIALIZED event, so stored messages go out only after the
            // session exists.
            yield return initSessionReq.Fire();

            Logger.Warn("Flusing all messages that came before ConnectionKey");
            foreach (var message in StoredMessages)
            {
                // Stored messages were built before the key existed, so the key, a fresh
                // 16-character request key and the current token are written in; Token is used
                // only when FullToken is empty.
                message.connection["connection_key"] = ConnectionKey;
                message.connection["request_key"] = GenerateLowerCaseString(16, rng);
                message.connection["token"] = string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FullToken) ? Singleton<ApplicationManager>.Instance.User.Token : Singleton<ApplicationManager>.Instance.User.FullToken;
                // ConnectionKey is set by now, so Send queues these rather than storing them
                // again.
                Send(message, false);
            }

            // Emptied only after every stored message has been handed to Send.
            StoredMessages.Clear();
        }
    }

    IEnumerator DownloadAppConfig()
    {
        // An environment variable overrides the built config address, which is formed from the
        // game ID and the distribution ID.
        string url = Environment.GetEnvironmentVariable("GAME_CONFIG_URL") ?? string.Format("https://static-01.example/{0}/{1}/appConfig.json",
       Constants.GAME_ID,
       (int)Singleton<ApplicationManager>.Instance.GetDistributionID()
       );


        Logger.Warn("Prod Build");
        Logger.Info("Downloading appConfig: " + url);

        var req = new WWW(url);
        int count = 0;

        // The same WWW object is yielded on each pass, not re-created. Trace: success on the first
        // pass leaves count at 1 and exits; an error loops once more; a third pass gives up and
        // starts RecoverAfterEror without checking the error again.
        do
        { 
            yield return req;
            if (++count >= 3)
            {
                Logger.Warn("Failed to get appConfig: " + url);
                StartCoroutine(RecoverAfterEror());
                yield break;
            }
        } while (!string.IsNullOrEmpty(req.error));

        JSONNode configs = null;
        // The response text is read here on the main thread and only the parsing runs on a worker
        // thread, since Unity objects are generally used from the main thread only.
        string data = req.text;
        yield return new WaitForThreadedTask(() => { configs = JSON.Parse(data); },
            System.Threading.ThreadPriority.Normal
        );

        // If parsing yields null, the coroutine simply ends with no dialog and no retry.
        if (configs != null)
        {
            string authURI = configs["auth_url"].sanitizeJSON();
            string apiURI = configs["api_url"].sanitizeJSON();
            string gameURI = configs["game_url"].sanitizeJSON();
            string assetURI = configs["asset_url"].sanitizeJSON();
            string machineAssetURI = configs["machine_asset_url"].sanitizeJSON();

            string configPath = configs["configs_path"].sanitizeJSON();
            bool maintanenceMode = configs["maintenance_mode"].AsBool;
            int minVersion = configs["min_version"].AsInt;
            var gameFiles = configs["game_files"].AsArray;

            string privacyPolicyURL = configs["privacy_policy_url"].sanitizeJSON();
            string termsOfServiceURL = configs["terms_of_service_url"].sanitizeJSON();
            string tournamentRulesURL = configs["tournament_rules_url"].sanitizeJSON();
            string specificTournamentRulesURL = configs["specific_tournament_rules_url"].sanitizeJSON();
            string supportURL = configs["support_url"].sanitizeJSON();
            JSONNode logsFilter = configs["mobile_log_filter"];
            string marqueeAssetURL = configs["marquee_asset_url"].sanitizeJSON();
            string marketURL = configs["market_url"].sanitizeJSON();
            string clientVars = configs["client_vars"].sanitizeJSON();

            var deviceBlacklist = configs["device_blacklist"];
            var graphicsBlacklist = configs["graphics_blacklist"];

            var maxActiveBatchSeconds = configs["max_active_batch_interval_seconds"].AsInt;
            var maxActiveBatchMachineSeconds = configs["max_active_batch_machine_interval_seconds"].AsInt;
            var maxInactiveIntervalSeconds = configs["max_inactive_interval_seconds"].AsInt;

            Logger.Warn(configs.ToString());

            // Both blacklists are filled before Common.DetectDeviceQuality is called.
            if (deviceBlacklist != null)
            {
                foreach (var deviceModel in deviceBlacklist.AsArray)
                {
                    Constants.DeviceBlacklist.Add((string)deviceModel);
                    Logger.Info("Added " + (string)deviceModel + " to the device blacklist");
                }
            }

            if (graphicsBlacklist != null)
            {
                foreach (var deviceModel in graphicsBlacklist.AsArray)
                {
                    Constants.GraphicsBlacklist.Add((string)deviceModel);
                    Logger.Info("Added " + (string)deviceModel + " to the graphics blacklist");
                }
            }

            Common.DetectDeviceQuality();

            // Check if maintenance mode is triggered
            if (maintanenceMode)
            {
                // Maintenance ends startup here: the dialog is shown with disable_accept and the
                // coroutine stops, with no retry scheduled.
                Logger.Warn("Maintenance Mode is On");
                //maintanence mode dialog
                Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, 
                    new Dictionary<string, string> {
                        { "title", "Confetti Casino is undergoing maintenance, please try again later." },
                        { "disable_accept", true.ToString() }
                    });
                yield break;
            }
            // Check if we are out of date
            else if (46 < minVersion)
            {
                // 46 is this build's version, as the log message states; a min_version of 47 or
                // more blocks startup, and the dialog's callback opens the market URL from the
                // same config.
                Logger.Warn(string.Format("Min Version check failed. Reqd: {0} Current: {1}", minVersion, 46));
                //version expired dialog
                Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, 
                    new Dictionary<string, string> {
                        { "title", "Amazing new features and fun await you in our newest version, please update now!" },
                        { "dont_close", true.ToString() }
                    },
                    (string s) => {
                        Application.OpenURL(marketURL);
                    });
                yield break;
            }
            // Continue Startup
            else
            {
                // An empty client_vars value becomes an empty JSON object, so ClientVars is set to
                // a parsed node rather than left from an earlier run.
                if (string.IsNullOrEmpty(clientVars))
                {
                    Constants.ClientVars = JSON.Parse("{}");
                }
                else
                {
                    Constants.ClientVars = JSON.Parse(clientVars);
                }
                Logger.Warn("ClientVars: " + Constants.ClientVars);

                Singleton<NavigationManager>.Instance.SetAgeGateDefaultStep();

                // Set Domain Logic
                Constants.MIGRATE_PATH = apiURI + "migrate/?fromToken={0}&toToken={1}";
                // The migrate path set just before keeps {0} and {1} placeholders for the from and
                // to tokens.
                Constants.TOKEN_HOST = authURI;
                Constants.HTTPS_HOST = gameURI;

                // Game host, token host and API base are required; a missing one shows the error
                // dialog, whose button restarts the config download through RecoverAfterEror.
                if (string.IsNullOrEmpty(Constants.HTTPS_HOST) || string.IsNullOrEmpty(Constants.TOKEN_HOST) || string.IsNullOrEmpty(apiURI))
                {
                    StartCoroutine(ShowErrorDialog("no https/token/migrate host"));
                    yield break;
                }

                // Asset bundle URL for machines
                Constants.MACHINE_DATA_URL = machineAssetURI;
                // Asset bundle URL for marquee
                Constants.MARQUEE_DATA_URL = marqueeAssetURL;
                // Asset bundle URL for other game assets e.g tsunami etc
                Constants.ASSET_BUNDLE_URL = assetURI;
                // Store URL's for updates info, tos etc
                Constants.MARKET_URL = marketURL;
                Constants.URL_PRIVACY = privacyPolicyURL;
                Constants.URL_SUPPORT = supportURL;
                Constants.URL_TOURNAMENT_RULES = tournamentRulesURL;
                Constants.URL_SPECIFIC_TOURNAMENT_RULES = specificTournamentRulesURL;
                Constants.URL_TOS = termsOfServiceURL;

                // Store the mlfilter
                Constants.MLFilter = new Constants.MobileLogFilter(logsFilter);

                // Iterate over all game data files.
                for (int i = 0; i < gameFiles.Count; i++)
                {
                    // Each game_files entry has a file_name, which picks the Constants slot, and
                    // an asset name appended to configs_path to form the download path.
                    var gameFile = gameFiles[i];
                    string filename_asset = "";

                    //Determine the asset name and file name
                    filename_asset = (string)gameFile["asset"];

                    // essential defaults to true when the entry has no essential key.
                    bool essential = true;
                    if (gameFile["essential"] != null)
                    {
                        essential = gameFile["essential"].AsBool;
                    }

                    //Determine if we want to assign to commondata or multi
                    switch (gameFile["file_name"].sanitizeJSON())
                    {
                        // Unknown file names are ignored and a repeated name keeps its last entry;
                        // a file absent from the list leaves its path and essential flag as they
                        // were.
                        case "common.json": Constants.COMMON_DATA_PATH = configPath + filename_asset;
                            Constants.COMMON_DATA_ESSENTIAL = essential;
                            break;
                        case "loc.json": Constants.LOC_DATA_PATH = configPath + filename_asset;
                            Constants.LOC_DATA_ESSENTIAL = essential;
                            break;
                        case "userProfile.json": Constants.GENERAL_DATA_PATH = configPath + filename_asset;
                            Constants.GENERAL_DATA_ESSENTIAL = essential;
                            break;
                    }
                }

                /**
                 * Conditionally block on data files being available
                 */                
                bool essentialFailed = false;
                // Essential files are downloaded in the order loc, common, general, each waited
                // on; a failure sets essentialFailed, shows the error dialog and ends startup
                // before the next file.
                if (Constants.LOC_DATA_ESSENTIAL)
                {
                    Logger.Info("Downloading Loc: Essential");
                    yield return new WaitForDownload(Constants.LOC_DATA_PATH, (request) => {
                        Logger.Info("Loc finished downloading");
                        Singleton<Localization>.Instance.OnLocDataDownloaded(request, request.Response);
                    }, () => {
                        Logger.Info("Essential Loc file failed to download ");
                        essentialFailed = true;
                        StartCoroutine(ShowErrorDialog("loc"));
                    });
                    if (essentialFailed)
                    {
                        yield break;
                    }
                } else {
                    // A non-essential file is handed to Retry.Do with a 3-second interval and a
                    // count of 3; the coroutine does not yield on it, so startup goes on.
                    Retry.Do(Singleton<Localization>.Instance.DownloadLocData, TimeSpan.FromSeconds(3), 3);
                }

                if (Constants.COMMON_DATA_ESSENTIAL)
                {
                    Logger.Info("Downloading CommonData: Essential");
                    yield return new WaitForDownload(Constants.COMMON_DATA_PATH, (request) => {
                        Logger.Info("CommonData finished downloading");
                        Singleton<GameDataLoader>.Instance.OnCommonDataDownloaded(request, request.Response);
                    }, () => {
                        Logger.Info("Essential CommonData file failed to download ");
                        essentialFailed = true;
                        StartCoroutine(ShowErrorDialog("common"));
                    });
                    if (essentialFailed)
                    {
                        yield break;
                    }
                } else {
                    Retry.Do(Singleton<GameDataLoader>.Instance.DownloadCommonData, TimeSpan.FromSeconds(3), 3);
                }

                if (Constants.GENERAL_DATA_ESSENTIAL)
                {
                    Logger.Info("Downloading GeneralData: Essential");
                    yield return new WaitForDownload(Constants.GENERAL_DATA_PATH, (request) => {
                        Logger.Info("GeneralData finished downloading");
                        Singleton<DialogManager>.Instance.OnGeneralDataDownloaded(request, request.Response);
                    }, () => {
                        Logger.Info("Essential GeneralData file failed to download ");
                        essentialFailed = true;
                        StartCoroutine(ShowErrorDialog("general"));
                    });
                    if (essentialFailed)
                    {
                        yield break;
                    }
                } else {
                    Retry.Do(Singleton<DialogManager>.Instance.DownloadGeneralData, TimeSpan.FromSeconds(3), 3);
                }

                // Server intervals replace the current values only when above a floor: 20 s for
                // batches, 10 s for machine batches, 600 s for inactivity. Example: a
                // max_active_batch_interval_seconds of 15 leaves the existing value.
                if (maxActiveBatchSeconds > 20)
                {
                    Constants.MAX_ACTIVE_BATCH_INTERVAL_SECONDS = maxActiveBatchSeconds;
                }

                if (maxActiveBatchMachineSeconds > 10)
                {
                    Constants.MAX_ACTIVE_BATCH_MACHINE_INTERVAL_SECONDS = maxActiveBatchMachineSeconds;
                }

                if (maxInactiveIntervalSeconds > 600)
                {
                    Constants.MAX_INACTIVE_INTERVAL_SECONDS = maxInactiveIntervalSeconds;
                }

                // Reached only when every essential download succeeded.
                StartInitSequence();
            }
        }
        yield return null;
    }

    /// <summary>
    /// Puts the shared retry delay back to 1 second; _send calls it at its start and its end.
    /// </summary>
    void resetBackoff()
    {
        backoff = 1;
    }
    /// <summary>
    /// Reports which essential step failed (loc, common, general, or the host check) to the server,
    /// then shows a dialog whose button restarts the config download.
    /// </summary>
    IEnumerator ShowErrorDialog(string failsystem)
    {
        var eventData = new Dictionary<string, string>();

        eventData["essential_file_download_failed"] = failsystem;
        Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(eventData);


        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, 
            new Dictionary<string, string> { { "title", "An essential file failed to download, Please check your internet connection!" } },
            (string s) => {
                StartCoroutine(RecoverAfterEror());
            });
        yield return null;
    }

    /// <summary>
    /// Waits the current backoff, adds 2 and restarts DownloadAppConfig. Starting from 1 with no
    /// _send in between, repeated failures wait 1, 3, then 5 seconds. With resetBackoff true the
    /// backoff becomes 0, so the first wait is 0 and the next 2.
    /// </summary>
    IEnumerator RecoverAfterEror(bool resetBackoff = false)
    {
        if (resetBackoff)
        {
            backoff = 0;
        }
        Logger.Warn("Waiting for " + backoff + " seconds before recovering");
        yield return new WaitForSeconds(backoff);
        backoff += 2;
        StartCoroutine(DownloadAppConfig());
    }

    /// <summary>
    /// Every request type gets distribution, form factor and OS IDs; init_session adds build
    /// version, token and game ID; issue_token adds only the game ID; any other type, including the
    /// empty string the heartbeat uses, also adds the connection key and a new 16-character request
    /// key.
    /// </summary>
    public Dictionary<string, object> GetConnectionFields(string requestType, bool additionalData = false)
    {
        int distId = (int)Singleton<ApplicationManager>.Instance.GetDistributionID();
        int osId = (int)Singleton<ApplicationManager>.Instance.GetOSID();
        int ffId = (int)Singleton<ApplicationManager>.Instance.GetFormFactorID();

        ConnectionFields.Clear();
        ConnectionFields["dist_id"] = distId;
        ConnectionFields["ff_id"] = ffId;
        ConnectionFields["os_id"] = osId;

        switch (requestType)
        {
            case "init_session":
                ConnectionFields["build_version"] = Constants.RELEASE_VERSION;
                // Token rule: FullToken when non-empty, otherwise Token.
                ConnectionFields["token"] = !string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FullToken) ? Singleton<ApplicationManager>.Instance.User.FullToken : Singleton<ApplicationManager>.Instance.User.Token;
                ConnectionFields["game_id"] = Constants.GAME_ID;
                break;
            case "issue_token":
                ConnectionFields["game_id"] = Constants.GAME_ID;
                break;
            default:
                ConnectionFields["token"] = !string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FullToken) ? Singleton<ApplicationManager>.Instance.User.FullToken : Singleton<ApplicationManager>.Instance.User.Token;
                ConnectionFields["game_id"] = Constants.GAME_ID;
                ConnectionFields["build_version"] = Constants.RELEASE_VERSION;
                ConnectionFields["connection_key"] = ConnectionKey;
                ConnectionFields["request_key"] = GenerateLowerCaseString(16, rng);
                break;
        }

        if (additionalData)
        {
            // System defaults are merged with Dictionary.Add, which throws if a key is already
            // present, so they must not reuse any key set above.
            Logger.GetSystemDefaults().ToList().ForEach(x => { ConnectionFields.Add(x.Key, x.Value); });
        }

        return ConnectionFields;
    }

    /// <summary>
    /// Puts the connection fields under "data"; StartInitSequence uses it for issue_token with
    /// system defaults included.
    /// </summary>
    private Dictionary<string, object> GenerateSystemDataRequest(string requestType, bool additionalData = false)
    {
        return new Dictionary<string, object> {
            { "type", requestType },
            { "data", GetConnectionFields(requestType, additionalData) }
        };
    }

    /// <summary>
    /// Puts the connection fields under "connection" and the caller's data under "data"; the data
    /// key is left out when data is null.
    /// </summary>
    private Dictionary<string, object> GenerateSystemConnectionRequest(string requestType, bool additionalData = false, Dictionary<string, string> data = null)
    {
        var dict = new Dictionary<string, object> {
            { "type", requestType }
        };

        if (data != null)
        {
            dict["data"] = data;
        }

        dict["connection"] = GetConnectionFields(requestType, additionalData);
        return dict;
    }

    /// <summary>
    /// Clearing ConnectionKey makes Send store every message until InitSession sets a new key.
    /// CheckForToken starts InitSession itself when a saved token exists, so only an empty result
    /// leads to the issue_token request.
    /// </summary>
    public void StartInitSequence()
    {
        ConnectionKey = string.Empty;
        string token = string.Empty;

        token = CheckForToken();

        if (token == string.Empty)
        {
            Logger.Info("Requesting Token from " + Constants.TOKEN_HOST);
            HTTPRequest APIRequest = new HTTPRequest(
                new Uri(Constants.TOKEN_HOST), HTTPMethods.Post,
            (HTTPRequest req, HTTPResponse resp) =>
            {
                //Determine error conditions
                if (resp == null || !resp.IsSuccess)
                {
                    // A missing or unsuccessful response shows a dialog whose button reloads the
                    // game; no retry is made here.
                    Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, new Dictionary<string, string> {
                        { "title", "Confetti Casino is unable to connect to its servers! Please check your Internet connection!" } },
                        (string s) => {
                        Logger.ReloadGame("issue_token_failed");
                    });

                    return;
                }
				 
                Logger.Info("issue_token response received");

                // Token, user ID and email are read from the data object of the reply.
                var root = JSON.Parse(resp.DataAsText);
                token = (string)root["data"]["token"];

                // Store auth!
                var userId = root["data"]["userId"].AsInt;
                var emailAddress = (string)root["data"]["emailAddress"];

                Singleton<ApplicationManager>.Instance.User.Token = token;
                Singleton<ApplicationManager>.Instance.User.Email = emailAddress;
                Singleton<ApplicationManager>.Instance.User.UserId = userId;

                // Saved so that CheckForToken finds the token on the next launch.
                PersistentDataManager.SetString(Constants.PPREF.USER_TOKEN, token);
                PersistentDataManager.Save();
				 
                // Ends every coroutine on this component, including any running _send or config
                // download, before InitSession begins.
                StopAllCoroutines();
                StartCoroutine(InitSession());
            });

            var str = JsonWriter.Serialize(GenerateSystemDataRequest("issue_token", true));
            Logger.Info("POST Data: " + str);
            APIRequest.RawData = System.Text.Encoding.UTF8.GetBytes(str);
            APIRequest.Send();
        }
    }

    /// <summary>
    /// Prefers a stored full token over a short one; either case restores both user tokens,
    /// restarts coroutines into InitSession and logs a load_funnel event saying which was found.
    /// Returns that token, or empty when none is stored.
    /// </summary>
    private string CheckForToken()
    {
        string token_short = PersistentDataManager.GetString(Constants.PPREF.USER_TOKEN, "");
        string token_full = PersistentDataManager.GetString(Constants.PPREF.FULL_TOKEN, "");

        if (token_full != "")
        {
            Singleton<ApplicationManager>.Instance.User.FullToken = token_full;
            Singleton<ApplicationManager>.Instance.User.Token = token_short;
            Logger.Info("Reusing full token from before");
            //Invoke InitSession
            StopAllCoroutines();
            StartCoroutine(InitSession());
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "token_lookup", "", "token_found", "full", "", "", "", "");
            return token_full;
        }
        else if (token_short != "")
        {
            // FullToken gets the empty stored value, clearing any earlier full token in memory.
            Singleton<ApplicationManager>.Instance.User.FullToken = token_full;
            Singleton<ApplicationManager>.Instance.User.Token = token_short;
            Logger.Info("Reusing basic token from before");
            //Invoke InitSession
            StopAllCoroutines();
            StartCoroutine(InitSession());
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "token_lookup", "", "token_found", "basic", "", "", "", "");
            return token_short;
        }
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "token_lookup", "", "token_not_found", "", "", "", "", "");
        return string.Empty;
    }

    /// <summary>
    /// Restarts the heartbeat at the machine batch interval with a 2-second initial delay;
    /// RestoreHeartBeat returns to the normal interval with the default 30-second delay.
    /// </summary>
    public void SpeedUpHeartBeat()
    {
        float timeout = Constants.MAX_ACTIVE_BATCH_MACHINE_INTERVAL_SECONDS;
        Logger.Warn("Bumping HeartBeat interval to: " + timeout);

        StartCoroutine(StartPingThread(timeout, 2));
    }

    public void RestoreHeartBeat()
    {
        float timeout = Constants.MAX_ACTIVE_BATCH_INTERVAL_SECONDS;
        Logger.Warn("Restoring HeartBeat interval to: " + timeout);

        StartCoroutine(StartPingThread(timeout));
    }

    /// <summary>
    /// Aborts the previous schedule first, so only one heartbeat remains. Passes initialDelay and
    /// timeout to Run.Every, whose callback refreshes apiWrapper's connection fields through the
    /// singleton component and hands it to Send.
    /// </summary>
    IEnumerator StartPingThread(float timeout, float initialDelay = 30)
    {
        if (PingRun != null)
        {
            PingRun.Abort();
            PingRun = null;
        }

        PingRun = Run.Every(initialDelay, timeout,
            () =>
            {
                Logger.Warn("[HEARTBEAT @ " + (DateTime.Now.ToLongTimeString() + " interval: " + timeout + "(s) ]" ));
                if (PingRequest == null)
                {
                    PingRequest = new HTTPRequest(new Uri(Constants.HTTPS_HOST), HTTPMethods.Post);
                }


                // The empty request type selects the default branch, so each heartbeat carries the
                // current connection key and a new request key; before a key exists, Send stores
                // the heartbeat instead.
                apiWrapper.connection = Singleton<ApplicationManager>.Instance.ConnManComponent.GetConnectionFields(string.Empty);
                Send(apiWrapper);
            });

        yield return null;
    }

    /// <summary>
    /// Collects device IDs, waits for the Google ad ID, sends init_session and turns its reply into
    /// the ConnectionKey.
    /// </summary>
    IEnumerator InitSession()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        data["adjust_id"] = com.adjust.sdk.Adjust.getAdid();
        data["android_id"] = DeadMosquito.AndroidGoodies.AGDeviceInfo.GetAndroidId();


        WaitForCallback<string> result = new WaitForCallback<string>((Action<string> done) =>
        {
            com.adjust.sdk.Adjust.getGoogleAdId((string s) =>
            {
                done(s);
            });
        });

        // Blocks until getGoogleAdId calls done; that value becomes gps_adid.
        yield return result;

        data["gps_adid"] = result.Result;

        var json = JsonWriter.Serialize(GenerateSystemConnectionRequest("init_session", false, data));

        // Sent straight through _send rather than Send, because ConnectionKey is still empty and
        // Send would only store it.
        StartCoroutine(_send(json));
        // Waits for the INIT_SESSION event; its Data holds the session whose connection_key
        // becomes ConnectionKey.
        SubscribeAsync asyncReq = new SubscribeAsync(Constants.EVENT_TYPE.INIT_SESSION);
        yield return asyncReq.Fire();
        // When Data is null no key is set, buffered messages stay stored and no heartbeat starts.
        if (asyncReq.Data != null)
        {
            ConnectionKey = (string)asyncReq.Data["data"]["session"]["connection_key"];
            Logger.Warn("Connection Key: " + ConnectionKey);
            // Flushing and the heartbeat begin only after the key is set; the heartbeat uses the
            // normal interval and a 30-second first delay.
            StartCoroutine(FlushMessages());
            StartCoroutine(StartPingThread(Constants.MAX_ACTIVE_BATCH_INTERVAL_SECONDS));
        }
        yield return null;
    }

    /// <summary>
    /// Messages are stored while there is no key unless ignoreConnectionKey is true; otherwise they
    /// are serialized at once, so later changes to the wrapper do not alter the queued JSON.
    /// </summary>
    public void Send(APIWrapperData MessageWrapper, bool ignoreConnectionKey = false)
    {
        if (ConnectionKey == string.Empty && !ignoreConnectionKey)
        {
            StoredMessages.Add(MessageWrapper);
            Logger.Info("ConnectionKey unavilable, storing message for retrying later when ConnectionKey is available");
            return;
        }

        string json = JsonWriter.Serialize(MessageWrapper);
        MessageQueue.Enqueue(json);
    }

    /// <summary>
    /// Serialized messages in arrival order; Update takes them out.
    /// </summary>
    private Queue<string> MessageQueue = new Queue<string>();
    /// <summary>
    /// Keeps a second timeout dialog from opening while one is pending.
    /// </summary>
    private bool retryinProgress = false;
    /// <summary>
    /// True while a queued message's _send runs; _send clears it when it succeeds or gives up.
    /// </summary>
    private bool sendLock = false;
    /// <summary>
    /// Starts at most one queued send per frame and none while sendLock is set, so queued messages
    /// go out one after another in order. The callback only logs an exception reported from _send.
    /// </summary>
    void Update()
    {
        if (MessageQueue.Count > 0)
        {
            if (!sendLock)
            {
                string json = MessageQueue.Dequeue();
                sendLock = true;
                CoroutineUtils.StartThrowingCoroutine(this, _send(json), (Exception ex) =>
                {
                        // Re-expose the exception from _send(json) right here
                        if (ex != null)
                    {
                        Logger.Warn("_send threw exception: " + ex);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Posts one message with up to 5 attempts, then parses the reply's events.
    /// </summary>
    IEnumerator _send(string message)
    {
        resetBackoff();
        totalSends += 1;
        bool failed = true;
        int retry = 0;
        // Trace: backoff starts at 1, so failed attempts wait 1, 3, 5, 7 and 9 seconds, 25 seconds
        // of waiting on top of each attempt's own time.
        while (retry < 5)
        {
            if (retry > 0)
            {
                Logger.Warn("Retry: #" + retry);
            }
            HTTPRequest APIRequest = new HTTPRequest(new Uri(Constants.HTTPS_HOST), HTTPMethods.Post);
            APIRequest.IsKeepAlive = true;
            APIRequest.SetHeader("Accept-Encoding", "gzip,compress,deflate,br,identity");
            APIRequest.RawData = System.Text.Encoding.UTF8.GetBytes(message);
            
            APIRequest.Send();
            DateTime start = DateTime.Now;
            Logger.Info("Sending Message: " + message);

            // Yields the request itself to wait until it is done.
            yield return StartCoroutine(APIRequest);

            double diff = (DateTime.Now - start).TotalSeconds;
            // Time is added per attempt, failed ones included.
            totalSecs += diff;

            // Success means the request finished with a response object; its body is then parsed
            // for events on a worker thread at above-normal priority.
            if (APIRequest.State == HTTPRequestStates.Finished && APIRequest.Response != null)
            {
                Logger.Info("Message Received: " + APIRequest.Response.DataAsText);
                
                yield return new WaitForThreadedTask(() => {
                    Event.ParseEvents(APIRequest.Response.DataAsText);
                }, System.Threading.ThreadPriority.AboveNormal);

                failed = false;
                sendLock = false;

                break;
            }

            Logger.Warn("Sending message failed, Retrying in " + backoff + " seconds...");
            yield return new WaitForSeconds(backoff);
            backoff += 2;
            Logger.Warn("API Took: " + (diff * 1000) + "ms");
            retry +=1;
        }

        // Cleared on both paths so Update can start the next queued message.
        sendLock = false;

        resetBackoff();

        // After 5 failed attempts one timeout dialog is shown; accepting it reloads the game.
        if (failed && !retryinProgress)
        {
            retryinProgress = true;
            Logger.Warn("Send Message Timeout");

            WaitForDialogCompletion res = new WaitForDialogCompletion(DialogData.DIALOG.ONE_BUTTON, 
            new Dictionary<string, string> { { "title", "The action timed out, you may not have an active internet connection. Press try again later!" } });

            yield return res.Show();
            if (res.isAccept)
            {
                Logger.ReloadGame("action_timeout");
                retryinProgress = false;
            }
        }

        yield return null;
    }

    /// <summary>
    /// Logs connection and cache statistics and the mean request time, totalSecs / totalSends *
    /// 1000; e.g. 12 s over 48 sends gives 250ms. With no sends this is 0/0 and prints NaN.
    /// </summary>
    public void PrintHTTPStats()
    {
        BestHTTP.Statistics.GeneralStatistics stats = HTTPManager.GetGeneralStatistics(BestHTTP.Statistics.StatisticsQueryFlags.All);
                        Logger.Warn(String.Format("HTTP Stats: " +
                "RequestsInQueue: {0} " +
                "Connections: {1} " +
                "Active: {2} " +
                "Free: {3} " +
                "Recycled: {4}",
                stats.RequestsInQueue,
                stats.Connections,
                stats.ActiveConnections,
                stats.FreeConnections,
                stats.RecycledConnections
                ));
        Logger.Warn(string.Format("Cache Stats: Cache Size: {0}, Count: {1}", BestHTTP.Caching.HTTPCacheService.GetCacheSize(), BestHTTP.Caching.HTTPCacheService.GetCacheEntityCount()));
        Logger.Warn(String.Format("Total Time spent in requests: {0} Number of API's called: {1} Mean: {2}", totalSecs, totalSends,(totalSecs / totalSends * 1000) + "ms"));
    }

    public static string GenerateUpperCaseString(int size, System.Random rng)
    {
        return GenerateString(size, rng, UpperCaseAlphabet);
    }
    public static string GenerateLowerCaseString(int size, System.Random rng)
    {
        return GenerateString(size, rng, LowerCaseAlphabet);

    }
    /// <summary>
    /// The two mixed alphabets hold 36 characters each, the letters-only one 26.
    /// </summary>
    public const string LowerCaseAlphabet = "abcdefghijklmnopqrstuvwyxz1234567890";
    public const string UpperCaseAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
    public const string LowerCaseAlphabetNoNumbers = "abcdefghijklmnopqrstuvwyxz";

    public static string GenerateLowerCaseAlphabetString(int size, System.Random rng)
    {
        return GenerateString(size, rng, LowerCaseAlphabetNoNumbers);
    }
    /// <summary>
    /// Picks each of size characters independently with rng.Next(alphabet.Length), so a
    /// 16-character request key draws from 36 characters. Size 0 gives an empty string; an empty
    /// alphabet throws on the first index.
    /// </summary>
    public static string GenerateString(int size, System.Random rng, string alphabet)
    {
        char[] builder = new char[size];
        for (int i = 0; i < size; i++)
        {
            builder[i] = alphabet[rng.Next(alphabet.Length)];
        }

        return new string(builder);
    }

    void OnApplicationQuit()
    {
        // Statistics are logged once, when the app quits.
        PrintHTTPStats();
    }
}
