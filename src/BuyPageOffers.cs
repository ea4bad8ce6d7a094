/*
 * Fills the buy page's offer panels from user and purchasing data each time the component starts
 * or is enabled: the watch-to-earn ad button, the starter pack, the ad-removal pack and one
 * purchase row per two-hour multiplier package. Setup runs the four panel setups in order. If the
 * AdColony zone has no ad ready, it then requests one and subscribes checkAd, so the watch-to-earn
 * panel is redrawn when the request event fires. Each purchase setup shows a one-button dialog and
 * stops when purchasing isn't initialized, so one Setup can request up to three such dialogs.
 */
using DG;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using AdColony;
using CommonExtensions;

public class BuyPageOffers : MonoBehaviour
{

    // Shared Fields
    public ScrollRect Scrollview;

    // W2E Fields
    [Header("W2E Fields")]
    public GameObject W2EAvailable;
    public GameObject W2EUnavailable;
    public Button W2EPlayAd;

    // Stater Pack Fields
    [Header("Stater Pack Fields")]
    public TMP_Text CoinAmount;
    public TMP_Text CurrencyAmount;
    public LobbySpecialItem BuyProductComponent;

    // No More Ads Fields
    [Header("No More Ads Fields")]
    public GameObject NoMoreAdsRoot;
    public TMP_Text NoMoreAdsAmount;
    public TMP_Text NoMoreDesc;

    // 2x Multiplier Fields
    [Header("Two Hour Multiplier Fields")]
    public GameObject TwoHourMultiplierPrefab;

    /// <summary>
    /// BuyPageDialog on the same GameObject, fetched in Setup; WatchAD closes it only when one is
    /// present.
    /// </summary>
    private BuyPageDialog dialogHandler;

    private void Start()
    {
        Setup();
    }

    private void OnEnable()
    {
        Setup();
    }
    
    private void SetupW2E()
    {
        W2EData ws = ApplicationManager.Instance.User.W2E;
        // Both panels are hidden first so exactly one ends up active after every call, including
        // the repeat calls made from checkAd.
        W2EAvailable.SetActive(false);
        W2EUnavailable.SetActive(false);

        // The conditions are ordered so each one guards the next: the null check runs before
        // IsAdAvailable, and ContainsKey runs before the indexer, which would throw on a missing
        // "adcolony" entry.
        bool isAvailable = ws != null && ws.IsAdAvailable() && ws.AdProviders.ContainsKey("adcolony") && AdColonyConfig.Instance.isAdAvailable(ws.AdProviders["adcolony"].ZoneId);

        if (isAvailable)
        {
            W2EAvailable.SetActive(true);
            // Listeners are cleared before adding, so repeated setups don't stack handlers and run
            // WatchAD several times per click.
            W2EPlayAd.onClick.RemoveAllListeners();
            W2EPlayAd.onClick.AddListener(() => WatchAD());
        }
        else
        {
            W2EUnavailable.SetActive(true);
        }
    }

    private void SetupStarterPack()
    {
        IAPManager IAP = ApplicationManager.Instance.IAP;
        IAPData package = null;

        if (!IAP.IsInitialized())
        {
            Dictionary<string, string> extData = new Dictionary<string, string>();
            extData["title"] = "Purchasing failed to initialize";
            DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, extData);
            return;
        }

