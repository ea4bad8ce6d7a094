using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>Starts and drives the program for the quest, tournament and recent-winner tests.</summary>
public static class QuestsHarness
{
    public static ApplicationManager App { get { return Singleton<ApplicationManager>.Instance; } }

    /// <summary>The program against a fresh server, run until the lobby is shown.</summary>
    public static GameServerStandIn.StandInServer StartLobby()
    {
        GameServerStandIn.StandInServer server = Harness.StartWithServer();
        Harness.Wait(30);
        Assert.NotNull(App.User.Quests);
        return server;
    }

    /// <summary>The server's record of the running player.</summary>
    public static GameServerStandIn.User ServerUser()
    {
        return Harness.Server.State.UserById(App.User.UserId);
    }

    /// <summary>Starts a new session, as the client does after an account migration, and runs it to the lobby.</summary>
    public static void NewSession()
    {
        App.ConnManComponent.StartInitSequence();
        Harness.Wait(20);
    }

    /// <summary>Makes the player a full account on the server and starts a new session with it.</summary>
    public static void BecomeFullUser()
    {
        ServerUser().UserType = "full";
        NewSession();
        Assert.True(App.User.isFullUser());
    }

    /// <summary>A spin of the machine in the room, and the frames until it has ended.</summary>
    public static void Spin()
    {
        Call("SlotsBaseGame", "BaseGame.onSpinButton");
        Harness.Wait(5);
    }

    public static QuestLayout DailyQuest()
    {
        return App.User.Quests.Layouts.Values.First(l => l.Type == QuestLayout.LAYOUT_TYPE.DAILY_QUEST);
    }
}

public class QuestTests
{
    [Fact]
    public void TheQuestsTabShowsTheDailyQuestWhoseDialogListsTheTasksAndPlayOpensTheTaskMachineOrTheHeartsTab()
    {
        QuestsHarness.StartLobby();
        Harness.Call("BottomNav", "BottomNavigator.GoToQuests");
        Harness.Wait(1);
        string tab = Commands.Screen();
        Assert.Contains("QuestCard(Clone)/ActiveSection/ActiveTitle: *DAILY QUEST", tab);
        Assert.Contains("QuestCard(Clone)/ActiveSection/Reward: X5", tab);

        // The tab is shown again before the card is opened; the card still follows quest updates.
        Harness.Call("BottomNav", "BottomNavigator.GoToLobby");
        Harness.Wait(1);
        Harness.Call("BottomNav", "BottomNavigator.GoToQuests");
        Harness.Wait(1);
        Harness.Call("QuestCard(Clone)/Button", "Button.Press");
        Harness.Wait(1);
        string dialog = Commands.Screen();
        Assert.Contains("QUEST_TASK/Title: *DAILY QUEST", dialog);
        Assert.Contains("QuestTaskRow(Clone)/Description: Spin 5 times", dialog);
        Assert.Contains("QuestTaskRow(Clone)/ProgressGroup/Progress: 0 / 5", dialog);
        Assert.Contains("QuestTaskRow(Clone)/DescriptionForMinWager: Bet 500 coins", dialog);
        Assert.Contains("QuestTaskRow(Clone)/ProgressGroup/Progress: 0%", dialog);
        Assert.Contains("QuestTaskRow(Clone)/AmountForMinWager: Min Bet: 100", dialog);
        // Opening it marks the quest seen: the card is rebuilt without the new-quest mark.
        Assert.Contains("QuestCard(Clone)/ActiveSection/ActiveTitle: DAILY QUEST", dialog);

        Harness.Call("QuestTaskRow(Clone)/PlayButton", "Button.Press");
        Harness.Wait(10);
        Assert.Equal("classic01", QuestsHarness.App.CurrentRoom.Name);
        Assert.NotNull(GameObject.Find("SlotsBaseGame"));

        // In the machine the machine's task has no Play; the heart task's Play goes to the lobby's Hearts tab.
        QuestsHarness.Spin();
        Harness.Call("QuestBar/Notification/ShowQuestButton", "Button.Press");
        Harness.Call("QuestTaskRow(Clone)/PlayButton", "Button.Press");
        Harness.Wait(10);
        Assert.Contains("Main Canvas/TopBar/HeartsTopBar/Title: Hearts", Commands.Screen());
    }

    [Fact]
    public void SpinsAndASentHeartAdvanceTheQuestTasksAndTheCompletedQuestPaysItsTickets()
    {
        QuestsHarness.StartLobby();
        Singleton<NavigationManager>.Instance.StartMachineWithNavModel(CommonExtensions.CommonExtensions.GetMachine(Constants.AllMachines, "classic01"));
        Harness.Wait(10);

        QuestsHarness.Spin();
        QuestLayout quest = QuestsHarness.DailyQuest();
        Assert.Equal(new long[] { 1, 100, 0 }, quest.Tasks.Select(t => t.Progress).ToArray());
        Assert.False(quest.IsComplete());

        QuestsHarness.App.API.SENDUSERTOUSERGIFT(new List<long> { 9001 }, Constants.CURRENCY.HEARTS);
        for (int i = 0; i < 4; i++)
        {
            QuestsHarness.Spin();
        }
        // The bar in the machine accepted the reward when the quest completed, and shows it once the spin has ended.
        Assert.Equal(5L, QuestsHarness.App.User.Wallet[Constants.CURRENCY.QUEST_TICKET_01]);
        Assert.Contains("PersistentLoader/DialogCanvas/QUEST_COMPLETE/CandyReceivedText: You've received 5 tickets", Commands.Screen());
        Assert.True(QuestsHarness.ServerUser().Quest.Start > GameServerStandIn.GameState.CasinoNow());
    }

