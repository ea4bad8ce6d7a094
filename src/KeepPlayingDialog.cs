/*
 * Shows the out-of-coins dialog, choosing between a starter-pack view and the keep-playing view
 * and filling the latter with a coin offer, one of three watch-to-earn options and a timed-bonus
 * hint. Start reads store, user, ad and bonus state once, subscribes to the pending-transaction
 * count so the Processing overlay follows purchases, and listens for interstitial requests so a
 * late-loaded ad can replace the fallback option. The button handlers buy a product, open the shop
 * or watch-to-earn intro, or start a heart-exchange spin. Close runs the reject callback stored by
 * UpdateDialog before handing the dialog back to DialogManager, and OnDestroy releases both
 * subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Monetization;
using TMPro;
using UnityEngine.Purchasing;
using Pathfinding.Serialization.JsonFx;
using UniRx;

public class KeepPlayingDialog : GenericDialog
{
	public GameObject Illustration;
	public GameObject CoinAmount;
	public GameObject CoinButton;
	public GameObject W2EButton;
	public GameObject W2EAds;
	public GameObject W2EHeartInfo;
	public GameObject W2EShowShop;
	public GameObject CoinOffer;
	public GameObject Processing;
	public GameObject StarterPackRoot;
	public GameObject KeepPlayingRoot;

	public GameObject TwoHourBonus;
	public GameObject WheelBonus;

	/// <summary>
	/// Store key of the coin package whose price is shown; stays empty when the store is not
	/// initialized or has no OOC data, and PurchaseOOC then only logs a warning.
	/// </summary>
	private string _productID = string.Empty;
	private string _starterPackProductID = string.Empty;
	private IDisposable pendingSubscription;

	/// <summary>
	/// Buys only when no other transaction is pending; the dialog closes in every branch, and the
	/// busy branch also shows a one-button notice.
	/// </summary>
	public void BuyStarterPack()
	{
		if (Singleton<ApplicationManager>.Instance.IAP.PendingTransactions.Count == 0)
		{
			string source = "keep_playing";
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "keep_playing_dialog", source, "", "buy_dialog", "", "dialog_click", _starterPackProductID, "", "", "", "");

			if (_starterPackProductID != string.Empty)
			{
				Logger.Log("Buying " + _starterPackProductID);
				Singleton<ApplicationManager>.Instance.IAP.BuyProductID(_starterPackProductID);
				this.Close();
			}
			else
			{
				Logger.Warn("Product ID for starter pack empty");
				this.Close();
			}
		}
		else
		{
			this.Close();
			Dictionary<string, string> data = new Dictionary<string, string>();
			data["title"] = "A transaction is already processing, please wait for it to finish.";
			Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, data);
		}
	}

	public void CloseStarterPack()
	{
		KeepPlayingRoot.SetActive(true);
		StarterPackRoot.SetActive(false);
	}

	private void Start()
	{
		var iap = Singleton<ApplicationManager>.Instance.IAP;

		// Only the first OOC package is used: the loop sets the key, label and price from it and
		// then breaks.
		if (iap.IsInitialized() && iap.IAPData.ContainsKey(IAPData.PackType.OOC))
		{
			CoinOffer.SetActive(true);
			foreach (IAPPackage package in iap.IAPData[IAPData.PackType.OOC].packages)
			{
				Logger.Info("OOC Package: " + package.StoreKey);
				Product product = iap.GetProduct(package.StoreKey);
				string locKey = "loc_" + package.StoreKey;
				_productID = package.StoreKey;
				CoinAmount.GetComponent<TMP_Text>().text = Localization.GetLocString(locKey);
				var buttonTextTransform = CoinButton.transform.Find("Text");
				if (buttonTextTransform)
				{
					// Uses the store's localized price string, so this needs GetProduct to have
					// returned a product for the key.
					buttonTextTransform.GetComponent<TMP_Text>().text = product.metadata.localizedPriceString;
				}
				break;
			}
		}
		else
		{
			CoinOffer.SetActive(false);
		}

		// Starter-pack data takes over the dialog: the keep-playing root is hidden until
		// CloseStarterPack brings it back.
		if (iap.IsInitialized() && iap.IAPData.ContainsKey(IAPData.PackType.STARTER))
		{
			KeepPlayingRoot.SetActive(false);
			StarterPackRoot.SetActive(true);
			IAPData starterPackData = iap.IAPData[IAPData.PackType.STARTER];
			if (starterPackData.packages.Count > 0)
			{
				_starterPackProductID = starterPackData.packages[0].StoreKey;
			}
		}
		else
		{
			StarterPackRoot.SetActive(false);
			KeepPlayingRoot.SetActive(true);
		}

      	// Keeps the Processing overlay in step with the pending-transaction count for the dialog's
      	// lifetime; the subscription is disposed in OnDestroy.
      	pendingSubscription = iap.PendingTransactions.ObserveEveryValueChanged(x => x.Count).Subscribe(y =>
		{
			Logger.Warn("Observable: " + y.ToString());
			if (y > 0)
			{
				Processing.SetActive(true);	
			}
			else
			{
				Processing.SetActive(false);
			}
		});
		
		var w2eData = Singleton<ApplicationManager>.Instance.User.W2E;
		// An ad counts as available only if the user's watch-to-earn data allows one, an
		// "adcolony" provider is configured, and that zone reports a loaded ad.
		var isAdvailable = w2eData != null && w2eData.IsAdAvailable() && w2eData.AdProviders.ContainsKey("adcolony") &&
			Singleton<AdColonyConfig>.Instance.isAdAvailable(w2eData.AdProviders["adcolony"].ZoneId);
		var heart = Singleton<HeartData>.Instance.FindFirstAvailableHeartExchange();

		W2EAds.SetActive(false);
		W2EHeartInfo.SetActive(false);
		W2EShowShop.SetActive(false);

		// Exactly one of the three options is shown, by priority: ad first, then a heart exchange,
		// then the shop link.
		if (isAdvailable)
			W2EAds.SetActive(true);
		else if (heart != null)
			W2EHeartInfo.SetActive(true);
		else
			W2EShowShop.SetActive(true);


		// Sets the overlay directly from the current count so it is right as soon as Start runs.
		if(Singleton<ApplicationManager>.Instance.IAP.PendingTransactions.Count > 0)
		{
			Processing.SetActive(true);
		}else
		{
			Processing.SetActive (false);
		}

		var timedBonuses = Singleton<ApplicationManager>.Instance.User.TimedBonuses.Bonuses;

		bool showWheel = false;
		bool showTwoHour = false;

		// The wheel wins over the two-hour bonus: an available daily_comp, or a two_hour_bonus
		// that is not yet due, both show the wheel. For example, daily_comp not due and
		// two_hour_bonus due shows the two-hour bonus; if neither key exists, both objects keep
		// their current state.
		if (timedBonuses.ContainsKey("daily_comp") && timedBonuses["daily_comp"].NextAvailable <= Constants.GetWhiskyTime())
		{
			showWheel = true;
		}

		if (timedBonuses.ContainsKey("two_hour_bonus"))
		{
			if (timedBonuses["two_hour_bonus"].NextAvailable <= Constants.GetWhiskyTime())
			{
				showTwoHour = true;
			}
			else
			{
				showWheel = true;
			}
		}

		if (showWheel)
		{
			WheelBonus.SetActive(true);
			TwoHourBonus.SetActive(false);
		}
		else if (showTwoHour)
		{
			TwoHourBonus.SetActive(true);
			WheelBonus.SetActive(false);
		}


		// Asks for an ad when the configured zone has none loaded, so checkAd can switch the view
		// once it arrives.
		if (w2eData != null && w2eData.AdProviders.ContainsKey("adcolony"))
		{
			//check ad provider
			if (!Singleton<AdColonyConfig>.Instance.isAdAvailable(w2eData.AdProviders["adcolony"].ZoneId))
			{
				Singleton<AdColonyConfig>.Instance.RequestAd(w2eData.AdProviders["adcolony"].ZoneId);
			}
		}

		// Removed again in OnDestroy so the static event does not keep calling into a destroyed
		// dialog.
		AdColony.Ads.OnRequestInterstitial += checkAd;

		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "", Singleton<ApplicationManager>.Instance.CurrentRoom.ToString(), "", "keep_playing", "", "dialog_view", isAdvailable ? Singleton<AdColonyConfig>.Instance.GetCurrentAd().Id : "no_ad_available", "", "", "", "");
	}

	private Action onClose;

	/// <summary>
	/// Only the reject callback is kept; it runs on every Close, including the ones made by the
	/// purchase and navigation handlers.
	/// </summary>
	public override void UpdateDialog(Dictionary<string, object> data, Action<string> onAccept, Action onReject)
	{
		onClose = onReject;
	}

	/// <summary>
	/// Runs on each interstitial request event and re-tests availability the same way Start does;
	/// it can only switch the view to the ad option, never away from it.
	/// </summary>
	private void checkAd(AdColony.InterstitialAd ad)
	{
		W2EData w2eData = Singleton<ApplicationManager>.Instance.User.W2E;

		var isAvailable = w2eData != null && w2eData.IsAdAvailable() && w2eData.AdProviders.ContainsKey("adcolony") &&
			Singleton<AdColonyConfig>.Instance.isAdAvailable(w2eData.AdProviders["adcolony"].ZoneId);

		if (isAvailable)
		{
			W2EHeartInfo.SetActive(false);
			W2EShowShop.SetActive(false);
			W2EAds.SetActive(true);
		}

		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "", Singleton<ApplicationManager>.Instance.CurrentRoom.ToString(), "", "keep_playing", "", "check_ad", isAvailable ? Singleton<AdColonyConfig>.Instance.GetCurrentAd().Id : "no_ad_available", "", "", "", "");
	}

	public override void Close()
	{
		if (onClose != null) onClose();
		Singleton<DialogManager>.Instance.CloseDialog(this);
	}

	public override void Accept()
	{
	}

	/// <summary>
	/// Unlike BuyStarterPack, this leaves the dialog open while the purchase runs, so the
	/// Processing overlay shows its progress.
	/// </summary>
	public void PurchaseOOC()
	{
		if (Singleton<ApplicationManager>.Instance.IAP.PendingTransactions.Count == 0)
		{
			string source = "keep_playing";
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "keep_playing_dialog", source, "", "buy_dialog", "", "dialog_click", _productID, "", "", "", "");

			if (_productID != string.Empty)
			{
				Logger.Log("Buying " + _productID);
				Singleton<ApplicationManager>.Instance.IAP.BuyProductID(_productID);
			}
			else
			{
				Logger.Warn("Product ID for OOC empty");
			}
		}
		else
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			data["title"] = "A transaction is already processing, please wait for it to finish.";
			Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, data);
		}
	}

	/// <summary>
	/// Closes first so the intro dialog opens on its own; the "show_watch_ad" flag is passed as the
	/// string "True".
	/// </summary>
	public void WatchAD()
	{
		Close();
		var data = new Dictionary<string, string>();
		data["source"] = "keep_playing";
		data["show_watch_ad"] = true.ToString();
		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.WATCH_TO_EARN_INTRO, data);
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "watch_to_earn", Singleton<ApplicationManager>.Instance.CurrentRoom.ToString(), "", "keep_playing", "", "dialog_click", "watch_to_earn", "", "", "", "");
	}

	public void ShowShop()
	{
		Close();
		DialogData.DIALOG dialog = DialogData.DIALOG.BUY_PAGE;
		DialogData dialogData = Singleton<DialogManager>.Instance.GetDialogData(dialog);
		if (dialogData != null && dialogData.IsImplemented)
			Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.BUY_PAGE); 
		else
			Logger.Warn("Invalid Dialog or dialog not implemented");
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "keep_playing_dialog", Singleton<ApplicationManager>.Instance.CurrentRoom.ToString(), "", "keep_playing", "", "dialog_click", "see_more_offers", "", "", "", "");
	}

	/// <summary>
	/// Does nothing beyond tracking when no heart exchange is available.
	/// </summary>
	public void ConvertHearts()
	{
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "keep_playing_dialog", Singleton<ApplicationManager>.Instance.CurrentRoom.ToString(), "", "keep_playing", "", "dialog_click", "convert_hearts", "", "", "", "");

		HeartExchange heartAvailable = Singleton<HeartData>.Instance.FindFirstAvailableHeartExchange();

		if (heartAvailable != null)
			StartCoroutine(_startHeartGame(heartAvailable));
	}

	/// <summary>
	/// Goes to the lobby, waits for its populated event, then requests the exchange and closes this
	/// dialog. The result arrives later through the event queue and opens the heart-machine dialog
	/// chosen by the exchange key.
	/// </summary>
	private IEnumerator _startHeartGame(HeartExchange heartAvailable)
	{
		LobbySpecialItem.GotoLobbyStatic();

		// we need to wait until the lobby is populated
		var lobbyPopulatedEvent = new SubscribeAsync(Constants.EVENT_TYPE.LOBBY_POPULATED);
		yield return lobbyPopulatedEvent.Fire();
		
		Logger.Info("Spinning Heart Machine: " + heartAvailable.ExchangeKey);
		
		Singleton<ApplicationManager>.Instance.API.USEGIFTEXCHANGE(Constants.CURRENCY.HEARTS, heartAvailable.ExchangeKey);

		// The variable is assigned a placeholder first so the real handler below can capture it
		// and unsubscribe itself after the first GIFT_EXCHANGE event.
		EventHandler exchangeDelegate = delegate ( object o, EventArgs i ) { };
		exchangeDelegate = delegate (object o, EventArgs i)
		{
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.GIFT_EXCHANGE, exchangeDelegate);
			// Asks for the lobby layout again after the spin, then forwards the raw result to the
			// machine dialog as a string.
			Singleton<ApplicationManager>.Instance.API.GETLOBBYLAYOUT();

			var data = ((EventQueueArgs)i).Item.data as JSONNode;
			Logger.Info("Spinning Heart Machine: Result Data: " + data.ToString());

			var dialogData = new Dictionary<string, string>();
			dialogData["spin_data"] = data.ToString();
			dialogData["exchange_key"] = heartAvailable.ExchangeKey;

			switch (heartAvailable.ExchangeKey)
			{
				case "high":
					dialogData["machine"] = "hearts03";
					Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.HEART_MACHINE_3_DIALOG, dialogData);
					break;
				case "med":
					dialogData["machine"] = "hearts02";
					Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.HEART_MACHINE_2_DIALOG, dialogData);
					break;
				case "low":
				// Any key other than "high" or "med" falls back to the first machine.
				default:
					dialogData["machine"] = "hearts01";
					Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.HEART_MACHINE_1_DIALOG, dialogData);
					break;
			}
		};
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.GIFT_EXCHANGE, exchangeDelegate);
		Close();
	}

	private void OnDestroy()
	{
		if (pendingSubscription != null) pendingSubscription.Dispose();
		AdColony.Ads.OnRequestInterstitial -= checkAd;
	}
}
