// Stand-in for the game server's quest, cash tournament, leaderboard and recent-winner actions, answered from
// GameState.Quests in the shapes the client reads (the recent-winner dialog's add_friend and send_user_to_user_gift
// are the social and bonus areas' actions).
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class Actions
{
    private void RegisterQuests(Dictionary<string, ActionHandler> table)
    {
        table["get_quest_features"] = (u, d) => { u.QuestsChanged = true; return ActionReply.Ok(); };
        table["set_quest_feature_seen"] = SetQuestFeatureSeen;
        table["accept_quest_feature_reward"] = AcceptQuestFeatureReward;
        table["tournament_spin"] = TournamentSpin;
        table["get_tournament_leaderboard"] = GetTournamentLeaderboard;
        table["set_tournament_congrats_seen"] = SetTournamentCongratsSeen;
        table["get_recent_winners"] = (u, d) => RecentWins(u, d, null);
        table["get_recent_tournament_spins"] = (u, d) => RecentWins(u, d, (string)d?["tournament_key"] ?? "");
        state.EnsureQuestsWorld();
    }

    /// <summary>After each action: a spin counts toward the quest and, when it is a big or mega win, joins the recent wins.</summary>
    private void QuestsAfterAction(User user, string type, ActionReply reply)
    {
        if (reply.Result != "success")
        {
            return;
        }
        foreach (JsonObject e in reply.Events)
        {
            if ((string)e["type"] != "SPIN_OUTCOME" || type == "ftue_step")
            {
                continue;
            }
            JsonNode outcome = e["data"];
            string machine = (string)outcome["machine"] ?? "";
            long wager = GameState.ReadLong(outcome["wager"]), payout = GameState.ReadLong(outcome["payout"]);
            List<string> labels = (outcome["labels"] as JsonArray ?? new JsonArray()).Select(l => (string)l).ToList();
            state.QuestSpin(user, machine, wager, payout, labels);
            string label = labels.Contains("mega_win") ? "mega_win" : labels.Contains("big_win") ? "big_win" : null;
            if (label != null)
            {
                state.AddWin(user.Id, machine, wager, payout, label, GameState.CasinoNow(), null);
            }
        }
    }

    /// <summary>
    /// The envelope's top-level quest blocks (quest_events, then quest_changes with the user's quest) and the
    /// tournaments block of game_user_changes, for what this request's actions changed.
    /// </summary>
    private void AnswerQuests(User user, JsonObject data)
    {
        if (user.QuestEvents.Count > 0)
        {
            data["quest_events"] = new JsonArray(user.QuestEvents.ToArray());
            user.QuestEvents.Clear();
        }
        if (user.QuestsChanged)
        {
            data["quest_changes"] = state.QuestsNode(user);
            user.QuestsChanged = false;
        }
        if (user.TournamentsChanged)
        {
            JsonObject changes = data["game_user_changes"] as JsonObject;
            if (changes == null)
            {
                changes = new JsonObject();
                data["game_user_changes"] = changes;
            }
            changes["tournaments"] = state.TournamentsNode(user);
            user.TournamentsChanged = false;
        }
    }

    private ActionReply SetQuestFeatureSeen(User user, JsonNode data)
    {
        QuestState q = state.QuestFor(user);
        if (q.Key != (string)data?["feature_key"])
        {
            return ActionReply.Failure();
        }
        q.Seen = true;
        user.QuestsChanged = true;
        return ActionReply.Ok();
    }

    private ActionReply AcceptQuestFeatureReward(User user, JsonNode data)
    {
        if (!state.AcceptQuestReward(user, (string)data?["feature_key"]))
        {
            return ActionReply.Failure();
        }
        return new ActionReply { UserChanged = true };
    }

    /// <summary>
    /// tournament_spin: while the contest runs and the user has a token, one token (periodic first) buys a spin of
    /// the tournament machine at its base bet; its payout is the points scored. TOURNAMENT_SPIN carries the outcome
    /// under spin_outcome with points; TOURNAMENT_UPRANK follows when the user's place improved.
    /// </summary>
    private ActionReply TournamentSpin(User user, JsonNode data)
    {
        TournamentState t;
        if (!state.Tournaments.TryGetValue((string)data?["tournament_key"] ?? "", out t) || GameState.TournamentStateName(t) != "contest_active")
        {
            return ActionReply.Failure();
        }
        TournamentEntry e = state.EntryFor(user, t);
        if (e.PeriodicTokens + e.EventTokens <= 0)
        {
            return ActionReply.Failure();
        }
        if (e.PeriodicTokens > 0)
        {
            e.PeriodicTokens--;
        }
        else
        {
            e.EventTokens--;
        }

        MachineMath m = state.Machines[t.MachineKey];
        long points;
        JsonObject outcome = state.Spin(m, m.Bet, out points);
        outcome["points"] = points;
        long rankBefore = state.RankOf(t, user.Id);
        long score;
        t.Scores.TryGetValue(user.Id, out score);
        t.Scores[user.Id] = score + points;
        long rank = state.RankOf(t, user.Id);
        e.LastRank = rank;
        if (points > 0)
        {
            state.AddWin(user.Id, t.MachineKey, m.Bet, points, null, GameState.CasinoNow(), t.Key);
        }
        user.TournamentsChanged = true;

        var reply = ActionReply.Ok().Event("TOURNAMENT_SPIN", new JsonObject { ["tournament_key"] = t.Key, ["spin_outcome"] = outcome });
        if (rank > 0 && (rankBefore == 0 || rank < rankBefore))
        {
            reply.Event("TOURNAMENT_UPRANK", new JsonObject { ["tournament_key"] = t.Key, ["rank"] = rank, ["previous_rank"] = rankBefore });
        }
        return reply;
    }

    private ActionReply GetTournamentLeaderboard(User user, JsonNode data)
    {
        TournamentState t;
        if (!state.Tournaments.TryGetValue((string)data?["tournament_key"] ?? "", out t))
        {
            return ActionReply.Failure();
        }
        IEnumerable<string> views = (data?["views"] as JsonArray ?? new JsonArray()).Select(v => (string)v);
        return ActionReply.Ok().Event("TOURNAMENT_LEADERBOARD", state.Leaderboard(user, t, views));
    }

    private ActionReply SetTournamentCongratsSeen(User user, JsonNode data)
    {
        TournamentState t;
        if (!state.Tournaments.TryGetValue((string)data?["tournament_key"] ?? "", out t))
        {
            return ActionReply.Failure();
        }
        state.EntryFor(user, t).CongratsSeen = true;
        user.TournamentsChanged = true;
        return ActionReply.Ok();
    }

    /// <summary>The Tournament tab: how to play, the active tournaments (with their machine) and the history card.</summary>
    private ActionReply TournamentLayout(User user)
    {
        state.EnsureQuestsWorld();
        var layout = new JsonArray { new JsonObject { ["type"] = "how_to" } };
        foreach (TournamentState t in state.Tournaments.Values)
        {
            string stateName = GameState.TournamentStateName(t);
            if (stateName == "post_contest")
            {
                continue;
            }
            layout.Add(new JsonObject
            {
                ["type"] = stateName == "contest_active" ? "active_tournament" : "future_tournament",
                ["tournament_key"] = t.Key,
                ["machine"] = new JsonObject
                {
                    ["machine_key"] = t.MachineKey,
                    ["images"] = new JsonObject { ["low"] = "tile.png", ["med"] = "tile.png", ["high"] = "tile.png" },
                },
            });
        }
        layout.Add(new JsonObject { ["type"] = "tournament_history" });
        return ActionReply.Ok().Data("LOBBY_LAYOUT", new JsonObject
        {
            ["lobby_key"] = "tournament",
            ["layout"] = layout,
            ["machine"] = new JsonArray(),
        });
    }

    /// <summary>RECENT_WINNERS / RECENT_TOURNAMENT_SPINS: a page of wins from the cursor offset (RecentWinnerSRIA2 reads items, offset, next_offset).</summary>
    private ActionReply RecentWins(User user, JsonNode data, string tournamentKey)
    {
        if (tournamentKey != null && !state.Tournaments.ContainsKey(tournamentKey))
        {
            return ActionReply.Failure();
        }
        JsonObject page = state.RecentWins(user, (string)data?["win_type"] ?? "mega_win", tournamentKey,
            GameState.ReadLong(data?["offset"]), (int)GameState.ReadLong(data?["count"]));
        return ActionReply.Ok().Event(tournamentKey == null ? "RECENT_WINNERS" : "RECENT_TOURNAMENT_SPINS", page);
    }

}
