/*
 * Parses one heart exchange from JSON and downloads its lobby photo on demand. The constructor
 * logs any parse error and keeps whatever fields it read before the error. downloadImages runs as
 * a coroutine and picks the photo for the current graphics quality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class HeartExchange
{
	public String ExchangeKey;
	public long LockedUntil;
	public bool Unlocked;
	public Texture2D Texture;

	private Dictionary<Constants.QUALITY, String> images = new Dictionary<Constants.QUALITY, string>();

	public Dictionary<Constants.CURRENCY, int> CurrencyInput = new Dictionary<Constants.CURRENCY, int>();

	public HeartExchange(JSONNode item)
	{
		try
		{
			ExchangeKey = item["exchange_key"];
			LockedUntil = item["locked_until"].AsInt64;
			Unlocked = item["unlocked"].AsBool;
			// Photo keys are the lowercase quality names, such as "low" for QUALITY.LOW.
			images.Add(Constants.QUALITY.LOW, item["lobby_photo"][Constants.QUALITY.LOW.ToString().ToLower()]);
			images.Add(Constants.QUALITY.MED, item["lobby_photo"][Constants.QUALITY.MED.ToString().ToLower()]);
			images.Add(Constants.QUALITY.HIGH, item["lobby_photo"][Constants.QUALITY.HIGH.ToString().ToLower()]);

			if (item["currency_input"] != null)
			{
				foreach (KeyValuePair<String, JSONNode> currency in item["currency_input"].AsObject)
				{
					// A currency that fails to parse is logged and skipped, and the other
					// currencies stay in place. A repeated currency overwrites the earlier amount.
					try
					{
						Constants.CURRENCY currencyKey = Constants.ParseCurrency(currency.Key);
						CurrencyInput[currencyKey] = currency.Value.AsInt;
					}
					catch (System.Exception e)
					{
						Logger.Warn("Unable to parse " + (currency.Key) + " " + ((String)currency.Value));
						Logger.Warn(e.Message);
					}
				}
			}


		}
		catch (System.Exception e)
		{
			Logger.Warn("Unable to parse " + ((JSONNode) item).ToString());
			Logger.Warn(e.Message);
		}
	}

	public IEnumerator downloadImages(Action<bool> done, Action pre = null)
	{
		yield return new WaitForEndOfFrame();
		if (pre != null)
		{
			pre();
		}
		Constants.QUALITY quality = Constants.GetGraphicsQuality();

		string image = images[quality];
		WaitForCallback<ImageDownloadQueue.Result> wc = Singleton<ImageDownloadQueue>.Instance.Coroutine(image);
		yield return wc;
		// The URL check ignores a result that belongs to a different image. done still receives
		// true whether or not a texture was made.
		if (wc.Result != null && wc.Result.URL == image && wc.Result.IsSuccess) {
			Texture = wc.Result.CreateTextureFromReceivedData();
		}
		done(true);
	}
}
