/*
 * Runs a one-shot heart slot machine dialog. UpdateDialog hides the result widgets and starts
 * _updateDialog, which instantiates the machine prefab and checks the dialog data. It then
 * downloads the machine's game data, and in the download callback it configures the BaseGame,
 * reads the reel stops and works out the credits, experience and hearts won from spin_data. The
 * spin button stays disabled from Start until that callback finishes; OnClickSpin then subscribes
 * OnSpinEnded and spins to the stored stops, and OnSpinEnded reveals the rewards, the accept
 * button and a countdown. Update reads the shared lightSpeed each frame to move the perimeter
 * lights: negative while loading, positive when ready, fast while spinning, zero at the end.
 */
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manager for the heart slot machines
/// </summary>
public class HeartMachineDialog : GenericDialog
{
    public string machineName = "hearts01";                                                     // placeholder machine name

    public GameObject lightsContainer = null;                                                   // light containers from the prefab
    public int numFollowLights = 5;                                                             // the number of lights that follow after the first, e.g. the comet tail

    public GameObject heartMachineSlotsBaseGamePrefab = null;                                   // the prefab for this machine

    public GameObject clipRectUI = null;                                                        // clipping mask above baseGame wrapper

    public Button spinButton = null;                                                            // the spin button, enabled when spinflow finished and symbols updated
    public TextMeshProUGUI tmpt_coins = null;                                                   // text to show the credits won on spin
    public TextMeshProUGUI tmpt_xps = null;                                                     // text to show the experience won on spin
    public TextMeshProUGUI tmpt_hearts = null;                                                  // text to show the hearts won on spin
    public Button acceptButton = null;                                                          // accept button, enabled when the spin ends, pays results while closing

    public bool watchDogTimerActive = false;
    public float lightSpeed = 0.1f;                                                             // current speed of the lights circling around the permimeter
    public float watchDogTimer = 30f;                                                           // the time to wait before reload if any required assets or data not downloaded
    private List<GameObject> lights;                                                            // list of light objects
    private float[] curLightPositions;                                                          // stores current position of each light-follower along the list of lights
    private int oldNumFollowLights = -1;                                                        // store any change in numFollowLights

    public int[] spinDataStops = new int[8];                                                    // integer value of the current reel stops chosen
    private Machine Machine = Machines.Invalid;                                                 // the machine matched to machine name
    private GameObject heartMachineSlotsBaseGame = null;                                        // the machine to spin
    private BaseGame _bg = null;                                                                // BaseGame component of the above

    /// <summary>
    /// Running totals added to for every symbol_matrix cell in the download callback; OnSpinEnded
    /// shows only those above zero.
    /// </summary>
    private long reward_credits = 0;
    private int reward_xps = 0;
    private int reward_hearts = 0;

    /// <summary>
    /// Countdown driven by startHeartLockedTicker, which aborts the previous Run before replacing
    /// it; the initial empty Run gives that first Abort an instance to call on.
    /// </summary>
    private Run HeartTimer = new Run();
    /// <summary>
    /// Key into HeartData.LockedExchangeStates for the countdown; replaced by the exchange_key
    /// entry that _updateDialog requires in the dialog data.
    /// </summary>
    private string ExchangeKey = "low";

    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
        // Results and accept stay hidden until OnSpinEnded turns them on.
        acceptButton.gameObject.SetActive(false);
        tmpt_coins.gameObject.SetActive(false);
        tmpt_hearts.gameObject.SetActive(false);
        tmpt_xps.gameObject.SetActive(false);

