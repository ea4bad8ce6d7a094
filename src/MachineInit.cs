/*
 * Fills the base-game and free-spin components on the SlotsBaseGame object from loaded game data
 * during Awake, then starts asset-bundle setup. Each game is looked up by the name the data loader
 * returns; a missing base game is logged as an error, and a null, empty or unknown free-spin name
 * as a warning. Any exception in the sequence is caught and logged, so the steps after it,
 * including asset-bundle setup, are skipped.
 */
using System;
using BestHTTP;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MachineInit : MonoBehaviour
{
	void Awake ()
	{
		try
		{
			GameObject baseGame = Common.SafeFind("SlotsBaseGame");
			var bg = Common.SafeComponent(baseGame, typeof(BaseGame)) as BaseGame;
			var baseGameName = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.getBaseGame();
			GameData theGameData;
			if (Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.TryGetValue(baseGameName, out theGameData))
			{
				bg.setBasicInfo(theGameData.BasicInfo);
				bg.setSymbols(theGameData.Symbols);
				bg.setReelStrips(theGameData.ReelStrips);
				bg.setGrid(theGameData.Grid);
				bg.setPayLines(theGameData.PayLines);
				bg.setPaytables(theGameData.Paytables);
				bg.setMutations(theGameData.Mutations);

				bg.gameName = baseGameName;
			}
			else
			{
				// game not found in game data!
				Logger.Error("Base game not found in game data. key: " + baseGameName);
			}

			var fg = Common.SafeComponent(baseGame, typeof(FreespinGame)) as FreespinGame;
			var freespinGameName = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.getFeatureGame();
			if (freespinGameName != null && freespinGameName != String.Empty && Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.ContainsKey(freespinGameName))
			{
				GameData theFreespinGameData;
				if (Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.GameData.TryGetValue(freespinGameName, out theFreespinGameData)) {
					fg.setBasicInfo (theFreespinGameData.BasicInfo);
					fg.setSymbols (theFreespinGameData.Symbols);
					// For FreespinGame, setReelStrips sizes the stop and symbol-index arrays by
					// the number of strips, not by the grid's reel count.
					fg.setReelStrips (theFreespinGameData.ReelStrips);
					fg.setGrid (theFreespinGameData.Grid);
					fg.setPayLines (theFreespinGameData.PayLines);
					fg.setMutations (theFreespinGameData.Mutations);
				}
				else
				{
					// game not found in game data!
					Logger.Error("Freespin game not found in game data. key: " + freespinGameName);
				}
			}
			else
			{
				Logger.Warn("no freespin game! for freespinGame=" + freespinGameName);
			}
			
			AssetBundleInitializer assetBundleInitializer = GetComponent<AssetBundleInitializer>();
			if(assetBundleInitializer)
			{
				// Init runs as a coroutine on this component, so it continues across frames after
				// Awake returns.
				StartCoroutine(assetBundleInitializer.Init());
			}
		}
		catch (Exception e)
		{
			Debug.Log ("  MachineInit Awake Exception e=" + e);
		}
	}
}
