using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;
using TMPro;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

public class LobbyCreator : Singleton<LobbyCreator> {

    public enum LOBBY_TYPE { HEARTS, LOBBY, SOCIAL, BONUS, TOURNAMENT, QUESTS }

    public static string DEFAULT_LOBBY_KEY = "default";
    public static string TOURNAMENT_LOBBY_KEY = "tournament";

    [HideInInspector]
    public LOBBY_TYPE CurrentSection = LOBBY_TYPE.LOBBY;

    public int LobbySpacing = 50;
    public int HeartSpacing = 500;

    [HideInInspector]
    public Ease SlideInEase = Ease.OutQuart;

    [HideInInspector]
    public Ease SlideOutEase = Ease.InQuart;

    public ScrollRect LobbyScrollRect;
    public ScrollRect HeartScrollRect;
    public ScrollRect SocialScrollRect;
    public ScrollRect BonusScrollRect;
    public ScrollRect TournamentScrollRect;
    public ScrollRect QuestsScrollRect;
    public GameObject UpdatingLobbyPrefab;

    public GameObject LobbyTopBar;
    public GameObject HeartsTopBar;
    public GameObject SocialTopBar;
    public GameObject BonusTopBar;
    public GameObject TournamentTopBar;
    public GameObject QuestsTopBar;

    public RectOffset LobbyPadding;
    public RectOffset HeartPadding;
    public RectOffset SocialPadding;

    // cache the navigator for disabling and enabling their touch state
    public BottomNavigator BottomNavigator;

    [HideInInspector]
    public bool SocialDataAvailable = false;

    [HideInInspector]
    public bool firstTimeLoading = true;

    public GameObject PullToRefreshPrefab;
    private GameObject PTRGo;
    public GameObject PullToRefreshReference;

    public GameObject GoldHUD;

    [HideInInspector]
    public float LobbyFadeDuration = 0.5f;

    MachineListSRIA[] MachineSRIArr;

    [HideInInspector]
    public bool ftueMachineFound = false;

    [HideInInspector]
    public bool ftueImageDownloaded = false;

    public bool TournamentLobbyDataLoaded;

    Color fadedWhite    = new Color(Color.white.r, Color.white.g, Color.white.b, 0.25f);
    Color greenColor    = new Color(Color.white.r, Color.white.g, Color.white.b, 1.00f);

