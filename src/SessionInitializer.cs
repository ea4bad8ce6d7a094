/*
 * Runs the startup loading screen and sets screen orientation per scene. Start subscribes
 * SessionInitialized to the event queue and SceneLoaded to scene loads. SceneLoaded forces
 * portrait in the lobby, and landscape or auto-rotation in the machine scene. When the
 * session-initialized event arrives, SessionInitialized shows or hides navigation or starts an
 * FTUE step through StartValidFTUEStep, then hides the loader, usually through the HideLoader
 * coroutine. UpdateDownloader keeps the progress bar's last target width in lastvalue, so each new
 * tween starts from where the previous one aimed.
 */
using DG.Tweening;

public class SessionInitializer : Singleton<SessionInitializer> {
    public UnityEngine.GameObject Loader;

    public UnityEngine.GameObject FTUE;

    public UnityEngine.UI.Image ProgressBar;
    /// <summary>
    /// Widths in sizeDelta units for an empty and a full bar; UpdateDownloader maps a 0..1 value
    /// onto this range.
    /// </summary>
    public int MinProgressValue = 70;

    public int MaxProgressValue = 550;

    /// <summary>
    /// Only the first HideLoader run that finds FTUE unavailable waits the extra two seconds; later
    /// runs skip the wait.
    /// </summary>
    private bool firstLoadSession = true;

    /// <summary>
    /// Stops the basic-user, empty-first-name branch from showing navigation more than once per
    /// instance; later events take the FTUE-or-hide path instead.
    /// </summary>
    private bool _ftueShownAlready;

    /// <summary>
    /// Set in Start and used only to report the lobby load time in seconds.
    /// </summary>
    private System.DateTime StartTime;

    private float lastvalue;

    private void Awake() {
        // Seeded here so the first UpdateDownloader tween starts from the minimum width.
        lastvalue = MinProgressValue;
        UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
    }

    private void Start() {
        StartTime = System.DateTime.Now;
        // Paired with the Unsubscribe calls in Reset and OnDestroy.
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, SessionInitialized, "Start", 36, "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
    }

    public void Reset() {
        // The instance is checked first so teardown can still run when the ApplicationManager is
        // absent.
        if (Singleton<ApplicationManager>.Instance) {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, SessionInitialized, "Reset", 43, "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
        }
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
    }

    /// <summary>
    /// Compares the loaded scene's name with the descriptions of two SCENES values; any other scene
    /// leaves the orientation unchanged.
    /// </summary>
    public void SceneLoaded(UnityEngine.SceneManagement.Scene s, UnityEngine.SceneManagement.LoadSceneMode m) {
        string enumDescription = Constants.GetEnumDescription(Constants.SCENES.LOBBY);
        string enumDescription2 = Constants.GetEnumDescription(Constants.SCENES.MACHINE);
        if (s.name == enumDescription) {
            doLobbySceneLoaded(s);
        }
        else if (s.name == enumDescription2) {
            doMachineSceneLoaded(s);
        }
    }

