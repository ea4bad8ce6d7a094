// The "Lobby" scene: what the lobby scene and its prefabs would hold, in their plainest form.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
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
        GameObject bottom = Make(canvas, "BottomNav", typeof(BottomNavigator));
        bottom.tag = "Lobby.BottomNav";
        var navigator = bottom.GetComponent<BottomNavigator>();
        navigator.Buttons = Enum.GetValues(typeof(LobbyCreator.LOBBY_TYPE)).Cast<LobbyCreator.LOBBY_TYPE>()
            .Select(t => new LobbyButton { Type = t, Button = Make(bottom, t.ToString(), typeof(Button), typeof(Image)), Bubble = Make(bottom, t + "Bubble") })
            .ToArray();
        creator.GetComponent<LobbyCreator>().BottomNavigator = navigator;
        AccountLobbyParts(navigator);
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
}
