/*
 * Drives one lobby tile for a slot machine. It binds to the machine's MachineData and shows its
 * cache status (cached, needs download, downloading) on the tile's download, progress and label
 * objects. On a tap it either downloads the game or enters it. Entering plays the transition
 * graphic, then starts a tournament game directly or asks the server to enter the room and waits
 * for the room-status reply. An initialized room downloads the game, loads the machine scene
 * additively, unloads the lobby and shows the game once its asset bundle loads. The same tile also
 * handles heart-exchange spins and a lock countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System.ComponentModel;
using TMPro;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

public class LobbyItem : MonoBehaviour
{
    public LobbyAction Action;
    public LobbyLayoutItem Model;

    public GameObject progress;
    public GameObject progressMeter;
    public GameObject download;
    public GameObject Close;
    public GameObject Loading;
    public TMP_Text buttonTimer;
    public GameObject lockedGB;
    public GameObject unlockedGB;

    public TMP_Text Downloading;
    /// <summary>
    /// Found in Init under Root/Image, then Image, then on this object; enableClick and
    /// disableClick do nothing when no button was found.
    /// </summary>
    Button button;
    RawImage gameImage;

    /// <summary>
    /// Set only by MachineInit, so MachineInit must run before EnableMeter, DeleteGame, ShowDelete
    /// or downloadGame, which use it without a null check.
    /// </summary>
    MachineData machineData = null;

    public HeartExchange Exchange;

    /// <summary>
    /// Set by ShowDelete on a long press so that DownloadOrPlay ignores the next tap once, instead
    /// of starting a download or a game.
    /// </summary>
    public bool longpress = false;

    void Awake()
    {
        // Init runs in Awake so the button and image references exist before OnEnable calls
        // checkForFTUE.
        Init();
    }

    void Start()
    {
    }

    public void Init()
    {
        // The indicators are hidden here only when Machine is already something other than
        // Invalid; otherwise they keep their prefab state until SetMachineStatus or EnableMeter
        // runs.
        if (Machine != Machines.Invalid) {
            if (progress) {
                this.progress.SetActive(false);
            }
            if (download) {
                this.download.SetActive (false);
            }
        }
        // Looks for Root/Image first, then a direct Image child, and falls back to this object for
        // both the button and the raw image.
        Transform imagetrans = gameObject.transform.Find("Root/Image");
        if (imagetrans == null) {
            imagetrans = gameObject.transform.Find("Image");
        }
        if (imagetrans) {
            button = imagetrans.GetComponent<Button> ();
            gameImage = imagetrans.GetComponent<RawImage> ();
        } else {
            button = GetComponent<Button> ();
            gameImage = GetComponent<RawImage> ();
        }
        if (Downloading) {
            Downloading.gameObject.SetActive (false);
        }
        checkForFTUE ();
    }

    private void checkForFTUE()
    {
        // While the tutorial is on one of these steps, every tile except the tutorial's machine is
        // made unclickable, and on any other step the tile is re-enabled. For example, on step_1
        // with FTUE_MACHINE set to another machine, this button is disabled, and if FTUE_MACHINE
        // is this machine, nothing changes.
        List<string> FTUE_steps = new List<string>{"step_1", "step_2"};
        if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable) {
            FTUEData ftueData = Singleton<ApplicationManager>.Instance.User.FTUEUserData;
            if (ftueData != null) {
                if (FTUE_steps.Contains (ftueData.StepKey)) {
                    if (ftueData.FTUE_MACHINE != this.Machine) {
                        disableClick ();
                    }
                } else {
                    enableClick ();
                }
            }
        }
    }

    public void MachineInit()
    {
        machineData = Singleton<LobbyData>.Instance.GetMachineData(Machine);
        // The handler is removed again in OnDisable and OnDestroy.
        machineData.PropertyChanged += UpdateMachineStatus;
    }

    void UpdateMachineStatus(object o = null, PropertyChangedEventArgs ea = null)
    {
        // Only a change to MachineStatus redraws the tile, and a call without event args (ea null)
        // is ignored.
        if (ea != null && ea.PropertyName == "MachineStatus") {
            SetMachineStatus ();
        }
    }

    void SetMachineStatus()
    {
        if (machineData == null) {
            return;
        }
        // Both indicators are reset first so that each case turns on only what it needs.
        if (progress) {
            this.progress.SetActive(false);
        }
        if (download) {
            this.download.SetActive (false);
        }
        // CACHED and DOWNLOAD make the tile clickable. DOWNLOADING leaves the button as
        // downloadGame set it, and any other status leaves both indicators hidden.
        switch (machineData.MachineStatus) {
            case MachineData.CACHE_STATUS.CACHED:
            {
                if (Downloading) {
                    Downloading.text = "Ready to Play!";
                }
                enableClick ();
                break;
            }
            case MachineData.CACHE_STATUS.DOWNLOAD:
            {
                if (Downloading) {
                    Downloading.gameObject.SetActive(false);
                }
                if (download) {
                    this.download.SetActive (true);
                }
                enableClick ();
                break;
            }
            case MachineData.CACHE_STATUS.DOWNLOADING:
            {
                if (progress) {
                    this.progress.SetActive(true);
                }
                if (progressMeter) {
                    // PulseColors stays on until downloadGame's first progress callback turns it
                    // off and starts driving the fill amount.
                    progressMeter.GetComponent<PulseColors> ().enabled = true;
                }
                if (Downloading) {
                    Downloading.gameObject.SetActive(true);
                }
                if (Downloading) {
                    Downloading.gameObject.SetActive(true);
                    Downloading.text = "Downloading..";
                }
                break;
            }
        }
    }

    void OnEnable()
    {
        AnimatingMarqueeLights light = GetComponent<AnimatingMarqueeLights>();
        if (light && Model != null && Model.MarqueeAnimation != null && Model.MarqueeAnimation.isAnimating) {
            light.Resume();
        }
        // On re-enable the status is worked out again from the cache itself. OnDisable removed the
        // PropertyChanged handler, so SetMachineStatus is called directly to redraw.
        if (machineData != null) {
            if (machineData.isCached()) {
                machineData.MachineStatus = MachineData.CACHE_STATUS.CACHED;
            } else {
                machineData.MachineStatus = MachineData.CACHE_STATUS.DOWNLOAD;
            }
            SetMachineStatus();
        }
        checkForFTUE();
    }

    public void EnableMeter()
    {
        // Hides every overlay, then shows only the download badge for an unlocked machine that is
        // not cached. Locked or cached machines end with all of them hidden. Close, unlockedGB,
        // download and progress must be assigned for this method.
        Close.SetActive(false);
        unlockedGB.SetActive(false);
        download.SetActive(false);
        progress.SetActive(false);
        if (Singleton<LobbyData>.Instance.isMachineUnlocked(Machine)) {
            if (machineData.isCached()) {
                progress.SetActive(false);
                download.SetActive(false);
            } else {
                progress.SetActive(false);
                download.SetActive(true);
            }
        }
        if (Downloading) {
            Downloading.gameObject.SetActive(false);
        }
    }

    public void ShowGame(object o, EventArgs ea, Machine Machine)
    {
        // Runs once the machine's asset bundle has loaded. If the machine scene is loaded, it
        // hides the transition graphic and makes that scene active.
        Scene machineScene = SceneManager.GetSceneByName(Constants.GetEnumDescription(Constants.SCENES.MACHINE));
        if (machineScene.IsValid())
        {
            if (Singleton<GameTransition>.Instance)
            {
                Run.Coroutine(Singleton<GameTransition>.Instance.Hide());
            }
            SceneManager.SetActiveScene(machineScene);
        }
        else
        {
            Logger.Error("Machine Scene not found");
        }

        // The session loader is hidden even when the scene was not found.
        Singleton<SessionInitializer>.Instance.Loader.SetActive(false);

        if (Machine != Machines.Invalid) {
            // Reports that the machine load ended, paired with the started event sent from
            // showGameGraphic.
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT ("events", "machine", Machine.ToString (), "machine_load", "ended", "", "", "show_game", "", "", "", "");
        }
    }

    public void disableClick()
    {
        if (button) {
            button.interactable = false;
        }
    }

    public void enableClick()
    {
        if (button) {
            button.interactable = true;
        }
    }

    /// <summary>
    /// Hidden in the Inspector and set from code; Invalid marks a tile with no machine bound.
    /// </summary>
    [HideInInspector]
    public Machine Machine = Machines.Invalid;

    /// <summary>
    /// Tournament path: skips the room-status request and goes straight to the download and scene
    /// swap, as HandleRoom does for an initialized room.
    /// </summary>
    void StartTournamentGame()
    {
        MachineData machineData = Singleton<LobbyData>.Instance.GetMachineData (Machine);
        Singleton<ApplicationManager>.Instance.CurrentRoom = Machine;
        Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.DownloadGame (Machine, machineData, () => {
            // The additive load keeps the lobby alive until the handler below unloads it. The
            // handler removes itself on the first sceneLoaded so it runs once, then shows the game
            // on the next ASSET_BUNDLE_LOADED event.
            SceneManager.LoadSceneAsync(Constants.GetEnumDescription(Constants.SCENES.MACHINE), LoadSceneMode.Additive);


            // Assigned null first so the lambda can refer to itself when it unsubscribes.
            UnityAction<Scene, LoadSceneMode> handler = null;
            handler = (s, me) => {
                SceneManager.UnloadSceneAsync (Constants.GetEnumDescription (Constants.SCENES.LOBBY));
                SceneManager.sceneLoaded -= handler;
                Singleton<ApplicationManager>.Instance.EvtQueue.SubscribeAndForget (Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, (o, i) => {
                    ShowGame (o, i, Machine);
                });
            };
            SceneManager.sceneLoaded += handler;
        });

        // Enqueued as soon as the DownloadGame call returns, without waiting for its completion
        // callback.
        RoomChangedEvent roomChangeEa = new RoomChangedEvent("lobby-item", Machine);
        Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(roomChangeEa);
    }

    public void RoomStatus(object sender, EventArgs ea)
    {
        // Unsubscribes on the first ROOM_STATUS event, so one entry attempt handles one status
        // reply.
        Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ROOM_STATUS, RoomStatus);
        HandleRoom(sender, ea, Machine);
    }

    public void HandleRoom(object sender, EventArgs ea, Machine Machine)
    {
        // Expects the event's data object to carry wagers, last_wager and status.
        JSONNode evtData = ((EventQueueArgs)ea).Item.data["data"];
        JSONArray wagers = evtData ["wagers"].AsArray;
        long lastHeartWager = evtData ["last_wager"].AsInt64;
        JSONNode Status = evtData ["status"];
        try
        {
            // Status is parsed without regard to case. An unknown string throws and is logged by
            // the catch below, and any parsed status other than INITIALIZED does nothing.
            Constants.ROOM_STATUS newDataStatus = (Constants.ROOM_STATUS)Enum.Parse(typeof(Constants.ROOM_STATUS), (string)Status, true);
            if (newDataStatus == Constants.ROOM_STATUS.INITIALIZED) {
                MachineData machineData = Singleton<LobbyData>.Instance.GetMachineData (Machine);
                // Allowed wagers are replaced while holding a lock on the MachineData instance.
                lock (machineData)
                {
                    machineData.UpdateAllowedWagers (wagers);
                }
                Singleton<ApplicationManager>.Instance.CurrentRoom = Machine;

                Logger.Warn(string.Format("Machine: {0} Requesting W2E Ad", Machine.Name));
                W2EData w2e = Singleton<ApplicationManager>.Instance.User.W2E;
                // An ad is requested ahead of time for the zone of the provider key checked below,
                // but only when the user has W2E data listing it.
                if (w2e != null) {
                    if (w2e.AdProviders.ContainsKey("adcolony")) {
                        Singleton<AdColonyConfig>.Instance.RequestAd (w2e.AdProviders ["adcolony"].ZoneId);
                    }
                }

                Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.DownloadGame (Machine, machineData, () => {
                    SceneManager.LoadSceneAsync(Constants.GetEnumDescription(Constants.SCENES.MACHINE), LoadSceneMode.Additive);

                    // The canvas named Main Canvas is found before the lobby scene unloads, then
                    // disabled in the handler once the machine scene has loaded.
                    GameObject gb = GameObject.Find("Main Canvas");
                    UnityAction<Scene, LoadSceneMode> handler = null;
                    handler = (s, me) => {
                        SceneManager.UnloadSceneAsync (Constants.GetEnumDescription (Constants.SCENES.LOBBY));
                        SceneManager.sceneLoaded -= handler;
                        Singleton<ApplicationManager>.Instance.EvtQueue.SubscribeAndForget (Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, (o, i) => {
                            ShowGame (o, i, Machine);
                        });
                        if (gb) {
                            gb.GetComponent<Canvas>().enabled = false;
                        }
                    };
                    SceneManager.sceneLoaded += handler;
                });
                RoomChangedEvent roomChangeEa = new RoomChangedEvent("lobby-item", Machine);
                Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(roomChangeEa);
            }
        }
        catch(Exception e)
        {
            Logger.Warn ("Cant handle status: " + (string)Status);
            Logger.Warn (e.Message);
        }
    }

    public void DownloadOrPlay()
    {
        // Ignores the tap that ends a long press, once.
        if (this.longpress) {
            this.longpress = false;
            return;
        }
        // Taps do nothing on unbound or locked tiles. Cached games are entered and all others are
        // downloaded.
        if (machineData == null) {
            return;
        }
        if (this.machineData.isLocked()) {
            return;
        }

        if (this.machineData.isCached())
        {
            // Clicks are disabled before the transition so that a second tap cannot start a second
            // entry.
            disableClick();

            StartCoroutine (showGameGraphic());
            return;
        }

        this.downloadGame();
    }

    public Vector3 GetClickPosition()
    {
        // Always the screen centre at depth 1, with integer division: a 1081 by 1920 screen gives
        // (540, 960, 1).
        return new Vector3(Screen.width/2, Screen.height/2, 1f);
    }

    public IEnumerator showGameGraphic()
    {
        // Waits for the transition graphic to finish before any server call.
        yield return StartCoroutine (Singleton<GameTransition>.Instance.Show(this.gameImage, Machine, this.gameObject.transform));

        if (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine (Machine)) {
            StartTournamentGame ();
            yield break;
        }
        
        // Subscribing before ENTERROOM puts the listener in place before the reply can arrive.
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ROOM_STATUS, RoomStatus);
        // Enters with the first wager set key, or with "default" when that key is null.
        Singleton<ApplicationManager>.Instance.API.ENTERROOM(Machine, (machineData.WagerSetKeys [0] != null ? machineData.WagerSetKeys [0] : "default"));
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT ("events", "machine", Machine.ToString (), "machine_load", "started", "", "", "room_status", "", "", "", "");
    }

    public void DeleteGame()
    {
        Close.SetActive(false);
        // Stops the shake started by ShowDelete and resets the rotation before the confirmation
        // dialog appears.
        gameImage.transform.DOKill();
        gameImage.transform.localRotation = Quaternion.identity;
        Dictionary<string, string> dialogDict = new Dictionary<string, string>();
        dialogDict["title"] = string.Format("Are you sure you want to delete {0} ?", machineData.Title);
        // Only the yes callback deletes the cached game and requests the lobby layout again; the
        // no callback does nothing.
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.YESNO, dialogDict, (s) => {
            machineData.DeleteGame();
            Singleton<ApplicationManager>.Instance.API.GETLOBBYLAYOUT();
        }, () => {
        });
    }

    public void ShowDelete()
    {
        // Set even when nothing is cached, so the tap after the press is always ignored.
        this.longpress = true;

        if (this.machineData.isCached())
        {
            Close.SetActive(true);
            // Shakes about Z by up to 30 degrees over 1.5 s, with vibrato 40 and randomness 5. It
            // loops forever (-1) until DeleteGame kills the tween.
            gameImage.transform.DOShakeRotation(1.5f, new Vector3(0f, 0f, 30.0f), 40, 5f, false).SetLoops(-1);
            DOTween.PlayAll();

            Vibrate.Do(1000);

        }
    }


    public void downloadGame(Action PostDownload = null, bool showLoader = false)
    {
        // An already cached game skips the download and runs PostDownload at once.
        if (machineData.isCached())
        {
            if (PostDownload != null) {
                PostDownload();
            }
            return;
        }
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT ("events", "machine", Machine.ToString (), "machine_download", "started", "", "", "", "", "", "", "");
        disableClick();
        if (download) {
            this.download.SetActive(false);
        }
        if (progress) {
            this.progress.SetActive(true);
        }

		Image fillImage = null;
		if (progressMeter) {
			fillImage = progressMeter.GetComponent<Image>();
            progressMeter.GetComponent<PulseColors>().enabled = true;
		}
        // Start time for the download duration, in seconds, sent with the ended event.
        DateTime start = DateTime.Now;
        // Stays false until the first progress callback, which switches the meter from pulsing to
        // a fill reset to 0.
        bool firstPercentUpdate = false;
        try {
            // DownloadGame receives success, error and progress callbacks. Both the success and
            // the error path re-enable clicks and run PostDownload.
            StartCoroutine (machineData.DownloadGame (() => {
                if (fillImage) {
                    // On success the fill animates to full over 0.15 s, and the progress object is
                    // hidden when that tween completes.
                    fillImage.DOFillAmount(1.0f, 0.15f).OnComplete(() => {
                        if (progress) {
                            this.progress.SetActive(false);
                        }
                    });
                }
                Singleton<ApplicationManager>.Instance.API.TRACKEVENT ("events", "machine", Machine.ToString (), "machine_download", "ended", "", "", (DateTime.Now - start).TotalSeconds.ToString (), "", "", "", "");
                enableClick();
                if (PostDownload != null) {
                    PostDownload();
                }
                // The session-wide downloader is updated only during the tutorial or when the
                // caller passed showLoader.
                if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable || showLoader) {
                    Singleton<SessionInitializer>.Instance.UpdateDownloader(1f);
                }
            }, (error) => {
                if (download) {
                    this.download.SetActive(true);
                }
                if (progress) {
                    this.progress.SetActive(false);
                }
                if (Downloading) {
                    Downloading.gameObject.SetActive (false);
                }
                enableClick();
                if (PostDownload != null) {
                    PostDownload();
                }
                if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable || showLoader) {
                    Singleton<SessionInitializer>.Instance.ShowDownloader();
                }
            }, (per) => {
                // per is a fraction from 0 to 1 and is passed on unchanged.
                if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable || showLoader) {
                    Singleton<SessionInitializer>.Instance.UpdateDownloader(per);
                }

					// Runs only on the first progress update: stops the pulse and starts a
					// clockwise fill from empty.
					if (!firstPercentUpdate && progressMeter && fillImage) {
						progressMeter.GetComponent<PulseColors> ().enabled = false;
						fillImage.fillClockwise = true;
						fillImage.fillAmount = 0;
					}

					if (fillImage) {
						fillImage.DOFillAmount(per, 0.15f);
					}

                // For example, per 0.374 gives 37.4, and the label reads "Downloaded: 37%".
                int percentage = Constants.SafeConvertInt32 (per * 100);
                if (Downloading) {
                    Downloading.text = string.Format("Downloaded: {0}%", percentage);
                }
                firstPercentUpdate = true;
            }));
        } catch (Exception e) {
            Dictionary<string, string> logData = new Dictionary<string, string>();
            logData["source"] = "asb-download-fail";
            logData["error"] = e.Message;
            logData["machine"] = machineData.MACHINE.Name;
            Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(logData);

            if (download) {
                this.download.SetActive(true);
            }
            if (progress) {
                this.progress.SetActive(false);
            }
            if (Downloading) {
                Downloading.gameObject.SetActive (false);
            }
            enableClick();
            if (PostDownload != null) {
                PostDownload();
            }
            if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable || showLoader) {
                Singleton<SessionInitializer>.Instance.ShowDownloader();
            }
        }
    }

    public void GoToMachine()
    {
        // Does nothing when no LobbyAction is assigned.
        if(Action != null)
            Action.Perform();
    }

    public void SpinHeartMachine()
    {
        StartCoroutine(_SpinHeartMachine());
    }

    private IEnumerator _SpinHeartMachine()
    {
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "", Singleton<ApplicationManager>.Instance.CurrentRoom.ToString(), "", "spin_heart_machine", "lobby_item", "dialog_view", "", "", "", "", "");

        // Step.1 Disable clicking
        Button[] buttons = this.GetComponentsInChildren<Button>();
        foreach(var btn in buttons)
        {
            btn.interactable = false;
        }

        // Step.2 Check current balance
        if (this.Exchange != null)
        {
            Dictionary<string, string> dialogDict = new Dictionary<string, string>();
            // The cost is the HEARTS entry of the exchange input. For example, a cost of 5 with 3
            // hearts in the wallet shows the not-enough dialog.
            int hearts = this.Exchange.CurrencyInput[Constants.CURRENCY.HEARTS];
            if (Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.HEARTS] < hearts)
            {
                dialogDict["title"] = "You don't have enough hearts to play this machine. Tap YES to know more";
                WaitForDialogCompletion wd = new WaitForDialogCompletion(DialogData.DIALOG.YESNO, dialogDict);
                yield return wd.Show();
                if (wd.isAccept)
                {
                    Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.HEART_HELP);
                }
                // The buttons are restored before leaving, because no exchange was requested.
                foreach (var btn in buttons) { btn.interactable = true; }
                yield break;
            }
            Logger.Info("Spinning Heart Machine: " + Exchange.ExchangeKey);
            Singleton<ApplicationManager>.Instance.API.USEGIFTEXCHANGE(Constants.CURRENCY.HEARTS, this.Exchange.ExchangeKey);

            // Step.3 Register delegate for gift exchange
            EventHandler exchangeDelegate = (o, i) => { };
            // Reassigned after the declaration so that the lambda can unsubscribe itself. It
            // handles only the first GIFT_EXCHANGE event after subscribing.
            exchangeDelegate = (o, i)=>
                {
                    Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.GIFT_EXCHANGE, exchangeDelegate);
                    // Refreshes the hearts section after the spend.
                    Singleton<LobbyCreator>.Instance.PopulateHearts();

                    JSONNode response = ((EventQueueArgs)i).Item.data;
                    Logger.Info("Spinning Heart Machine: Result Data: " + response.ToString());
                    dialogDict.Clear();
                    dialogDict["spin_data"] = response.ToString();
                    dialogDict["exchange_key"] = this.Exchange.ExchangeKey;
                    // The exchange key picks the dialog: high goes to hearts03, med to hearts02,
                    // and low or any other key to hearts01.
                    switch (this.Exchange.ExchangeKey)
                    {
                        case "high":
                        {
                            dialogDict["machine"] = "hearts03";
                            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.HEART_MACHINE_3_DIALOG, dialogDict);
                            break;
                        }
                        case "med":
                        {
                            dialogDict["machine"] = "hearts02";
                            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.HEART_MACHINE_2_DIALOG, dialogDict);
                            break;
                        }
                        case "low":
                        default:
                        {
                            dialogDict["machine"] = "hearts01";
                            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.HEART_MACHINE_1_DIALOG, dialogDict);
                            break;
                        }
                    }
                };
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.GIFT_EXCHANGE, exchangeDelegate);
        }

        // The coroutine ends here; the result dialog is shown later from the event handler.
        yield return null;
    }

    /// <summary>
    /// Holds the current countdown so that a later StartHeartLockedTicker call or OnDestroy can
    /// abort it.
    /// </summary>
    private Run HeartTimer = new Run();
    public void StartHeartLockedTicker(long lockedUntil)
    {
        // Aborts any previous countdown so each tile runs only one.
        HeartTimer.Abort();
        HeartTimer = Run.Every(0, 1, () => {
            // Each tick stops the countdown if the timer label is gone.
            if (buttonTimer) {
                // lockedUntil is Unix time, and the remaining time is measured against
                // Constants.GetWhiskyTime().
                TimeSpan expiryTime = lockedUntil.FromUnixTime() - Constants.GetWhiskyTime();
                string strExpiryTime = string.Format("{0}:{1:D2}:{2}", expiryTime.Hours, expiryTime.Minutes, expiryTime.Seconds);
                if (expiryTime.Seconds < 0) {
                    // When time is up, the heart exchanges are cleared and the hearts section is
                    // reopened if it is showing.
                    Singleton<HeartData>.Instance.ClearExchanges();
                    if (Singleton<LobbyCreator>.Instance.CurrentSection == LobbyCreator.LOBBY_TYPE.HEARTS) {
                        Singleton<BottomNavigator>.Instance.GoToHearts();
                    }
                    HeartTimer.Abort();
                    return;
                }
                // Shows hours:minutes while an hour or more remains, otherwise minutes:seconds.
                // For example, 1 h 5 m 9 s shows "01:05" and 0 h 5 m 9 s shows "05:09".
                if (expiryTime.Hours > 0) {
                    strExpiryTime = string.Format("{0:D2}:{1:D2}", expiryTime.Hours, expiryTime.Minutes);
                } else {
                    strExpiryTime = string.Format("{0:D2}:{1:D2}", expiryTime.Minutes, expiryTime.Seconds);
                }
                buttonTimer.text = strExpiryTime;
            } else {
                HeartTimer.Abort();
            }
        });
    }

    void OnDisable()
    {
        // Drops the status subscription and stops coroutines such as a transition or a heart spin
        // when the tile is hidden.
        if (machineData != null) {
            machineData.PropertyChanged -= UpdateMachineStatus;
        }
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        if (machineData != null) {
            machineData.PropertyChanged -= UpdateMachineStatus;
        }

        // The heart countdown is aborted here when the tile is destroyed.
        if (HeartTimer != null) {
            HeartTimer.Abort();
        }
        StopAllCoroutines();
    }
}
