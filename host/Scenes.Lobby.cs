// The "Lobby" scene: what the lobby scene and its prefabs would hold, in their plainest form. Art is blank; where a
// part would show a picture with words on it (a tab's bar, a button, the loader, the updating spinner), it holds a plain text.
using System;
using System.Linq;
using frame8.ScrollRectItemsAdapter.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static partial class Scenes
{
    /// <summary>The prefabs the lobby's components load or instantiate, and the Resources the start loads.</summary>
    static void RegisterLobbyResources()
    {
        // LobbyData.Awake: the avatar shown for players without a photo.
        EngineLoop.RegisterResource("avatar-square", () => new Texture2D(2, 2) { name = "avatar-square" });
        EngineLoop.RegisterResource("host/MachineItem", MachineItemPrefab);
        EngineLoop.RegisterResource("host/GameRow", GameRowPrefab);
        EngineLoop.RegisterResource("host/MarqueeItem", MarqueeItemPrefab);
        EngineLoop.RegisterResource("host/MarqueeRow", MarqueeRowPrefab);
        EngineLoop.RegisterResource("host/Crumb", () => Make(null, "Crumb", typeof(Image)));
        EngineLoop.RegisterResource("host/UpdatingLobby", () => TextLabel(Make(null, "UpdatingLobby"), "Text", "Updating..."));
        EngineLoop.RegisterResource("host/Community", () =>
        {
            GameObject go = Make(null, "Community");
            Make(go, "Search", typeof(ScrollRect), typeof(ScrollConflictManager));
            Make(go, "Invite", typeof(ScrollRect), typeof(ScrollConflictManager));
            return go;
        });
    }

    /// <summary>"Loading": the loading screen that SessionInitializer shows until the session is up.</summary>
    static void LoadingForLobby(GameObject loadingCanvas, GameObject persistentLoader)
    {
        GameObject loader = Make(loadingCanvas.transform.Find("Root").gameObject, "Loader", typeof(CanvasGroup));
        TextLabel(loader, "Text", "Loading...");
        persistentLoader.GetComponent<SessionInitializer>().Loader = loader;
    }

    /// <summary>"Lobby": the main canvas, the lobby creator and the bottom navigator, found by tag.</summary>
    static void BuildLobby()
    {
        Basics();
        GameObject canvas = Make(null, "Main Canvas", typeof(Canvas), typeof(CanvasScaler));
        GameObject creator = Make(canvas, "Lobby", typeof(LobbyCreator), typeof(MarqueeLayoutCreator), typeof(MachineLayoutCreator),
            typeof(RecentWinnerLayoutCreator), typeof(CashMachineLayoutCreator), typeof(HeartLayoutCreator),
            typeof(SocialLayoutCreator), typeof(TournamentLayoutCreator));
        creator.tag = "Lobby.Creator";
        var lobby = creator.GetComponent<LobbyCreator>();
        lobby.LobbyScrollRect = ScrollView(canvas, "LobbyScroll");
        lobby.HeartScrollRect = ScrollView(canvas, "HeartScroll");
        lobby.SocialScrollRect = ScrollView(canvas, "SocialScroll");
        lobby.BonusScrollRect = ScrollView(canvas, "BonusScroll");
        lobby.TournamentScrollRect = ScrollView(canvas, "TournamentScroll");
        lobby.QuestsScrollRect = ScrollView(canvas, "QuestsScroll");
        // Only the lobby's own view shows at first; the tabs swap them.
        foreach (ScrollRect other in new[] { lobby.HeartScrollRect, lobby.SocialScrollRect, lobby.BonusScrollRect, lobby.TournamentScrollRect, lobby.QuestsScrollRect })
        {
            other.gameObject.SetActive(false);
        }
        lobby.UpdatingLobbyPrefab = Resources.Load<GameObject>("host/UpdatingLobby");
        // Pull to refresh: the lobby's, the hearts' and the tournaments' lists (LobbyCreator.PTRDrag).
        foreach (ScrollRect pulled in new[] { lobby.LobbyScrollRect, lobby.HeartScrollRect, lobby.TournamentScrollRect })
        {
            pulled.gameObject.AddComponent<LobbyPullHandler>();
        }

        creator.GetComponent<MarqueeLayoutCreator>().ScrollRect = lobby.LobbyScrollRect;
        creator.GetComponent<MarqueeLayoutCreator>().MarqueeRowPrefab = Resources.Load<GameObject>("host/MarqueeRow");
        creator.GetComponent<MarqueeLayoutCreator>().MarqueeItemPrefab = Resources.Load<GameObject>("host/MarqueeItem");
        creator.GetComponent<MarqueeLayoutCreator>().Crumb = Resources.Load<GameObject>("host/Crumb");
        creator.GetComponent<MachineLayoutCreator>().ScrollRect = lobby.LobbyScrollRect;
        creator.GetComponent<MachineLayoutCreator>().GameRowPrefab = Resources.Load<GameObject>("host/GameRow");
        creator.GetComponent<RecentWinnerLayoutCreator>().ScrollRect = lobby.LobbyScrollRect;
        creator.GetComponent<CashMachineLayoutCreator>().ScrollRect = lobby.LobbyScrollRect;
        creator.GetComponent<HeartLayoutCreator>().ScrollRect = lobby.HeartScrollRect;
        creator.GetComponent<SocialLayoutCreator>().ScrollRect = lobby.SocialScrollRect;
        creator.GetComponent<SocialLayoutCreator>().CommunityPrefab = Resources.Load<GameObject>("host/Community");
        creator.GetComponent<TournamentLayoutCreator>().ScrollRect = lobby.TournamentScrollRect;

        // The top bar: the coin balance (StatsTracker) and one bar per tab, each shown by LobbyCreator.Show*Bar.
        GameObject topBar = Make(canvas, "TopBar", typeof(CanvasGroup), typeof(MenuBarAnimator));
        GameObject gold = Make(topBar, "GoldHUD", typeof(StatsTracker));
        gold.GetComponent<StatsTracker>().creditsText = TextLabel(gold, "Credits", "").transform.Find("Credits").GetComponent<TMP_Text>();
        gold.GetComponent<StatsTracker>().levelText = TextLabel(gold, "Level", "").transform.Find("Level").GetComponent<TMP_Text>();
        lobby.GoldHUD = gold;
        lobby.LobbyTopBar = TextLabel(Make(topBar, "LobbyTopBar"), "Title", "Lobby");
        lobby.HeartsTopBar = TextLabel(Make(topBar, "HeartsTopBar"), "Title", "Hearts");
        lobby.SocialTopBar = TextLabel(Make(topBar, "SocialTopBar"), "Title", "Social");
        lobby.BonusTopBar = TextLabel(Make(topBar, "BonusTopBar"), "Title", "Bonus");
        lobby.TournamentTopBar = TextLabel(Make(topBar, "TournamentTopBar"), "Title", "Tournament");
        lobby.QuestsTopBar = TextLabel(Make(topBar, "QuestsTopBar"), "Title", "Quests");
        SettingsButton(topBar);

        GameObject bottom = Make(canvas, "BottomNav", typeof(CanvasGroup), typeof(BottomNavigator));
        bottom.tag = "Lobby.BottomNav";
        var navigator = bottom.GetComponent<BottomNavigator>();
        navigator.TopBar = topBar;
        navigator.BottomNavCVG = bottom.GetComponent<CanvasGroup>();
        navigator.TopNavCVG = topBar.GetComponent<CanvasGroup>();
        // One button per tab, each with its label and the highlight bubble that marks the current tab.
        navigator.Buttons = Enum.GetValues(typeof(LobbyCreator.LOBBY_TYPE)).Cast<LobbyCreator.LOBBY_TYPE>()
            .Select(t => new LobbyButton
            {
                Type = t,
                Button = TextLabel(Make(bottom, t.ToString(), typeof(Button), typeof(Image)), "Label", t.ToString()),
                Bubble = Make(bottom, t + "Bubble"),
            })
            .ToArray();
        lobby.BottomNavigator = navigator;
        BonusLobbyParts(lobby);
        LobbyQuests(lobby);
        SocialLobby(creator);
        AccountLobbyParts(navigator, lobby);
    }

    /// <summary>A vertical scroll view as the lobby's prefabs have it: viewport, content with a layout group.</summary>
    public static ScrollRect ScrollView(GameObject parent, string name)
    {
        GameObject go = Make(parent, name, typeof(CanvasGroup), typeof(ScrollRect));
        var scroll = go.GetComponent<ScrollRect>();
        scroll.viewport = Make(go, "Viewport").GetComponent<RectTransform>();
        scroll.content = Make(scroll.viewport.gameObject, "Content", typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
        scroll.horizontal = false;
        return scroll;
    }

    /// <summary>A horizontal scroll view (a row's inner list): viewport and content.</summary>
    static ScrollRect RowScrollView(GameObject parent, string name, params Type[] components)
    {
        GameObject go = Make(parent, name, new[] { typeof(ScrollRect) }.Concat(components).ToArray());
        var scroll = go.GetComponent<ScrollRect>();
        scroll.viewport = Make(go, "Viewport").GetComponent<RectTransform>();
        scroll.content = Make(scroll.viewport.gameObject, "Content").GetComponent<RectTransform>();
        scroll.vertical = false;
        return scroll;
    }

    /// <summary>
    /// MachineLayoutCreator's row: "Parent/Text" (the row's title) and "Parent/Games", the machine list (MachineListSRIA)
    /// whose items are MachineItem.
    /// </summary>
    static GameObject GameRowPrefab()
    {
        GameObject row = Make(null, "GameRow");
        GameObject parent = TextLabel(Make(row, "Parent"), "Text", "");
        ScrollRect games = RowScrollView(parent, "Games", typeof(ScrollConflictManager), typeof(MachineListSRIA));
        // A screen-wide row shows three tiles at a time (MachineItem is 360 wide).
        games.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 480);
        games.viewport.sizeDelta = new Vector2(1080, 480);
        games.GetComponent<MachineListSRIA>().Parameters.itemPrefab = Resources.Load<GameObject>("host/MachineItem").GetComponent<RectTransform>();
        return row;
    }

    /// <summary>
    /// A machine tile as MachineListViewsHolder and LobbyItem read it: "Root/Image" (the art, the button that opens the
    /// machine), "Root/LockedIcon/LockImage/Text" (the lock reason); LobbyItem's overlays (download, progress, loading,
    /// delete, early-access banner with its "Text") are the children the scene filler makes from its fields.
    /// </summary>
    static GameObject MachineItemPrefab()
    {
        GameObject item = Make(null, "MachineItem");
        item.GetComponent<RectTransform>().sizeDelta = new Vector2(360, 480);
        GameObject root = Make(item, "Root");
        Make(root, "Image", typeof(RawImage), typeof(Button));
        GameObject locked = Make(root, "LockedIcon");
        TextLabel(Make(locked, "LockImage", typeof(Image)), "Text", "");
        var lobbyItem = item.AddComponent<LobbyItem>();
        item.AddComponent<TileName>();
        TextLabel(lobbyItem.unlockedGB, "Text", "");
        // The download ring sits in the progress overlay, hidden until a download runs.
        lobbyItem.progressMeter.transform.SetParent(lobbyItem.progress.transform, false);
        lobbyItem.progressMeter.AddComponent<Image>();
        lobbyItem.progressMeter.AddComponent<PulseColors>();
        lobbyItem.progress.SetActive(false);
        return item;
    }

    /// <summary>MarqueeLayoutCreator's row: "Parent/Marquee/ScrollView" (MarqueeSRIA, one card a page) and "Parent/Marquee/Crumbs".</summary>
    static GameObject MarqueeRowPrefab()
    {
        GameObject row = Make(null, "MarqueeRow");
        GameObject marquee = Make(Make(row, "Parent"), "Marquee");
        ScrollRect view = RowScrollView(marquee, "ScrollView", typeof(ScrollConflictManager), typeof(Snapper8), typeof(MarqueeSRIA));
        // A card is as wide as the view (MarqueeSRIA sizes its items from the view's width).
        view.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 540);
        view.viewport.sizeDelta = new Vector2(1080, 540);
        view.GetComponent<MarqueeSRIA>().Parameters.itemPrefab = Resources.Load<GameObject>("host/MarqueeItem").GetComponent<RectTransform>();
        Make(marquee, "Crumbs");
        return row;
    }

    /// <summary>A marquee card as MarqueeViewsHolder and LobbyItem read it: "Image" (the art, the button that runs its action).</summary>
    static GameObject MarqueeItemPrefab()
    {
        GameObject item = Make(null, "MarqueeItem");
        Make(item, "Image", typeof(RawImage), typeof(Button));
        item.AddComponent<LobbyItem>();
        return item;
    }
}

