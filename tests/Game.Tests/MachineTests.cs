using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MachineTests
{
    /// <summary>A lobby tile for the machine as the lobby's machine rows hold it: LobbyItem on the tile, its button and
    /// art under "Image".</summary>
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

    [Fact]
    public void Debug()
    {
        Caching.ClearCache();
        Harness.StartWithServer();
        Harness.Wait(5);
        LobbyItem tile = Tile("classic01");
        Harness.Wait(1);
        System.Console.WriteLine("SCREEN1\n" + Commands.Screen());
        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.DownloadOrPlay"));
        Harness.Wait(2);
        System.Console.WriteLine("SCREEN2\n" + Commands.Screen());
        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.DownloadOrPlay"));
        Harness.Wait(10);
        System.Console.WriteLine("SCREEN3\n" + Commands.Screen());
        Assert.Equal("", Commands.Execute("call BackButton LobbySpecialItem.GotoLobby"));
        Harness.Wait(5);
        System.Console.WriteLine("SCREEN4\n" + Commands.Screen());
        tile = Tile("classic01");
        Harness.Wait(1);
        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.ShowDelete"));
        Harness.Wait(1);
        Assert.Equal("", Commands.Execute("call Tile_classic01 LobbyItem.DeleteGame"));
        Harness.Wait(1);
        System.Console.WriteLine("SCREEN5\n" + Commands.Screen());
        Assert.Equal("", Commands.Execute("call PersistentLoader/DialogCanvas/YESNO PlainDialog.Accept"));
        Harness.Wait(3);
        System.Console.WriteLine("SCREEN6\n" + Commands.Screen());
    }
}
