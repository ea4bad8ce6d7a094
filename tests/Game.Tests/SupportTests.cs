// Pushes, deep links and incentive claims, telemetry and error reports, the admin calls and the forced-update gate.
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UTNotifications;
using Xunit;

public class SupportTests
{
    /// <summary>
    /// Same dialog-canvas prefix as in SettingsTests.
    /// </summary>
    const string Dialogs = "PersistentLoader/DialogCanvas/";

    [Fact]
    public void PushRegistersItsTokenAndATapBeforeTheLobbyOpensItsLinkOnceTheLobbyIsUp()
    {
        StandInServer server = Harness.StartWithServer();
        string link = "https://links.casino.example/d/opendialog/one_button?title=Double%20coins%20today";
        // The tap comes before the lobby exists, so its dialog is held back and not shown yet.
        Manager.Instance.Click(new ReceivedNotification("Casino", "Double coins", 7,
            new Dictionary<string, string> { { "deep_link", link } }, null, 0));
        Assert.DoesNotContain("Double coins today", Commands.Screen());

        Harness.Wait(10);

        long userId = Singleton<ApplicationManager>.Instance.User.UserId;
        // The push token is stored on the server under the user id.
        Assert.Equal(Manager.StandInRegistrationId, server.State.PushTokens[userId]);
        Assert.Contains(Dialogs + "ONE_BUTTON/Title: Double coins today", Commands.Screen());
    }

    [Fact]
    public void AnIncentiveLinkCreditsTheWalletOnceAndASecondClaimIsRefused()
    {
        SettingsTests.StartInLobby();
        // The deep link uses the app's own URL scheme.
        Singleton<UnityDeeplinks>.Instance.onDeeplink(Constants.URL_SCHEMA + "claimincentive/welcome");
        Harness.Wait(2);

        // 25000 at start plus the 5,000 shown below gives 30000.
        Assert.Equal(30000, Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.CREDITS]);
        Assert.Contains(Dialogs + "CLAIM_INCENTIVE/SuccessRoot/CoinAmount: <sprite=01>5,000", Commands.Screen());
        Harness.Call(Dialogs + "CLAIM_INCENTIVE", "ClaimIncentiveDialog.Accept");
        Harness.Wait(2);

        // The same claim again is refused, and the wallet stays at 30000.
        Singleton<UnityDeeplinks>.Instance.onDeeplink(Constants.URL_SCHEMA + "claimincentive/welcome");
        Harness.Wait(2);

