/*
 * Singleton store for lobby data: machine states keyed by machine name, the parsed lobby layouts,
 * and a cache of layout items. Handle rebuilds machines and layouts from an init-session payload.
 * HandleMachines and HandleLobby, with update set, read the narrower refresh payloads. HandleLobby
 * enqueues a lobby-loaded event once its layouts are added. Clear leaves the item cache untouched,
 * so lookups after a reload can still find items cached earlier.
 */
using System;
using System.Collections.Generic;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class LobbyData : Singleton<LobbyData>
{
	private List<LobbyLayout> AllLobbyLayout = new List<LobbyLayout>();
	private Dictionary<String, MachineData> machineList = new Dictionary<String, MachineData>();
	/// <summary>
	/// Holds items built during layout parsing. Only ClearCachedItems and OnDestroy empty it.
	/// </summary>
	private List<LobbyLayoutItem> CachedItems = new List<LobbyLayoutItem>();
	public Texture2D DefaultAvatarTex;
	public Dictionary<String, UnityEngine.Texture> FriendImageCache = new Dictionary<string, Texture>();
	public bool DataLoadingHalted = false;
	public Machine LastUnlockedMachine;

	// Use this for initialization
	void Awake()
	{
		// Loaded from a Resources asset. A failed load leaves the field null and only logs a
		// warning.
		DefaultAvatarTex = Resources.Load("avatar-square") as Texture2D;
		if (!DefaultAvatarTex)
		{
			Logger.Warn("Default avatar load failed");
		}
	}

	/// <summary>
	/// False while loading is halted or before any layout has been parsed.
	/// </summary>
	public bool IsDataAvailable()
	{
		if (DataLoadingHalted)
		{
			return false;
		}

		if (AllLobbyLayout.Count == 0)
		{
			return false;
		}

		return true;
	}

	public void ClearLobby()
	{
		AllLobbyLayout = new List<LobbyLayout>();
	}

	public void ClearMachines()
	{
		machineList.Clear();
	}

	public void Clear()
	{
		machineList = new Dictionary<string, MachineData>();
		AllLobbyLayout = new List<LobbyLayout>();
	}

	public void Handle(System.Object o, System.EventArgs i)
	{
		// Clear runs first so that machines and layouts from an earlier session don't linger. Both
		// handlers then read the same session payload.
		Clear();
		HandleMachines(o, i);
		HandleLobby(o, i);
	}

	public void HandleMachines(System.Object o, System.EventArgs i, bool update = false)
	{
		JSONNode data = ((EventQueueArgs)i).Item.data;
		JSONArray machines = null;
		// An update payload carries machines under data.machine, and an init-session payload under
		// data.session.machines.
		if (update)
		{
			machines = data["data"]["machine"].AsArray;
		}
		else
		{
			machines = data["data"]["session"]["machines"].AsArray;
		} 
		if (machines != null)
		{
			foreach (object item in machines)
			{
				MachineData machineData = new MachineData((JSONNode) item);
				// Keyed by machine name, so a repeated name keeps the last entry.
				machineList[machineData.MACHINE.Name] = machineData;
			}
		}
	}

	public bool isMachineUnlocked(Machine m)
	{
		// An unknown machine counts as locked.
		MachineData mdata = machineList.ContainsKey(m.Name) ? machineList[m.Name] : null;

		return mdata != null && mdata.isUnlocked();
	}

	public string GetLockedReason(Machine m)
	{
		MachineData mdata = machineList.ContainsKey(m.Name) ? machineList[m.Name] : null;
		if (mdata != null)
		{
			return mdata.GetLockedMessage();
		}
		return String.Empty;
	}

	public MachineData GetMachineData(Machine m)
	{
		if (!machineList.ContainsKey(m.Name))
		{
			return null;
		}
		return machineList[m.Name];
	}

	public void HandleLobby(System.Object sender, System.EventArgs i, bool update = false)
	{
		JSONNode data = ((EventQueueArgs) i).Item.data;
		JSONArray layouts;
		if (update)
		{
			layouts = data["data"]["layout"].AsArray;
			Logger.Info("get_lobby_layout flow");
		}
		else
		{
			layouts = data["data"]["session"]["lobby_layout"].AsArray;
			Logger.Info("init_session flow");
		}

		Logger.Info(string.Format("Found {0} lobby layouts", layouts.Count));
		foreach (JSONNode item in layouts)
		{
			// The "cash_machine" string gets the subclass, which GetCashMachineLayout relies on
			// when it casts CASH_MACHINE layouts.
			if ((String) item["type"] == "cash_machine")
			{
				AllLobbyLayout.Add(new CashMachineLobbyLayout(item));
			}
			else
			{
				AllLobbyLayout.Add(new LobbyLayout(item));
			}
		}
		// Enqueued after all layouts are added, so listeners see the complete list.
		Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(new Event(this, Constants.EVENT_TYPE.LOBBY_DATA_LOADED));
		
	}

	/// <summary>
	/// Scans every layout's items in order and returns the first match on both machine and item
	/// type, or null.
	/// </summary>
	public LobbyLayoutItem GetLobbyItem(Machine m, LobbyLayoutItem.ITEM_TYPE l)
	{
		foreach (LobbyLayout lobbyLayout in AllLobbyLayout)
		{
			foreach (LobbyLayoutItem item in lobbyLayout.Items)
			{
				if ((item.Machine == m) && (item.Type == l))
				{
					return item;
				}
			}
		}

		return null;
	}

	public List<LobbyLayout> GetAllLayouts()
	{
		return AllLobbyLayout;
	}

	public LobbyLayout GetMarquee()
	{
		foreach (LobbyLayout layout in AllLobbyLayout)
		{
			if (layout.Type == LobbyLayout.LAYOUT_TYPE.MARQUEE)
			{
				return layout;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the first CASH_MACHINE layout with the given tournament key, or null.
	/// </summary>
	public LobbyLayout GetCashMachineLayout(string tournamentKey)
	{
		foreach (LobbyLayout layout in AllLobbyLayout)
		{
			if (layout.Type == LobbyLayout.LAYOUT_TYPE.CASH_MACHINE && ((CashMachineLobbyLayout) layout).TournamentKey == tournamentKey)
			{
				return layout;
			}
		}

		return null;
	}

	public void ClearCachedItems()
	{
		CachedItems.Clear();
	}

	void OnDestroy()
	{
		CachedItems.Clear();
	}

	public LobbyLayoutItem GetCachedMachineLobbyItem(LobbyLayoutItem.ITEM_TYPE i, Machine m) {
		foreach(LobbyLayoutItem item in CachedItems)
		{
			if(item.Type == i && item.Machine == m)
			{
				return item;
			}
		}
		return null;
	}
	
	public LobbyLayoutItem GetCachedMarqueeLobbyItem(LobbyLayoutItem.ITEM_TYPE i, String key) {
		foreach(LobbyLayoutItem item in CachedItems)
		{
			if(item.Type == i && item.Key == key)
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// A cached winner item matches only when both the user id and the photo URL agree, so a
	/// changed photo misses the cache.
	/// </summary>
	public LobbyLayoutItem GetCachedRecentWinnerLobbyItem(LobbyLayoutItem.ITEM_TYPE i, long userId, String photoURL)
	{
		foreach(LobbyLayoutItem item in CachedItems)
		{
			if(item.Type == i && item.Winner.UserId == userId && item.Winner.Photo == photoURL)
			{
				return item;
			}
		}
		return null;
	}
	
	public void CacheLobbyLayoutItem(LobbyLayoutItem l) {
		if (CachedItems != null)
		{
			CachedItems.Add(l);
		}
	}
}
