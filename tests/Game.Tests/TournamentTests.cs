/*
 * Drives the game client end to end through the harness and checks the text returned by
 * Commands.Screen(). That text is a dump of "path: text" lines. Each test starts the lobby and
 * calls UI methods by object path, waiting a few seconds after each call. Server-side state for
 * the one active tournament is read and written through Harness.Server.State, so a test can set
 * scores or end the tournament before the client fetches it. The client's TournamentInfo is then
 * compared with the server's scores and ranks.
 */
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

public class TournamentTests
{
    /// <summary>
    /// Every test uses this key, both to look up server state and to fetch the client's
    /// TournamentInfo.
    /// </summary>
    const string Active = "cash_weekly_02";

    /// <summary>
    /// Returns the server's live state object, so writing to its Scores map changes what the client
    /// later loads.
    /// </summary>
    static TournamentState ActiveTournament()
    {
        return Harness.Server.State.Tournaments[Active];
    }

    /// <summary>
    /// Keeps only the dump lines containing pathPart, to count or parse rows. The match is by
    /// substring, so callers that need an exact value test the line ending instead.
    /// </summary>
    static string[] Lines(string screen, string pathPart)
    {
        return screen.Split('\n').Where(l => l.Contains(pathPart)).ToArray();
    }

    [Fact]
    public void ABasicPlayerPressingPlayOnTheTournamentCardIsOfferedTheUpgrade()
    {
        QuestsHarness.StartLobby();
        Harness.Call("BottomNav", "BottomNavigator.GoToTournament");
        Harness.Wait(2);
        Assert.Contains("TournamentCard(Clone)/BasicUserRoot/Label: CREATE AN ACCOUNT TO PLAY CASH TOURNAMENTS", Commands.Screen());

        // For a basic user, PlayNow opens the upgrade dialog and does not enter a machine, so the
        // room stays Lobby.
        Harness.Call("TournamentCard(Clone)", "TournamentLobbyStats.PlayNow");
        Harness.Wait(2);
        Assert.NotNull(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.CASH_MACHINE_UPGRADE));
        Assert.Equal(Machines.Lobby, QuestsHarness.App.CurrentRoom);

