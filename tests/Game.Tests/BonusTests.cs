// The bonus area's jobs through the program as the host joins it: keep playing, the Bonus tab's timed bonuses, the
// Hearts tab's heart machines, sending hearts to friends, the store and watch-to-earn, each against the game server's
// stand-in; and the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class BonusTests
{
    /// <summary>The program started against a fresh server and a store with no approved purchases, the session up.</summary>
    static void StartSession()
    {
        StandInStore.Reset();
        Harness.StartWithServer();
        Harness.Wait(10);
        Assert.True(ApplicationManager.Instance.IAP.IsInitialized());
    }

    /// <summary>The server stand-in's state (its private field: the server keeps it to itself).</summary>
    static GameState ServerState
    {
        get { return (GameState)typeof(StandInServer).GetField("state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Harness.Server); }
    }

    /// <summary>The player as the server keeps it.</summary>
    static User Me
    {
        get { return ServerState.UserById(ApplicationManager.Instance.User.UserId); }
    }

    static long Wallet(Constants.CURRENCY c)
    {
        return ApplicationManager.Instance.User.Wallet[c];
    }

    /// <summary>The data of the next event of that type.</summary>
    static System.Func<JSONNode> Capture(Constants.EVENT_TYPE type)
    {
        JSONNode data = null;
        ApplicationManager.Instance.EvtQueue.Subscribe(type, (o, e) => data = ((EventQueueArgs)e).Item.data);
        return () => data;
    }

    static GenericDialog Open(DialogData.DIALOG d)
    {
        return Singleton<DialogManager>.Instance.GetOpenDialog(d);
    }

    static bool Shown(GameObject go)
    {
        return go.activeInHierarchy;
    }

    // The daily wheel lands on the slice the server picked and pays its coins; the tile then counts down.
    [Fact]
    public void TheDailyWheelLandsOnTheServersSliceAndPaysItsCoins()
    {
        StartSession();
        long before = Wallet(Constants.CURRENCY.CREDITS);
        var outcome = Capture(Constants.EVENT_TYPE.WHEEL_SPIN_OUTCOME);
        Call("BottomNav BottomNavigator.GoToBonus");
        Harness.Wait(1);
        Call("BonusScroll BonusLobby.OpenWheel");
        Harness.Wait(2);

        WheelManager wheel = Object.FindObjectOfType<WheelManager>();
        int slice = outcome()["selected_slice"].AsInt;
        long amount = outcome()["slices"][slice]["rewards"][0]["amount"].AsInt64;
        Assert.Equal(slice, wheel.Slice);
        Assert.Equal(Localization.GetFormattedNumber(amount), wheel.CoinAmount.text);
        Assert.Equal(before + amount, Wallet(Constants.CURRENCY.CREDITS));

        Call("WheelMiniGame(Clone) WheelManager.SpinWheel false");
        Harness.Wait(5.5f);
        Assert.Equal(0f, Mathf.DeltaAngle(wheel.Wheel.localEulerAngles.z, slice * 360f / wheel.SliceCount), 1);
        Harness.Wait(2);
        Assert.Null(Object.FindObjectOfType<WheelManager>());
        Assert.Matches(@"WheelInactiveButton/tmptWheelTimer: ready in\n 23:59:\d\d", Commands.Screen());
    }

    // With a bought two-hour multiplier, the gift's coins go through the multiplier wheel: base times the slice's multiplier.
    [Fact]
    public void TheTwoHourGiftWithAMultiplierPaysItsCoinsTimesTheWheelsMultiplier()
    {
        StartSession();
        StandInStore.ApproveNextPurchases(1);
        Call("PersistentLoader DialogManager.Show BUY_PAGE");
        Call("TwoHourMultiplierRow(Clone)/BuyButton Button.Press");
        Harness.Wait(2);
        Call("PersistentLoader/DialogCanvas/BUY_PAGE BuyPageDialog.Close");
        long before = Wallet(Constants.CURRENCY.CREDITS);
        var outcome = Capture(Constants.EVENT_TYPE.WHEEL_SPIN_OUTCOME);
        Call("BottomNav BottomNavigator.GoToBonus");
        Harness.Wait(1);
        Assert.True(Shown(Object.FindObjectOfType<BonusLobby>().MultiplierHourlyCompActiveButton));
        Call("BonusScroll BonusLobby.OpenHourlyComp");
        Harness.Wait(3);

        DailyCompDisplay gift = Object.FindObjectOfType<DailyCompDisplay>();
        int slice = outcome()["selected_slice"].AsInt;
        long multiplier = outcome()["slices"][slice]["client_data"]["multiplier"].AsInt64;
        long baseCredits = outcome()["base_multiplier"].AsInt64;
        Assert.True(gift.isBonusMultiplierWheel);
        Assert.Equal(before + baseCredits * multiplier, Wallet(Constants.CURRENCY.CREDITS));

        Call("TwoHourMultiplierMiniGame(Clone) DailyCompDisplay.ShowRewards");
        Harness.Wait(10);
        WheelManager wheel = gift.GetComponent<WheelManager>();
        Assert.Equal(0f, Mathf.DeltaAngle(wheel.Wheel.localEulerAngles.z, slice * 360f / wheel.SliceCount), 1);
        Assert.Equal(multiplier + "X", gift.WheelMultiplierAmount.text);
        Assert.Equal("<sprite=01> " + Localization.GetFormattedNumber(baseCredits * multiplier), gift.CoinRewardText.text);

        // Collecting resumes the coin display that the claim paused.
        gift.Disable(true);
        Harness.Wait(3);
        Assert.Contains("GoldHUD/Credits: " + Localization.GetFormattedNumber(before + baseCredits * multiplier), Commands.Screen());
    }

    // The two-hour gift's collect opens the upsell of the two-hour multiplier, which a paid purchase starts.
    [Fact]
    public void TheUpsellAfterTheTwoHourGiftBuysTheMultiplier()
    {
        StartSession();
        Call("BottomNav BottomNavigator.GoToBonus");
        Harness.Wait(1);
        Call("BonusScroll BonusLobby.OpenHourlyComp");
        Harness.Wait(3);
        Call("TwoHourMiniGame(Clone) DailyCompDisplay.Disable");
        Harness.Wait(5);
        Assert.Contains("BUY_MULTIPLIER_UPSELL/Price: $0.01", Commands.Screen());

        StandInStore.ApproveNextPurchases(1);
        Call("BUY_MULTIPLIER_UPSELL/BuyButton Button.Press");
        Harness.Wait(2);
        Assert.True(Me.Boosts["twohour_bonus_multiplier"] > GameState.CasinoNow());
        Assert.Null(Open(DialogData.DIALOG.BUY_MULTIPLIER_UPSELL));
    }

    // A paid starter pack pays its coins and starts the drip, whose accept pays the day's coins and counts down.
    [Fact]
    public void ABoughtStarterPackStartsTheDripThatPaysDailyCoins()
    {
        StartSession();
        long before = Wallet(Constants.CURRENCY.CREDITS);
        StandInStore.ApproveNextPurchases(1);
        Call("BottomNav BottomNavigator.GoToBonus");
        Harness.Wait(1);
        Call("BonusScroll BonusLobby.BuyStarterPack");
        Harness.Wait(2);
        Assert.Contains("process_payment", Requests());
        Assert.Equal(before + 250000, Wallet(Constants.CURRENCY.CREDITS));
        Assert.Empty(ApplicationManager.Instance.IAP.PendingTransactions);
        Assert.Contains("BonusStarterPack/tmptSPDaysRem: 7 days left", Commands.Screen());

        Call("BonusScroll BonusLobby.OpenStarterPack");
        Harness.Wait(2);
        Assert.Equal(before + 250000 + 25000, Wallet(Constants.CURRENCY.CREDITS));
        string screen = Commands.Screen();
        Assert.Contains("BonusStarterPack/tmptSPDaysRem: 6 days left", screen);
        Assert.Matches(@"StarterPackInactiveButton/tmptSPTimer: ready in\n 23:59:\d\d", screen);
    }

    // A heart machine's mini machine spins to the server's stops and pays the sum of its symbols' conversions; the exchange then locks.
    [Fact]
    public void AHeartMachineSpinsToTheServersStopsAndPaysItsSymbols()
    {
        StartSession();
        long credits = Wallet(Constants.CURRENCY.CREDITS), xp = ApplicationManager.Instance.User.XP;
        var exchange = Capture(Constants.EVENT_TYPE.GIFT_EXCHANGE);
        Call("BottomNav BottomNavigator.GoToHearts");
        Harness.Wait(2);
        LobbyItem[] tiles = Object.FindObjectsOfType<LobbyItem>().Where(t => t.Exchange != null).OrderBy(t => t.transform.GetSiblingIndex()).ToArray();
        Assert.Equal(new[] { "low", "med", "high" }, tiles.Select(t => t.Exchange.ExchangeKey));
        Assert.Equal("5", tiles[0].transform.Find("Button/Text").GetComponent<TMP_Text>().text);
        Assert.True(Shown(tiles[2].transform.Find("ComingSoon").gameObject));
        // The inbox row (basic player: the empty one) sits where the row puts it.
        Assert.Equal(Vector3.zero, GameObject.Find("HeartMailboxEmpty(Clone)").transform.localPosition);

        tiles[0].SpinHeartMachine();
        Harness.Wait(2);
        var dialog = (HeartMachineDialog)Open(DialogData.DIALOG.HEART_MACHINE_1_DIALOG);
        Assert.Equal(0, Wallet(Constants.CURRENCY.HEARTS) - WonHearts(exchange()));
        Call("HEART_MACHINE_1_DIALOG HeartMachineDialog.OnClickSpin");
        Harness.Wait(6);

        BaseGame machine = GameObject.Find("HeartMachineSlotsBaseGame").GetComponent<BaseGame>();
        int[] stops = exchange()["outcome"]["engine"]["stops"].AsArray.Cast<JSONNode>().Select(n => n.AsInt).ToArray();
        Assert.Equal(stops, Enumerable.Range(0, 3).Select(r => machine.reels[r].reelStop));
        long won = Wallet(Constants.CURRENCY.CREDITS) - credits;
        Assert.True(won > 0);
        Assert.Equal(won.ToString("n0"), dialog.tmpt_coins.text);
        Assert.Equal(ApplicationManager.Instance.User.XP - xp > 0, dialog.tmpt_xps.gameObject.activeSelf);
        Assert.Matches(@"^59:\d\d$", dialog.spinButton.GetComponentInChildren<TextMeshProUGUI>().text);

        Call("HEART_MACHINE_1_DIALOG HeartMachineDialog.OnClickAccept");
        Harness.Wait(1);
        Assert.Null(Open(DialogData.DIALOG.HEART_MACHINE_1_DIALOG));
        Assert.Matches(@"HeartGame_low/Locked/Text: 59:\d\d", Commands.Screen());
    }

    static long WonHearts(JSONNode exchange)
    {
        return exchange["rewards"]["hearts"].AsInt64;
    }

    // An exchange that costs more hearts than the player holds asks about hearts instead of spinning.
    [Fact]
    public void TooFewHeartsShowTheNotEnoughHeartsDialogAndSendNothing()
    {
        StartSession();
        Call("BottomNav BottomNavigator.GoToHearts");
        Harness.Wait(2);
        LobbyItem med = Object.FindObjectsOfType<LobbyItem>().Single(t => t.Exchange != null && t.Exchange.ExchangeKey == "med");
        med.SpinHeartMachine();
        Harness.Wait(1);

        Assert.Contains("YESNO/Title: You don't have enough hearts to play this machine. Tap YES to know more", Commands.Screen());
        Call("PersistentLoader/DialogCanvas/YESNO PlainDialog.Accept");
        Harness.Wait(1);
        Assert.NotNull(Open(DialogData.DIALOG.HEART_HELP));
        Assert.DoesNotContain("use_gift_exchange", Requests());
        Assert.Equal(5, Wallet(Constants.CURRENCY.HEARTS));
        // The tile takes taps again once the dialog is answered.
        Assert.True(med.GetComponentsInChildren<Button>().All(b => b.interactable));
    }

    // Out of coins, keep playing offers the coin pack and a heart machine (no ad is ready); converting hearts plays the machine.
    [Fact]
    public void KeepPlayingOffersTheCoinPackAndConvertsHeartsOnAHeartMachine()
    {
        StartSession();
        Call("BottomNav BottomNavigator.GoToHearts");
        Harness.Wait(2);
        Call("BottomNav BottomNavigator.GoToLobby");
        Harness.Wait(1);
        Call("PersistentLoader DialogManager.Show KEEP_PLAYING");
        var keep = (KeepPlayingDialog)Open(DialogData.DIALOG.KEEP_PLAYING);
        Assert.True(Shown(keep.StarterPackRoot));
        Assert.False(Shown(keep.KeepPlayingRoot));

        Call("KEEP_PLAYING KeepPlayingDialog.CloseStarterPack");
        string screen = Commands.Screen();
        Assert.Contains("KEEP_PLAYING/KeepPlayingRoot/CoinOffer/CoinAmount: 100,000 Coins", screen);
        Assert.Contains("KEEP_PLAYING/KeepPlayingRoot/CoinOffer/CoinButton/Text: $0.01", screen);
        Assert.True(Shown(keep.W2EHeartInfo));
        Assert.False(Shown(keep.W2EAds));
        Assert.True(Shown(keep.WheelBonus));

        Call("KEEP_PLAYING KeepPlayingDialog.ConvertHearts");
        Harness.Wait(5);
        Assert.Contains("use_gift_exchange", Requests());
        Assert.NotNull(Open(DialogData.DIALOG.HEART_MACHINE_1_DIALOG));
        Assert.Null(Open(DialogData.DIALOG.KEEP_PLAYING));
        Assert.Equal(Me.Hearts, Wallet(Constants.CURRENCY.HEARTS));
        Assert.True(Me.Hearts < 5);
    }

    // Hearts sent to a chosen friend each take a gifting credit; the friend then shows as sent.
    [Fact]
    public void SendingAHeartToAFriendDropsTheGiftingCreditsAndMarksTheFriendSent()
    {
        // Signed in to the account whose friends are Ava and Ben.
        StandInStore.Reset();
        Harness.StartSignedIn("player-full-token");
        Harness.Wait(10);
        User ava = ServerState.UserFor("ava-full-token");
        long avaHearts = ava.Hearts;

        Call("Lobby LobbyCreator.ShowHeartFriends");
        Harness.Wait(2);
        // The step's list rows (the lobby's recent winners are FriendData too).
        FriendData[] rows = Object.FindObjectsOfType<FriendData>().Where(f => f.isActiveAndEnabled && f.GetComponentInParent<FriendListSRIA>() != null).ToArray();
        Assert.Equal(new[] { "Ava Moss", "Ben Kole" }, rows.Select(r => r.Info.DisplayName).OrderBy(n => n));
        FriendData avaRow = rows.Single(r => r.Info.UserId == ava.Id);
        avaRow.GrayHeartButton.onClick.Invoke();
        EngineLoop.Step();
        Assert.Contains("STEP_SHOW_HEART_FRIENDS/SendHeartButton/Text: SEND 1 HEART GRAMS", Commands.Screen());

        Call("LoadingCanvas/Root/Navigation NavigationManager.DoMainAction");
        Harness.Wait(3);
        Assert.Equal(4, ApplicationManager.Instance.User.GiftingData[Constants.CURRENCY.HEARTS].Count);
        Assert.Contains("STEP_SHOW_HEART_FRIENDS/HeartInbox: 4", Commands.Screen());
        Assert.Equal(avaHearts + 1, ava.Hearts);
        avaRow = Object.FindObjectsOfType<FriendData>().Single(r => r.isActiveAndEnabled && r.GetComponentInParent<FriendListSRIA>() != null && r.Info.UserId == ava.Id);
        Assert.True(avaRow.RedHeartButton.gameObject.activeSelf);
        Assert.False(avaRow.RedHeartButton.interactable);
    }

    // The heart-friends step of a player without friends asks the server again each time it opens, and stops loading.
    [Fact]
    public void TheHeartFriendsStepOfAPlayerWithoutFriendsAsksAgainWhenReopened()
    {
        StartSession();
        Call("Lobby LobbyCreator.ShowHeartFriends");
        Harness.Wait(2);
        Call("LoadingCanvas/Root/Navigation NavigationManager.DoSecondaryAction");
        Call("Lobby LobbyCreator.ShowHeartFriends");
        Harness.Wait(2);
        Assert.Equal(2, Requests().Count(r => r == "get_gifting_friends"));
        Assert.DoesNotContain("STEP_SHOW_HEART_FRIENDS/ScrollRect/Loader/Text: Loading...", Commands.Screen());
    }

    // The buy page lists the session's catalogue; the store answers unpaid, which ends in the failure dialog.
    [Fact]
    public void TheBuyPageListsTheCatalogueAndAnUnpaidPurchaseEndsInTheFailureDialog()
    {
        StartSession();
        long before = Wallet(Constants.CURRENCY.CREDITS);
        Call("BottomNav BottomNavigator.GoToBonus");
        Harness.Wait(1);
        Call("BonusScroll BonusLobby.OpenShop");
        string screen = Commands.Screen();
        Assert.Contains("BUY_PAGE/Catalogue/coins_pack_1: 50,000 Coins for $0.01", screen);
        Assert.Contains("BUY_PAGE/Catalogue/coins_pack_3: 500,000 Coins for $0.01", screen);
        Assert.Contains("BUY_PAGE/CoinAmount: 250,000 Coins", screen);

        Call("coins_pack_1 LobbySpecialItem.BuyProduct");
        Harness.Wait(1);
        Assert.Equal(new[] { "coins_pack_1" }, StandInStore.PurchaseAttempts);
        Assert.Contains("ONE_BUTTON/Title: Purchase failed, please try again later.", Commands.Screen());
        Assert.DoesNotContain("process_payment", Requests());
        Assert.Equal(before, Wallet(Constants.CURRENCY.CREDITS));
    }

    // A purchase the test approves goes to the server as process_payment, which pays the pack and closes the purchase.
    [Fact]
    public void AnApprovedPurchaseGoesToTheServerWhichPaysThePack()
    {
        StartSession();
        long before = Wallet(Constants.CURRENCY.CREDITS);
        StandInStore.ApproveNextPurchases(1);
        Call("PersistentLoader DialogManager.Show BUY_PAGE");
        Call("coins_pack_2 LobbySpecialItem.BuyProduct");
        Harness.Wait(2);

        Assert.Contains("process_payment", Requests());
        Assert.Equal(before + 150000, Wallet(Constants.CURRENCY.CREDITS));
        Assert.Empty(ApplicationManager.Instance.IAP.PendingTransactions);
        Assert.Null(Open(DialogData.DIALOG.ONE_BUTTON));
    }

    // Watch-to-earn is on, but no ad is ever ready: the tab offers none; a pending grant is accepted and shown.
    [Fact]
    public void WithNoAdReadyTheTabOffersNoneAndAPendingGrantIsAccepted()
    {
        StartSession();
        Assert.True(ApplicationManager.Instance.User.W2E.IsAdAvailable());
        Call("BottomNav BottomNavigator.GoToBonus");
        Harness.Wait(1);
        var bonus = Object.FindObjectOfType<BonusLobby>();
        Assert.True(Shown(bonus.W2EInactiveButton));
        Assert.False(Shown(bonus.W2EActiveButton));
        Call("BonusScroll BonusLobby.OpenWatchAD");
        Assert.Contains("WATCH_TO_EARN_INTRO/AcceptText: WATCH AD", Commands.Screen());
        Call("PersistentLoader/DialogCanvas/WATCH_TO_EARN_INTRO WatchToEarnIntroDialog.Accept");
        Assert.NotNull(Open(DialogData.DIALOG.WATCH_TO_EARN_NO_ADS));

        long before = Wallet(Constants.CURRENCY.CREDITS);
        W2EGrant grant = ServerState.AddW2EGrant(Me, 500);
        ApplicationManager.Instance.API.SENDEMPTYBATCH("test");
        Harness.Wait(2);
        Assert.Contains("WATCH_TO_EARN_OUTRO/Title: 500", Commands.Screen());
        Assert.Contains("accept_pending_w2e_grant", Requests());
        Assert.Empty(Me.W2EGrants);
        Assert.Equal(before + 500, Wallet(Constants.CURRENCY.CREDITS));
    }

    // Watch-to-earn's ads: only the adcolony provider's key and zone go to AdColony, whatever other providers follow it.
    [Fact]
    public void OnlyTheAdColonyProviderConfiguresAdColony()
    {
        StartSession();
        Assert.Equal(new[] { "adcolony", "vungle" }, ApplicationManager.Instance.User.W2E.AdProviders.Keys.OrderBy(k => k));
        Assert.Equal("app-standin-adcolony", Singleton<AdColonyConfig>.Instance.AppKey);
        // Besides the tournaments' ad placement keys (TournamentData adds them), only the adcolony provider's zone.
        IEnumerable<string> placements = Harness.Server.State.Tournaments.Keys.Select(k => ApplicationManager.Instance.User.Tournament.GetTournamentInfo(k).AdPlacementKey);
        Assert.Equal(new[] { "vz-standin-w2e" }, Singleton<AdColonyConfig>.Instance.Zones.Except(placements));
    }
}
