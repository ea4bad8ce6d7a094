/*
 * Drives the lobby's bottom navigation bar, the first-time-user explanation overlays and the
 * bonus-available coin. Each GoTo method reads the section being left, moves the highlight bubble
 * through SetBubble, sets LobbyCreator's CurrentSection, locks the nav buttons and asks
 * LobbyCreator to show the new section. It passes a callback that shows that section's top bar
 * only if CurrentSection still matches when it runs. When the section's data is ready the buttons
 * are unlocked at once; otherwise a loading indicator is shown and the API is asked for the data.
 * gameUpdate, subscribed in Start, refreshes the overlay and coin whenever user data changes or
 * the lobby is populated.
 */
using CommonExtensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BottomNavigator : Singleton<BottomNavigator> {
    /// <summary>
    /// Each entry pairs a section type with its nav button and bubble. DisableButtons,
    /// EnableButtons and DisableBubbles loop over every entry, and GetTransformFromLobbyType takes
    /// the first entry whose Type matches.
    /// </summary>
    public LobbyButton[] Buttons = new LobbyButton[3];
    public GameObject TopBar;

    /// <summary>
    /// Start sets this to true when the client vars hold any non-null "enable_lobby_animation"
    /// entry, whatever its value. When true, SetBubble swaps bubbles instantly; when false, it
    /// slides the new bubble into place.
    /// </summary>
    [HideInInspector] public bool ConfigEnableLobbyAnimation = false;

    /// <summary>
    /// Becomes true near the end of Start, after the initial section and bubble are set. It is
    /// exposed read-only through Started.
    /// </summary>
    private bool _started;

    public bool Started {
        get { return this._started; }
    }

    /// <summary>
    /// These are child indexes into the bonus and lobby scroll contents used by SetMaskRect. The
    /// content must hold more children than the index, or GetChild fails.
    /// </summary>
    public int FTUEBonusChildIndex = 2;
    public int FTUEGameChildIndex = 1;

    public GameObject BonusAvailable;
    public Animator BonusAnimator;

    public GameObject FTUEExplain;
    public GameObject FTUEExplainGame;
    public GameObject FTUEExplainBonus;

    public CanvasGroup BottomNavCVG;
    public CanvasGroup TopNavCVG;

    private void Start() {
        this.BonusAvailable.SetActive(false);

        // CurrentSection is set before any GoTo call reads it as the section being left.
        // SetBubble(LOBBY, LOBBY) only shows the lobby bubble, because equal sections skip the
        // swap and the slide.
        LobbyCreator.Instance.CurrentSection = LobbyCreator.LOBBY_TYPE.LOBBY;
        SetBubble(LobbyCreator.LOBBY_TYPE.LOBBY, LobbyCreator.LOBBY_TYPE.LOBBY);

        if (Constants.ClientVars != null && Constants.ClientVars["enable_lobby_animation"] != null) {
            ConfigEnableLobbyAnimation = true;
        }

        _started = true;

        // Both events lead to the same refresh. OnDisable removes both subscriptions.
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.GAME_USER_CHANGES, gameUpdate);
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.LOBBY_POPULATED, gameUpdate);
    }

    /// <summary>
    /// Locks both nav canvas groups so only the highlighted item stays usable, then shows the game
    /// or bonus explanation. HideFTUExplainBonus unlocks the groups. The returned child is the item
    /// that SetMaskRect highlighted.
    /// </summary>
    public Transform ShowMaskOutline(bool showbonus = false) {
        BottomNavCVG.interactable = false;
        TopNavCVG.interactable = false;

        Transform contentChild = SetMaskRect(showbonus);
        if (showbonus) {
            FTUEExplainBonus.SetActive(true);
        } else {
            FTUEExplainGame.SetActive(true);
        }
        
        FTUEExplain.FadeOut(0.5f);
        return contentChild;
    }   

    public void UpdateFTUECanvasOrder(int order) {
        // FTUEExplain must carry a Canvas component; its sorting order decides what the overlay
        // draws above.
        FTUEExplain.GetComponent<Canvas>().sortingOrder = order;
    }

    public void HideFTUExplainBonus() {
        // Only the bonus overlay is hidden here, but both nav groups that ShowMaskOutline locked
        // are unlocked again.
        FTUEExplainBonus.SetActive(false);
        BottomNavCVG.interactable = true;
        TopNavCVG.interactable = true;
    }

    public void HideFTUEExplain() {
        FTUEExplain.SetActive(false);
    }    

    /// <summary>
    /// Picks the highlighted child and points the chosen overlay's "Outline" soft mask at it. It
    /// then places the overlay's "Bubble" above that child. The bubble's anchoredPosition is first
    /// reset to zero so the conversion starts from a known point. The child's position is converted
    /// into the bubble's space, x is set to 0, and y is raised by the child's height. For example,
    /// a converted y of -300 and a child height of 200 leave the bubble at y = -100. Both overlays
    /// need children named "Outline" and "Bubble".
    /// </summary>
    public Transform SetMaskRect(bool showbonus = false) {
        Transform contentChild = null;
        if (showbonus) {
            contentChild = LobbyCreator.Instance.BonusScrollRect.content.GetChild(FTUEBonusChildIndex);
        } else {
            contentChild = LobbyCreator.Instance.LobbyScrollRect.content.GetChild(FTUEGameChildIndex);
        }
        
        Logger.Warn("trying to set ftue mask rect");

        RectTransform rectTransform = contentChild.GetComponent<RectTransform>();
        if (showbonus) {
            FTUEExplainBonus.transform.Find("Outline").GetComponent<UnityEngine.UI.Extensions.SoftMaskScript>().MaskArea = rectTransform;

            RectTransform rectTransformBubble = FTUEExplainBonus.transform.Find("Bubble").GetComponent<RectTransform>();
            rectTransformBubble.anchoredPosition = Vector2.zero;
            var ancPos = Common.SwitchToRectTransform(contentChild.GetComponent<RectTransform>(), rectTransformBubble);
            ancPos.x = 0f;
            ancPos.y += contentChild.GetComponent<RectTransform>().rect.height;
            rectTransformBubble.anchoredPosition = ancPos;
        } else {
            FTUEExplainGame.transform.Find("Outline").GetComponent<UnityEngine.UI.Extensions.SoftMaskScript>().MaskArea = rectTransform;

            RectTransform rectTransformBubble = FTUEExplainGame.transform.Find("Bubble").GetComponent<RectTransform>();
            rectTransformBubble.anchoredPosition = Vector2.zero;
            var ancPos = Common.SwitchToRectTransform(contentChild.GetComponent<RectTransform>(), rectTransformBubble);
            ancPos.x = 0f;
            ancPos.y += contentChild.GetComponent<RectTransform>().rect.height;
            rectTransformBubble.anchoredPosition = ancPos;
        }

        return contentChild;
    }

    /// <summary>
    /// The explanation overlay is shown only at FTUE steps "step_0" or "step_1", and is left as it
    /// is at other steps while FTUE is available. The coin is shown and spinning only when a comp
    /// bonus exists and FTUE is not available.
    /// </summary>
    private void gameUpdate(object sender, System.EventArgs ea) {
        if (ApplicationManager.Instance.User.IsFTUEAvailable) {
            FTUEData ftueData = ApplicationManager.Instance.User.FTUEUserData;
            if (ftueData.StepKey == "step_0" || ftueData.StepKey == "step_1") {
                FTUEExplain.SetActive(true);
            }
        } else {
            FTUEExplain.SetActive(false);
        }

        if (ApplicationManager.Instance.User.TimedBonuses.HasCompBonus()) {
            if (ApplicationManager.Instance.User.IsFTUEAvailable) {
                BonusAvailable.SetActive(false);
                // Playing at layer -1 and normalized time 0 rewinds "Coin_Spin" to its first
                // frame. Speed 0 then holds it there while the coin is hidden.
                BonusAnimator.Play("Coin_Spin", -1, 0f);
                BonusAnimator.speed = 0f;
                BonusAnimator.StopPlayback();
            } else {
                BonusAvailable.SetActive(true);
                BonusAnimator.Play("Coin_Spin");
                BonusAnimator.speed = 1f;
            }
        } else {
            BonusAvailable.SetActive(false);
            BonusAnimator.Play("Coin_Spin", -1, 0f);
            BonusAnimator.speed = 0f;
            BonusAnimator.StopPlayback();
        }
    }

    private void OnDisable() {
        // The Unity object check skips the unsubscribe when the manager no longer exists.
        if (ApplicationManager.Instance) {
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.GAME_USER_CHANGES, gameUpdate);
            ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOBBY_POPULATED, gameUpdate);
        }
    }

    public void GoToActivity() {
        Logger.Log("Activity");
    }

    public void GoToSocial() {
        Logger.Info("Navigating to Social");
        // The current section is read before it is overwritten, so ShowLobby and SetBubble know
        // which section the transition starts from.
        LobbyCreator.LOBBY_TYPE lobbyType = LobbyCreator.Instance.CurrentSection;

        SetBubble(lobbyType, LobbyCreator.LOBBY_TYPE.SOCIAL);
        if (LobbyCreator.Instance) {
            LobbyCreator.Instance.CurrentSection = LobbyCreator.LOBBY_TYPE.SOCIAL;
            DisableButtons();

            // SetBubble runs before the LobbyCreator.Instance check, so the bubble moves even if
            // that branch is skipped.
            System.Action showSocialBar = () => { LobbyCreator.Instance.ShowSocialTopBar(); };
            if (LobbyCreator.Instance.SocialDataAvailable) {
                LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.SOCIAL, showSocialBar, false);
                EnableButtons();
            } else {
                LobbyCreator.Instance.PopulateSocial();
                LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.SOCIAL, showSocialBar, false);
            }
        }
    }

    public void GoToLobby(bool skipAnim = false) {
        Logger.Info("Navigating to lobby");
        LobbyCreator.LOBBY_TYPE lobbyType = LobbyCreator.Instance.CurrentSection;
        SetBubble(lobbyType, LobbyCreator.LOBBY_TYPE.LOBBY);

        // Here the LobbyCreator is found by the "Lobby.Creator" tag instead of through
        // LobbyCreator.Instance.
        GameObject lobbyObj = GameObject.FindGameObjectWithTag("Lobby.Creator");
        LobbyCreator lobbyCreatorInstance = lobbyObj.GetComponent<LobbyCreator>();
        lobbyCreatorInstance.CurrentSection = LobbyCreator.LOBBY_TYPE.LOBBY;

        if (lobbyCreatorInstance == null) {
            return;
        }

        DisableButtons();
        // The check runs when ShowLobby invokes the callback, so a later navigation to another
        // section prevents the lobby bar from appearing.
        System.Action showLobbyBar = () => {
            if (lobbyCreatorInstance.CurrentSection == LobbyCreator.LOBBY_TYPE.LOBBY) {
                lobbyCreatorInstance.ShowLobbyTopBar();
            }
        };

        if (ApplicationManager.Instance.Lobby.IsDataAvailable()) {
            lobbyCreatorInstance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.LOBBY, showLobbyBar, skipAnim);
            EnableButtons();
        } else {
            // The loading indicator is placed on the lobby content, the loading-halted flag is
            // cleared, and the layout is requested from the API.
            Logger.Warn("LobbyData unavailable, requesting..");
            lobbyCreatorInstance.ShowLoading(lobbyCreatorInstance.LobbyScrollRect.content.gameObject, true);
            lobbyCreatorInstance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.LOBBY, showLobbyBar, skipAnim);
            LobbyData.Instance.DataLoadingHalted = false;
            ApplicationManager.Instance.API.GETLOBBYLAYOUT();
        }
    }

    public void GoToHearts() {
        Logger.Info("Navigating to Hearts");

        DisableButtons();
        LobbyCreator.LOBBY_TYPE lobbyType = LobbyCreator.Instance.CurrentSection;
        SetBubble(lobbyType, LobbyCreator.LOBBY_TYPE.HEARTS);

        if (LobbyCreator.Instance) {
            LobbyCreator.Instance.CurrentSection = LobbyCreator.LOBBY_TYPE.HEARTS;
            System.Action showLobbyBar = () => {
                if (LobbyCreator.Instance.CurrentSection == LobbyCreator.LOBBY_TYPE.HEARTS) {
                    LobbyCreator.Instance.ShowHeartsLobbyBar();
                }
            };
            
            // Both conditions must hold: the heart data is available and its layout is complete.
            // Otherwise the hearts lobby is shown with a loading indicator and requested from the
            // API.
            if (HeartData.Instance.IsDataAvailable() && HeartData.Instance.IsLayoutComplete) {
                LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.HEARTS, showLobbyBar, false);
                EnableButtons();
            } else {
                Logger.Warn("HeartData unavailable, requesting..");
                LobbyCreator.Instance.ShowLoading(LobbyCreator.Instance.HeartScrollRect.content.gameObject, true);
                LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.HEARTS, showLobbyBar, false);
                ApplicationManager.Instance.API.GETHEARTLOBBY();
            }
        }
    }

    public void GoToBonus() {
        Logger.Info("Navigating to Bonus");

        DisableButtons();
        LobbyCreator.LOBBY_TYPE lobbyType = LobbyCreator.Instance.CurrentSection;
        SetBubble(lobbyType, LobbyCreator.LOBBY_TYPE.BONUS);

        if (LobbyCreator.Instance) {
            LobbyCreator.Instance.CurrentSection = LobbyCreator.LOBBY_TYPE.BONUS;
            System.Action showLobbyBar = () => {
                if (LobbyCreator.Instance.CurrentSection == LobbyCreator.LOBBY_TYPE.BONUS) {
                    LobbyCreator.Instance.ShowBonusLobbyBar();
                }
            };

            // The bonus section has no data check here, so it is always shown and the buttons are
            // unlocked at once.
            LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.BONUS, showLobbyBar, false);
            EnableButtons();
        }
    }

    public void GoToQuests() {
        Logger.Info("Navigating to Quests");

        DisableButtons();
        LobbyCreator.LOBBY_TYPE lobbyType = LobbyCreator.Instance.CurrentSection;
        SetBubble(lobbyType, LobbyCreator.LOBBY_TYPE.QUESTS);

        if (LobbyCreator.Instance) {
            LobbyCreator.Instance.CurrentSection = LobbyCreator.LOBBY_TYPE.QUESTS;
            System.Action showQuestLobbyBar = () => {
                if (LobbyCreator.Instance.CurrentSection == LobbyCreator.LOBBY_TYPE.QUESTS) {
                    LobbyCreator.Instance.ShowQuestsLobbyBar();
                }
            };
            // Quests are shown without a data check, and the buttons are unlocked right after.
            LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.QUESTS, showQuestLobbyBar, false);
            EnableButtons();
        }
    }

    public void GoToTournament() {
        Logger.Info("Navigating to Tournament");

        DisableButtons();
        LobbyCreator.LOBBY_TYPE lobbyType = LobbyCreator.Instance.CurrentSection;
        SetBubble(lobbyType, LobbyCreator.LOBBY_TYPE.TOURNAMENT);

        if (LobbyCreator.Instance) {
            LobbyCreator.Instance.CurrentSection = LobbyCreator.LOBBY_TYPE.TOURNAMENT;
            System.Action showLobbyBar = () => {
                if (LobbyCreator.Instance.CurrentSection == LobbyCreator.LOBBY_TYPE.TOURNAMENT) {
                    LobbyCreator.Instance.ShowTournamentLobbyBar();
                }
            };
            // Until the tournament data is loaded, the tournament content shows a loading
            // indicator, the loading-halted flag is cleared, and the layout is requested.
            if (LobbyCreator.Instance.TournamentLobbyDataLoaded) {
                LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.TOURNAMENT, showLobbyBar, false);
                EnableButtons();
            } else {
                Logger.Warn("TournamentData unavailable, requesting..");
                LobbyCreator.Instance.ShowLoading(LobbyCreator.Instance.TournamentScrollRect.content.gameObject, true);
                LobbyCreator.Instance.ShowLobby(lobbyType, LobbyCreator.LOBBY_TYPE.TOURNAMENT, showLobbyBar, false);
                LobbyData.Instance.DataLoadingHalted = false;
                ApplicationManager.Instance.API.GETTOURNAMENTLAYOUT();
            }
        }
    }

    public void DisableButtons() {
        for (int i = 0; i < Buttons.Length; i++) {
            // Each entry's Button object must carry a UI Button component.
            Buttons[i].Button.GetComponent<Button>().interactable = false;
        }
    }

    public void EnableButtons() {
        for (int i = 0; i < Buttons.Length; i++) {
            Buttons[i].Button.GetComponent<Button>().interactable = true;
        }
    }

    public void DisableBubbles() {
        for (int i = 0; i < Buttons.Length; i++) {
            Buttons[i].Bubble.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the bubble of the first matching entry, or null when no entry has that type.
    /// </summary>
    private RectTransform GetTransformFromLobbyType(LobbyCreator.LOBBY_TYPE t) {
        for (int i = 0; i < Buttons.Length; i++) {
            if (Buttons[i].Type == t) {
                return Buttons[i].Bubble.GetComponent<RectTransform>();
            }
        }

        return null;
    }

    private void SetBubble(LobbyCreator.LOBBY_TYPE currSection, LobbyCreator.LOBBY_TYPE nextSection) {
        // All bubbles are hidden first. If either section has no button, the method returns with
        // no bubble showing.
        DisableBubbles();
        bool same = false;

        RectTransform currRT = GetTransformFromLobbyType(currSection);
        RectTransform nextRT = GetTransformFromLobbyType(nextSection);

        if (currRT == null || nextRT == null) return;

        currRT.gameObject.SetActive(true);
        if (currSection == nextSection) same = true;

        if (!same) {
            if (ConfigEnableLobbyAnimation) {
                currRT.gameObject.SetActive(false);
                nextRT.gameObject.SetActive(true);
            } else {
                // The next bubble's resting position is saved before it is moved onto the current
                // bubble's spot, converted into its own space. It then tweens back there over 0.25
                // seconds, snapping to whole values and using LobbyCreator's SlideOutEase.
                Vector2 temp = nextRT.anchoredPosition;
                currRT.gameObject.SetActive(false);
                nextRT.anchoredPosition = Common.SwitchToRectTransform(currRT, nextRT);
                nextRT.gameObject.SetActive(true);
                nextRT.DOLocalMove(temp, 0.25f, true).SetEase(LobbyCreator.Instance.SlideOutEase).Play();
            }
        }
    }
}

/// <summary>
/// Serializable so the Buttons array can be filled in the inspector.
/// </summary>
[System.Serializable]
public class LobbyButton {
    public LobbyCreator.LOBBY_TYPE Type;
    public GameObject Button;
    public GameObject Bubble;

    [HideInInspector] public Vector2 anchoredPosition;
}