        // Accepting leads to the account creation step.
        Harness.Call("PersistentLoader/DialogCanvas/CASH_MACHINE_UPGRADE", "CashMachineUpgradeDialog.Accept");
        Harness.Wait(1);
        Assert.Null(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.CASH_MACHINE_UPGRADE));
        Assert.Contains("LoadingCanvas/Root/Navigation/STEP_ACCT_CREATE_FULL_INFO/DefaultHeader: Create your account", Commands.Screen());
    }

    [Fact]
    public void TheTournamentCardShownAgainAfterTheSpinsAreSpentOffersNoPlay()
    {
        QuestsHarness.StartLobby();
        QuestsHarness.BecomeFullUser();
        Harness.Call("BottomNav", "BottomNavigator.GoToTournament");
        Harness.Wait(2);
        Assert.Contains("TournamentCard(Clone)/FullUserRoot/PlayButton/Label: PLAY", Commands.Screen());
        Harness.Call("BottomNav", "BottomNavigator.GoToLobby");
        Harness.Wait(2);
        TournamentInfo info = QuestsHarness.App.User.Tournament.GetTournamentInfo(Active);
        // Both token counts are zeroed on the client's own info. With neither left, the card
        // rebuilt on the next visit must drop its PLAY button.
        info.EventTokens = 0;
        info.PeriodicTokens = 0;

        Harness.Call("BottomNav", "BottomNavigator.GoToTournament");
        Harness.Wait(2);
        Assert.DoesNotContain("TournamentCard(Clone)/FullUserRoot/PlayButton/Label: PLAY", Commands.Screen());
    }

    [Fact]
    public void AFullPlayerSpendsTheTournamentSpinsForPointsAndRankAndThenSeesTheSummary()
    {
        QuestsHarness.StartLobby();
        QuestsHarness.BecomeFullUser();
        int rankUps = 0;
        // OnRankUp is a static event, so the finally block unsubscribes the handler; otherwise it
        // would outlive this test.
        System.Action onRankUp = () => rankUps++;
        CashMachine.OnRankUp += onRankUp;
        try
        {
            Harness.Call("BottomNav", "BottomNavigator.GoToTournament");
            Harness.Wait(2);
            Assert.Contains("TournamentCard(Clone)/FullUserRoot/Spins: 10", Commands.Screen());

            Harness.Call("TournamentCard(Clone)", "TournamentLobbyStats.PlayNow");
            // The longer wait covers loading the cash machine, after which the tournament key is
            // set globally.
            Harness.Wait(15);
            Assert.Equal("cash01", QuestsHarness.App.CurrentRoom.Name);
            Assert.Equal(Active, QuestsHarness.App.Globals.TournamentKey);

            // Ten spins use up the ten spins shown on the card.
            for (int i = 0; i < 10; i++)
            {
                // Only the final spin's stops are forced; the earlier spins land wherever the
                // harness puts them.
                if (i == 9)
                {
                    // The last spin wins (three aces on line 8), so the machine goes on to show its wins.
                    Harness.NextStops(15, 3, 15, 6, 16);
                }
                QuestsHarness.Spin();
            }
            TournamentInfo info = QuestsHarness.App.User.Tournament.GetTournamentInfo(Active);
            // The server's score for this user must match the client's CurrentScore, and the
            // server's rank must match LastRank.
            long score = ActiveTournament().Scores[QuestsHarness.App.User.UserId];
            Assert.False(info.HasTokens());
            Assert.True(score > 0);
            Assert.Equal(score, info.CurrentScore);
            Assert.Equal(Harness.Server.State.RankOf(ActiveTournament(), QuestsHarness.App.User.UserId), info.LastRank);
            Assert.True(rankUps > 0);
            // The live leaderboard of the machine has scrolled to the player's row.
            Assert.Contains("Cash Machine Canvas/Leaderboard/Viewport/Content/LeaderboardRow(Clone)/Score: " + Localization.GetFormattedNumber(score), Commands.Screen());
            // The machine's counters: the points scored here and no spins left.
            Assert.Contains("Cash Machine Canvas/TournamentStats/ScoreText: " + Localization.GetFormattedNumber(score), Commands.Screen());
            Assert.Contains("Cash Machine Canvas/TournamentStats/SpinsLeft: 0", Commands.Screen());

            // Out of spins: once the last spin's wins show, the summary of the points scored opens.
            Assert.Contains("Cash Machine Canvas/paylineText: 1/1: 3 X Ace PAYS 80 ON LINE 8", Commands.Screen());
            Assert.Contains("CASH_MACHINE_SUMMARY/SummaryPoints: " + Localization.GetFormattedNumber(score) + " POINTS", Commands.Screen());
        }
        finally
        {
            CashMachine.OnRankUp -= onRankUp;
        }
    }

    [Fact]
    public void AWonTournamentShowsItsCongratulationsOnceAndItsPlaceInTheHistory()
    {
        QuestsHarness.StartLobby();
        // A score of 1,000,000 shows as "1,000,000" in the history row. NewSession makes the
        // client reload the ended tournament.
        ActiveTournament().Scores[QuestsHarness.App.User.UserId] = 1000000;
        Harness.Server.State.EndTournament(Active);
        QuestsHarness.NewSession();

        Harness.Call("BottomNav", "BottomNavigator.GoToTournament");
        Harness.Wait(2);
        string tab = Commands.Screen();
        Assert.Contains("TournamentScroll/TournamentCongrats(Clone)/Title: CONGRATULATIONS! YOU WON A CASH TOURNAMENT", tab);
        Assert.Contains("TournamentHistoryCard(Clone)/Content/TournamentWinnerRow(Clone)/Score: 1,000,000", tab);
        // The history card lists exactly one loser row besides the winner row.
        Assert.Single(Lines(tab, "TournamentLoserRow(Clone)/Label"));

        Harness.Call("TournamentCongrats(Clone)", "TournamentCongratsWinner.Close");
        Harness.Wait(2);
        Assert.DoesNotContain("TournamentCongrats(Clone)", Commands.Screen());
        // Closing clears ShowCongratulations, which is what keeps the message from appearing a
        // second time.
        Assert.False(QuestsHarness.App.User.Tournament.GetTournamentInfo(Active).ShowCongratulations);

        Harness.Call("TournamentHistoryCard(Clone)", "TournamentLobbyHistory.ShowAllHistory");
        Harness.Wait(1);
        string history = Commands.Screen();
        Assert.Contains("TOURNAMENT_HISTORY/Content/TournamentWinnerRow(Clone)/Rank: 1", history);
        Assert.Single(Lines(history, "TOURNAMENT_HISTORY/Content/TournamentLoserRow(Clone)/Label"));
    }

    [Fact]
    public void TheLeaderboardDialogOpensOnThePlayersRowAndSwitchesViews()
    {
        QuestsHarness.StartLobby();
        long me = QuestsHarness.App.User.UserId;
        // Scoring one above the standings entry at index 14 puts the player in 15th place, the
        // rank the assertions below expect.
        ActiveTournament().Scores[me] = Harness.Server.State.Standings(ActiveTournament())[14].Value + 1;
        Harness.Call("BottomNav", "BottomNavigator.GoToTournament");
        Harness.Wait(2);

        Harness.Call("TournamentCard(Clone)", "TournamentLobbyStats.ShowLeaderboardDialog");
        Harness.Wait(2);
        string[] rows = Lines(Commands.Screen(), "CASH_MACHINE_LEADERBOARD/Winners/Viewport/Content/LeaderboardRow(Clone)/Rank: ");
        Assert.Contains(rows, r => r.EndsWith("Rank: 15"));
        // The dialog opens scrolled to the player's row, so no row reads exactly "Rank: 1".
        // EndsWith keeps "Rank: 15" from matching here.
        Assert.DoesNotContain(rows, r => r.EndsWith("Rank: 1"));
        Assert.Contains("CASH_MACHINE_LEADERBOARD/BannerParent/InProgressBanner/Label: IN PROGRESS", Commands.Screen());

        Harness.Call("CASH_MACHINE_LEADERBOARD/Winners", "LeaderboardSRIA.SwitchTab", "self");
        Harness.Wait(1);
        // The places around the player's, on the player's row.
        int[] ranks = Lines(Commands.Screen(), "LeaderboardRow(Clone)/Rank: ").Select(r => int.Parse(r.Substring(r.IndexOf("Rank: ") + 6))).ToArray();
        Assert.Contains(15, ranks);
        // For rank 15, every listed place must fall within four places of the player's.
        Assert.All(ranks, r => Assert.InRange(r, 11, 19));

        Harness.Call("CASH_MACHINE_LEADERBOARD/Winners", "LeaderboardSRIA.SwitchTab", "friends");
        Harness.Wait(1);
        // The friends tab lists only the player, named "Player " followed by the user id.
        Assert.Equal(new[] { "Name: Player " + me }, Lines(Commands.Screen(), "LeaderboardRow(Clone)/Name: ").Select(r => r.Substring(r.IndexOf("Name: "))));
    }
}
