/*
 * Parses one lobby layout section: its type, title key, win type, tournament key and items. Each
 * item is first looked up in the application manager's Lobby cache by machine, marquee key or
 * winner identity. It is built and cached only when no match exists, so the same item object can
 * appear in several layouts. A bad item is logged and skipped without dropping the rest. An error
 * outside the item loop is logged, and the fields read so far are kept.
 */
using System;
using System.Collections.Generic;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class LobbyLayout
{
	public enum LAYOUT_TYPE
	{
		MARQUEE,
		VIP_HOST,
		MACHINE_LIST,
		RECENT_WINNERS,
		CASH_MACHINE,
		RECENT_TOURNAMENT_SPINS,
		LAST_INVALID
	}
	
	private LAYOUT_TYPE type = LAYOUT_TYPE.LAST_INVALID;
	private String titleLocKey;
	public String WinType = String.Empty;
	public String TournamentKey = String.Empty;
	private List<LobbyLayoutItem> items = new List<LobbyLayoutItem>();

	/// <summary>
	/// An unknown string logs a warning and maps to LAST_INVALID.
	/// </summary>
	public static LAYOUT_TYPE ParseLayout(String layoutStr)
	{
		LAYOUT_TYPE layout = LAYOUT_TYPE.LAST_INVALID;
		switch (layoutStr)
		{
			case "marquee":
				layout = LAYOUT_TYPE.MARQUEE;
				break;
			case "vip_host":
				layout = LAYOUT_TYPE.VIP_HOST;
				break;
			case "machine_list":
				layout = LAYOUT_TYPE.MACHINE_LIST;
				break;
			case "recent_winners":
				layout = LAYOUT_TYPE.RECENT_WINNERS;
				break;
			case "cash_machine":
				layout = LAYOUT_TYPE.CASH_MACHINE;
				break;
			case "recent_tournament_spins":
				layout = LAYOUT_TYPE.RECENT_TOURNAMENT_SPINS;
				break;
			default:
				Logger.Warn("cant parse layout: " + layoutStr);
				break;
		}

		return layout;
	}

	public LAYOUT_TYPE Type
	{
		get { return type; }
	}

	public String TitleLocKey
	{
		get { return titleLocKey; }
	}

	public List<LobbyLayoutItem> Items
	{
		get { return items; }
	}

	public LobbyLayout(JSONNode layout)
	{
		try
		{
			type = ParseLayout(layout["type"]);
			titleLocKey = layout["title_key"] ?? String.Empty;
			WinType = layout["win_type"].sanitizeJSON() ?? String.Empty;
			TournamentKey = layout["tournament_key"].sanitizeJSON() ?? String.Empty;
			foreach (JSONNode item in layout["items"].AsArray)
			{
				try
				{
					LobbyLayoutItem i = null;
					LobbyLayoutItem.ITEM_TYPE ITEM_TYPE = LobbyLayoutItem.ParseItemType(item["type"]);
					// Item types outside these cases skip the cache lookup, so a fresh item is
					// created and cached on every parse.
					switch (ITEM_TYPE)
					{
						case LobbyLayoutItem.ITEM_TYPE.MACHINE_ITEM:
							// The machine name is resolved through Constants.AllMachines first, so
							// the cache is searched by the resolved machine rather than by name.
							i = Singleton<ApplicationManager>.Instance.Lobby.GetCachedMachineLobbyItem(ITEM_TYPE, Constants.AllMachines.GetMachine((String) item["machine"]));
							break;
						case LobbyLayoutItem.ITEM_TYPE.MARQUEE_CARD:
						case LobbyLayoutItem.ITEM_TYPE.ACTOR_MARQUEE_CARD:
						case LobbyLayoutItem.ITEM_TYPE.ANIMATED_MARQUEE_CARD:
							i = Singleton<ApplicationManager>.Instance.Lobby.GetCachedMarqueeLobbyItem(ITEM_TYPE, (String) item["key"]);
							break;
						case LobbyLayoutItem.ITEM_TYPE.RECENT_WINNER_ITEM:
							i = Singleton<ApplicationManager>.Instance.Lobby.GetCachedRecentWinnerLobbyItem(ITEM_TYPE, item["user"]["user_id"].AsInt64, item["user"]["photo"]);
							break;
					}

					if (i != null)
					{
						items.Add(i);
					}
					else
					{
						LobbyLayoutItem newItem = new LobbyLayoutItem(item, ITEM_TYPE);
						items.Add(newItem);
						Singleton<ApplicationManager>.Instance.Lobby.CacheLobbyLayoutItem(newItem);
					}
				}
				catch (System.Exception e)
				{
					Logger.Warn("Unable to handle lobby layout item " + (String) item);
					Logger.Warn(e.Message);
				}
				
			}
		}
		catch (System.Exception e)
		{
			Logger.Warn(e.Message);
		}


	}
	
	/// <summary>
	/// Returns the raw title_key value, the same as TitleLocKey.
	/// </summary>
	public String GetTitle()
	{
		return titleLocKey;
	}
	
}