        // TryGetValue leaves package null on a missing key, so the check below covers both a
        // missing pack and an empty package list.
        IAP.IAPData.TryGetValue(IAPData.PackType.STARTER, out package);
        if (package != null && package.packages.Count > 0)
        {
            // Only the first starter package is shown.
            IAPPackage offer = package.packages[0];
            Product p = IAP.GetProduct(offer.StoreKey);
            // The amount text comes from a localization key built from the store key; for example,
            // store key "starter_1" gives "loc_starter_1".
            string locKey = "loc_" + offer.StoreKey;
            CoinAmount.text = Localization.GetLocString(locKey, false, false);
            CurrencyAmount.text = p.metadata.localizedPriceString;
            // Tells the LobbySpecialItem which store product its own buy action should purchase.
            BuyProductComponent.productID = offer.StoreKey;
        }
        else
        {
            // Only the buy component is hidden; CoinAmount and CurrencyAmount keep their previous
            // text.
            BuyProductComponent.gameObject.SetActive(false);
        }
    }

    private void Setup()
    {
        W2EData ws = ApplicationManager.Instance.User.W2E;
        dialogHandler = GetComponent<BuyPageDialog>();

        SetupW2E();
        SetupStarterPack();
        SetupNoMoreAds();
        SetupTwoHourMultiplier();

        // This is the same provider check as in SetupW2E, inverted: a new ad is requested only
        // when the zone has none ready.
        if (ws != null && ws.AdProviders.ContainsKey("adcolony") && !AdColonyConfig.Instance.isAdAvailable(ws.AdProviders["adcolony"].ZoneId))
        {
            AdColonyConfig.Instance.RequestAd(ApplicationManager.Instance.User.W2E.AdProviders["adcolony"].ZoneId);
            // The handler is subscribed after the request, and checkAd removes it again after the
            // first event.
            Ads.OnRequestInterstitial += checkAd;
        }
    }

    private void checkAd(InterstitialAd ad)
    {
        // Unsubscribing first limits one request to a single refresh; the ad argument is ignored
        // and SetupW2E rechecks availability itself.
        Ads.OnRequestInterstitial -= checkAd;
        SetupW2E();
    }

    private void OnDisable()
    {
        // Removing a delegate that isn't subscribed is a no-op in C#, so these removals run
        // whether or not a request is pending.
        Ads.OnRequestInterstitial -= checkAd;
    }

    private void OnDestroy()
    {
        Ads.OnRequestInterstitial -= checkAd;
    }

    public void WatchAD()
    {
        Dictionary<string, string> extData = new Dictionary<string, string>();
        extData["source"] = "buy_page_offers";
        // Dialog data holds only strings, so the flag is passed as "True".
        extData["show_watch_ad"] = true.ToString();
        DialogManager.Instance.Show(DialogData.DIALOG.WATCH_TO_EARN_INTRO, extData);

        // log activity
        ApplicationManager.Instance.API.TRACKEVENT("events", "watch_to_earn", ApplicationManager.Instance.CurrentRoom + "", "", "buy_page_offers", "", "dialog_click", "watch_to_earn", "", "", "", "");

        // Unity's bool conversion is false both for a missing component and for a destroyed one.
        if (dialogHandler)
        {
            dialogHandler.Close();
        }
    }

    /// <summary>
    /// Buys the first ad-removal package; if the pack is missing or empty, nothing happens and no
    /// message is shown.
    /// </summary>
    public void BuyNoMoreAdsPackage()
    {
        IAPManager IAP = ApplicationManager.Instance.IAP;
        IAPData package = null;

        if (!IAP.IsInitialized())
        {
            Dictionary<string, string> extData = new Dictionary<string, string>();
            extData["title"] = "Purchasing failed to initialize";
            DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, extData);
            return;
        }

        IAP.IAPData.TryGetValue(IAPData.PackType.TOURNAMENT_NO_ADS, out package);
        if (package != null && package.packages.Count > 0)
        {
            IAPPackage offer = package.packages[0];
            IAP.BuyProductID(offer.StoreKey);
        }
    }

    /// <summary>
    /// Buys only the first multiplier package, while SetupTwoHourMultiplier builds a buy row for
    /// every package.
    /// </summary>
    public void BuyTwoHourMultiplierPackage()
    {
        IAPManager IAP = ApplicationManager.Instance.IAP;
        IAPData package = null;

        if (!IAP.IsInitialized())
        {
            Dictionary<string, string> extData = new Dictionary<string, string>();
            extData["title"] = "Purchasing failed to initialize";
            DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, extData);
            return;
        }

        IAP.IAPData.TryGetValue(IAPData.PackType.TWOHOUR_MULTIPLIER, out package);
        if (package != null && package.packages.Count > 0)
        {
            IAPPackage offer = package.packages[0];
            IAP.BuyProductID(offer.StoreKey);
        }
    }

    /// <summary>
    /// When purchasing isn't initialized, the method returns before touching NoMoreAdsRoot, so the
    /// panel keeps its previous visibility.
    /// </summary>
    public void SetupNoMoreAds()
    {
        IAPManager IAP = ApplicationManager.Instance.IAP;
        IAPData package = null;

        if (!IAP.IsInitialized())
        {
            Dictionary<string, string> extData = new Dictionary<string, string>();
            extData["title"] = "Purchasing failed to initialize";
            DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, extData);
            return;
        }

        IAP.IAPData.TryGetValue(IAPData.PackType.TOURNAMENT_NO_ADS, out package);
        if (package != null && package.packages.Count > 0)
        {
            NoMoreAdsRoot.SetActive(true);
            IAPPackage offer = package.packages[0];
            Product p = IAP.GetProduct(offer.StoreKey);
            NoMoreAdsAmount.text = p.metadata.localizedPriceString;
        }
        else
        {
            NoMoreAdsRoot.SetActive(false);
        }
    }

    public void SetupTwoHourMultiplier()
    {
        // Empty out
        foreach (Transform t in Scrollview.content)
        {
            // Children carrying BuyPageTwoHourMultiplierData count as generated rows and are
            // removed so each Setup doesn't append duplicates. Destroy is deferred to the end of
            // the frame, so the child loop isn't disturbed, and other children of the content are
            // kept.
            if (t.gameObject.Has<BuyPageTwoHourMultiplierData>())
            {
                Destroy(t.gameObject);
            }
        }

        IAPManager IAP = ApplicationManager.Instance.IAP;
        IAPData package = null;

        // The rows are cleared before this check, so when purchasing is down the list ends up
        // empty.
        if (!IAP.IsInitialized())
        {
            Dictionary<string, string> extData = new Dictionary<string, string>();
            extData["title"] = "Purchasing failed to initialize";
            DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, extData);
            return;
        }

        IAP.IAPData.TryGetValue(IAPData.PackType.TWOHOUR_MULTIPLIER, out package);
        if (package != null && package.packages.Count > 0)
        {
            foreach (IAPPackage offer in package.packages)
            {
                Product p = IAP.GetProduct(offer.StoreKey);
                GameObject buyPageItem = Instantiate(TwoHourMultiplierPrefab, Vector3.zero, Quaternion.identity);
                buyPageItem.transform.SetParent(Scrollview.content);
                // SetParent keeps world scale by default, so the scale is reset to one to undo the
                // parent canvas's scaling.
                buyPageItem.transform.localScale = Vector3.one;
                // A prefab without the data component leaves the row with its default text and no
                // buy handler.
                if (buyPageItem.Has<BuyPageTwoHourMultiplierData>())
                {
                    BuyPageTwoHourMultiplierData tMData = buyPageItem.Get<BuyPageTwoHourMultiplierData>();
                    tMData.Title.text = p.metadata.localizedDescription;
                    tMData.Price.text = p.metadata.localizedPriceString;
                    tMData.BuyButton.onClick.RemoveAllListeners();
                    // Since C# 5 each foreach iteration has its own offer variable, so each row's
                    // button buys its own store key.
                    tMData.BuyButton.onClick.AddListener(() =>
                    {
                        IAP.BuyProductID(offer.StoreKey);
                    });
                }
            }
        }
    }
}
