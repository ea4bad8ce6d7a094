using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MachineTests
{
    static readonly HttpClient Http = new HttpClient();

    /// <summary>A lobby tile for the machine as the lobby's machine rows hold it: LobbyItem on the tile, its button
    /// and art under "Image".</summary>
    static LobbyItem Tile(string machine)
    {
        GameObject tile = Scenes.Make(GameObject.Find("Main Canvas"), "Tile_" + machine);
        tile.SetActive(false);
        Scenes.Make(tile, "Image", typeof(RawImage), typeof(Button));
        var item = tile.AddComponent<LobbyItem>();
        item.progressMeter = Scenes.Make(item.progress, "Meter", typeof(Image), typeof(PulseColors));
        item.Machine = new Machine(machine);
        item.Model = Singleton<LobbyData>.Instance.GetLobbyItem(item.Machine, LobbyLayoutItem.ITEM_TYPE.MACHINE_ITEM);
        item.MachineInit();
        tile.SetActive(true);
        return item;
    }

    /// <summary>Starts the program and enters the machine from its lobby tile (a tap downloads it, a tap opens it).</summary>
    static BaseGame Enter(string machine)
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        Tile(machine);
        Assert.Equal("", Commands.Execute("call Tile_" + machine + " LobbyItem.DownloadOrPlay"));
        Harness.Wait(1);
        Assert.Equal("", Commands.Execute("call Tile_" + machine + " LobbyItem.DownloadOrPlay"));
        Harness.Wait(5);
        return GameObject.Find("SlotsBaseGame").GetComponent<BaseGame>();
    }

    /// <summary>The server's test hook: the next spin stops there.</summary>
    static void NextStops(params int[] stops)
    {
        var body = new StringContent("{\"stops\":[" + string.Join(",", stops) + "]}");
        Http.PostAsync(Harness.Server.BaseUrl + "control/spin", body).Result.EnsureSuccessStatusCode();
    }

    static List<string> Requests()
    {
        string json = Http.GetStringAsync(Harness.Server.BaseUrl + "control/requests").Result;
        return JSON.Parse(json)["requests"].Children.Select(n => (string)n).ToList();
    }

    /// <summary>The data of every SPIN_OUTCOME the client receives from now on.</summary>
    static List<JSONNode> Outcomes()
    {
        var outcomes = new List<JSONNode>();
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
        return Enumerable.Range(0, game.reelHeight).Select(y => game.reels[reel].symbols[y + game.numEdgeSymbols].GetComponent<SlotSymbol>().symbolIndex).ToArray();
    }

    static string Screen()
    {
        return Commands.Screen();
    }

    [Fact]
    public void J4_ATileDownloadsOpensLeavesAndDeletesItsMachine()
    {
        Caching.ClearCache();
        Harness.StartWithServer();
        Harness.Wait(5);
        LobbyItem tile = Tile("classic01");

        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.DownloadOrPlay"));
        Harness.Wait(1);
        MachineData data = Singleton<LobbyData>.Instance.GetMachineData(tile.Machine);
        Assert.Equal(MachineData.CACHE_STATUS.CACHED, data.MachineStatus);
        Assert.Contains("Tile_classic01/Downloading: Ready to Play!", Screen());
        Assert.DoesNotContain("enter_room", Requests());

        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.DownloadOrPlay"));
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
        Assert.Null(GameObject.Find("Main Canvas"));

        Assert.Equal("", Commands.Execute("call BackButton LobbySpecialItem.GotoLobby"));
        Harness.Wait(5);
        Assert.Contains("leave_room", Requests());
        Assert.Equal(Machines.Lobby, Singleton<ApplicationManager>.Instance.CurrentRoom);
        Assert.Null(GameObject.Find("SlotsBaseGame"));

        tile = Tile("classic01");
        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.ShowDelete"));
        Assert.True(tile.Close.activeSelf);
        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.DeleteGame"));
        Assert.Contains("YESNO/Title: Are you sure you want to delete Classic Sevens ?", Screen());
        Assert.Equal("", Commands.Execute("call PersistentLoader/DialogCanvas/YESNO PlainDialog.Accept"));
        Harness.Wait(1);
        Assert.False(Singleton<LobbyData>.Instance.GetMachineData(tile.Machine).isCached());
    }

    [Fact]
    public void J5_ASpinTakesTheWagerStopsOnTheServersStopsAndPaysItsWin()
    {
        BaseGame game = Enter("classic01");
        int[] stops = { 15, 3, 15, 6, 16 };
        NextStops(stops);

        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(0.1f);
        Assert.Equal(SlotState.spinning, game.state);
        Harness.Wait(6);

        // line8 [1,0,0,0,1]: WD, A, A, BR: three aces pay 80 credits at the 100 bet.
        for (int r = 0; r < 5; r++)
        {
            int[] strip = game.reelStrips[r];
            Assert.Equal(Enumerable.Range(0, 3).Select(y => strip[(stops[r] + y) % strip.Length]), Shown(game, r));
        }
        string screen = Screen();
        Assert.Contains("PaylineText: 1/1: 3 X Ace PAYS 80 ON LINE 8", screen);
        Assert.Contains("PayoutText: 80", screen);
        Assert.Contains("Stats/Credits: 24,980", screen);
        Assert.Equal(25000 - 100 + 80, Credits());
    }

    [Fact]
    public void J5_HoldingSpinAutospinsUntilATap()
    {
        BaseGame game = Enter("classic01");
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.OnPointerDown pointer"));
        Harness.Wait(2.5f);
        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.OnPointerUp pointer"));
        Assert.True(game.autoSpin);
        Assert.Contains("SpinButton/Text: AUTO", Screen());
        Harness.Wait(30);
        int spins = Requests().Count(r => r == "spin");
        Assert.True(spins >= 3, spins + " spins");

        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(15);
        Assert.False(game.autoSpin);
        int after = Requests().Count(r => r == "spin");
        Assert.True(after <= spins + 1);
        Assert.Equal(SlotState.playingwins, game.state);
    }

    [Fact]
    public void J5_ASpinWithTooLittleCreditsOpensKeepPlaying()
    {
        BaseGame game = Enter("classic01");
        Singleton<ApplicationManager>.Instance.API.REMOVECURRENCY(24950, Constants.CURRENCY.CREDITS);
        Harness.Wait(1);
        Assert.Equal(50, Credits());

        Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
        Harness.Wait(1);
        Assert.NotNull(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.KEEP_PLAYING));
        Assert.DoesNotContain("spin", Requests());
        Assert.Equal(SlotState.ready, game.state);
        Assert.Equal(50, Credits());
    }

    [Fact]
    public void J6_TheBetStepsWithinTheAllowedWagersUpToTheMaxWager()
    {
        BaseGame game = Enter("classic01");
        Assert.Contains("Bet/Amount: 100", Screen());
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
        Assert.Equal(500, outcomes.Single()["wager"].AsInt64);
        Assert.Equal(25000 - 500 + outcomes.Single()["payout"].AsInt64, Credits());
    }
}