    private void doMachineSceneLoaded(UnityEngine.SceneManagement.Scene s) {
        // The null check comes first, so users without a tournament always get auto-rotation.
        if (Singleton<ApplicationManager>.Instance.User.Tournament != null && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine(Singleton<ApplicationManager>.Instance.CurrentRoom)) {
            Logger.Warn("Tournament Machine, forcing orientation to landscape", "doMachineSceneLoaded", "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
            UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.LandscapeLeft;
        }
        else {
            Logger.Info("Setting Orientation to Auto", "doMachineSceneLoaded", "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
            UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.AutoRotation;
        }
    }

    private void doLobbySceneLoaded(UnityEngine.SceneManagement.Scene s) {
        Logger.Info("Setting Orientation to Portrait", "doLobbySceneLoaded", "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
        UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.Portrait;
    }

    /// <summary>
    /// When FTUE is available and no migration is pending, either branch hands off to
    /// StartValidFTUEStep and returns early. That skips the loader handling and the lobby_load
    /// event below.
    /// </summary>
    public void SessionInitialized(object sender, System.EventArgs e) {
        Logger.Info("Session is init, hiding loading UI", "SessionInitialized", "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "loading_screen", "", "loading_ended", "", "", "", "", "");
        if (Singleton<ApplicationManager>.Instance.User.isBasicUser()) {
            // A basic user with an empty FirstName reaches this the first time only; navigation is
            // shown, then control falls through to the loader handling.
            if (!_ftueShownAlready && string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName)) {
                Logger.Info("Full token missing, Showing FTUE", "SessionInitialized", "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
                _ftueShownAlready = true;
                Singleton<ApplicationManager>.Instance.NavMan.Show();
            }
            else {
                if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable && !Singleton<NavigationManager>.Instance.UserData.MigrationPending) {
                    StartValidFTUEStep();
                    return;
                }
                Singleton<ApplicationManager>.Instance.NavMan.Hide();
            }
        }
        else {
            if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable && !Singleton<NavigationManager>.Instance.UserData.MigrationPending) {
                StartValidFTUEStep();
                return;
            }
            Singleton<ApplicationManager>.Instance.NavMan.Hide();
        }
        // FTUE can still be available here when a migration is pending or the first-name branch
        // ran; the loader is then cut off at once without a fade. When AboutToDownloadAndPlay is
        // set, the loader stays up.
        if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable) {
            Loader.SetActive(value: false);
        }
        else if (!Singleton<ApplicationManager>.Instance.Globals.AboutToDownloadAndPlay) {
            StartCoroutine(HideLoader());
        }
        // Elapsed time since Start, e.g. Start at 10:00:00 and the event at 10:00:04.5 reports
        // "4.5".
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "lobby", "lobby_load", "", "", "", "", (System.DateTime.Now - StartTime).TotalSeconds.ToString(), "", "", "", "");
    }

    public void ShowLoader() {
        UnityEngine.CanvasGroup component = Loader.GetComponent<UnityEngine.CanvasGroup>();
        if (component != null) {
            // Alpha is restored because HideLoader fades this CanvasGroup to 0; without it a
            // reshown loader would stay invisible.
            component.alpha = 1f;
        }
        Loader.SetActive(value: true);
    }

    public System.Collections.IEnumerator HideLoader() {
        if (Singleton<ApplicationManager>.Instance.Globals.DisableHideLoader) {
            yield break;
        }
        // Fills the bar to MaxProgressValue before fading, so the user sees loading complete.
        UpdateDownloader(1f);
        if (!Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable && firstLoadSession) {
            firstLoadSession = false;
            yield return new UnityEngine.WaitForSeconds(2f);
        }
        UnityEngine.CanvasGroup cg = Loader.GetComponent<UnityEngine.CanvasGroup>();
        if (cg != null) {
            // The fade runs for 0.5 s, and the loader is deactivated only when the tween
            // completes.
            cg.DOFade(0f, 0.5f).SetEase(Ease.Flash)
                .OnComplete(delegate {
                    Loader.SetActive(value: false);
                });
        }
        // Waits about a sixth of a second while the fade continues, then triggers the lobby
        // menu-bar animation.
        yield return new UnityEngine.WaitForSeconds(0.16666667f);
        AnimationTriggerEvent evt = new AnimationTriggerEvent(this, AnimationTriggerEvent.ANIMATION.LOBBY_MENU_BAR_IN);
        Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(evt);
        // A value of 0 takes UpdateDownloader's reset branch, hiding the bar and returning
        // lastvalue to the minimum.
        UpdateDownloader(0f);
        if ((bool)ProgressBar) {
            ProgressBar.gameObject.SetActive(value: false);
        }
        yield return null;
    }

