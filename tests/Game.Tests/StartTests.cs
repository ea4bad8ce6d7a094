using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The start and keeping the session alive, from an empty PlayerPrefs file.</summary>
public class StartTests
{
    /// <summary>
    /// Screen-path prefix of a lobby tile; a machine name is appended, as in Tiles + "gold02" +
    /// "/Root/LockedIcon/...".
    /// </summary>
    const string Tiles = "Main Canvas/LobbyScroll/Viewport/Content/GameRow(Clone)/Parent/Games/Viewport/Content/MachineItem_";

    /// <summary>The machines of the lobby's rows (data/lobby.json's featured row, with the tutorial's machine, and data/lobby.machine.json's row).</summary>
    static readonly string[] Machines = { "bonus01", "classic01", "countdown01", "gold02", "sevens02", "tumble01" };

    /// <summary>
    /// Gathers the LobbyItem under every MachineListSRIA and sorts the names, so the result can
    /// equal the alphabetical Machines whatever the row order; a machine shown in two rows would
    /// appear twice and fail that comparison.
    /// </summary>
    static string[] LobbyMachines()
    {
        return Object.FindObjectsOfType<MachineListSRIA>().SelectMany(s => s.GetComponentsInChildren<LobbyItem>())
            .Select(i => i.Machine.Name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void TheStartGetsATokenAppliesTheSessionAndShowsTheLobbyWithTheCoins()
    {
        Harness.StartWithServer();
        Harness.Wait(5);

        UserData user = Singleton<ApplicationManager>.Instance.User;
        // Only the first two logged requests are checked, and they must come in this order: the
        // token first, then the session.
        Assert.Equal(new[] { "issue_token", "init_session" }, Harness.Requests().Take(2));
        Assert.NotEqual("", user.Token);
        // The token is stored in PlayerPrefs under USER_TOKEN; this stored value is what later
        // starts and reloads reuse.
        Assert.Equal(user.Token, PersistentDataManager.GetString(Constants.PPREF.USER_TOKEN, ""));
        Assert.NotEqual(0, user.UserId);
        Assert.Equal(25000, user.Wallet[Constants.CURRENCY.CREDITS]);
        Assert.Equal(1, user.CurrentXPLevel.Level);
        Assert.Equal(Machines, LobbyMachines());

        string screen = Commands.Screen();
        Assert.Contains("Main Canvas/TopBar/GoldHUD/Credits: 25,000", screen);
        Assert.Contains("Main Canvas/TopBar/GoldHUD/Level: 1", screen);
        Assert.Contains("GameRow(Clone)/Parent/Text: Featured Games", screen);
        Assert.Contains(Tiles + "gold02/Root/LockedIcon/LockImage/Text: Unlocks at level 5", screen);
        // Each machine's tile line must match at both ends, the path and machines/<name>/tile.png;
        // the image size between them is left open.
        Assert.All(Machines, m => Assert.Contains(screen.Split('\n'), l => l.StartsWith(Tiles + m + "/Root/Image: [image") && l.EndsWith("/machines/" + m + "/tile.png]")));
        Assert.Contains("MarqueeItem(Clone)/Image: [image 1080x540 ", screen);
        // SESSION_INITIALIZED has hidden the loader; a guest without a first name is asked for one.
        Assert.DoesNotContain("Loader/Text: Loading...", screen);
        Assert.True(Commands.Find("LoadingCanvas/Root/Navigation/STEP_START") != null);
    }

    [Fact]
    public void ASecondStartReusesTheStoredToken()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        UserData first = Singleton<ApplicationManager>.Instance.User;
        string token = first.Token;
        long userId = first.UserId;

        // The restart keeps PlayerPrefs, so the client finds the stored token instead of asking
        // for a new one.
        Harness.Restart(Harness.Server.BaseUrl + "1/3/appConfig.json");
        Harness.Wait(5);

        UserData user = Singleton<ApplicationManager>.Instance.User;
        Assert.NotSame(first, user);
        Assert.Equal(token, user.Token);
        Assert.Equal(userId, user.UserId);
        // The counts run over the whole log of both starts: one token issued, and one session for
        // each start.
        Assert.Equal(1, Harness.Requests().Count(r => r == "issue_token"));
        Assert.Equal(2, Harness.Requests().Count(r => r == "init_session"));
        Assert.Equal(Machines, LobbyMachines());
    }

    [Fact]
    public void TheHeartbeatIsRetriedPastDroppedConnectionsAndReachesTheServer()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        Assert.DoesNotContain("(heartbeat)", Harness.Requests());

        // The first heartbeat goes out 30 s after the session; its first two tries are dropped, the third (after 1 + 3 s) answered.
        Harness.FailNext(2);
        // Thirty seconds to the heartbeat plus the 1 + 3 s retry waits is 34 s, inside the 35
        // waited.
        Harness.Wait(35);

        Assert.Equal(1, Harness.Requests().Count(r => r == "(heartbeat)"));
        // No ONE_BUTTON dialog is open, because the third try was answered before the tries ran
        // out.
        Assert.Null(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.ONE_BUTTON));
    }

    [Fact]
    public void ARequestDroppedFiveTimesOffersAReloadThatStartsAgainWithTheStoredToken()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        string token = Singleton<ApplicationManager>.Instance.User.Token;

        // Five tries (waits 1, 3, 5, 7, 9 s), then the timeout dialog; accepting it reloads the game.
        Harness.FailNext(5);
        // The five waits add up to 1 + 3 + 5 + 7 + 9 = 25 s; with a heartbeat due at 30 s that
        // comes to 55 s, inside the 60 waited.
        Harness.Wait(60);
        Assert.Contains("ONE_BUTTON/Title: The action timed out", Commands.Screen());
        // Execute returns an empty string when the command ran.
        Assert.Equal("", Commands.Execute("call PersistentLoader/DialogCanvas/ONE_BUTTON PlainDialog.Accept"));
        Harness.Wait(5);

        // The reload starts a second session but issues no new token, so the stored one was
        // reused.
        Assert.Equal(2, Harness.Requests().Count(r => r == "init_session"));
        Assert.Equal(1, Harness.Requests().Count(r => r == "issue_token"));
        Assert.Equal(token, Singleton<ApplicationManager>.Instance.User.Token);
        Assert.Contains("Main Canvas/TopBar/GoldHUD/Credits: 25,000", Commands.Screen());
        Assert.Equal(Machines, LobbyMachines());
    }

    /// <summary>A second client's session with that token (init_session, as the client sends it): its connection key.</summary>
    static string SecondSession(string token)
    {
        // Reads data.session.connection_key from the server's reply to the session request.
        return (string)Harness.Post("game/", "{\"type\":\"init_session\",\"connection\":{\"token\":\"" + token + "\"}}")["data"]["session"]["connection_key"];
    }

    /// <summary>One action of that client's session, in an envelope of that type (user_actions or admin_actions).</summary>
    static void SecondAction(string token, string key, string envelope, string action)
    {
        Harness.Post("game/", "{\"type\":\"" + envelope + "\",\"data\":[" + action + "],\"connection\":{\"token\":\"" + token + "\",\"connection_key\":\"" + key + "\"}}");
    }

    [Fact]
    public void ASessionOnASecondDeviceAsksTheFirstWhetherToPlayOnThereAndItsReloadShowsTheOtherDevicesCoins()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        string token = Singleton<ApplicationManager>.Instance.User.Token;
        // The second client's admin action adds 1,000 credits on the server, which the first
        // device does not see yet.
        SecondAction(token, SecondSession(token), "admin_actions", "{\"type\":\"add_currency\",\"data\":{\"amount\":\"1000\",\"currency_name\":\"credits\"}}");

        // The first device's heartbeat carries the key of its own session, no longer the latest one.
        Harness.Wait(30);
        // The server has answered the heartbeat that carries the first device's own, older key
        // with this prompt.
        Assert.Contains("ONE_BUTTON/Title: Are you playing on multiple devices? Click OK to continue playing here!", Commands.Screen());
        Harness.Call("PersistentLoader/DialogCanvas/ONE_BUTTON", "PlainDialog.Accept");
        Harness.Wait(5);

        // Three sessions: the first start, the second client's session, and the reload after
        // accepting the prompt.
        Assert.Equal(3, Harness.Requests().Count(r => r == "init_session"));
        // After the reload the coins come from the server: 25,000 + 1,000 = 26,000.
        Assert.Contains("Main Canvas/TopBar/GoldHUD/Credits: 26,000", Commands.Screen());
    }

    [Fact]
    public void AHeartFromAnotherPlayerReachesTheWalletWithTheNextHeartbeat()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        UserData user = Singleton<ApplicationManager>.Instance.User;
        // A fresh token from auth/ stands for a second player with its own account.
        string other = (string)Harness.Post("auth/", "{\"type\":\"issue_token\"}")["data"]["token"];
        SecondAction(other, SecondSession(other), "user_actions", "{\"type\":\"send_user_to_user_gift\",\"data\":{\"to_uid\":" + user.UserId + "}}");
        // The wallet still holds 5 hearts right after the gift: the client only learns of it from
        // a later response.
        Assert.Equal(5, user.Wallet[Constants.CURRENCY.HEARTS]);

        Harness.Wait(30);
        Assert.Equal("(heartbeat)", Harness.Requests().Last());
        // The heartbeat, the last request, brought the gift: 5 + 1 = 6 hearts.
        Assert.Equal(6, user.Wallet[Constants.CURRENCY.HEARTS]);
    }

    [Fact]
    public void BackFromTheBackgroundAfterTheIdleIntervalTheGameStartsAgain()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        // The client measures the background on the wall clock: one second here in place of 120.
        Constants.MAX_INACTIVE_INTERVAL_SECONDS = 1;
        try
        {
            Assert.Equal("", Commands.Execute("background"));
            // Sleeps 1.1 s on the wall clock, past the lowered 1 s limit, while the game is in the
            // background.
            System.Threading.Thread.Sleep(1100);
            Assert.Equal("", Commands.Execute("foreground"));
        }
        finally
        {
            // Restores the 120 s default even if an assertion above fails, so later tests keep the
            // normal idle limit.
            Constants.MAX_INACTIVE_INTERVAL_SECONDS = 120;
        }
        Harness.Wait(5);

        Assert.Equal(2, Harness.Requests().Count(r => r == "init_session"));
        Assert.Contains("Main Canvas/TopBar/GoldHUD/Credits: 25,000", Commands.Screen());

        // Back from a machine, the lobby's room change comes once: the loader before the reload left no handler.
        Assert.Equal("", Commands.Execute("call MachineItem_classic01 LobbyItem.DownloadOrPlay"));
        Harness.Wait(1);
        Assert.Equal("", Commands.Execute("call MachineItem_classic01 LobbyItem.DownloadOrPlay"));
        Harness.Wait(5);
        var rooms = new System.Collections.Generic.List<Machine>();
        // The subscription is made after entering the machine, so only the room change on the way
        // back is recorded.
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ROOM_CHANGED,
            (o, e) => rooms.Add(((RoomChangedEvent)((EventQueueArgs)e).Item).Room));
        Assert.Equal("", Commands.Execute("call BackButton LobbySpecialItem.GotoLobby"));
        Harness.Wait(5);
        // Exactly one lobby change must arrive; a handler left over from before the reload would
        // add a second entry.
        Assert.Equal(new[] { global::Machines.Lobby }, rooms);
    }
}
