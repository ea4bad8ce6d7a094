// The bonus area's scene parts, in their plainest form: the Bonus tab (BonusLobby with its bonus tiles), the Hearts
// tab's prefabs (HeartLayoutCreator), the mini games of "ScriptableObjects/Asset/MiniGames" (the daily wheel, the
// two-hour gift with and without its multiplier wheel), what the heart machine, keep-playing and buy page dialogs hold
// beyond their components, and the heart-friends navigation step's list. Art is blank; where a part
// would show a picture with words on it (a tile, a button), it holds a plain text instead.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static partial class Scenes
{
    /// <summary>The prefabs and Resources of the bonus area (called from Register).</summary>
    static void RegisterBonusResources()
    {
        EngineLoop.RegisterResource("ScriptableObjects/Asset/MiniGames", BonusArea.MiniGames);
        EngineLoop.RegisterResource("host/WheelMiniGame", BonusArea.WheelMiniGame);
        EngineLoop.RegisterResource("host/TwoHourMiniGame", () => BonusArea.TwoHourMiniGame("TwoHourMiniGame", false));
        EngineLoop.RegisterResource("host/TwoHourMultiplierMiniGame", () => BonusArea.TwoHourMiniGame("TwoHourMultiplierMiniGame", true));
        EngineLoop.RegisterResource("host/HeartMachineBaseGame", BonusArea.HeartMachineBaseGame);
        EngineLoop.RegisterResource("host/HeartRow", BonusArea.HeartRow);
        EngineLoop.RegisterResource("host/HeartGame", BonusArea.HeartGame);
        EngineLoop.RegisterResource("host/HeartMarqueeRow", () => Make(null, "HeartMarqueeRow"));
        EngineLoop.RegisterResource("host/HeartMailbox", BonusArea.HeartMailbox);
        EngineLoop.RegisterResource("host/HeartMailboxEmpty", () => TextLabel(Make(null, "HeartMailboxEmpty"), "Text", "NO HEARTS YET"));
        EngineLoop.RegisterResource("host/HeartLobbyFriend", BonusArea.HeartLobbyFriend);
        EngineLoop.RegisterResource("host/CommunityHearts", BonusArea.CommunityHearts);
        EngineLoop.RegisterResource("host/HeartFriendRow", BonusArea.HeartFriendRow);
        EngineLoop.RegisterResource("host/TwoHourMultiplierRow", BonusArea.TwoHourMultiplierRow);
    }

    /// <summary>"Loading": the prefabs of the heart machine, keep-playing, buy page, no-video and multiplier upsell dialogs, and the heart-friends step's list (called from BuildLoading).</summary>
    static void BonusLoadingParts(GameObject nav, GameObject loader)
    {
        foreach (DialogData.DIALOG d in new[] { DialogData.DIALOG.HEART_MACHINE_1_DIALOG, DialogData.DIALOG.HEART_MACHINE_2_DIALOG, DialogData.DIALOG.HEART_MACHINE_3_DIALOG })
        {
            DialogPrefab<HeartMachineDialog>(d, BonusArea.HeartMachineDialogParts);
        }
        DialogPrefab<KeepPlayingDialog>(DialogData.DIALOG.KEEP_PLAYING, BonusArea.KeepPlayingParts);
        DialogPrefab<BuyPageDialog>(DialogData.DIALOG.BUY_PAGE, BonusArea.BuyPageParts, typeof(BuyPageOffers));
        DialogPrefab<PlainDialog>(DialogData.DIALOG.WATCH_TO_EARN_NO_ADS, (go, d) => d.Title.text = "NO VIDEO RIGHT NOW");
        DialogPrefab<BuyMultiplierUpsellDialog>(DialogData.DIALOG.BUY_MULTIPLIER_UPSELL, (go, d) => TextLabel(go.GetComponent<BuyPageTwoHourMultiplierData>().BuyButton.gameObject, "Text", "BUY"), typeof(BuyPageTwoHourMultiplierData));
        BonusArea.HeartFriendsStep(nav.transform.Find(NavigationManager.NAV_STEPS.STEP_SHOW_HEART_FRIENDS.ToString()).gameObject);
    }

    /// <summary>"Lobby": the Bonus tab's tiles and the Hearts tab's prefabs (called from BuildLobby).</summary>
    static void BonusLobbyParts(LobbyCreator lobby)
    {
        var hearts = lobby.GetComponent<HeartLayoutCreator>();
        hearts.ScrollRect = lobby.HeartScrollRect;
        hearts.HeartRowPrefab = Resources.Load<GameObject>("host/HeartRow");
        hearts.HeartGamesPrefab = Resources.Load<GameObject>("host/HeartGame");
        hearts.HeartMarqueeRowPrefab = Resources.Load<GameObject>("host/HeartMarqueeRow");
        hearts.HeartMarqueeMailboxPrefab = Resources.Load<GameObject>("host/HeartMailbox");
        hearts.HeartMarqueeMailboxEmpty = Resources.Load<GameObject>("host/HeartMailboxEmpty");
        hearts.HeartMarqueeMailboxBasicUser = hearts.HeartMarqueeMailboxEmpty;
        hearts.HeartLobbyFriendPrefab = Resources.Load<GameObject>("host/HeartLobbyFriend");
        hearts.CommunityHeartsPrefab = Resources.Load<GameObject>("host/CommunityHearts");
        foreach (GameObject blank in new[] { "HeartRowPrefab", "HeartGamesPrefab", "HeartMarqueeRowPrefab", "HeartMarqueeMailboxPrefab",
            "HeartMarqueeMailboxBasicUser", "HeartMarqueeMailboxEmpty", "HeartLobbyFriendPrefab", "CommunityHeartsPrefab" }
            .Select(n => lobby.transform.Find(n)).Where(t => t != null).Select(t => t.gameObject))
        {
            UnityEngine.Object.Destroy(blank);
        }

        // The tab's view is hidden until the Bonus tab shows it; BonusLobby wakes up then, with its tiles in place.
        GameObject view = lobby.BonusScrollRect.gameObject;
        view.SetActive(false);
        BonusArea.BonusTiles(view.AddComponent<BonusLobby>(), lobby.BonusScrollRect.content);
    }

    /// <summary>The bonus area's builders, apart from the Scenes helpers of other areas.</summary>
    static class BonusArea
    {

        /// <summary>go, moved under parent, with a button and a text child "Text".</summary>
        static GameObject Tile(GameObject go, Transform parent, string text)
        {
            go.transform.SetParent(parent, false);
            if (go.GetComponent<Button>() == null)
            {
                go.AddComponent<Button>();
            }
            return TextLabel(go, "Text", text);
        }

        static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(128, 128), new Rect(0f, 0f, 128f, 128f), new Vector2(0.5f, 0.5f), 100f);
        }

        #region Bonus tab

        /// <summary>
        /// The tiles in the tab's list: shop, starter pack shop, daily wheel, two-hour gift (plain and with a running
        /// multiplier), starter-pack drip and watch-to-earn, each with its ready button and its countdown button.
        /// </summary>
        public static void BonusTiles(BonusLobby b, Transform content)
        {
            Tile(b.BonusShop, content, "SHOP");
            Tile(b.BonusShopStarterPack, content, "STARTER PACK");

            b.BonusDailyWheel.transform.SetParent(content, false);
            b.BonusDailyWheel.AddComponent<Canvas>();
            TextLabel(b.BonusDailyWheel, "Title", "DAILY WHEEL");
            Tile(b.WheelActiveButton, b.BonusDailyWheel.transform, "SPIN");
            Tile(b.WheelInactiveButton, b.BonusDailyWheel.transform, "");
            Under(b.WheelInactiveButton, b.tmptWheelTimer);
            UnityEngine.Object.Destroy(b.WheelInactiveButton.transform.Find("Text").gameObject);

            b.BonusHourlyComp.transform.SetParent(content, false);
            Make(b.BonusHourlyComp, "Frame", typeof(Image));
            TextLabel(b.BonusHourlyComp, "Title", "2 HOUR BONUS");
            b.NoMultiplierGO.transform.SetParent(b.BonusHourlyComp.transform, false);
            b.MultiplierBoostGO.transform.SetParent(b.BonusHourlyComp.transform, false);
            // The plain buttons stand beside the two sets: OpenHourlyComp shows its "Loading ..." on them whichever set shows.
            Tile(b.HourlyCompActiveButton, b.BonusHourlyComp.transform, "COLLECT");
            Tile(b.HourlyCompInactiveButton, b.BonusHourlyComp.transform, "");
            Under(b.HourlyCompInactiveButton, b.tmptHourlyTimer);
            UnityEngine.Object.Destroy(b.HourlyCompInactiveButton.transform.Find("Text").gameObject);
            Tile(b.MultiplierHourlyCompActiveButton, b.MultiplierBoostGO.transform, "COLLECT");
            Tile(b.MultiplierHourlyCompInactiveButton, b.MultiplierBoostGO.transform, "");
            Under(b.MultiplierHourlyCompInactiveButton, b.tmptHourlyMultiplierTimer);
            UnityEngine.Object.Destroy(b.MultiplierHourlyCompInactiveButton.transform.Find("Text").gameObject);
            Under(b.MultiplierBoostGO, b.tmptMultiplierTimeLeft);

            b.BonusStarterPack.transform.SetParent(content, false);
            TextLabel(b.BonusStarterPack, "Title", "STARTER PACK BONUS");
            Under(b.BonusStarterPack, b.tmptSPDaysRem);
            Tile(b.StarterPackActiveButton, b.BonusStarterPack.transform, "COLLECT");
            Tile(b.StarterPackInactiveButton, b.BonusStarterPack.transform, "");
            Under(b.StarterPackInactiveButton, b.tmptSPTimer);
            UnityEngine.Object.Destroy(b.StarterPackInactiveButton.transform.Find("Text").gameObject);

            b.BonusW2E.transform.SetParent(content, false);
            TextLabel(b.BonusW2E, "Title", "WATCH & EARN");
            Tile(b.W2EActiveButton, b.BonusW2E.transform, "WATCH VIDEO");
            Tile(b.W2EInactiveButton, b.BonusW2E.transform, "NO VIDEO RIGHT NOW");

            b.CoinTrail.AddComponent<Image>();
            b.CoinTrail.AddComponent<TweenAnimation>();
            b.CoinTrail.SetActive(false);
            b.FTUEOverlay.SetActive(false);
        }

        #endregion

        #region Mini games

        public static UnityEngine.Object MiniGames()
        {
            var so = ScriptableObject.CreateInstance<MiniGamesScriptable>();
            so.name = "MiniGames";
            so.WheelMiniGamePrefab = Resources.Load<GameObject>("host/WheelMiniGame");
            so.TwoHourMiniGamePrefab = Resources.Load<GameObject>("host/TwoHourMiniGame");
            so.TwoHourPrefabWithMultiplier = Resources.Load<GameObject>("host/TwoHourMultiplierMiniGame");
            return so;
        }

        /// <summary>The daily wheel: the wheel, the coins it landed on, the button the player taps to spin it.</summary>
        public static GameObject WheelMiniGame()
        {
            GameObject go = Make(null, "WheelMiniGame", typeof(CanvasGroup), typeof(WheelManager));
            var wheel = go.GetComponent<WheelManager>();
            TextLabel(wheel.SpinWheelButton.gameObject, "Text", "SPIN");
            return go;
        }

        /// <summary>
        /// The two-hour gift: the gift to tap, the rewards it shows (coins, hearts, heart grams), the collect button and the
        /// coin trail; withWheel adds the multiplier wheel with its multiplier text.
        /// </summary>
        public static GameObject TwoHourMiniGame(string name, bool withWheel)
        {
            GameObject go = Make(null, name, typeof(CanvasGroup), typeof(TweenAnimation), typeof(DailyCompDisplay));
            var display = go.GetComponent<DailyCompDisplay>();
            display.tweenAnimation = go.GetComponent<TweenAnimation>();
            TextLabel(display.GiftButton.gameObject, "Text", "OPEN");
            display.CoinTrail.AddComponent<Image>();
            Tile(display.CollectButton, go.transform, "COLLECT");
            if (withWheel)
            {
                var wheel = go.AddComponent<WheelManager>();
                Under(wheel.Wheel.gameObject, wheel.CoinAmount);
            }
            return go;
        }

        #endregion

        #region Hearts tab

        /// <summary>HeartLayoutCreator's games row: "Parent/Text" (the row's title) and "Parent/Games", the exchanges' list.</summary>
        public static GameObject HeartRow()
        {
            GameObject row = Make(null, "HeartRow");
            GameObject parent = TextLabel(Make(row, "Parent"), "Text", "");
            GameObject games = Make(parent, "Games", typeof(ScrollRect), typeof(ScrollConflictManager));
            var scroll = games.GetComponent<ScrollRect>();
            scroll.viewport = Make(games, "Viewport").GetComponent<RectTransform>();
            scroll.content = Make(scroll.viewport.gameObject, "Content").GetComponent<RectTransform>();
            scroll.vertical = false;
            return row;
        }

        /// <summary>
        /// A heart machine's tile (LobbyItem): "Image" (its art), "Button" with "Button/Text" (its price, the chest that
        /// spins the machine), "ComingSoon" and "Locked" with "Locked/Text" (the lock's countdown).
        /// </summary>
        public static GameObject HeartGame()
        {
            GameObject go = Make(null, "HeartGame");
            var item = go.AddComponent<LobbyItem>();
            go.AddComponent<TileName>();
            Make(go, "Image", typeof(RawImage));
            TextLabel(Make(go, "Button", typeof(Button)), "Text", "");
            TextLabel(Make(go, "ComingSoon"), "Text", "COMING SOON");
            item.buttonTimer.name = "Text";
            item.buttonTimer.transform.SetParent(Make(go, "Locked").transform, false);
            return go;
        }

        /// <summary>The inbox with senders: "Mailbox/ScrollView", the list of who sent hearts.</summary>
        public static GameObject HeartMailbox()
        {
            GameObject go = Make(null, "HeartMailbox");
            GameObject list = Make(Make(go, "Mailbox"), "ScrollView", typeof(ScrollRect), typeof(ScrollConflictManager));
            var scroll = list.GetComponent<ScrollRect>();
            scroll.viewport = Make(list, "Viewport").GetComponent<RectTransform>();
            scroll.content = Make(scroll.viewport.gameObject, "Content", typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
            return go;
        }

        /// <summary>A sender in the inbox (NotifFeedData): the message with the name, the picture ("FriendImage/PlayerProfile/Frame" opens the profile), the day ("Time").</summary>
        public static GameObject HeartLobbyFriend()
        {
            GameObject go = Make(null, "HeartLobbyFriend", typeof(CanvasGroup));
            Make(Make(Make(go, "FriendImage"), "PlayerProfile"), "Frame", typeof(Button));
            TextLabel(go, "Time", "");
            FriendRowParts(go.AddComponent<NotifFeedData>());
            go.GetComponent<NotifFeedData>().GrayHeartButton.gameObject.SetActive(false);
            go.GetComponent<NotifFeedData>().RedHeartButton.gameObject.SetActive(false);
            return go;
        }

        /// <summary>The community panel: the button that opens the friends to send hearts to.</summary>
        public static GameObject CommunityHearts()
        {
            GameObject go = Make(null, "CommunityHearts");
            TextLabel(go, "Title", "SEND HEARTS TO YOUR FRIENDS");
            TextLabel(Make(go, "SendHearts", typeof(Button)), "Text", "SEND HEARTS");
            return go;
        }

        /// <summary>A friend's row: the name as text, a picture, and the gray (not chosen) and red (chosen or sent) hearts.</summary>
        static void FriendRowParts(FriendData f)
        {
            f.Name.AddComponent<TextMeshProUGUI>();
            f.ProfilePic.AddComponent<RawImage>();
            TextLabel(f.GrayHeartButton.gameObject, "Text", "\u2661");
            TextLabel(f.RedHeartButton.gameObject, "Text", "\u2665");
            f.AddFriend.SetActive(false);
            f.AlreadyFriend.SetActive(false);
            f.PendingFriend.SetActive(false);
            f.AcceptButton.gameObject.SetActive(false);
            f.IgnoreButton.gameObject.SetActive(false);
            f.RequestText.gameObject.SetActive(false);
        }

        /// <summary>A row of the heart-friends list (FriendListSRIA's item).</summary>
        public static GameObject HeartFriendRow()
        {
            GameObject go = Make(null, "HeartFriendRow", typeof(CanvasGroup));
            FriendRowParts(go.AddComponent<FriendData>());
            return go;
        }

        /// <summary>
        /// The heart-friends step: the hearts left to send, the send button ("Text" child, a canvas group that the
        /// step turns on and off) and the friends list (FriendListSRIA asking get_gifting_friends).
        /// </summary>
        public static void HeartFriendsStep(GameObject step)
        {
            // NavStepShowHeartFriendsData (internal to the game) holds the step's children of these names.
            GameObject send = step.transform.Find("SendHeartButton").gameObject;
            send.AddComponent<CanvasGroup>();
            Tile(send, step.transform, "SEND HEART GRAMS");
            GameObject list = step.transform.Find("ScrollRect").gameObject;
            var scroll = list.AddComponent<ScrollRect>();
            scroll.viewport = Make(list, "Viewport").GetComponent<RectTransform>();
            // A screenful of friends' rows.
            list.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1500);
            scroll.viewport.sizeDelta = new Vector2(1080, 1500);
            scroll.content = Make(scroll.viewport.gameObject, "Content", typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
            scroll.horizontal = false;
            var friends = list.AddComponent<FriendListSRIA>();
            friends.DataSource = FriendListSRIA.API.HEART_FRIENDS;
            UnityEngine.Object.Destroy(friends.Parameters.itemPrefab.gameObject);
            friends.Parameters.itemPrefab = Resources.Load<GameObject>("host/HeartFriendRow").GetComponent<RectTransform>();
            TextLabel(friends.Parameters.Loader, "Text", "Loading...");
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// A heart machine dialog: the ring of lights, the spin button with its text (the lock's countdown once spun),
        /// the won coins, hearts and experience, the collect button, and the mini slot machine it instantiates.
        /// </summary>
        public static void HeartMachineDialogParts(GameObject go, HeartMachineDialog dialog)
        {
            for (int i = 0; i < 20; i++)
            {
                Make(dialog.lightsContainer, "Light" + i, typeof(Image));
            }
            Make(dialog.spinButton.gameObject, "Text", typeof(TextMeshProUGUI)).GetComponent<TMP_Text>().text = "SPIN";
            TextLabel(dialog.acceptButton.gameObject, "Text", "COLLECT");
            UnityEngine.Object.Destroy(dialog.heartMachineSlotsBaseGamePrefab);
            dialog.heartMachineSlotsBaseGamePrefab = Resources.Load<GameObject>("host/HeartMachineBaseGame");
        }

        /// <summary>
        /// The mini slot machine (BaseGame), laid out for the heart machines' grid, with one blank symbol prefab per symbol
        /// of their math; the machine lays out its reels once its math is set.
        /// </summary>
        public static GameObject HeartMachineBaseGame()
        {
            GameObject go = Make(null, "HeartMachineBaseGame", typeof(BaseGame));
            var game = go.GetComponent<BaseGame>();
            // Laid out for the heart machines' grid: three reels of one row.
            game.numberOfReels = 3;
            game.reelHeight = 1;
            game.BonusGameBanner.AddComponent<BonusGameBanner>();
            game.BonusGameBanner.SetActive(false);
            game.symbolPrefabs.Clear();
            foreach (string symbol in new[] { "Winbox", "C1", "C2", "C3", "HT", "XP" })
            {
                GameObject s = Make(go, symbol, typeof(SpriteRenderer));
                s.GetComponent<SpriteRenderer>().sprite = BlankSprite();
                s.SetActive(false);
                game.symbolPrefabs.Add(s);
            }
            return go;
        }

        /// <summary>The keep-playing dialog's texts: the coin offer with its price button, the starter pack and the three ways on.</summary>
        public static void KeepPlayingParts(GameObject go, KeepPlayingDialog d)
        {
            TextLabel(d.KeepPlayingRoot, "Title", "OUT OF COINS?");
            d.CoinOffer.transform.SetParent(d.KeepPlayingRoot.transform, false);
            d.CoinAmount.AddComponent<TextMeshProUGUI>();
            d.CoinAmount.transform.SetParent(d.CoinOffer.transform, false);
            Tile(d.CoinButton, d.CoinOffer.transform, "");
            foreach (GameObject part in new[] { d.W2EAds, d.W2EHeartInfo, d.W2EShowShop, d.TwoHourBonus, d.WheelBonus })
            {
                part.transform.SetParent(d.KeepPlayingRoot.transform, false);
            }
            Tile(d.W2EButton, d.W2EAds.transform, "WATCH VIDEO");
            TextLabel(d.W2EHeartInfo, "Text", "PLAY A HEART MACHINE");
            TextLabel(d.W2EShowShop, "Text", "SEE MORE OFFERS");
            TextLabel(d.TwoHourBonus, "Text", "YOUR 2 HOUR BONUS IS READY");
            TextLabel(d.WheelBonus, "Text", "SPIN THE DAILY WHEEL");
            TextLabel(d.StarterPackRoot, "Title", "STARTER PACK");
            TextLabel(d.Processing, "Text", "PROCESSING...");
        }

        /// <summary>The buy page's offers: the starter pack, watch-to-earn (available or not), no more ads, and the two-hour multiplier rows' prefab.</summary>
        public static void BuyPageParts(GameObject go, BuyPageDialog page)
        {
            var offers = go.GetComponent<BuyPageOffers>();
            offers.BuyProductComponent = Child<LobbySpecialItem>(go, "StarterPack");
            TextLabel(offers.W2EAvailable, "Text", "WATCH A VIDEO FOR FREE COINS");
            Tile(offers.W2EPlayAd.gameObject, offers.W2EAvailable.transform, "WATCH");
            TextLabel(offers.W2EUnavailable, "Text", "NO VIDEO RIGHT NOW");
            TextLabel(offers.NoMoreAdsRoot, "Text", "NO MORE ADS");
            Under(offers.NoMoreAdsRoot, offers.NoMoreAdsAmount, offers.NoMoreDesc);
            UnityEngine.Object.Destroy(offers.TwoHourMultiplierPrefab);
            offers.TwoHourMultiplierPrefab = Resources.Load<GameObject>("host/TwoHourMultiplierRow");
        }

        /// <summary>A two-hour multiplier row of the buy page: its title, price and buy button.</summary>
        public static GameObject TwoHourMultiplierRow()
        {
            GameObject go = Make(null, "TwoHourMultiplierRow", typeof(BuyPageTwoHourMultiplierData));
            TextLabel(go.GetComponent<BuyPageTwoHourMultiplierData>().BuyButton.gameObject, "Text", "BUY");
            return go;
        }

        #endregion
    }
}
