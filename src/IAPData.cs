/*
 * Builds an in-app purchase offer from a JSON node by parsing its pack type, optional banner text
 * key and package list, and it keeps a background texture fetched by a coroutine through the image
 * download queue. Construction errors are logged rather than thrown, so a partly filled object can
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class IAPData
{
	public enum PackType
	{
		STARTER = 0,
		BUY_PAGE = 1,
		OOC = 2,
		STARTER_OOC = 3,
		TOURNAMENT_NO_ADS = 4,
		TWOHOUR_MULTIPLIER = 5
	}

	public List<IAPPackage> packages = new List<IAPPackage> ();
	public DateTime StartTime;
	public DateTime EndTime;
	public string BackgroundImage;
	public Localization.STRINGS BannerText;

	IAPManager Manager;
	public PackType Type	{ get; set; }
	Texture2D BackgroundTexture { get; set; }

	public IAPData(JSONNode iapData, IAPManager g)
	{
		try {
			Manager = g;

			// Case is ignored here; an unknown type throws, skipping the package list, which stays
			// empty.
			Type = (PackType)Enum.Parse (typeof(PackType), (string)iapData ["type"], true);

			if (iapData ["banner_text_key"] != null) {
				try {
					// An unknown key only logs a warning and leaves BannerText at its default
					// value.
					BannerText = (Localization.STRINGS)Enum.Parse (typeof(Localization.STRINGS), (string)iapData ["banner_text_key"], true);
				} catch (ArgumentException) {
					Logger.Warn ((string)iapData ["banner_text_key"] + " not found in localization");
				}
			}

			foreach (JSONNode iap in iapData ["packages"].AsArray) {
				packages.Add (new IAPPackage (iap));
			}

			Logger.Info ("Initalized " + Type + " pack with " + packages.Count + " packages");
		} catch (Exception e) {
			Logger.Error (e.Message);
			Logger.Log ("IAP Data failed for " + iapData);
		}
	}

	IEnumerator downloadBackground(string url) {
		Logger.Info ("trying to download package graphic from " + url);
		if (url == "") {
			yield break;
		}
		
		// Stops every coroutine running on the manager, not just earlier downloads.
		Manager.StopAllCoroutines ();
		WaitForCallback<ImageDownloadQueue.Result> wc = Singleton<ImageDownloadQueue>.Instance.Coroutine (url);
		yield return wc;
		// The URL check discards a result that belongs to a different request.
		if (wc.Result != null && wc.Result.URL == url && wc.Result.IsSuccess) {
			BackgroundTexture = wc.Result.CreateTextureFromReceivedData ();
		}
	}
}