    [Fact]
    public void CollectingACompleteQuestShowsItsTicketsAndLetsPlayWarnsAboveFortyTickets()
    {
        QuestsHarness.StartLobby();
        GameServerStandIn.QuestState quest = QuestsHarness.ServerUser().Quest;
        quest.Tasks.ForEach(t => t.Progress = t.Required);
        quest.Complete = true;
        QuestsHarness.App.API.GETQUESTFEATURES();
        Harness.Wait(1);
        Assert.True(QuestsHarness.DailyQuest().IsComplete());

        Harness.Call("BottomNav", "BottomNavigator.GoToQuests");
        Harness.Wait(1);
        Harness.Call("QuestCard(Clone)/Button", "Button.Press");
        Harness.Wait(1);
        Assert.Contains("QUEST_TASK/Collect/Label: COLLECT", Commands.Screen());
        Harness.Call("QUEST_TASK", "QuestTasksDialog.Accept");
        Harness.Wait(2);
        Assert.Contains("QUEST_COMPLETE/CandyReceivedText: You've received 5 tickets", Commands.Screen());
        Assert.Equal(5L, QuestsHarness.App.User.Wallet[Constants.CURRENCY.QUEST_TICKET_01]);

        // Within ten of the jar's 50: 40 tickets is no warning, 41 is.
        QuestsHarness.App.User.Wallet[Constants.CURRENCY.QUEST_TICKET_01] = 40;
        Harness.Call("QUEST_COMPLETE", "QuestCompleteDialog.LetsPlay");
        Harness.Wait(1);
        // The next day's quest, whose end is more than a day away: all its hours are counted.
        string countdown = Commands.Screen().Split('\n').Single(l => l.Contains("QUEST_TASK/Countdown/CountdownTimer: "));
        Assert.InRange(int.Parse(countdown.Substring(countdown.IndexOf(": ") + 2).Split(':')[0]), 24, 48);
        Harness.Call("QUEST_TASK", "QuestTasksDialog.Close");
        Assert.Null(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.QUEST_TOO_MANY_TICKETS));
        // Its card counts down in casino time to its start, the casino's next midnight.
        string soon = Commands.Screen().Split('\n').Single(l => l.Contains("QuestCard(Clone)/ComingSoonSection/ComingSoonTimer: STARTING IN 00d:"));
        Assert.Equal((QuestsHarness.ServerUser().Quest.Start - GameServerStandIn.GameState.CasinoNow()) / 3600, int.Parse(soon.Substring(soon.IndexOf("00d:") + 4, 2)));

        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.QUEST_COMPLETE, new Dictionary<string, object> { { "count", 5L } });
        QuestsHarness.App.User.Wallet[Constants.CURRENCY.QUEST_TICKET_01] = 41;
        Harness.Call("QUEST_COMPLETE", "QuestCompleteDialog.LetsPlay");
        Harness.Call("QUEST_TASK", "QuestTasksDialog.Close");
        Assert.Contains("QUEST_TOO_MANY_TICKETS/Title: Your candy jar is almost full!", Commands.Screen());
    }
}

public class RecentWinnerTests
{
    [Fact]
    public void RecentWinnersArePagedByOffsetAndAWinnerGetsAHeartAndAFriendRequest()
    {
        QuestsHarness.StartLobby();
        QuestsHarness.BecomeFullUser();
        List<GameServerStandIn.WinRecord> wins = Harness.Server.State.Wins.Where(w => w.Label != null).OrderByDescending(w => w.Id).ToList();
        var list = Object.FindObjectOfType<RecentWinnerSRIA2>();
        // Two pages of five, the second from where the first ended.
        Assert.Equal(wins.Take(10).Select(w => w.Payout), list.Parameters.Data.Cast<RecentWinnerInfo>().Select(w => w.Payout));
        Assert.Equal(wins[9].Id, list.Parameters.NextTimestampOffset);

        Harness.Call("RecentWinnerItem(Clone)", "RecentWinnerData.ShowRecentWinnerDialog");
        Harness.Wait(1);
        GameServerStandIn.WinRecord win = wins[0];
        string dialog = Commands.Screen();
        Assert.Contains("RECENT_WINNER/Name: " + GameServerStandIn.GameState.DisplayName(Harness.Server.State.UserById(win.UserId), win.UserId), dialog);
        Assert.Contains("RECENT_WINNER/BetAmount: " + System.Math.Round((double)win.Payout / win.Wager) + "x bet", dialog);
        Assert.Contains("RECENT_WINNER/WinAmount: " + Localization.GetFormattedNumber(win.Payout), dialog);

        Harness.Call("RECENT_WINNER/ButtonGroup/SendHeartButton", "Button.Press");
        Harness.Call("RECENT_WINNER/AddFriend", "Button.Press");
        Harness.Wait(2);
        dialog = Commands.Screen();
        Assert.Contains("RECENT_WINNER/ButtonGroup/SendHeartButton/Label: SENT", dialog);
        // Still pending once the player's own profile has been refreshed after the request.
        Assert.Contains("RECENT_WINNER/PendingFriend/Text: PENDING", dialog);
        Assert.DoesNotContain("RECENT_WINNER/AddFriend", dialog);
        // The winner (not a friend) got the heart and waits with the player's friend request.
        GameServerStandIn.User me = QuestsHarness.ServerUser(), winner = Harness.Server.State.UserById(win.UserId);
        Assert.Contains(me.HeartsSent, h => h.To == win.UserId);
        Assert.Contains(winner.HeartsReceived, h => h.From == me.Id);
        Assert.Contains(winner.Requests, r => r.From == me.Id);
    }
}