    private void Start() {
        SocialDataAvailable = false;

        // subscribe to lobby data loaded events
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.LOBBY_DATA_LOADED, PopulateLobby);
        // LOBBY_LAYOUT has two subscribers, this one and PopulateTournamentLobby; each filters on
        // lobby_key, so both receive every layout.
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.LOBBY_LAYOUT, updatedLayoutAvailable);

        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.GIFTING_LOBBY_DATA_LOADED, PopulateHeart);
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.GIFTING_LOBBY, updatedGiftingLobby);

        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.LOBBY_LAYOUT, PopulateTournamentLobby);

        // clear any existing lobby items
        Clear (LobbyScrollRect.content.transform);

        // default show lobby's tab
        ShowLobbyTopBar();

        // The pull indicator is created once, hidden, and rotated 180 degrees under this object;
        // without the prefab, the drag handlers leave it alone.
        if (Singleton<LobbyCreator>.Instance.PullToRefreshPrefab) {
            PTRGo = Instantiate(
                Singleton<LobbyCreator>.Instance.PullToRefreshPrefab, Vector3.zero, Quaternion.identity
            );

            PTRGo.transform.SetParent(Singleton<LobbyCreator>.Instance.transform);
            PTRGo.transform.localScale = Vector3.one;
            PTRGo.transform.localPosition = PullToRefreshReference.transform.localPosition;
            PTRGo.transform.rotation = Quaternion.Euler(0.0F, 0.0F, 180.0F);
            PTRGo.SetActive(false);
        }

        // Drag handlers do nothing until Start has finished.
        LobbyCreatorInitialized = true;
    }

    void PopulateHeart(object sender, System.EventArgs i) {
        HeartLayoutCreator hlc = GetComponent<HeartLayoutCreator>();
        if (hlc != null) {
            hlc.PopulateViaEvent(sender, i);
        }
    }

    public void HideLobbyViews(LOBBY_TYPE next) {
    }

    private RectTransform GetTransformFromLobbyType(LOBBY_TYPE t) {
        if (t == LOBBY_TYPE.LOBBY) {
            return LobbyScrollRect.transform.GetComponent<RectTransform>();
        } else if (t == LOBBY_TYPE.HEARTS) {
            return HeartScrollRect.transform.GetComponent<RectTransform>();
        } else if (t == LOBBY_TYPE.SOCIAL) {
            return SocialScrollRect.transform.GetComponent<RectTransform>();
        } else if (t == LOBBY_TYPE.BONUS) {
            return BonusScrollRect.transform.GetComponent<RectTransform>();
        } else if (t == LOBBY_TYPE.TOURNAMENT) {
            return TournamentScrollRect.transform.GetComponent<RectTransform>();
        } else if (t == LOBBY_TYPE.QUESTS) {
            return QuestsScrollRect.transform.GetComponent<RectTransform>();
        } else {
            return LobbyScrollRect.transform.GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// Slides between tabs. Tabs later in LOBBY_TYPE enter from the left, earlier ones from the
    /// right. The same tab or paramSkipAnimation calls postLobby at once without moving views.
    /// </summary>
    public void ShowLobby(LOBBY_TYPE currentLobby, LOBBY_TYPE nextLobby, Action postLobby, bool paramSkipAnimation = false) {
        bool skipAnimation = false;

        if (nextLobby == currentLobby || paramSkipAnimation) {
            skipAnimation = true;
        }

        bool transitionRight = (currentLobby < nextLobby);

        // hide & show respective bar(s)
        switch (nextLobby) {
        case LOBBY_TYPE.HEARTS:
            // handled in animation event
            break;
        case LOBBY_TYPE.LOBBY:
            // handled in animation event
            break;
        case LOBBY_TYPE.SOCIAL:
            // handled in animation event
            break;
        }

        if (skipAnimation == false) {
            RectTransform lobbyTransform = GetTransformFromLobbyType(currentLobby);
            RectTransform nextTransform = GetTransformFromLobbyType(nextLobby);

            Vector2 defaultPos = new Vector2(0.0F, 0.0F);

            // With animation disabled, views swap instantly and postLobby runs synchronously.
            if (Singleton<BottomNavigator>.Instance.ConfigEnableLobbyAnimation == false) {
                lobbyTransform.gameObject.SetActive(false);
                nextTransform.gameObject.SetActive(true);
                nextTransform.anchoredPosition = defaultPos;
                postLobby();
                return;
            }

            MenuBarAnimator topbarAnimator = Singleton<BottomNavigator>.Instance.TopBar.GetComponent<MenuBarAnimator>();

            // slide out currently active lobby

            Vector2 slideOutTargetPosition = new Vector2(((transitionRight) ? 1 : -1) * Screen.width, 0);

            // The outgoing view is deactivated and reset to the origin after sliding off, so it is
            // in place when shown again.
            lobbyTransform.DOAnchorPos(slideOutTargetPosition, 0.5F).SetEase(SlideOutEase).Play().OnComplete(() => {
                lobbyTransform.gameObject.SetActive(false);
                lobbyTransform.anchoredPosition = defaultPos;
            });

            // slide-in the next lobby
            topbarAnimator.AnimateOut(0.2f);
            // The incoming view starts one screen width off on the opposite side and slides to the
            // origin over 0.5 s.
            nextTransform.anchoredPosition = new Vector2(((transitionRight) ? -1 : 1) * Screen.width, 0);
            nextTransform.gameObject.SetActive(true);

            nextTransform.DOAnchorPos(defaultPos, 0.5F).SetEase(SlideInEase).Play().OnComplete(() => {
            });

            // postLobby and the top bar return run halfway through the 0.5 s slide.
            Run.After(0.25f, () => {
                postLobby();
                topbarAnimator.AnimateIn(0.2f);
            });
        } else {
            postLobby();
        }
    }

    /// <summary>
    /// Unsubscribes every handler added in Start; ApplicationManager may already be gone at
    /// teardown.
    /// </summary>
    void OnDestroy() {
        StopAllCoroutines();

        if (ApplicationManager.Instance) {
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOBBY_DATA_LOADED, PopulateLobby);
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOBBY_LAYOUT, updatedLayoutAvailable);

            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.GIFTING_LOBBY_DATA_LOADED, PopulateHeart);
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.GIFTING_LOBBY, updatedGiftingLobby);

            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOBBY_LAYOUT, PopulateTournamentLobby);

        }
    }

    void OnDisable() {
        // disabled when transitioning to another scene
        StopAllCoroutines();
    }

    /// <summary>
    /// Rebuilds lobby data from a LOBBY_LAYOUT event. A null event args skips the key check and
    /// always reloads.
    /// </summary>
    void updatedLayoutAvailable(object sender = null, System.EventArgs ea = null) {
        if (ea != null) {
            EventQueueArgs eqa = (EventQueueArgs)ea;
            JSONNode j = eqa.Item.data;
            string lobby_key = j["data"]["lobby_key"];
            // Layouts for other lobby keys, e.g. "tournament", are left to
            // PopulateTournamentLobby.
            if (lobby_key != DEFAULT_LOBBY_KEY) {
                return;
            }
        }

        ShowLoading(LobbyScrollRect.content.gameObject);

        // Each list is cleared before it is refilled so entries from the previous layout are not
        // kept.
        Singleton<LobbyData>.Instance.ClearMachines();
        Singleton<LobbyData>.Instance.HandleMachines(sender, ea, true);
        Singleton<LobbyData>.Instance.ClearLobby();
        Singleton<LobbyData>.Instance.HandleLobby(sender, ea, true);
    }

    void updatedGiftingLobby(object sender = null, System.EventArgs ea = null) {
        ShowLoading(HeartScrollRect.content.gameObject);

        Singleton<HeartData>.Instance.ClearSenders();
        Singleton<HeartData>.Instance.HandleSenders(sender, ea);
        Singleton<HeartData>.Instance.ClearExchanges();
        Singleton<HeartData>.Instance.HandleExchanges(sender, ea);
    }

    public void Clear(Transform t) {
        if (t) {
            t.DestoryAllChilds();
        } else {
            Logger.Warn("Bad transform " + t);
        }
    }

    /// <summary>
    /// Replaces the view's children with a single loading placeholder. Optionally starts an
    /// unused-asset unload, which StopAllCoroutines elsewhere can cancel.
    /// </summary>
    public void ShowLoading(GameObject Lobby, bool Unload = true) {

        Clear(Lobby.transform);

        GameObject g = Instantiate(
            UpdatingLobbyPrefab, Vector3.zero, Quaternion.identity
        );

        g.transform.SetParent(Lobby.transform);
        g.transform.localScale = Vector3.one;

        if (Unload) {
            StartCoroutine(UnloadAssets());
        }
    }

    public void BackToLobbyTransition() {
        Clear(LobbyScrollRect.content.transform);

        AnimationTriggerEvent ate = new AnimationTriggerEvent(this, AnimationTriggerEvent.ANIMATION.LOBBY_MENU_BAR_OUT);
        ApplicationManager.Instance.EvtQueue.Enqueue(ate);

        CanvasGroup cg = LobbyScrollRect.GetComponent<CanvasGroup>();
        if (cg != null) {
            cg.alpha = 0f;
        }
    }

    public IEnumerator UnloadAssets() {
        AsyncOperation r = Resources.UnloadUnusedAssets();

        yield return r;
    }

    /// <summary>
    /// Stops coroutines before the section check, so pending unloads are cancelled even when the
    /// tab is not shown.
    /// </summary>
    public void PopulateTournamentLobby(object sender, System.EventArgs ea = null) {

        StopAllCoroutines();

        // Layouts that arrive while another tab is shown are dropped, not queued.
        if (CurrentSection != LOBBY_TYPE.TOURNAMENT) {
            return;
        }

        if (ea != null) {
            EventQueueArgs eqa = (EventQueueArgs)ea;
            JSONNode j = eqa.Item.data;
            string lobby_key = j["data"]["lobby_key"];
            if (lobby_key != TOURNAMENT_LOBBY_KEY) {
                return;
            }
            TournamentLayoutCreator tlc = GetComponent<TournamentLayoutCreator>();
            tlc.Populate(j["data"]);
        }
    }

    /// <summary>
    /// Rebuilds the lobby tab from LobbyData. Only acts while the lobby tab is current; otherwise
    /// the event is ignored.
    /// </summary>
    public void PopulateLobby(object sender = null, System.EventArgs ea = null) {
        StopAllCoroutines();

        if (CurrentSection != LOBBY_TYPE.LOBBY) {
            return;
        }

        HideLobbyViews(LOBBY_TYPE.LOBBY);
        LobbyScrollRect.gameObject.SetActive(true);

        // Removes the loading placeholder and any previous items before new layouts are added.
        Clear(LobbyScrollRect.content.transform);

        float yPos = 0.0f;

        CanvasGroup cg = LobbyScrollRect.GetComponent<CanvasGroup>();
        // After the first load, the list is hidden and faded in once rebuilt; the first load shows
        // immediately.
        if (!firstTimeLoading && cg != null) {
            cg.alpha = 0f;
        }

        StopAllCoroutines();

        foreach (var layout in Singleton<LobbyData>.Instance.GetAllLayouts()) {
            switch (layout.Type) {
                case LobbyLayout.LAYOUT_TYPE.MARQUEE:
                    // Marquee, recent-winner and cash-machine rows are skipped while an FTUE is
                    // running unless its step scene is "lobby"; machine lists always show.
                    if (!Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable || Singleton<ApplicationManager>.Instance.User.FTUEUserData.StepScene == "lobby") {
                        GetComponent<MarqueeLayoutCreator>().Populate(layout, yPos);
                    }
                    break;
                case LobbyLayout.LAYOUT_TYPE.MACHINE_LIST:
                    GetComponent<MachineLayoutCreator>().Populate(layout, yPos);
                    break;
                case LobbyLayout.LAYOUT_TYPE.RECENT_WINNERS:
                case LobbyLayout.LAYOUT_TYPE.RECENT_TOURNAMENT_SPINS:
                    if (!Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable || Singleton<ApplicationManager>.Instance.User.FTUEUserData.StepScene == "lobby")
                    {
                        GetComponent<RecentWinnerLayoutCreator>().Populate(layout, yPos);
                    }
                    break;
                case LobbyLayout.LAYOUT_TYPE.CASH_MACHINE:
                    if (!Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable || Singleton<ApplicationManager>.Instance.User.FTUEUserData.StepScene == "lobby")
                    {
                        GetComponent<CashMachineLayoutCreator>().Populate(layout, yPos);
                    }
                    break;
                default:
                    Logger.Warn("Lobby Type: " + layout.Type + " not handled");
                    break;
            }
        }

        SetSpacing(LOBBY_TYPE.LOBBY);

        if (!firstTimeLoading && cg != null) {
            // Frame rate is set to the platform default and unused assets are released only after
            // the fade finishes.
            cg.DOFade(1.0f, LobbyFadeDuration).OnComplete(() => {
                Application.targetFrameRate = -1;
                Resources.UnloadUnusedAssets();
            });
        }

        Event e = new Event(this, Constants.EVENT_TYPE.LOBBY_POPULATED, "");
        ApplicationManager.Instance.EvtQueue.Enqueue(e);

        BottomNavigator.EnableButtons();

        // Cleared only after the fade check above, so the first population never fades.
        firstTimeLoading = false;

        // Cached for GetLobbyItem; until the first population runs the array is unset.
        MachineSRIArr = FindObjectsOfType(typeof(MachineListSRIA)) as MachineListSRIA[];
    }

    /// <summary>
    /// Reapplies padding and spacing from the inspector values; social gets padding only, other
    /// tabs are untouched.
    /// </summary>
    public void SetSpacing(LOBBY_TYPE l) {
        if (l == LOBBY_TYPE.HEARTS) {
            VerticalLayoutGroup vlg = HeartScrollRect.content.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(HeartPadding.left, HeartPadding.right, HeartPadding.top, HeartPadding.bottom);
            vlg.spacing = HeartSpacing;
        } else if (l == LOBBY_TYPE.LOBBY) {
            VerticalLayoutGroup vlg = LobbyScrollRect.content.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(LobbyPadding.left, LobbyPadding.right, LobbyPadding.top, LobbyPadding.bottom);
            vlg.spacing = LobbySpacing;
        } else if (l == LOBBY_TYPE.SOCIAL) {
            VerticalLayoutGroup vlg = SocialScrollRect.content.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(SocialPadding.left, SocialPadding.right, SocialPadding.top, SocialPadding.bottom);
        }
    }

    public void PopulateSocial() {
        SocialLayoutCreator slc = GetComponent<SocialLayoutCreator>();
        slc.Populate(null, 0f);
    }

    public void ShowBonusLobbyBar() {
        HeartsTopBar.SetActive(false);
        LobbyTopBar.SetActive(false);
        SocialTopBar.SetActive(false);
        TournamentTopBar.SetActive(false);
        BonusTopBar.SetActive(true);
    }

    /// <summary>
    /// Also hides the tabs' bars except quests; the other Show*Bar methods do not hide
    /// QuestsTopBar.
    /// </summary>
    public void ShowQuestsLobbyBar() {
        HeartsTopBar.SetActive(false);
        LobbyTopBar.SetActive(false);
        SocialTopBar.SetActive(false);
        TournamentTopBar.SetActive(false);
        BonusTopBar.SetActive(false);
        QuestsTopBar.SetActive(true);
    }


    public void ShowTournamentLobbyBar() {
        HeartsTopBar.SetActive(false);
        LobbyTopBar.SetActive(false);
        SocialTopBar.SetActive(false);
        BonusTopBar.SetActive(false);
        TournamentTopBar.SetActive(true);
    }

    public void ShowHeartsLobbyBar() {
        LobbyTopBar.SetActive(false);
        SocialTopBar.SetActive(false);
        BonusTopBar.SetActive(false);
        TournamentTopBar.SetActive(false);
        HeartsTopBar.SetActive(true);
    }

    public void ShowLobbyTopBar() {
        HeartsTopBar.SetActive(false);
        SocialTopBar.SetActive(false);
        BonusTopBar.SetActive(false);
        TournamentTopBar.SetActive(false);
        LobbyTopBar.SetActive(true);
    }

    public void ShowSocialTopBar() {
        LobbyTopBar.SetActive(false);
        HeartsTopBar.SetActive(false);
        BonusTopBar.SetActive(false);
        TournamentTopBar.SetActive(false);
        SocialTopBar.SetActive(true);
    }

    public void ShowHeartFriends() {
        System.Collections.Generic.Dictionary<string, string> stepInfo =
            new Dictionary<string, string>();

        stepInfo["user_id"] = Singleton<ApplicationManager>.Instance.User.UserId.ToString();

        Singleton<NavigationManager>.Instance.ChangeStep(
            NavigationManager.NAV_STEPS.STEP_SHOW_HEART_FRIENDS,
            stepInfo
        );
    }


    bool refreshing = false;

    public bool Refreshing {
        get { return refreshing; }
    }

    /// <summary>
    /// Pull-to-refresh for the current section. Buttons are disabled first; for lobby, hearts and
    /// tournament they are re-enabled elsewhere (PopulateLobby calls EnableButtons), and for other
    /// sections they are re-enabled here.
    /// </summary>
    public IEnumerator RefreshLobby() {
        // Guards against overlapping refreshes; the flag stays set until the awaited layout event
        // fires.
        if (refreshing) {
            Logger.Warn("refresh already in progress");
            yield break;
        }

        Logger.Info("Pull to refresh lobby: " + CurrentSection);

        // Stops any coroutine on this component, including asset unloads started by ShowLoading.
        StopAllCoroutines();

        BottomNavigator.DisableButtons();

        if (CurrentSection == LOBBY_TYPE.HEARTS) {
            refreshing = true;

            ApplicationManager.Instance.API.GETHEARTLOBBY();

            SubscribeAsync heartLayoutSA = new SubscribeAsync(Constants.EVENT_TYPE.GIFTING_LOBBY);
            yield return heartLayoutSA.Fire();

            refreshing = false;
        } else if (CurrentSection == LOBBY_TYPE.LOBBY) {
            // recache images when pulling from top of lobby screen
            Singleton<LobbyData>.Instance.ClearCachedItems();

            refreshing = true;

            ApplicationManager.Instance.API.GETLOBBYLAYOUT();

            SubscribeAsync lobbyLayoutSA = new SubscribeAsync(Constants.EVENT_TYPE.LOBBY_LAYOUT);
            yield return lobbyLayoutSA.Fire();

            refreshing = false;
        } else if (CurrentSection == LOBBY_TYPE.TOURNAMENT) {
            refreshing = true;

            ApplicationManager.Instance.API.GETTOURNAMENTLAYOUT();

            // The tournament layout answers on the same LOBBY_LAYOUT event as the lobby; the
            // lobby_key in the payload tells them apart.
            SubscribeAsync lobbyLayoutSA = new SubscribeAsync(Constants.EVENT_TYPE.LOBBY_LAYOUT);
            yield return lobbyLayoutSA.Fire();

            refreshing = false;
        } else {
            BottomNavigator.EnableButtons();
            refreshing = false;
        }

        yield return null;
    }

    public void PopulateHearts() {
        HeartLayoutCreator hlc = GetComponent<HeartLayoutCreator>();
        hlc.PopulateViaEvent();
    }

    private Vector3 touchPosition;

    private bool LobbyCreatorInitialized = false;

    public void StartDrag(PointerEventData Current) {
        if (LobbyCreatorInitialized == false) {
            return;
        }

        // Starts the indicator 5 units below the reference point on the x = 0, z = 0 plane, empty
        // and faded.
        Vector3 initialPosition = Camera.main.ScreenToWorldPoint(
            PullToRefreshReference.transform.localPosition
        );

        initialPosition.z = 0.0F;
        initialPosition.x = 0.0F;

        initialPosition.y -= 5.0F;

        if (PTRGo) {
            PTRGo.transform.localPosition = initialPosition;
            PTRGo.SetActive(true);

            _dragFill = PTRGo.GetComponent<Image>();
            if (_dragFill) {
                _dragFill.fillAmount = 0.0F;
            }
            // Runs even when the image lookup fails.
            _dragFill.color = fadedWhite;
        }
    }

    private Image _dragFill;

    public void PTRDrag(PointerEventData Current, Vector2 Start) {
        if (LobbyCreatorInitialized == false) {
            return;
        }

        // Ignore drags while a refresh is waiting for its server response so the indicator is not
        // redrawn mid-refresh.
        if (refreshing) {
            return;
        }

        // Drag distance as a fraction of screen height; dragging down gives a negative value.
        // Example: a 540 px pull on a 1200 px screen gives -0.45, the full-fill point.
        float fraction = (Current.position.y - Start.y) / Screen.height;

        float minSlack = -0.45F;
        float maxSlack = 0.0F;

        ScrollRect sRect = LobbyScrollRect;

        // Social and bonus have no pull-to-refresh and return here; sections not listed keep the
        // lobby scroll rect.
        switch (CurrentSection) {
        case LOBBY_TYPE.HEARTS:
            sRect = HeartScrollRect;
            break;
        case LOBBY_TYPE.LOBBY:
            sRect = LobbyScrollRect;
            break;
        case LOBBY_TYPE.SOCIAL:
           return;
        case LOBBY_TYPE.BONUS:
            return;
        case LOBBY_TYPE.TOURNAMENT:
            sRect = TournamentScrollRect;
            break;
        }

        if (sRect && _dragFill && PTRGo) {
            // The indicator only tracks the pull while the list is scrolled to its top (normalized
            // position 1) and the pull is within the slack range.
            if (
                fraction <= maxSlack
                && fraction >= minSlack
                && sRect.verticalNormalizedPosition >= 1.0F
            ) {
                PTRGo.SetActive(true);

                touchPosition.z = 0.0F;
                touchPosition.x = 0.0F;
                PTRGo.transform.localPosition = touchPosition;

                if (_dragFill) {
                    // Maps fraction from [minSlack, maxSlack] onto [0, 1]: -0.45 gives 0 (fill 1),
                    // 0 gives 1 (fill 0), -0.225 gives 0.5 (half filled).
                    float r = (fraction - minSlack) / (maxSlack - minSlack);

                    _dragFill.fillAmount = 1.0F - r;
                    _dragFill.color = Color.Lerp(fadedWhite, greenColor, _dragFill.fillAmount);
                }
            } else if (fraction < minSlack && sRect.verticalNormalizedPosition >= 1.0F) {
                PTRGo.SetActive(true);
                _dragFill.fillAmount = 1.0F;
                _dragFill.color = Color.green;
            } else if (sRect.verticalNormalizedPosition > 1.0F) {
                PTRGo.SetActive(true);
                _dragFill.fillAmount = 1.0F;
                _dragFill.color = Color.green;
            } else {
                PTRGo.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the indicator and returns it to its reference position for the next drag.
    /// </summary>
    public void EndDrag() {
        if (LobbyCreatorInitialized == false) {
            return;
        }

        if (PTRGo) {
            PTRGo.SetActive(false);

            PTRGo.transform.localPosition =
                PullToRefreshReference.transform.localPosition;

            touchPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Returns the first machine list that can scroll to the machine, or null if none can.
    /// </summary>
    public LobbyItem GetLobbyItem(Machine m) {
        foreach (var sria in this.MachineSRIArr) {
            var li = sria.ScrollToMachine(m);
            if (li != null) {
                return li;
            }
        }
        return null;
    }
}
