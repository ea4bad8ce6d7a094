using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// BUY_MULTIPLIER_UPSELL, shown after the two-hour gift: the TWOHOUR_MULTIPLIER package in the buy
/// page's row (the dialog's BuyPageTwoHourMultiplierData), whose button buys it through the IAPManager.
/// </summary>
public class BuyMultiplierUpsellDialog : GenericDialog
{
    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
        IAPManager iap = Singleton<ApplicationManager>.Instance.IAP;
        IAPPackage offer = iap.IAPData[IAPData.PackType.TWOHOUR_MULTIPLIER].packages[0];
        Product p = iap.GetProduct(offer.StoreKey);
        BuyPageTwoHourMultiplierData row = GetComponent<BuyPageTwoHourMultiplierData>();
        row.Title.text = p.metadata.localizedDescription;
        row.Price.text = p.metadata.localizedPriceString;
        row.BuyButton.onClick.RemoveAllListeners();
        row.BuyButton.onClick.AddListener(() =>
        {
            iap.BuyProductID(offer.StoreKey);
            Accept();
        });
    }
}