/// <summary>
/// Stands in for the lobby scroll views' drag handler, which src/ calls for but does not hold: a pull from the top
/// of the list, once let go, runs LobbyCreator.RefreshLobby as this handler's own coroutine (RefreshLobby stops every
/// coroutine of LobbyCreator's, so it cannot run there). Typed: `call LobbyScroll LobbyPullHandler.Release` (in
/// their tabs `HeartScroll`, `TournamentScroll`).
/// </summary>
public class LobbyPullHandler : MonoBehaviour
{
    public void Release()
    {
        StartCoroutine(Singleton<LobbyCreator>.Instance.RefreshLobby());
    }
}

/// <summary>
/// Names a machine tile after the machine or heart exchange it shows ("MachineItem_classic01"), so that a typed
/// `call` can tap one tile of a row: the host's eyes on which tile is which, as a player reads the art.
/// </summary>
public class TileName : MonoBehaviour
{
    string prefabName;

    void Awake()
    {
        prefabName = name.Replace("(Clone)", "");
    }

    void LateUpdate()
    {
        LobbyItem item = GetComponent<LobbyItem>();
        string shown = item.Exchange != null ? item.Exchange.ExchangeKey : item.Machine != null ? item.Machine.Name : null;
        if (shown != null && name != prefabName + "_" + shown)
        {
            name = prefabName + "_" + shown;
        }
    }
}
