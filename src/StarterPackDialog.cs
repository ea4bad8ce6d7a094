/*
 * Shows a starter-pack offer. UpdateDialog fills in the player's name and, when purchasing is
 * initialized, the first STARTER package's localized coin text and store price. It hands the
 * package's store key to LobbySpecialItem so that Accept can buy it.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using DG.Tweening;

public class StarterPackDialog : GenericDialog
{
    public TMP_Text Name;
    public TMP_Text CoinAmount;
    public TMP_Text CurrencyAmount;

	public override void UpdateDialog(Dictionary<string, string> data = null)
	{
        Name.text = Singleton<ApplicationManager>.Instance.User.FirstName + "!!";

        var iap = Singleton<ApplicationManager>.Instance.IAP;

        IAPData iapData = null;

        // If purchasing is not ready, an error dialog opens and the coin and price texts keep what
        // they held before.
        if(!iap.IsInitialized())
        {
            var t = new Dictionary<string, string> { { "title", "Purchasing failed to initialize" } };

            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, t);
            return;
        }

        iap.IAPData.TryGetValue(IAPData.PackType.STARTER, out iapData);

        if(iapData != null && iapData.packages.Count > 0)
        {
            IAPPackage package = iapData.packages[0];
            Product product = iap.GetProduct(package.StoreKey);

            // The coin text comes from the localization key "loc_" plus the store key; a store key
            // "pack1" would read "loc_pack1".
            string t = "loc_" + package.StoreKey;
            CoinAmount.text = Localization.GetLocString(t);
			CurrencyAmount.text = "for " + product.metadata.localizedPriceString;
            GetComponent<LobbySpecialItem>().productID = package.StoreKey;
            
        }
	}

	public override void Accept()
	{
		Singleton<DialogManager>.Instance.CloseDialog(this);
        GetComponent<LobbySpecialItem>().BuyProduct("starter_pack");
	}

	public override void Close()
	{
		Singleton<DialogManager>.Instance.CloseDialog(this);
	}
}
