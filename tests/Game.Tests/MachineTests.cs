using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class MachineTests
{
    static readonly HttpClient Http = new HttpClient();

    /// <summary>The lobby's tile of that machine.</summary>
    static LobbyItem Tile(string machine)
    {
        // The tile is found by object name, "MachineItem_" plus the machine id. If no such object
        // is found, GameObject.Find returns null and the GetComponent call throws, which fails the
        // test.
        return GameObject.Find("MachineItem_" + machine).GetComponent<LobbyItem>();
    }

    /// <summary>Starts the program and enters the machine from its lobby tile (a tap downloads it, a tap opens it).</summary>
    static BaseGame Enter(string machine)
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        // The first tap downloads the machine, and the one-second wait lets the download finish.
        // The second tap then opens the cached machine, and five more seconds bring up its game.
        Assert.Equal("", Commands.Execute("call MachineItem_" + machine + " LobbyItem.DownloadOrPlay"));
        Harness.Wait(1);
        Assert.Equal("", Commands.Execute("call MachineItem_" + machine + " LobbyItem.DownloadOrPlay"));
        Harness.Wait(5);
        return GameObject.Find("SlotsBaseGame").GetComponent<BaseGame>();
    }

    /// <summary>The data of every SPIN_OUTCOME the client receives from now on.</summary>
    static List<JSONNode> Outcomes()
    {
        var outcomes = new List<JSONNode>();
        // The handler appends to the list it returns, so callers read the list only after running
        // frames. Entries arrive in the order the client receives them, and Single() in the tests
        // checks that exactly one spin happened.
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, (o, e) => outcomes.Add(((EventQueueArgs)e).Item.data));
        return outcomes;
    }

    static long Credits()
    {
        return Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.CREDITS];
    }

    /// <summary>The symbol indexes the reel shows, top row first.</summary>
    static int[] Shown(BaseGame game, int reel)
    {
        // The first numEdgeSymbols entries of the reel's symbols are skipped. With reelHeight 3
        // and numEdgeSymbols 1, it reads entries 1, 2 and 3.
        return Enumerable.Range(0, game.reelHeight).Select(y => game.reels[reel].symbols[y + game.numEdgeSymbols].GetComponent<SlotSymbol>().symbolIndex).ToArray();
    }

    static string Screen()
    {
        return Commands.Screen();
    }

    [Fact]
    public void ATileDownloadsOpensLeavesAndDeletesItsMachine()
    {
        // Clearing the cache makes the first tap download instead of finding classic01 cached by
        // an earlier test in the same process.
        Caching.ClearCache();
        Harness.StartWithServer();
        Harness.Wait(5);
        LobbyItem tile = Tile("classic01");

        Assert.Equal("", Commands.Execute("call MachineItem_classic01 LobbyItem.DownloadOrPlay"));
        // Frames are run in two parts (0.3 s, then 0.7 s), so the progress text can be checked
        // midway and "Ready to Play!" once the data is cached.
        Harness.Wait(0.3f);
        Assert.Contains("MachineItem_classic01/Downloading: Downloaded: 53%", Screen());
        Harness.Wait(0.7f);
        MachineData data = Singleton<LobbyData>.Instance.GetMachineData(tile.Machine);
        Assert.Equal(MachineData.CACHE_STATUS.CACHED, data.MachineStatus);
        Assert.Contains("MachineItem_classic01/Downloading: Ready to Play!", Screen());
        // A download alone does not enter a room, so no enter_room request is sent yet.
        Assert.DoesNotContain("enter_room", Requests());

        // Now that the machine is cached, this tap opens it. The transition title shows within 0.7
        // s, and enter_room has been sent after five seconds more.
        Assert.Equal("", Commands.Execute("call MachineItem_classic01 LobbyItem.DownloadOrPlay"));
        Harness.Wait(0.7f);
        Assert.Contains("LoadingCanvas/GameTransition/Title: Classic Sevens", Screen());
        Harness.Wait(5);
        Assert.Contains("enter_room", Requests());
        Assert.Equal("classic01", Singleton<ApplicationManager>.Instance.CurrentRoom.Name);
        Assert.Equal(new long[] { 100, 200, 500, 1000, 2500, 5000 }, data.AllowedWagers);
        BaseGame game = GameObject.Find("SlotsBaseGame").GetComponent<BaseGame>();
        Assert.Equal(new[] { "Winbox", "WD", "SV", "BR", "BL", "CH", "A", "K", "Q" }, game.symbolPrefabs.Select(p => p.name));
        Assert.Equal(5, game.reels.Count);
        Assert.Contains("Machine Canvas/Root/TopBarMachine/Stats/Credits: 25,000", Screen());
        // While a machine is open, the lobby's Main Canvas no longer exists.
        Assert.Null(GameObject.Find("Main Canvas"));

        // Going back sends leave_room, makes Machines.Lobby the current room and removes the
        // machine's game object.
        Assert.Equal("", Commands.Execute("call BackButton LobbySpecialItem.GotoLobby"));
        Harness.Wait(5);
        Assert.Contains("leave_room", Requests());
        Assert.Equal(Machines.Lobby, Singleton<ApplicationManager>.Instance.CurrentRoom);
        Assert.Null(GameObject.Find("SlotsBaseGame"));

        tile = Tile("classic01");
        // ShowDelete reveals the tile's Close object. DeleteGame only asks through the YESNO
        // dialog, and the machine leaves the cache once the dialog is accepted.
        Assert.Equal("", Commands.Execute("call MachineItem_classic01 LobbyItem.ShowDelete"));
        Assert.True(tile.Close.activeSelf);
        Assert.Equal("", Commands.Execute("call MachineItem_classic01 LobbyItem.DeleteGame"));
        Assert.Contains("YESNO/Title: Are you sure you want to delete Classic Sevens ?", Screen());
        Assert.Equal("", Commands.Execute("call PersistentLoader/DialogCanvas/YESNO PlainDialog.Accept"));
        Harness.Wait(1);
        Assert.False(Singleton<LobbyData>.Instance.GetMachineData(tile.Machine).isCached());
    }

    [Fact]
    public void ASpinTakesTheWagerStopsOnTheServersStopsAndPaysItsWin()
    {
        BaseGame game = Enter("classic01");
        int[] stops = { 15, 3, 15, 6, 16 };
        NextStops(stops);

        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(0.1f);
        Assert.Equal(SlotState.spinning, game.state);
        Harness.Wait(4.5f);

        // line8 [1,0,0,0,1]: WD, A, A, BR: three aces pay 80 credits at the 100 bet.
        for (int r = 0; r < 5; r++)
        {
            int[] strip = game.reelStrips[r];
            // Each reel shows three consecutive strip entries starting at its stop, wrapping with
            // the modulo. On a 16-entry strip, stop 15 would show entries 15, 0 and 1.
            Assert.Equal(Enumerable.Range(0, 3).Select(y => strip[(stops[r] + y) % strip.Length]), Shown(game, r));
        }
        string screen = Screen();
        Assert.Contains("PaylineText: 1/1: 3 X Ace PAYS 80 ON LINE 8", screen);
        Assert.Contains("PayoutText: 80", screen);
        Assert.Contains("Stats/Credits: 24,980", screen);
        // Starting credits 25,000, minus the 100 bet, plus the 80 win, gives 24,980, the same
        // figure the Stats text shows.
        Assert.Equal(25000 - 100 + 80, Credits());
        // Once its win has been shown the spin is over: the machine is ready for the next one, and can be left.
        Assert.Equal(SlotState.playingwins, game.state);
        Harness.Wait(2);
        Assert.Equal(SlotState.ready, game.state);
        Assert.True(GameObject.Find("BackButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void HoldingSpinAutospinsUntilATap()
    {
        BaseGame game = Enter("classic01");
        // Holding the pointer down for 2.5 seconds before releasing it turns autoSpin on, where a
        // quick tap would spin once.
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.OnPointerDown pointer"));
        Harness.Wait(2.5f);
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.OnPointerUp pointer"));
        Assert.True(game.autoSpin);
        Assert.Contains("SpinButton/Text: AUTO", Screen());
        Harness.Wait(30);
        // Thirty seconds of autospin must have sent at least three spin requests; the count is put
        // into the failure message.
        int spins = Requests().Count(r => r == "spin");
        Assert.True(spins >= 3, spins + " spins");

        // A tap during autospin stops it. One more spin request may still have been sent (one may
        // already be under way), hence the allowance of one.
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(15);
        Assert.False(game.autoSpin);
        int after = Requests().Count(r => r == "spin");
        Assert.True(after <= spins + 1);
        Assert.Equal(SlotState.ready, game.state);
    }

    [Fact]
    public void ASpinWithTooLittleCreditsOpensKeepPlaying()
    {
        BaseGame game = Enter("classic01");
        // Taking 24,950 from 25,000 leaves 50, below the 100 starting bet.
        Singleton<ApplicationManager>.Instance.API.REMOVECURRENCY(24950, Constants.CURRENCY.CREDITS);
        Harness.Wait(1);
        Assert.Equal(50, Credits());

        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(1);
        Assert.NotNull(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.KEEP_PLAYING));
        Assert.Contains("KEEP_PLAYING/StarterPackRoot/Title: STARTER PACK", Screen());
        // The spin is refused on the client: no spin request is sent, the state stays ready and
        // the credits are untouched.
        Assert.DoesNotContain("spin", Requests());
        Assert.Equal(SlotState.ready, game.state);
        Assert.Equal(50, Credits());

        // A machine whose layout has no payline text stops the spin just the same.
        game.paylineTextLandscape = game.paylineTextPortrait = null;
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(1);
        Assert.DoesNotContain("spin", Requests());
        Assert.Equal(SlotState.ready, game.state);
        Assert.Equal(50, Credits());
    }

    [Fact]
    public void TheBetStepsWithinTheAllowedWagersUpToTheMaxWager()
    {
        BaseGame game = Enter("classic01");
        Assert.Contains("Bet/Amount: 100", Screen());
        // From 100, five increases pass 200, 500 and 1,000, and the later taps change nothing
        // because the max wager is 1,000.
        for (int i = 0; i < 5; i++)
        {
            Assert.Equal("", Commands.Execute("call Bet BetLevel.IncreaseBetLevel"));
        }
        // 1,000 is the max wager: 2,500 is allowed in the room but locked.
        Assert.Contains("Bet/Amount: 1,000", Screen());
        Assert.Null(GameObject.Find("Bet/Plus"));
        Assert.NotNull(GameObject.Find("Bet/Locked"));

        Assert.Equal("", Commands.Execute("call Bet BetLevel.DecreaseBetLevel"));
        Assert.Contains("Bet/Amount: 500", Screen());
        List<JSONNode> outcomes = Outcomes();
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(6);
        // The spin is sent at the lowered wager, and the wallet moves by exactly that wager and
        // the outcome's payout.
        Assert.Equal(500, outcomes.Single()["wager"].AsInt64);
        Assert.Equal(25000 - 500 + outcomes.Single()["payout"].AsInt64, Credits());

        // A max wager above the room's top wager: Plus stops at the top wager.
        Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.MaxWagerAllowed = 10000;
        // From 500, the steps reach 1,000, 2,500 and 5,000, and the remaining taps stay at 5,000,
        // the room's top wager, even though the max is 10,000.
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal("", Commands.Execute("call Bet BetLevel.IncreaseBetLevel"));
        }
        Assert.Contains("Bet/Amount: 5,000", Screen());
    }

    [Fact]
    public void AMachineDataDownloadThatGetsNoReplyStillCallsBack()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        // MACHINE_DATA_URL is static, so it is saved here and restored in the finally block. Later
        // tests in the process then use the real address even if this one throws.
        string url = Constants.MACHINE_DATA_URL;
        bool called = false;
        try
        {
            // Nothing listens on port 1, so the request ends without a response.
            Constants.MACHINE_DATA_URL = "http://127.0.0.1:1/machines/";
            var machine = new Machine("classic01");
            // The callback sets called, which is checked only after the URL is restored. The
            // download has to report back even when no reply comes.
            Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.DownloadGame(machine, Singleton<LobbyData>.Instance.GetMachineData(machine), () => called = true);
            Harness.Wait(2);
        }
        finally
        {
            Constants.MACHINE_DATA_URL = url;
        }
        Assert.True(called);
    }

    [Fact]
    public void ThePayTableOpensOverTheMachineAndCloses()
    {
        BaseGame game = Enter("classic01");
        // The pay table opens under the machine's canvas, and its Pays_SV row lists the kinds the
        // Seven pays for.
        Assert.Equal("", Commands.Execute("call SlotsBaseGame BaseGame.LayoutPayTableDialog"));
        string screen = Screen();
        Assert.Contains("Machine Canvas/Root/PayTableDialog(Clone)/Title: PAYTABLE", screen);
        Assert.Contains("PayTableDialog(Clone)/Pays_SV: Seven: 3, 4, 5 OF A KIND", screen);

        Assert.Equal("", Commands.Execute("call PayTableDialog(Clone) PayTableDialog.OnClose"));
        // After OnClose, no screen text contains PAYTABLE at all.
        Assert.DoesNotContain("PAYTABLE", Screen());
    }

    [Fact]
    public void ASpinOverALevelRaisesTheLevelPaysCoinsRaisesTheMaxBetAndUnlocksAMachine()
    {
        BaseGame game = Enter("classic01");
        Machine sevens = new Machine("sevens02");
        Assert.True(Singleton<LobbyData>.Instance.GetMachineData(sevens).isLocked());
        // Three increases from 100 give a bet of 1,000. The one spin at that bet earns the 1,000
        // XP that reaches level 2.
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal("", Commands.Execute("call Bet BetLevel.IncreaseBetLevel"));
        }
        List<JSONNode> outcomes = Outcomes();
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(12);

        UserData user = Singleton<ApplicationManager>.Instance.User;
        Assert.Equal(1000, user.XP);
        Assert.Equal(2, user.CurrentXPLevel.Level);
        // The wallet holds 25,000, minus the 1,000 wager, plus the spin's payout, plus the
        // level-up's 2,000 coins.
        Assert.Equal(25000 - 1000 + outcomes.Single()["payout"].AsInt64 + 2000, Credits());
        Assert.Equal(2500, Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.MaxWagerAllowed);
        Assert.False(Singleton<LobbyData>.Instance.GetMachineData(sevens).isLocked());
        string screen = Screen();
        Assert.Contains("LevelUpDisplay/Portrait/Content/Master/Level/Number: 2", screen);
        Assert.Contains("LevelUpDisplay/Portrait/Content/Master/Coins/Amount: 2000", screen);
        // The game stays dirty while the level-up display is open. Its collect steps run coins,
        // then bet, then game, and the state leaves dirty once the last step closes the display.
        Assert.Equal(SlotState.dirty, game.state);

        Assert.Equal("", Commands.Execute("call LevelUpDisplay LevelUpDisplay4.CollectCoin"));
        Harness.Wait(2);
        Assert.Contains("Master/Bet/Amount: 2,500", Screen());
        Assert.Equal("", Commands.Execute("call LevelUpDisplay LevelUpDisplay4.CollectBet"));
        Harness.Wait(2);
        Assert.Contains("Master/Game/Title: NEW GAME UNLOCKED", Screen());
        Assert.Equal("", Commands.Execute("call LevelUpDisplay LevelUpDisplay4.CollectGame"));
        Harness.Wait(2);
        Assert.DoesNotContain("LevelUpDisplay", Screen());
        Assert.NotEqual(SlotState.dirty, game.state);

        // The raised max wager takes effect: one increase from 1,000 now reaches 2,500.
        Assert.Equal("", Commands.Execute("call Bet BetLevel.IncreaseBetLevel"));
        Assert.Contains("Bet/Amount: 2,500", Screen());
    }

    [Fact]
    public void PlayOnTheUnlockedMachineGoesBackToTheLobbyAndOpensItFromItsTile()
    {
        Enter("classic01");
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal("", Commands.Execute("call Bet BetLevel.IncreaseBetLevel"));
        }
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(12);
        Assert.Equal("", Commands.Execute("call LevelUpDisplay LevelUpDisplay4.CollectCoin"));
        Harness.Wait(2);
        Assert.Equal("", Commands.Execute("call LevelUpDisplay LevelUpDisplay4.CollectBet"));
        Harness.Wait(2);

        // PlayGame on the unlocked machine leaves classic01 and enters sevens02, so the room
        // requests run enter, leave, enter in that order.
        Assert.Equal("", Commands.Execute("call LevelUpDisplay LevelUpDisplay4.PlayGame"));
        Harness.Wait(20);
        Assert.Equal("sevens02", Singleton<ApplicationManager>.Instance.CurrentRoom.Name);
        Assert.Equal(new[] { "enter_room", "leave_room", "enter_room" }, Requests().Where(r => r == "enter_room" || r == "leave_room"));
        Assert.NotNull(GameObject.Find("SlotsBaseGame"));
        Assert.Null(GameObject.Find("Main Canvas"));
    }

    [Fact]
    public void ThreeBonusSymbolsOpenAPickemThatPaysItsPicks()
    {
        BaseGame game = Enter("bonus01");
        List<JSONNode> outcomes = Outcomes();
        NextStops(5, 5, 5, 0, 0);
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(10);
        Assert.Contains("PickemGame(Clone)/Board/Title: PICK YOUR PRIZES!", Screen());
        Assert.Contains("Board/Picks: 3", Screen());

        // The last win's outcome holds the pickem's prizes. The test expects them to be revealed
        // in this order, whichever pick is pressed.
        JSONNode pick = outcomes.Single()["engine"]["wins"].Children.Last()["outcome"];
        long[] prizes = pick["prize"].Children.Select(p => p["credits"].AsInt64).ToArray();
        foreach (int i in new[] { 4, 0, 2 })
        {
            Assert.Equal("", Commands.Execute("call PickemGame(Clone)/Board/Pick" + i + " Button.Press"));
            Harness.Wait(1.5f);
            // Pressing Pick4 a second time must not spend a pick or add a prize: two picks are
            // left, and the total is still only the first prize.
            if (i == 4)
            {
                Assert.Equal("", Commands.Execute("call PickemGame(Clone)/Board/Pick4 Button.Press"));
                Harness.Wait(1.5f);
                Assert.Contains("Board/Pick4/Prize: " + Localization.GetFormattedNumber(prizes[0]), Screen());
                Assert.Contains("Board/Picks: 2", Screen());
                Assert.Contains("Board/Total: " + Localization.GetFormattedNumber(prizes[0]), Screen());
            }
        }
        // After three picks, the outro total is the sum of all three prizes.
        Assert.Contains("Outro/Total: " + Localization.GetFormattedNumber(prizes.Sum()), Screen());
        Assert.Equal(SlotState.bonusgamesummary, game.state);

        Assert.Equal("", Commands.Execute("call PickemGame(Clone) PickemGame.OnCloseOutro"));
        Harness.Wait(8);
        Assert.Null(GameObject.Find("PickemGame(Clone)"));
        Assert.Equal(SlotState.ready, game.state);
        Assert.Equal(25000 - 100 + outcomes.Single()["payout"].AsInt64, Credits());
        // The spin's payout covers at least the picks' prizes, and the wallet is credited the
        // whole payout.
        Assert.True(outcomes.Single()["payout"].AsInt64 >= prizes.Sum());
    }

    [Fact]
    public void ThreeScattersPlayFreeSpinsOnReelsThatGrow()
    {
        BaseGame game = Enter("bonus01");
        SpriteRenderer cage = GameObject.Find("Cage/CageBackground").GetComponent<SpriteRenderer>();
        float cageHeight = cage.size.y;
        List<JSONNode> outcomes = Outcomes();
        NextStops(12, 12, 12, 0, 0);
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(8);
        Assert.Contains("IntroOutroDialog(Clone)/Intro/Text0: FREE SPINS!", Screen());
        Assert.Contains("IntroOutroDialog(Clone)/Intro/Text2: 5", Screen());
        Assert.True(game.freespinPending);
        Harness.Wait(4);
        Assert.Contains("Intro/PlayButton/Text: PLAY", Screen());

        Assert.Equal("", Commands.Execute("call PlayButton Button.OnPointerClick pointer"));
        var heights = new List<int>();
        // Samples the reel height once a second for at most 60 seconds, stopping early when the
        // outro's YOU WON shows.
        for (int i = 0; i < 60 && !game.freespinPending && Singleton<ApplicationManager>.Instance.EvtQueue != null; i++)
        {
            Harness.Wait(1);
            heights.Add(game.reelHeight);
            if (Screen().Contains("Outro/Text0: YOU WON"))
            {
                break;
            }
        }
        // A height of 4 was seen during the free spins, and the grid is back to 3 rows at the
        // outro.
        Assert.Contains(4, heights);
        // The cage grew with the grid (ExpandingReels).
        Assert.True(cage.size.y > cageHeight);
        Assert.Equal(3, game.reelHeight);
        string screen = Screen();
        long payout = outcomes.Single()["payout"].AsInt64;
        Assert.Contains("IntroOutroDialog(Clone)/Outro/Text2: " + Localization.GetFormattedNumber(payout), screen);
        Assert.Equal(SlotState.bonusgamesummary, game.state);

        Harness.Wait(4);
        Assert.Equal("", Commands.Execute("call OkButton Button.OnPointerClick pointer"));
        Harness.Wait(1);
        Assert.Equal(SlotState.ready, game.state);
        Assert.False(game.freeSpinning);
        Assert.Equal(25000 - 100 + payout, Credits());
        // Once OK is pressed the cage returns to its base height, so the next round's growth
        // starts from the base size.
        Assert.Equal(cageHeight, cage.size.y);

        // The next round grows the cage again from its base size.
        NextStops(12, 12, 12, 0, 0);
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(16);
        Assert.Equal("", Commands.Execute("call PlayButton Button.OnPointerClick pointer"));
        // Waits until the grid grows past 3 rows again, for at most 60 seconds.
        for (int i = 0; i < 60 && game.reelHeight == 3; i++)
        {
            Harness.Wait(1);
        }
        Assert.True(cage.size.y > cageHeight);
    }

    [Fact]
    public void WinningSymbolsTumbleAwayAndTheRefilledReelsPayAtTheMultiplier()
    {
        BaseGame game = Enter("tumble01");
        Assert.True(game.isTumbleGame());
        Assert.DoesNotContain("mobile_log", Requests());
        TumblerMultiplier panel = game.GetComponent<TumblerGame>().multiplierPanel;
        // The multiplier panel sits under the cage's background, and its top panel is shown.
        Assert.Equal("CageBackground", panel.transform.parent.name);
        Assert.True(panel.topPanel.activeSelf);
        List<JSONNode> outcomes = Outcomes();
        // Four aces on line5 [2,1,0,1,2] tumble away (each of the four, the 4th reel's too); the refill shows four
        // queens on line5 (120 credits, x2), which tumble away once more with nothing after.
        NextStops(4, 15, 5, 0, 9);
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        var multipliers = new List<int>();
        // Forty half-second samples cover 20 seconds of tumbling, long enough to see the
        // multiplier at both 2 and 3.
        for (int i = 0; i < 40; i++)
        {
            Harness.Wait(0.5f);
            multipliers.Add(panel.Multiplier);
        }
        Assert.Contains(2, multipliers);
        Assert.Contains(3, multipliers);

        JSONNode first = outcomes.Single()["engine"]["wins"].Children.Last();
        // The tumbles nest: the second tumble is the last win inside the first.
        JSONNode second = first["wins"].Children.Last();
        Assert.Equal(2, first["multiplier"].AsInt);
        Assert.Equal(4, first["wins"][0]["count"].AsInt);
        for (int r = 0; r < 5; r++)
        {
            int[] strip = game.reelStrips[r];
            // The reels end on the strip entries at the second tumble's mutated stops, reel by
            // reel.
            Assert.Equal(second["mutated_stops"][r].Children.Select(n => strip[n.AsInt]), Shown(game, r));
        }
        Assert.Equal(440, outcomes.Single()["payout"].AsInt64);
        Assert.Contains("PayoutText: 440", Screen());
        // 25,000, minus the 100 wager, plus the 440 payout, gives 25,340.
        Assert.Equal(25000 - 100 + 440, Credits());
        Assert.False(game.isTumbling);
    }

    [Fact]
    public void TheBetStartsAtTheLastWagerWhenTheMachineIsEnteredAgain()
    {
        BaseGame game = Enter("classic01");
        // Two increases take the bet from 100 through 200 to 500, and a spin is played at that
        // bet.
        Assert.Equal("", Commands.Execute("call Bet BetLevel.IncreaseBetLevel"));
        Assert.Equal("", Commands.Execute("call Bet BetLevel.IncreaseBetLevel"));
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(6);
        Assert.Equal("", Commands.Execute("call BackButton LobbySpecialItem.GotoLobby"));
        Harness.Wait(5);

        Assert.Equal("", Commands.Execute("call MachineItem_classic01 LobbyItem.DownloadOrPlay"));
        Harness.Wait(5);
        Assert.Contains("Bet/Amount: 500", Screen());
        // Re-entering restores 500, which is index 2 of the wagers 100, 200, 500.
        Assert.Equal(2, Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.CurrentBetLevelIndex);
    }

    [Fact]
    public void ASpinInARoomWithoutWagersSendsThePlayerBackToTheLobby()
    {
        BaseGame game = Enter("classic01");
        // Clearing the current room's allowed wagers leaves a spin with no wager to send. The
        // client then reports the hiccup dialog and sends mobile_log.
        Singleton<LobbyData>.Instance.GetMachineData(Singleton<ApplicationManager>.Instance.CurrentRoom).AllowedWagers.Clear();
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(2);
        Assert.Contains("ONE_BUTTON/Title: Oops! We had a hiccup on our end. Let's go back to the Lobby!", Screen());
        Assert.Contains("mobile_log", Requests());

        // Accepting the dialog sends leave_room and returns to Machines.Lobby.
        Assert.Equal("", Commands.Execute("call PersistentLoader/DialogCanvas/ONE_BUTTON PlainDialog.Accept"));
        Harness.Wait(5);
        Assert.Contains("leave_room", Requests());
        Assert.Equal(Machines.Lobby, Singleton<ApplicationManager>.Instance.CurrentRoom);
    }
}
