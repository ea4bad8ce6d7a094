/*
 * Adds win details to FriendInfo, reading them from the same JSON node that is passed to the base
 * constructor. The tournament fields are read only when useTournamentBlock is set.
 */
using System;
using JSON = Pathfinding.Serialization.JsonFx.JSONNode;
using CommonExtensions;

public class RecentWinnerInfo : FriendInfo {
	public Int64 Payout;
	public Int64 Wager;
	public Int64 WinTimestamp;
	public Machine Machine;
	public string TournamentKey;
	public Int64 Rank;
	public Int64 Score;
	public enum WIN_TYPE {
		RECENT_WINNER_ITEM,
		RECENT_TOURNAMENT_SPIN_ITEM,
	}
	public WIN_TYPE Type;

	public RecentWinnerInfo(JSON friend, bool useTournamentBlock=false) : base(friend, true) {
		Machine = Constants.AllMachines.GetMachine((string)friend["machine"]);
		Payout = friend["payout"].AsInt64;
		Wager = friend["wager"].AsInt64;
		WinTimestamp = friend["game_ts"].AsInt64;

		// An unmatched type string leaves Type at its default, RECENT_WINNER_ITEM.
		switch((string)friend["type"]) {
			case "recent_winner_item":
				Type = WIN_TYPE.RECENT_WINNER_ITEM;
				break;
			case "recent_tournament_spin_item":
				Type = WIN_TYPE.RECENT_TOURNAMENT_SPIN_ITEM;
				break;
		}

		if(useTournamentBlock) {
			// A null result from sanitizeJSON becomes an empty string, so TournamentKey is never
			// null after this branch.
			TournamentKey = friend["tournament"]["tournament_key"].sanitizeJSON() ?? string.Empty;
			Rank = (friend["tournament"]["rank"].AsInt64);
			Score = (friend["tournament"]["score"].AsInt64);
		}
	}
}
