// The machine's asset bundle in its plainest form: blank art holding the components AssetBundleInitializer takes from
// it, under the asset names it asks for (AssetBundle.LoadAsset returns what is registered under a name). Built for the
// machine being entered, from its math file: one prefab per symbol, the init prefab, SlotWins, the pay table, the
// intro/outro dialog, the pick'em board; what a plain machine's bundle does not hold is registered as missing.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void RegisterMachineBundle(string machine)
    {
        string dir = "Assets/Art/Machines/" + machine + "/";
        GameDataLoader loader = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent;
        GameData game;
        string baseName = loader.getBaseGame();
        loader.GameData.TryGetValue(baseName ?? "", out game);

        EngineLoop.RegisterResource(dir + "_INIT_PREFAB.prefab", () => Prefab("_INIT_PREFAB", typeof(ASBInitData)));

        // One prefab per symbol of every game of the machine ("*" uses the Winbox prefab), a sprite of 1.28 units.
        foreach (string symbol in loader.GameData.Values.SelectMany(g => g.Symbols).Distinct())
        {
            string name = symbol == "*" ? "Winbox" : symbol;
            EngineLoop.RegisterResource(dir + "Symbols/Prefabs/" + name + ".prefab", () => SymbolPrefab(name));
        }

        EngineLoop.RegisterResource(dir + "SlotWins.prefab", () =>
        {
            GameObject go = Prefab("SlotWins", typeof(SlotWins));
            var wins = go.GetComponent<SlotWins>();
            wins.particles = null;
            wins.winLinePrefab.AddComponent<LineRenderer>();
            return go;
        });

        // Not in a plain machine's bundle.
        foreach (string missing in new[] { "Symbols/Prefabs/ReelAnticipation.prefab", "Symbols/Prefabs/Disappear.prefab",
            "Symbols/Prefabs/MutationMultiplier.prefab", "Symbols/Prefabs/LockedRow.prefab", "UI/IntroOutroDialog.prefab",
            "ReelOverlay.prefab", "UI/PickemGame.prefab", "UI/PayTableDialog.prefab", "RandomExpandingReels.prefab",
            "SpecialEffects.prefab", "Topper.prefab", "Audio/MachineSounds.prefab", "BackgroundAnimation.prefab",
            "UI/Landscape_IntroOutroDialog.prefab", "UI/Landscape_PickemGame.prefab" })
        {
            EngineLoop.RegisterResource(dir + missing, () => null);
        }
    }

    /// <summary>A prefab: a GameObject with the given components (made in asset mode, so nothing runs).</summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject SymbolPrefab(string symbol)
    {
        GameObject go = Prefab(symbol, typeof(SpriteRenderer));
        go.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(128, 128), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f);
        return go;
    }
}