        Assert.Equal(30000, Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.CREDITS]);
        string screen = Commands.Screen();
        Assert.Contains(Dialogs + "CLAIM_INCENTIVE/FailureRoot/FailureMessage: You have already claimed these rewards.", screen);
        Assert.DoesNotContain("SuccessRoot", screen);
    }

    [Fact]
    public void AMachineLinkOpensTheMachineFromTheLobbyAndFromAnotherMachine()
    {
        StandInServer server = SettingsTests.StartInLobby();
        // A link that is no well-formed address changes nothing; an escaped title is read once.
        Manager.Instance.Click(new ReceivedNotification("Casino", "Open", 7,
            new Dictionary<string, string> { { "deep_link", Constants.URL_SCHEMA + "open machine/classic01" } }, null, 0));
        Harness.Wait(2);
        Assert.DoesNotContain("internal error", Commands.Screen());
        // "1%2B1%20coins" decodes once to "1+1 coins"; decoding it a second time would turn the
        // "+" into a space.
        Harness.Call("UTNotificationsManager", "Manager.TapLink", Constants.URL_SCHEMA + "opendialog/one_button?title=1%2B1%20coins");
        Harness.Wait(2);
        Assert.Contains(Dialogs + "ONE_BUTTON/Title: 1+1 coins", Commands.Screen());
        Harness.Call(Dialogs + "ONE_BUTTON", "PlainDialog.Accept");

        Harness.Call("UTNotificationsManager", "Manager.TapLink", Constants.URL_SCHEMA + "openmachine/classic01");
        Harness.Wait(10);
        Assert.Equal("classic01", Singleton<ApplicationManager>.Instance.CurrentRoom.Name);
        Assert.Contains("Machine Canvas/Root/TopBarMachine/Stats/Credits: 25,000", Commands.Screen());

        // From a machine, the lobby comes first.
        Harness.Call("UTNotificationsManager", "Manager.TapLink", "https://links.casino.example/d/openmachine/bonus01");
        Harness.Wait(15);
        Assert.Equal("bonus01", Singleton<ApplicationManager>.Instance.CurrentRoom.Name);
        Assert.Equal(new[] { "enter_room", "leave_room", "enter_room" },
            Harness.Requests().Where(r => r == "enter_room" || r == "leave_room"));
        Assert.NotNull(GameObject.Find("SlotsBaseGame"));
    }

    [Fact]
    public void AProfileLinkShowsThePlayerByIdOrByReferralCode()
    {
        Harness.StartSignedIn("player-full-token");
        Harness.Wait(10);
        // A numeric path is read as a user id, and letters send a referral-code lookup.
        Harness.Call("UTNotificationsManager", "Manager.TapLink", Constants.URL_SCHEMA + "viewprofile/102");
        Harness.Wait(2);
        Assert.Contains("STEP_SHOW_FRIEND_PROFILE/NameField: Ava Moss", Commands.Screen());

        Harness.Call("UTNotificationsManager", "Manager.TapLink", Constants.URL_SCHEMA + "viewprofile/BENK4242");
        Harness.Wait(2);
        Assert.Contains("get_user_for_referral_code", Harness.Requests());
        Assert.Contains("STEP_SHOW_FRIEND_PROFILE/NameField: Ben Kole", Commands.Screen());
    }

    [Fact]
    public void TrackEventsWaitForTheMinuteFlush()
    {
        StandInServer server = SettingsTests.StartInLobby();
        APIHandler api = Singleton<ApplicationManager>.Instance.API;
        // Both events are queued but are not sent within the next five waits.
        api.TRACKEVENT("events", "settings_test", "lobby", "", "", "", "dialog_click", "one");
        api.TRACKEVENT("events", "settings_test", "lobby", "", "", "", "dialog_click", "two");
        Harness.Wait(5);
        Assert.DoesNotContain(server.State.TrackEvents, e => (string)e["track_data"]["funnel_name"] == "settings_test");

        // After the later flush both arrive, in the order they were queued.
        Harness.Wait(50);
        Assert.Equal(new[] { "one", "two" }, server.State.TrackEvents
            .Where(e => (string)e["track_data"]["funnel_name"] == "settings_test")
            .Select(e => (string)e["track_data"]["event_phylum"]));
    }

    /// <summary>Queues one TRIGGER_POINT event (the test has made its handler throw) and runs frames.</summary>
    static void RaiseFailingEvent()
    {
        Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(new Event(null, Constants.EVENT_TYPE.TRIGGER_POINT));
        Harness.Wait(2);
    }

    [Fact]
    public void AHandlerErrorIsLoggedOnceWithinTwoMinutesAndAgainAfter()
    {
        StandInServer server = SettingsTests.StartInLobby();
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.TRIGGER_POINT,
            (o, e) => { throw new System.InvalidOperationException("test handler failed"); });
        // Counts only the logs of failed TRIGGER_POINT events.
        System.Func<int> logged = () => server.State.MobileLogs.Count(l => (string)l.Summary["failed_event"] == "TRIGGER_POINT");

        RaiseFailingEvent();
        // The second failure falls inside the window and is not logged again, so the count stays
        // 1.
        RaiseFailingEvent();
        Assert.Equal(1, logged());

        string sha = (string)server.State.MobileLogs.Last(l => (string)l.Summary["failed_event"] == "TRIGGER_POINT").Summary["sha"];
        // Backdating this failure's entry by two minutes puts it outside the window, so the next
        // failure is logged.
        Constants.MLFilter.CurrentSessionSha[sha] = System.DateTime.Now.AddMinutes(-2);
        RaiseFailingEvent();
        Assert.Equal(2, logged());
    }

    [Fact]
    public void YesOnTheInternalErrorDialogReloadsAndOpensReportABugAtStart()
    {
        SettingsTests.StartInLobby();
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.TRIGGER_POINT,
            (o, e) => { throw new System.InvalidOperationException("test handler failed"); });
        RaiseFailingEvent();
        Assert.Contains("encountered an internal error, Click Yes to Reload.", Commands.Screen());

        // Yes reloads the game; afterwards REPORT_A_BUG is open and SHOW_RAB_ON_INIT is reset to
        // "False", so it opens only once.
        Harness.Call(Dialogs + "YESNO", "PlainDialog.Accept");
        Harness.Wait(10);

        Assert.NotNull(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.REPORT_A_BUG));
        Assert.Equal("False", PersistentDataManager.GetString(Constants.PPREF.SHOW_RAB_ON_INIT, ""));
    }

    [Fact]
    public void AdminCurrencyCallsChangeTheWalletThroughGameUserChanges()
    {
        SettingsTests.StartInLobby();
        APIHandler api = Singleton<ApplicationManager>.Instance.API;
        // 25000 plus 1000 gives 26000; removing 500 then gives 25500.
        api.ADDCURRENCY(1000, Constants.CURRENCY.CREDITS);
        Harness.Wait(1);
        Assert.Equal(26000, Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.CREDITS]);

        api.REMOVECURRENCY(500, Constants.CURRENCY.CREDITS);
        Harness.Wait(1);
        Assert.Equal(25500, Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.CREDITS]);
    }

    [Fact]
    public void AMinVersionAboveTheBuildStopsTheStartWithTheUpdateDialog()
    {
        // At 47 the start stops before sign-in, so UserId is still 0.
        StandInServer server = SettingsTests.StartInLobby(47);

        Assert.Equal(0, Singleton<ApplicationManager>.Instance.User.UserId);
        Assert.Contains(Dialogs + "ONE_BUTTON/Title: Amazing new features and fun await you in our newest version, please update now!", Commands.Screen());
        // Accepting opens the store page, but the dialog stays open and the start goes no further.
        string printed = SettingsTests.Printed(() => Harness.Call(Dialogs + "ONE_BUTTON", "PlainDialog.Accept"));
        Assert.Contains("OpenURL " + server.BaseUrl + "market/", printed);
        Assert.NotNull(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.ONE_BUTTON));
    }
}