    /// <summary>
    /// Routes by the stored StepScene. Machine scenes start gameplay FTUE and leave the loader
    /// alone here. In the lobby, step_0 or step_1 goes to the explain step and step_11 to the bonus
    /// collect step; other lobby keys change nothing. Account upsell goes to the save-account step.
    /// Unknown scenes and missing FTUE data hide navigation. Every branch except the machine scenes
    /// and the unmatched lobby keys starts HideLoader.
    /// </summary>
    public void StartValidFTUEStep() {
        if (Singleton<NavigationManager>.Instance.UserData.MigrationPending) {
            return;
        }
        FTUEData fTUEUserData = Singleton<ApplicationManager>.Instance.User.FTUEUserData;
        System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
        // Passed with every ChangeStep call below so the target step hides the default background.
        dictionary[NavigationManager.NAV_OPTIONS.HIDE_DEFAULT_BG.ToString()] = "true";
        if (fTUEUserData != null) {
            Logger.Warn($"taking to step scene: {fTUEUserData.StepScene} key: {fTUEUserData.StepKey}", "StartValidFTUEStep", "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
            switch (fTUEUserData.StepScene) {
                case "machine":
                case "machine_last":
                case "machine_timeout":
                    Singleton<NavigationManager>.Instance.StartGamePlayFTUE();
                    break;
                case "lobby":
                    {
                        string key = fTUEUserData.StepKey;
                        if (!(key == "step_0") && !(key == "step_1")) {
                            if (key == "step_11") {
                                Singleton<BottomNavigator>.Instance.GoToBonus();
                                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_COLLECT_COMP, dictionary);
                                StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
                            }
                        }
                        else {
                            Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_LOBBY_EXPLAIN, dictionary);
                            StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
                        }
                        break;
                    }
                case "account_upsell":
                    Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_SAVE_ACCOUNT, dictionary);
                    StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
                    break;
                default:
                    Singleton<NavigationManager>.Instance.Hide();
                    StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
                    break;
            }
        }
        else {
            Singleton<NavigationManager>.Instance.Hide();
            StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
        }
    }

    public void OnDestroy() {
        base.OnDestroy();
        if ((bool)Singleton<ApplicationManager>.Instance) {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, SessionInitialized, "OnDestroy", 296, "/Users/builder/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Components/SessionInitializer.cs");
        }
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
        Reset();
        // Stops any pending HideLoader so it does not touch the loader after destruction.
        StopAllCoroutines();
    }

    public void OnDisable() {
        // A HideLoader stopped here skips its remaining steps, including the menu-bar event and
        // the bar reset.
        StopAllCoroutines();
    }

    public void ShowDownloader() {
        ProgressBar.gameObject.SetActive(value: true);
        UnityEngine.RectTransform bar = ProgressBar.GetComponent<UnityEngine.RectTransform>();
        // Sets the width directly and leaves lastvalue as it is, so the next tween starts from
        // lastvalue, not from this width.
        bar.sizeDelta = new UnityEngine.Vector2(MinProgressValue, bar.sizeDelta.y);
    }

    public void UpdateDownloader(float value) {
        // Values at or below 0.1, and NaN, count as hidden. The bar is reset to the minimum width
        // and lastvalue is reset with it.
        if (!(value > 0.1f)) {
            ProgressBar.gameObject.SetActive(value: false);
            lastvalue = MinProgressValue;
            UnityEngine.RectTransform hiddenBar = ProgressBar.GetComponent<UnityEngine.RectTransform>();
            hiddenBar.sizeDelta = new UnityEngine.Vector2(lastvalue, hiddenBar.sizeDelta.y);
            return;
        }
        // The *100 and /100 cancel, so this is value*(Max-Min)+Min; e.g. 0.5 with 70 and 550 gives
        // 0.5*480+70 = 310.
        float width = value * 100f * (MaxProgressValue - MinProgressValue) / 100f + MinProgressValue;
        ProgressBar.gameObject.SetActive(value: true);
        UnityEngine.RectTransform bar = ProgressBar.GetComponent<UnityEngine.RectTransform>();
        // Snaps to the last target and completes any running tween, so overlapping calls do not
        // stack and each new 0.75 s tween starts from a known width.
        bar.sizeDelta = new UnityEngine.Vector2(lastvalue, bar.sizeDelta.y);
        bar.DOComplete(true);
        bar.DOSizeDelta(new UnityEngine.Vector2(width, bar.sizeDelta.y), 0.75f, true);
        lastvalue = width;
    }

    public void HideDownloader() {
        ProgressBar.gameObject.SetActive(value: false);
        UnityEngine.RectTransform component = ProgressBar.GetComponent<UnityEngine.RectTransform>();
        // lastvalue is not reset here, so a later UpdateDownloader tween starts from the previous
        // target width.
        component.sizeDelta = new UnityEngine.Vector2(MinProgressValue, component.sizeDelta.y);
    }
}
