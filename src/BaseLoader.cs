/*
 * Starts the app: Awake fixes portrait orientation, sizes DOTween, detects device quality and
 * switches to the "Fastest" preset on low-quality devices. Start hooks the low-memory callback,
 * loads the lobby and tracks a load-funnel event. LoadLobby re-registers one sceneLoaded handler
 * that records the lobby scene and enqueues a room change. Under memory pressure, LowMemory
 * reports usage to the server, frees caches and lowers quality one level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Random = UnityEngine.Random;

public class BaseLoader : Singleton<BaseLoader>
{
	// Raises the lobby's room change on every lobby load (the first and each return from a
	// machine) while this loader lives.
	private UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onLobbyLoaded;

	private void Awake()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		// DOTween's SetCapacity takes tweener capacity first and sequence capacity second, here
		// 2000 and 100.
		DOTween.Init().SetCapacity(2000, 100);
		Common.DetectDeviceQuality();
		QualitySettings.vSyncCount = 1;

		if (Constants.GetGraphicsQuality() == Constants.QUALITY.LOW)
		{
			setQuality("Fastest");
		}
	}

	private void setQuality(string quality)
	{
		String[] names = QualitySettings.names;
		// An unknown preset name leaves the quality level unchanged; SetQualityLevel with true
		// also applies the expensive settings.
		for (int i = 0; i < names.Length; i++)
		{
			if (names[i] == quality)
			{
				int old = QualitySettings.GetQualityLevel();
				QualitySettings.SetQualityLevel(i, true);
				Logger.Warn("Quality set to " + names[QualitySettings.GetQualityLevel()] + " was " + names[old]);
			}
		}
	}

	private void Start()
	{
		Application.lowMemory += LowMemory;
		
		LoadLobby();
		
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "load_funnel", "", "", "loading_screen", "", "loading_started","","","","","");
	}

	public void LoadLobby()
	{
		Screen.orientation = ScreenOrientation.Portrait;
		string lobbyScene = Constants.GetEnumDescription(Constants.SCENES.LOBBY);
		// LoadScene completes on the next frame, so a handler added right after it still sees this
		// load.
		SceneManager.LoadScene(lobbyScene);
		// The old handler is removed before the new one is added, so repeated calls keep a single
		// subscription; removing null does nothing.
		SceneManager.sceneLoaded -= onLobbyLoaded;
		onLobbyLoaded = (Scene s, LoadSceneMode m) =>
		{
			if (s.name == lobbyScene)
			{
				ApplicationManager.Instance.LobbyScene = s;
				RoomChangedEvent evtRoomChange = new RoomChangedEvent(this, Machines.Lobby);
				ApplicationManager.Instance.EvtQueue.Enqueue(evtRoomChange);
			}
		};
		SceneManager.sceneLoaded += onLobbyLoaded;
	}

	private void OnDestroy()
	{
		SceneManager.sceneLoaded -= onLobbyLoaded;
		Application.lowMemory -= LowMemory;
		base.OnDestroy();
	}

	public void ReloadGame()
	{
		Logger.Warn("Reloading Game");
		Screen.orientation = ScreenOrientation.Portrait;
		SceneManager.LoadScene(Constants.GetEnumDescription(Constants.SCENES.LOADING));
	}

	private void LowMemory()
	{
		Logger.Warn("Low Memory Warning");

		// Integer division by 1048576 gives whole megabytes, so 3670016 bytes becomes "3mb".
		string allocated = (Profiler.GetTotalAllocatedMemoryLong() / 1048576) + "mb";
		string total = (Profiler.GetTotalReservedMemoryLong() / 1048576) + "mb";
		string unused = (Profiler.GetTotalUnusedReservedMemoryLong() / 1048576) + "mb";

		Dictionary<string, string> kv = new Dictionary<string, string>();
		kv["oom_memory"] = SystemInfo.systemMemorySize.ToString();
		kv["oom_total_allocated"] = allocated;
		kv["oom_total_reserved"] = total;
		kv["oom_total_unused_reserved"] = unused;
		Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(kv);

		PersistentDataManager.Save();
		Singleton<ApplicationManager>.Instance.Lobby.FriendImageCache.Clear();
		Resources.UnloadUnusedAssets();
		
		System.GC.Collect();
		// Each warning lowers the quality by one level, after caches are cleared and a GC is
		// forced.
		QualitySettings.DecreaseLevel();
	}
}