        watchDogTimerActive = false;
        // Negative speed runs the lights backwards while loading; the download callback later sets
        // -0.1 and then 0.5 once spinning is possible.
        lightSpeed = -0.5f;
        // The coroutine is hosted by the DialogManager singleton, so its lifetime follows that
        // object rather than this dialog.
        Singleton<DialogManager>.Instance.StartCoroutine(_updateDialog(data));
    }

    /// <summary>
    /// Each failed check calls ShowReloadDialog and ends the coroutine with yield break, so later
    /// steps can rely on the prefab instance, exchange_key and spin_data being present.
    /// </summary>
    public IEnumerator _updateDialog(Dictionary<string, string> data = null)
    {
        heartMachineSlotsBaseGame = GameObject.Instantiate(heartMachineSlotsBaseGamePrefab) as GameObject;
        if (heartMachineSlotsBaseGame != null)
        {
            Logger.Info(" HeartMachineDialog UpdateDialog heartMachineSlotsBaseGame INSTANTIATED!");
            heartMachineSlotsBaseGame.ReapplyShaders();
            heartMachineSlotsBaseGame.name = "HeartMachineSlotsBaseGame";

            // if an aspectratio above 16:9 , resize the basegame to fit the width
            var mainCanvas = GameObject.Find("Main Canvas");
            var cs = mainCanvas != null ? mainCanvas.GetComponent<CanvasScaler>() : null;
            // Scaling applies only when a CanvasScaler is found and it does not match fully on
            // height (matchWidthOrHeight below 1).
            if (cs != null && cs.matchWidthOrHeight < 1f)
            {
                float minAspectRatio56 = 0.5625f;
                // Canvas width over height, divided by 9/16: a 1080 by 1920 canvas gives 1 and
                // leaves the machine unchanged, while 1080 by 2340 gives 0.4615 / 0.5625 ≈ 0.82,
                // shrinking scale and position alike.
                float currentAspectRatio = (float)(mainCanvas.GetComponent<RectTransform>().rect.width / mainCanvas.GetComponent<RectTransform>().rect.height) / minAspectRatio56;
                heartMachineSlotsBaseGame.transform.localScale *= currentAspectRatio;
                heartMachineSlotsBaseGame.transform.localPosition *= currentAspectRatio;
            }
            else
            {
                Debug.Log(" HeartMachineDialog._updateDialog couldn find mainCanvas or CanvasScaler");
            }
        }
        else
        {
            ShowReloadDialog("HeartMachineDialog UpdateDialog heartMachineSlotsBaseGame FAIL");
            yield break;
        }

        // Exchangekey
        if (data.ContainsKey("exchange_key"))
        {
            // getHeartTicker later uses this key to find the lock time for this exchange.
            this.ExchangeKey = data["exchange_key"];
            Logger.Info(" HeartMachineDialog UpdateDialog exchange_key=" + data["exchange_key"]);
        }
        else
        {
            ShowReloadDialog("HeartMachineDialog UpdateDialog missing data for exchange_key");
            yield break;
        }

        // micro game data - spin_data
        if (data.ContainsKey("spin_data"))
        {
            // Only presence is checked here; the JSON is parsed inside the download callback.
            Logger.Info(" HeartMachineDialog UpdateDialog spin_data=" + data["spin_data"]);
        }
        else
        {
            ShowReloadDialog("HeartMachineDialog UpdateDialog missing data for spin_data");
            yield break;
        }

        // Machine
        string machine = data["machine"];
        // When the name is not found in Constants.AllMachines, a new Machine is built from the
        // name, so the download is still attempted.
        this.Machine = CommonExtensions.CommonExtensions.GetMachine(Constants.AllMachines, machine, false);
        if (this.Machine == Machines.Invalid)
        {
            this.Machine = new Machine(machine);
        }

        Logger.Info(" HeartMachineDialog UpdateDialog DownLoadGame machine=" + machine);

        // get the Machine metadata
        MachineData m = Singleton<LobbyData>.Instance.GetMachineData(Machine);

        yield return new WaitForEndOfFrame();
        // All machine setup happens in this callback, which captures data and
        // heartMachineSlotsBaseGame from the coroutine; the coroutine does not yield on the
        // download itself.
        Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.DownloadGame(Machine, m, delegate ()
        {
            // baseGame game data callback
            Logger.Info(" HeartMachineDialog UpdateDialog get BaseGame");

            /// set up the spin machine
            // configure the baseGameSlot - this will actively play the idle animations for the reels immediately after configuration
            BaseGame bg = Common.SafeComponent(heartMachineSlotsBaseGame, typeof(BaseGame)) as BaseGame;
            string baseGameKey = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.getBaseGame();
            GameData gd;
            // Without game data under the base game key, the machine is left unconfigured and the
            // spin button stays disabled while the reload prompt is shown.
            if (Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.TryGetValue(baseGameKey, out gd))
            {
                Logger.Info(" HeartMachineDialog UpdateDialog set BaseGame Info from GameData");
                bg.setSymbols(gd.Symbols);
                bg.setGrid(gd.Grid);
                bg.setReelStrips(gd.ReelStrips);
                bg.setPayLines(gd.PayLines);
                bg.setBasicInfo(gd.BasicInfo);
                bg.setPaytables(gd.Paytables);
                bg.setMutations(gd.Mutations);
                bg.gameName = baseGameKey;
                Logger.Info(" HeartMachineDialog UpdateDialog bg.initGlobalSymbolPool");
                bg.initGlobalSymbolPool();

                // Extract data for spinning the machine
                JSONNode result = JSON.Parse(data["spin_data"]);
                // Expected shape: outcome.engine holds stops (a list of integers) and
                // symbol_matrix (columns of symbol indices), and symbol_conversion lists each
                // symbol with its rewards.
                JSONNode engine = result["outcome"]["engine"];
                JSONNode stops = engine["stops"];


                // populate spinDataStops with engine stops to be submitted to the machine
                int stopCnt = stops.Count;
                // The array only grows: with 5 stops, entries 0..4 are overwritten and 5..7 keep
                // their previous values (zero on a fresh dialog), and the whole array is passed to
                // spinToStops.
                if (stopCnt > this.spinDataStops.Length)                                        // make the spin stop array bigger if required
                {
                    this.spinDataStops = new int[stopCnt];
                }
                for (int i = 0; i < stopCnt; i++)                                               // populate the machine spin stops
                {
                    this.spinDataStops[i] = stops[i].AsInt;
                }

                // generate a dict with each symbol key and its reward
                var symbolConversions = new Dictionary<string, SymbolReward[]>();
                // If a symbol appears twice in symbol_conversion, the later entry replaces the
                // earlier one.
                JSONNode symbol_conversion = result["symbol_conversion"];
                int symcnt = symbol_conversion.Count;
                for (int i = 0; i < symcnt; i++)
                {
                    string symKey = symbol_conversion[i]["symbol"];
                    int rewardcnt = symbol_conversion[i]["rewards"].Count;
                    SymbolReward[] rewards = new SymbolReward[rewardcnt];
                    for (int j = 0; j < rewardcnt; j++)
                    {
                        SymbolReward sr = new SymbolReward();
                        sr.type = symbol_conversion[i]["rewards"][j]["type"];
                        sr.currency_name = symbol_conversion[i]["rewards"][j]["currency_name"];
                        sr.amount = symbol_conversion[i]["rewards"][j]["amount"].AsInt;
                        rewards[j] = sr;
                    }
                    symbolConversions[symKey] = rewards;
                }

                // identify the rewards for the symbols on the stops
                JSONNode symbolMatrix = engine["symbol_matrix"];
                // Each cell holds an index into bg.symbols and every occurrence adds its rewards,
                // so a symbol worth 2 hearts and 5 experience that is seen on three cells adds 6
                // hearts and 15 experience.
                int columns = symbolMatrix.Count;
                for (int i = 0; i < columns; i++)
                {
                    for (int rows = symbolMatrix[i].Count, j = 0; j < rows; j++)
                    {
                        int sm = symbolMatrix[i][j].AsInt;
                        string symbol = bg.symbols[sm];
                        SymbolReward[] sr;
                        symbolConversions.TryGetValue(symbol, out sr);
                        if (sr != null)
                        {
                            for (int k = 0; k < sr.Length; k++)
                            {
                                string type = sr[k].type;
                                string currency_name = sr[k].currency_name;
                                int amount = sr[k].amount;
                                // Only currency credits, currency hearts and experience are
                                // counted; any other type or currency is logged and ignored.
                                switch (type)
                                {
                                    case "currency":
                                        switch (currency_name)
                                        {
                                            case "credits":
                                                this.reward_credits += amount;
                                                break;
                                            case "hearts":
                                                this.reward_hearts += amount;
                                                break;
                                            default:
                                                Logger.Warn(" HeartMachineDialog unknown currency_name=" + currency_name);
                                                break;
                                        }
                                        break;
                                    case "experience":
                                        this.reward_xps += amount;
                                        break;
                                    default:
                                        Logger.Warn(" HeartMachineDialog unknown reward type=" + type);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Symbols with no conversion entry add nothing to the totals.
                            Logger.Warn(" HeartMachineDialog no symbolConversions reward for symbol=" + symbol);
                        }
                    }
                }

                // _bg is set only here, and the spin button is enabled only after it, so
                // OnClickSpin cannot be reached through the button before the machine exists.
                this._bg = bg;
                // Without a spin button the lights keep drifting backwards at -0.1; with one, they
                // switch to 0.5 forwards.
                lightSpeed = -0.1f;
                if (spinButton != null)
                {
                    spinButton.interactable = true;
                    Logger.Info(" HeartMachine UpdateDialog ready to spin!");
                    lightSpeed = 0.5f;
                }
            }
            else
            {
                ShowReloadDialog("HeartMachineDialog UpdateDialog Base game not found in game data. key: " + baseGameKey);
            }
        });

        yield return null;
    }

    /// <summary>
    /// Handler for SPIN_ENDED, subscribed in OnClickSpin; it reveals the totals computed before the
    /// spin. "n0" adds group separators for the current culture, e.g. 12345 shows as 12,345 under
    /// en-US.
    /// </summary>
    void OnSpinEnded(object o, EventArgs i)
    {
        if (tmpt_coins != null && this.reward_credits > 0)
        {
            tmpt_coins.text = this.reward_credits.ToString("n0");
            tmpt_coins.gameObject.SetActive(true);
        }
        if (tmpt_xps != null && this.reward_xps > 0)
        {
            tmpt_xps.text = this.reward_xps.ToString("n0");
            tmpt_xps.gameObject.SetActive(true);
        }
        if (tmpt_hearts != null && this.reward_hearts > 0)
        {
            tmpt_hearts.text = "+" + this.reward_hearts.ToString("n0");
            tmpt_hearts.gameObject.SetActive(true);
        }

        // Stopping the lights and swapping spin for accept ends the machine's single use; the spin
        // button's text becomes the heart countdown.
        lightSpeed = 0f;
        if (acceptButton != null)
        {
            acceptButton.gameObject.SetActive(true);
            acceptButton.interactable = true;
        }
        if (spinButton != null)
        {
            spinButton.interactable = false;
            spinButton.GetComponentInChildren<TextMeshProUGUI>().text = getHeartTicker();
        }
    }

    /// <summary>
    /// Shared by Accept and Close: it logs the close event, unsubscribes OnSpinEnded, and then
    /// destroys the machine, the dialog's children and the dialog itself.
    /// </summary>
    private void AcceptCloseCleanup()
    {
        watchDogTimerActive = false;

        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "", Singleton<ApplicationManager>.Instance.CurrentRoom.ToString(), "", "spin_heart_machine", "HeartMachineDialog", "dialog_close", "", "", "", "", "");
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_ENDED, new EventHandler(OnSpinEnded));

        // The machine was instantiated without a parent, so destroying the dialog alone would
        // leave it in the scene.
        GameObject.Destroy(this.heartMachineSlotsBaseGame);
        base.gameObject.transform.DestoryAllChilds();
        GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Same as Close, and also reports "True" to onAccept when a callback is set.
    /// </summary>
    public override void Accept()
    {
        AcceptCloseCleanup();
        Singleton<DialogManager>.Instance.CloseDialog(this);
        if (onAccept != null)
        {
            onAccept(true.ToString());
        }
    }

    public override void Close()
    {
        AcceptCloseCleanup();
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    private Action<string> onAccept;

    /// <summary>
    /// Collects the direct children of lightsContainer as the ring of lights, all hidden, and keeps
    /// spin disabled until the download callback enables it.
    /// </summary>
    private void Start()
    {
        lights = new List<GameObject>();
        if (lightsContainer != null)
        {
            foreach (Transform t in lightsContainer.transform)
            {
                lights.Add(t.gameObject);
                t.gameObject.SetActive(false);
            }
        }
        if (spinButton != null)
        {
            spinButton.interactable = false;
        }
    }

    /// <summary>
    /// Sends the failure text through LOGTOSERVER under essential_file_download_failed, then shows
    /// a one-button dialog whose accept reloads the game.
    /// </summary>
    private void ShowReloadDialog(string failsystem)
    {
        Debug.Log(" HeartMachineDialog ShowReloadDialog failsystem=" + failsystem);

        // redefine log to the server details
        Dictionary<string, string> logdata = new Dictionary<string, string>();
        logdata["essential_file_download_failed"] = failsystem;
        Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(logdata);

        Dictionary<string, string> dialogData = new Dictionary<string, string>();
        dialogData["title"] = "An essential file failed to download, Please check your internet connection!";

        // show a message dialog that only needs OK button, wait for OK button to be clicked - try the server again
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, dialogData, /* accept */ delegate (string s)
        {
            Logger.ReloadGame("From Heart Machine");
            return;
        });
    }

    private void Update()
    {
        // Counts down only while watchDogTimerActive is set; on expiry it switches itself off
        // first, so the reload prompt appears once.
        if (watchDogTimerActive)
        {
            watchDogTimer -= Time.deltaTime;
            if (watchDogTimer < 0f)
            {
                watchDogTimerActive = false;
                ShowReloadDialog("HeartMachineDialog.Update watchDogTimer Expired");
            }
        }

        // if number of lights is changed
        if ((numFollowLights != oldNumFollowLights) && (numFollowLights < lights.Count))
        {
            // Followers start on consecutive lights 0..n-1 and advance by the same step each
            // frame, so they stay together as one tail; the rebuild happens only when the count is
            // below the number of lights.
            curLightPositions = new float[numFollowLights];
            for (int i = 0; i < numFollowLights; i++)
            {
                curLightPositions[i] = i;
            }
            oldNumFollowLights = numFollowLights;
        }
        // Per-frame step in light slots, scaled to 30 frames per second: at lightSpeed 0.5 and
        // 1/30 s per frame, each follower moves half a slot.
        float np = (lightSpeed * Time.deltaTime * 30f);
        // All followers are switched off before any of them is moved and switched on, so a light
        // still covered by another follower ends the frame lit.
        for (int i = 0; i < numFollowLights; i++)
        {
            lights[(int)curLightPositions[i]].SetActive(false);
        }
        for (int i = 0; i < numFollowLights; i++)
        {
            curLightPositions[i] += np;
            // Positions wrap around the ring: with 20 lights, 19.8 + 0.5 = 20.3 becomes 0.3, and
            // backward motion to -0.3 becomes 19.7; the light shown is the truncated position.
            if (curLightPositions[i] >= lights.Count)
            {
                curLightPositions[i] -= lights.Count;
            }
            else if (curLightPositions[i] <= 0)
            {
                curLightPositions[i] += lights.Count;
            }
            lights[(int)curLightPositions[i]].SetActive(true);
        }
    }

    /// <summary>
    /// Subscribing before spinToStops puts the SPIN_ENDED handler in place before the spin runs;
    /// the stops come from spin_data, so the outcome is fixed before the reels move.
    /// </summary>
    public void OnClickSpin()
    {
        if (spinButton != null)
        {
            spinButton.interactable = false;
        }
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_ENDED, new EventHandler(OnSpinEnded));
        _bg.spinToStops(this.spinDataStops);
        lightSpeed = 2.5f;
    }

    /// <summary>
    /// Making accept non-interactable before Accept prevents a second click from running the
    /// cleanup again.
    /// </summary>
    public void OnClickAccept()
    {
        if (acceptButton != null)
        {
            acceptButton.interactable = false;
        }
        Accept();
    }

    /// <summary>
    /// Returns the time left on the locked exchange as HH:MM when an hour or more remains,
    /// otherwise as MM:SS (1 h 5 min 9 s gives 01:05, 4 min 7 s gives 04:07), and starts the button
    /// countdown. It returns an empty string when the wallet has no hearts entry or no lock is
    /// stored for ExchangeKey.
    /// </summary>
    private string getHeartTicker()
    {
        string htic = "";
        if (Singleton<ApplicationManager>.Instance.User.Wallet.ContainsKey(Constants.CURRENCY.HEARTS))
        {
            long hvalue = 0;
            TimeSpan ts = new System.TimeSpan(0);
            if (Singleton<HeartData>.Instance.LockedExchangeStates.ContainsKey(ExchangeKey))
            {
                hvalue = Singleton<HeartData>.Instance.LockedExchangeStates[ExchangeKey];
                ts = CommonExtensions.CommonExtensions.FromUnixTime(hvalue) - Constants.GetWhiskyTime();

                // A lock time that has already passed is removed from LockedExchangeStates, and
                // the ticker is then started with 0 instead of the stored time.
                if (ts.TotalSeconds < 0)
                {
                    // expired
                    hvalue = 0;
                    Singleton<HeartData>.Instance.LockedExchangeStates.Remove(ExchangeKey);
                }

                String txt = String.Format("{0}:{1:D2}:{2}", ts.Hours, ts.Minutes, ts.Seconds);
                if (ts.Hours > 0)
                {
                    txt = String.Format("{0:D2}:{1:D2}", ts.Hours, ts.Minutes);
                }
                else
                {
                    txt = String.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
                }
                htic = txt;
                startHeartLockedTicker(hvalue);
            }
            else
            {
                Logger.Error(" HeartMachineDialog.getHeartTicker HeartData.Instance.LockedExchangeStates.ContainsKey(" + ExchangeKey + ") is false!");
            }
        }
        else
        {
            Logger.Error(" HeartMachineDialog.getHeartTicker ApplicationManager.Instance.User.Wallet.ContainsKey(" + Constants.CURRENCY.HEARTS + ") is false!");
        }
        return htic;
    }

    /// <summary>
    /// Replaces any running HeartTimer. Each time the callback fires, it recomputes the remaining
    /// time from lockedUntil and writes it to the spin button. It closes the dialog once the
    /// seconds component goes negative, and stops itself if the spin button has been destroyed.
    /// </summary>
    private void startHeartLockedTicker(long lockedUntil)
    {
        HeartTimer.Abort();
        HeartTimer = Run.Every(
             0.0f, 1.0f,
            () =>
            {
                if (spinButton)
                {
                    TimeSpan ts = CommonExtensions.CommonExtensions.FromUnixTime(lockedUntil) - Constants.GetWhiskyTime();

                    String txt = String.Format("{0}:{1:D2}:{2}", ts.Hours, ts.Minutes, ts.Seconds);
                    if (ts.Seconds < 0)
                    {
                        HeartTimer.Abort();
                        Close();
                        return;
                    }
                    else
                    {
                        if (ts.Hours > 0)
                        {
                            txt = String.Format("{0:D2}:{1:D2}", ts.Hours, ts.Minutes);
                        }
                        else
                        {
                            txt = String.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
                        }
                        spinButton.GetComponentInChildren<TextMeshProUGUI>().text = txt;
                    }

                }
                else
                {
                    HeartTimer.Abort();
                }
            }
        );
    }

}
