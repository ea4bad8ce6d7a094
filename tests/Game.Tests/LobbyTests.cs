/*
 * Drives the lobby's bottom navigation and pull to refresh through console calls against a running
 * server. Each test then checks the screen dump, the requests the harness recorded and
 * LobbyCreator's state. Harness.Requests is a running list, so tests count a request name before
 * and after an action to prove that exactly one new fetch happened. The screen dump is matched by
 * substrings of object path and text. The last test reaches a full user's lobby through
 * QuestsHarness and then plays the cash machine's tournament.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Browsing the lobby: the tab buttons and pull to refresh.</summary>
public class LobbyTests
{
    /// <summary>
    /// Returns true only when every BottomNavigator button's UI Button is interactable. It is
    /// checked after tab switches, so a switch that leaves the navigation disabled fails the test.
    /// </summary>
    static bool ButtonsEnabled()
    {
        return Singleton<BottomNavigator>.Instance.Buttons.All(b => b.Button.GetComponent<UnityEngine.UI.Button>().interactable);
    }

    [Fact]
    public void TheTabButtonsSwitchTheLobbysViewAndTopBar()
    {
        Harness.StartWithServer();
        // Gives the lobby time to load its layout before any tab is tapped.
        Harness.Wait(5);

        Assert.Equal("", Commands.Execute("call BottomNav BottomNavigator.GoToSocial"));
        string screen = Commands.Screen();
        Assert.Contains("Main Canvas/TopBar/SocialTopBar/Title: Social", screen);
        // Switching tabs replaces the lobby's top bar and game rows rather than layering the new
        // tab over them.
        Assert.DoesNotContain("LobbyTopBar", screen);
        Assert.DoesNotContain("Featured Games", screen);
        Assert.True(Commands.Find("SocialScroll/Viewport/Content/Community(Clone)") != null);
        Assert.True(ButtonsEnabled());

        // The tournament tab fetches its own layout first.
        Assert.Equal("", Commands.Execute("call BottomNav BottomNavigator.GoToTournament"));
        Harness.Wait(1);
        Assert.Contains("get_lobby_layout", Harness.Requests());
        Assert.True(LobbyCreator.Instance.TournamentLobbyDataLoaded);
        Assert.Contains("Main Canvas/TopBar/TournamentTopBar/Title: Tournament", Commands.Screen());
        Assert.True(ButtonsEnabled());

        Assert.Equal("", Commands.Execute("call BottomNav BottomNavigator.GoToBonus"));
        Assert.Contains("Main Canvas/TopBar/BonusTopBar/Title: Bonus", Commands.Screen());
        // CurrentSection records the active tab as a LOBBY_TYPE value.
        Assert.Equal(LobbyCreator.LOBBY_TYPE.BONUS, LobbyCreator.Instance.CurrentSection);

        Assert.Equal("", Commands.Execute("call BottomNav BottomNavigator.GoToQuests"));
        Assert.Contains("Main Canvas/TopBar/QuestsTopBar/Title: Quests", Commands.Screen());
        Assert.DoesNotContain("BonusTopBar", Commands.Screen());

        Assert.Equal("", Commands.Execute("call BottomNav BottomNavigator.GoToHearts"));
        Assert.Contains("Main Canvas/TopBar/HeartsTopBar/Title: Hearts", Commands.Screen());
        // The hearts list is active only while its tab is shown, and it is expected to be inactive
        // again once the lobby tab returns.
        Assert.True(LobbyCreator.Instance.HeartScrollRect.gameObject.activeInHierarchy);

        // Back to the lobby: its rows were kept, not fetched again.
        int layouts = Harness.Requests().Count(r => r == "get_lobby_layout");
        Assert.Equal("", Commands.Execute("call BottomNav BottomNavigator.GoToLobby"));
        Harness.Wait(1);
        screen = Commands.Screen();
        Assert.Contains("Main Canvas/TopBar/LobbyTopBar/Title: Lobby", screen);
        // The lobby rows are on screen again straight after the switch and one short wait.
        Assert.Contains("GameRow(Clone)/Parent/Text: Featured Games", screen);
        Assert.DoesNotContain("HeartsTopBar", screen);
        Assert.DoesNotContain("QuestsTopBar", screen);
        Assert.False(LobbyCreator.Instance.HeartScrollRect.gameObject.activeInHierarchy);
        Assert.Equal(layouts, Harness.Requests().Count(r => r == "get_lobby_layout"));
    }

    [Fact]
    public void PullToRefreshFetchesTheLayoutAndRebuildsTheLobby()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        // The row found before the refresh is kept so that the later null check can prove it was
        // destroyed; Unity's overloaded == reports a destroyed object as null.
        GameObject oldRow = Commands.Find("Main Canvas/LobbyScroll/Viewport/Content/GameRow(Clone)");
        Assert.True(oldRow != null);

        // Release ends the pull gesture on the lobby scroll, and calling it directly starts the
        // refresh.
        Assert.Equal("", Commands.Execute("call LobbyScroll LobbyPullHandler.Release"));
        Harness.Wait(3);

        Assert.Contains("get_lobby_layout", Harness.Requests());
        // Refreshing must be cleared and no YESNO dialog may be left open once the refresh has
        // finished.
        Assert.False(LobbyCreator.Instance.Refreshing);
        Assert.True(oldRow == null);
        Assert.Null(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.YESNO));
        // The marquee, the two machine rows, the cash machine, the recent winners and the recent tournament spins.
        Assert.Equal(6, Singleton<LobbyData>.Instance.GetAllLayouts().Count);
        string screen = Commands.Screen();
        // The "Updating..." text must be gone, and the rebuilt rows, the locked tile's level text
        // and a loaded marquee image must all be present.
        Assert.DoesNotContain("Updating...", screen);
        Assert.Contains("GameRow(Clone)/Parent/Text: Featured Games", screen);
        Assert.Contains("LockedIcon/LockImage/Text: Unlocks at level 5", screen);
        Assert.Contains("MarqueeItem(Clone)/Image: [image 1080x540 ", screen);
    }

    [Fact]
    public void PullToRefreshInTheHeartsAndTournamentTabsFetchesTheirLists()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        Harness.Call("BottomNav", "BottomNavigator.GoToHearts");
        Harness.Wait(2);
        // Entering the tab may already fetch the gift list. Counting before and after the release
        // isolates the single request that the pull causes.
        int gifts = Harness.Requests().Count(r => r == "get_gift_lobby");
        Harness.Call("HeartScroll", "LobbyPullHandler.Release");
        Harness.Wait(3);
        Assert.Equal(gifts + 1, Harness.Requests().Count(r => r == "get_gift_lobby"));

        Harness.Call("BottomNav", "BottomNavigator.GoToTournament");
        Harness.Wait(2);
        // The same before and after count is used for the tournament tab, whose pull should send
        // exactly one more layout request.
        int layouts = Harness.Requests().Count(r => r == "get_lobby_layout");
        Harness.Call("TournamentScroll", "LobbyPullHandler.Release");
        Harness.Wait(3);
        Assert.Equal(layouts + 1, Harness.Requests().Count(r => r == "get_lobby_layout"));
        Assert.False(LobbyCreator.Instance.Refreshing);
        // The tournament list is rebuilt with its cards after the pull.
        Assert.Contains("TournamentScroll/Viewport/Content/TournamentCard(Clone)/BasicUserRoot/Label", Commands.Screen());
    }

    [Fact]
    public void TheLobbyShowsTheCashMachineTheTournamentSpinsAndAnEarlyAccessBannerAndTheCashMachinePlaysTheTournament()
    {
        // Starts from the lobby as a full user, which is the state in which the cash machine row,
        // the recent tournament spins and the early access banner are expected.
        QuestsHarness.StartLobby();
        QuestsHarness.BecomeFullUser();
        string screen = Commands.Screen();
        Assert.Contains("MachineItem_tumble01/unlockedGB/Text: EARLY ACCESS", screen);
        Assert.Contains("RecentWinnerRow_cash_weekly_02/Parent/Text: Recent Tournament Spins", screen);
        // The recent spins row is backed by its own request, which must have been sent.
        Assert.Contains("get_recent_tournament_spins", Harness.Requests());
        Assert.Contains("CashMachineRow(Clone)/TournamentStats/DaysRemaining/DaysSuffix: Days Remaining", screen);
        Assert.Contains("CashMachineRow(Clone)/Winners/Winner0/Rank: 1", screen);

        // Play on the cash row should enter the cash machine's room and record which tournament it
        // plays for; the 15 second wait covers the room transition.
        Harness.Call("CashMachineRow(Clone)", "CashLobby.Play");
        Harness.Wait(15);
        Assert.Equal("cash01", QuestsHarness.App.CurrentRoom.Name);
        Assert.Equal("cash_weekly_02", QuestsHarness.App.Globals.TournamentKey);
    }
}
