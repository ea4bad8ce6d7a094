/*
 * Holds the model for one leaderboard row: a friend's identity plus score, rank and the view it
 * belongs to (self, global or friends). It can be built from a server JSON node, from a recent
 * winner, or from a plain friend with no rank.
 */
using frame8.Logic.Misc.Visual.UI;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

// The model class for the items that you want to show
[System.Serializable]
public class LeaderboardFriendInfo : FriendInfo
{
    public long Score;
    public long Rank;
    public LeaderboardParams.SOURCE Source;

    /// <summary>
    /// With useTournamentBlock the score and rank are read from a nested "tournament" object;
    /// otherwise they are read from the top level of the node.
    /// </summary>
    public LeaderboardFriendInfo(JSONNode friend, string source,bool useTournamentBlock=false) : base(friend)
    {
        if (useTournamentBlock)
        {
            Score = friend["tournament"]["score"].AsInt64;
            Rank = friend["tournament"]["rank"].AsInt64;
        }
        else
        {
            Score = friend["score"].AsInt64;
            Rank = friend["rank"].AsInt64;
        }

         
        // An unknown source string leaves Source at its default value, SELF, the enum's first
        // member.
        switch(source)
        {
            case "self":
                Source = LeaderboardParams.SOURCE.SELF;
                break;
            case "friends":
                Source = LeaderboardParams.SOURCE.FRIENDS;
                break;
            case "global":
                Source = LeaderboardParams.SOURCE.GLOBAL;
                break;
            default: break;
        }
    


    }

    public LeaderboardFriendInfo(RecentWinnerInfo info):base(info.UserId.ToString(),info.DisplayName,info.Photo)
    {
        Score = info.Score;
        Rank = info.Rank;
        Source = LeaderboardParams.SOURCE.SELF;
    }


    /// <summary>
    /// A rank and score of -1 mean "no rank", which LeaderboardData.SetRankAndScore shows as "N/A".
    /// </summary>
    public LeaderboardFriendInfo(FriendInfo info) : base(info)
    {
        Score = -1;
        Rank = -1;
        Source = LeaderboardParams.SOURCE.SELF;
    }
}
