using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The shop. Lists the BUY_PAGE catalogue of the session's IAP data, one row per package, each
/// buying its product through a LobbySpecialItem. The offers beside it (BuyPageOffers, on the same
/// object) fill themselves and close the page through this dialog.
/// </summary>
public class BuyPageDialog : GenericDialog
{
    public RectTransform Catalogue;

    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
        var iap = Singleton<ApplicationManager>.Instance.IAP;

        // BuyPageOffers already tells the player when purchasing failed to initialize.
        if (!iap.IsInitialized())
        {
            Logger.Warn("BuyPageDialog: purchasing not initialized, no catalogue");
            return;
        }

        IAPData catalogue = null;
        iap.IAPData.TryGetValue(IAPData.PackType.BUY_PAGE, out catalogue);
        if (catalogue == null)
        {
            Logger.Warn("BuyPageDialog: no buy page packages");
            return;
        }

        foreach (IAPPackage package in catalogue.packages)
        {
            Product product = iap.GetProduct(package.StoreKey);

            GameObject row = new GameObject(package.StoreKey);
            row.transform.SetParent(Catalogue, false);
            // Coin text from the store key's localization, e.g. "loc_" plus the store key.
            TMP_Text text = row.AddComponent<TextMeshProUGUI>();
            text.text = Localization.GetLocString("loc_" + package.StoreKey) + " for " + product.metadata.localizedPriceString;
            row.AddComponent<LobbySpecialItem>().productID = package.StoreKey;
        }
    }
}
