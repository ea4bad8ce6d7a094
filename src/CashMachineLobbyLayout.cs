using System.Collections.Generic;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Layout for a "cash_machine" entry. The base constructor parses the shared fields and items
/// first; this one then adds the machine's three image-quality URLs and the global leaderboard
/// winners.
/// </summary>
public class CashMachineLobbyLayout : LobbyLayout
{
	public List<LeaderboardFriendInfo> Winners = new List<LeaderboardFriendInfo>();
	public LobbyLayoutItem LayoutItem = new LobbyLayoutItem(LobbyLayoutItem.ITEM_TYPE.INVALID);

	public CashMachineLobbyLayout(JSONNode layout) : base(layout)
	{
		LayoutItem.images.Add(Constants.QUALITY.LOW, layout["machine"]["images"]["low"]);
		LayoutItem.images.Add(Constants.QUALITY.MED, layout["machine"]["images"]["med"]);
		LayoutItem.images.Add(Constants.QUALITY.HIGH, layout["machine"]["images"]["high"]);

		// Each winner node becomes an entry tagged "global", kept in array order.
		foreach (JSONNode winner in layout["winners"].AsArray)
		{
			Winners.Add(new LeaderboardFriendInfo(winner, "global"));
		}
	}
}
