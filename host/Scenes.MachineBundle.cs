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

        EngineLoop.RegisterResource(dir + "_INIT_PREFAB.prefab", () => BundlePrefab("_INIT_PREFAB", typeof(ASBInitData)));

        // One prefab per symbol of every game of the machine ("*" uses the Winbox prefab), a sprite of 1.28 units.
        foreach (string symbol in loader.GameData.Values.SelectMany(g => g.Symbols).Distinct())
        {
            string name = symbol == "*" ? "Winbox" : symbol;
            EngineLoop.RegisterResource(dir + "Symbols/Prefabs/" + name + ".prefab", () => BundleSymbol(name));
        }

        EngineLoop.RegisterResource(dir + "SlotWins.prefab", () =>
        {
            GameObject go = BundlePrefab("SlotWins", typeof(SlotWins));
            var wins = go.GetComponent<SlotWins>();
            wins.particles = null;
            wins.payLineText = null;
            wins.winLinePrefab.AddComponent<LineRenderer>();
            MachineTidy(wins);
            return go;
        });
        EngineLoop.RegisterResource(dir + "UI/PayTableDialog.prefab", () => BundlePayTable(loader, game));

        // A machine's feature parts: the free spins' intro/outro and the locked rows their reels grow into, the
        // pick'em board, the tumbles' multiplier and disappearing symbols.
        bool freeSpins = loader.getFeatureGame() != null;
        bool pickem = game != null && game.Paytables.Any(p => p.prize_feature_name == "pick_game");
        bool tumbles = game != null && game.Mutations != null;
        EngineLoop.RegisterResource(dir + "UI/IntroOutroDialog.prefab", () => freeSpins ? BundleIntroOutro() : null);
        EngineLoop.RegisterResource(dir + "Symbols/Prefabs/LockedRow.prefab", () => freeSpins ? BundleLockedRow() : null);
        EngineLoop.RegisterResource(dir + "UI/PickemGame.prefab", () => pickem ? BundlePickem() : null);
        EngineLoop.RegisterResource(dir + "Symbols/Prefabs/MutationMultiplier.prefab", () => tumbles ? BundleMultiplier() : null);
        EngineLoop.RegisterResource(dir + "Symbols/Prefabs/Disappear.prefab", () => tumbles ? BundlePrefab("Disappear") : null);

        // Not in these machines' bundles.
        foreach (string missing in new[] { "Symbols/Prefabs/ReelAnticipation.prefab", "ReelOverlay.prefab",
            "RandomExpandingReels.prefab", "SpecialEffects.prefab", "Topper.prefab", "Audio/MachineSounds.prefab",
            "BackgroundAnimation.prefab", "UI/Landscape_IntroOutroDialog.prefab", "UI/Landscape_PickemGame.prefab" })
        {
            EngineLoop.RegisterResource(dir + missing, () => null);
        }
    }

    /// <summary>The pay table: a page per machine with each symbol's paying combinations, and a close button
    /// (PayTableDialog.OnClose).</summary>
    static GameObject BundlePayTable(GameDataLoader loader, GameData game)
    {
        GameObject go = BundlePrefab("PayTableDialog", typeof(PayTableDialog));
        TextLabel(go, "Title", "PAYTABLE");
        if (game != null)
        {
            CommonSymbols names = loader.commonSymbols;
            foreach (var pays in game.Paytables.GroupBy(p => p.symbol))
            {
                string symbol = game.Symbols[pays.Key];
                string name = names != null ? names.getCommonName(symbol) : symbol;
                string what = string.Join(", ", pays.Select(p => p.kind + (p.prize_feature_name != null ? " " + p.prize_feature_name.Replace('_', ' ').ToUpper() : "")));
                TextLabel(go, "Pays_" + symbol, name + ": " + what + " OF A KIND");
            }
        }
        TextLabel(BundlePrefab("CloseButton", typeof(Image), typeof(Button)), "Text", "CLOSE").transform.SetParent(go.transform, false);
        return go;
    }

    /// <summary>The free spins' intro (play button) and outro (ok button), which slide the reels off and back on; the
    /// dialog's fields are its parts.</summary>
    static GameObject BundleIntroOutro()
    {
        GameObject go = BundlePrefab("IntroOutroDialog", typeof(IntroOutroDialog));
        var d = go.GetComponent<IntroOutroDialog>();
        d.intro_animation_prefab = null;
        d.slideReelsOff = true;
        BundlePanel(d.intro_overlay, "Intro", d.intro_button, "PlayButton",
            (d.intro_tmpt_main1, "FREE SPINS!"), (d.intro_tmpt_main2, ""), (d.intro_tmpt_amt, ""), (d.intro_tmpt_sub, "GOOD LUCK!"));
        BundlePart(d.intro_button_play.gameObject, "Text", d.intro_button, "PLAY");
        BundlePanel(d.outro_overlay, "Outro", d.outro_button, "OkButton",
            (d.outro_tmpt_main1, "YOU WON"), (d.outro_tmpt_main2, ""), (d.outro_tmpt_amt, ""), (d.outro_tmpt_sub, "IN FREE SPINS"));
        BundlePart(d.outro_button_ok.gameObject, "Text", d.outro_button, "OK");
        return go;
    }

    /// <summary>The pick'em: a board of six picks (Button, Image, the prize text under it, PickTile) with the picks left
    /// and the total, and the outro with its total and ok button.</summary>
    static GameObject BundlePickem()
    {
        GameObject go = BundlePrefab("PickemGame", typeof(PickemGame));
        var p = go.GetComponent<PickemGame>();
        GameObject board = p.pickemPanel;
        board.name = "Board";
        BundlePart(p.gameTmptMain1.gameObject, "Title", board, "PICK YOUR PRIZES!");
        BundlePart(p.gameTmptMain2.gameObject, "Subtitle", board, "");
        BundlePart(p.gameTmptSub.gameObject, "PicksLabel", board, "PICKS LEFT");
        BundlePart(p.gameTmptPicks.gameObject, "Picks", board, "");
        BundlePart(p.gameTmptAmt.gameObject, "Total", board, "");
        for (int i = 0; i < 6; i++)
        {
            GameObject pick = BundlePrefab("Pick" + i, typeof(Image), typeof(Button), typeof(PickTile));
            pick.transform.SetParent(board.transform, false);
            TextLabel(pick, "Prize", "");
            p.picks.Add(pick);
        }
        GameObject outro = p.outroPanel;
        outro.name = "Outro";
        BundlePart(p.outroTmptMain1.gameObject, "Title", outro, "BONUS WIN");
        BundlePart(p.outroTmptSub.gameObject, "Subtitle", outro, "");
        BundlePart(p.outroTmptAmt.gameObject, "Total", outro, "");
        GameObject ok = BundlePrefab("OkButton", typeof(Image), typeof(Button));
        ok.transform.SetParent(outro.transform, false);
        BundlePart(p.outroButtonOk.gameObject, "Text", ok, "OK");
        return go;
    }

    /// <summary>A locked row over the cage: its chains, background, animation and particles.</summary>
    static GameObject BundleLockedRow()
    {
        GameObject go = BundlePrefab("LockedRow");
        foreach (string part in new[] { "locked-chain-left", "locked-chain-right", "lockedrow-bg", "lockedrow-anim", "lockedrow-particles" })
        {
            BundlePrefab(part, typeof(SpriteRenderer)).transform.SetParent(go.transform, false);
        }
        return go;
    }

    /// <summary>The tumble multiplier's top, left and right panels, each with an off and an on sign per
    /// multiplier.</summary>
    static GameObject BundleMultiplier()
    {
        GameObject go = BundlePrefab("MutationMultiplier", typeof(TumblerMultiplier));
        var m = go.GetComponent<TumblerMultiplier>();
        GameObject[] panels = { m.topPanel, m.leftPanel, m.rightPanel };
        Func<string, GameObject[]> signs = name => panels.Select(panel =>
        {
            GameObject sign = BundlePrefab(name);
            sign.transform.SetParent(panel.transform, false);
            return sign;
        }).ToArray();
        m.X1_offs = signs("X1_off"); m.X1_ons = signs("X1_on");
        m.X2_offs = signs("X2_off"); m.X2_ons = signs("X2_on");
        m.X3_offs = signs("X3_off"); m.X3_ons = signs("X3_on");
        m.X4_offs = signs("X4_off"); m.X4_ons = signs("X4_on");
        return go;
    }

    /// <summary>An overlay (a Button over its panel) holding its texts and its button.</summary>
    static void BundlePanel(GameObject panel, string name, GameObject button, string buttonName, params (TextMeshProUGUI text, string value)[] texts)
    {
        panel.name = name;
        panel.AddComponent<Image>();
        panel.AddComponent<Button>();
        int i = 0;
        foreach (var t in texts)
        {
            BundlePart(t.text.gameObject, "Text" + i++, panel, t.value);
        }
        button.name = buttonName;
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        button.transform.SetParent(panel.transform, false);
    }

    /// <summary>A text part of a prefab (made for its field) put in its place with its default text.</summary>
    static void BundlePart(GameObject part, string name, GameObject parent, string text)
    {
        part.name = name;
        part.transform.SetParent(parent.transform, false);
        part.GetComponent<TMP_Text>().text = text;
    }

    /// <summary>A prefab: a GameObject with the given components (made in asset mode, so nothing runs).</summary>
    static GameObject BundlePrefab(string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static GameObject BundleSymbol(string symbol)
    {
        GameObject go = BundlePrefab(symbol, typeof(SpriteRenderer));
        go.GetComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(128, 128), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f);
        return go;
    }
}

/// <summary>
/// The pick'em prefab's wiring of a pick tile's button: a tap picks that tile's index (PickemGame.OnPickItem). Added on
/// the board's copy when it wakes, as the stand-in's Instantiate copies no listeners. Typed: `call
/// PickemGame(Clone)/Board/Pick2 Button.Press`.
/// </summary>
public class PickTile : MonoBehaviour
{
    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(() =>
        {
            PickemGame game = GetComponentInParent<PickemGame>();
            game.OnPickItem(game.picks.IndexOf(gameObject).ToString());
        });
    }
}
