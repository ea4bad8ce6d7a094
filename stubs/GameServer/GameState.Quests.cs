// Stand-in for the game server's quests, cash tournaments (with their leaderboards) and recent wins: the state the
// server keeps for them and the payloads the client reads (QuestLayout, TournamentInfo, LeaderboardFriendInfo,
// RecentWinnerInfo). Dates are "casino time" (UTC - 10 h) written as Unix seconds, as the client reads them.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

/// <summary>One task of a quest: its type, the count reached and the count required, and its conditions.</summary>
public sealed class QuestTaskState
{
    public string Key;
    public string Type;
    public string MachineKey;
    public long MinWager = -1;
    public long Progress;
    public long Required;
}

/// <summary>A daily quest: a day of casino time, its tasks and the quest tickets it pays.</summary>
public sealed class QuestState
{
    public string Key;
    public long Start;
    public long End;
    public bool Seen;
    public bool Complete;
    public bool Rewarded;
    public long RewardTickets;
    public List<QuestTaskState> Tasks = new List<QuestTaskState>();
}

/// <summary>A cash tournament: a machine, a contest period and everyone's score.</summary>
public sealed class TournamentState
{
    public string Key;
    public string MachineKey;
    public long Start;
    public long End;
    public bool Finalized;
    public int Winners = 3;
    public Dictionary<long, long> Scores = new Dictionary<long, long>();
}

/// <summary>A user's spin tokens and congratulations state in one tournament.</summary>
public sealed class TournamentEntry
{
    public long PeriodicTokens;
    public long EventTokens;
    public long NextRefresh;
    public long LastRank;
    public bool CongratsSeen;
}

/// <summary>A big or mega win (or a tournament spin that scored), newest last; Id orders them.</summary>
public sealed class WinRecord
{
    public long Id;
    public long UserId;
    public string Machine;
    public long Wager;
    public long Payout;
    public long Time;
    public string Label;
    public string TournamentKey;
}

public sealed partial class User
{
    public long QuestTickets;
    public QuestState Quest;
    public Dictionary<string, TournamentEntry> TournamentEntries = new Dictionary<string, TournamentEntry>();
    /// <summary>An account's scores in the tournaments (data/social.json's tournament_scores: key -> score).</summary>
    public JsonObject TournamentScores;
    public bool Bot;

    // What the actions of one request changed, sent at the envelope's top level by Actions.AnswerQuests.
    public List<JsonObject> QuestEvents = new List<JsonObject>();
    public bool QuestsChanged;
    public bool TournamentsChanged;
}

public sealed partial class GameState
{
    public const long DaySeconds = 86400;
    public const long TokenRefreshSeconds = 4 * 3600;
    public const long PeriodicTokens = 10;
    public const string TournamentMachine = "cash01";

    public readonly Dictionary<string, TournamentState> Tournaments = new Dictionary<string, TournamentState>();
    public readonly List<WinRecord> Wins = new List<WinRecord>();
    private long nextWinId = 1;
    private bool questsReady;

    static readonly string[] BotFirstNames = { "Alice", "Bruno", "Carla", "Dmitri", "Elena", "Farid", "Greta", "Hugo", "Ines", "Jonas",
        "Kira", "Lars", "Maya", "Nils", "Olga", "Pablo", "Quinn", "Rosa", "Sven", "Tara" };

    public static long CasinoDayStart(long t)
    {
        return t - ((t % DaySeconds) + DaySeconds) % DaySeconds;
    }

    /// <summary>
    /// Made once, on the first request that needs them: the tournament machine (the classic machine's math under its
    /// own key), the bots that share the tournaments and the recent wins, an active and a finished tournament, the
    /// bots' earlier wins, and the main lobby's rows of them (the cash machine, the recent winners, the recent
    /// tournament spins). Drawn from their own Random, so the spin draws stay as they were.
    /// </summary>
    public void EnsureQuestsWorld()
    {
        if (questsReady)
        {
            return;
        }
        questsReady = true;
        var r = new Random(4711);

        MachineMath classic = Machines["classic01"];
        Machines[TournamentMachine] = new MachineMath
        {
            Key = TournamentMachine, GameName = classic.GameName, Bet = classic.Bet, Reels = classic.Reels, Rows = classic.Rows,
            Symbols = classic.Symbols, Wilds = classic.Wilds, Strips = classic.Strips, Paylines = classic.Paylines, Pays = classic.Pays,
        };
        MachinesNode.Add(new JsonObject
        {
            ["key"] = TournamentMachine,
            ["title"] = "Cash Sevens",
            ["description"] = "The cash tournament machine.",
            ["math_asset"] = "cash01_math.json",
            ["asset_bundles"] = new JsonObject { ["default"] = "ca5bca5bca5bca5bca5bca5bca5bca5b" },
            ["wager_set_keys"] = new JsonArray("default"),
            ["availability"] = new JsonObject { ["status"] = "unlocked", ["unlock_type"] = "organic", ["requirements"] = new JsonArray() },
        });

        var bots = new List<User>();
        for (int i = 0; i < BotFirstNames.Length; i++)
        {
            var b = new User
            {
                Id = 9001 + i,
                Token = "bot-" + (9001 + i),
                Bot = true,
                UserType = "full",
                FirstName = BotFirstNames[i],
                LastName = ((char)('A' + r.Next(26))).ToString(),
                Xp = LevelXp(1 + r.Next(40)),
                JoinMonth = 1 + r.Next(12),
                JoinYear = 2019,
                ReferralCode = "BOT" + (9001 + i),
                Gender = "fmfmfmfmfmfmfmfmffmf"[i] == 'f' ? "female" : "male", Country = "de", Description = "Cash tournaments every week.",
            };
            usersByToken[b.Token] = b;
            usersById[b.Id] = b;
            bots.Add(b);
        }

        long today = CasinoDayStart(CasinoNow());
        var active = new TournamentState { Key = "cash_weekly_02", MachineKey = TournamentMachine, Start = today - 2 * DaySeconds, End = today + 5 * DaySeconds };
        var finished = new TournamentState { Key = "cash_weekly_01", MachineKey = TournamentMachine, Start = today - 9 * DaySeconds, End = today - 2 * DaySeconds, Finalized = true };
        foreach (User b in bots)
        {
            active.Scores[b.Id] = 100 * (5 + r.Next(200));
            finished.Scores[b.Id] = 100 * (5 + r.Next(400));
        }
        Tournaments[active.Key] = active;
        Tournaments[finished.Key] = finished;
        foreach (User u in usersById.Values.Where(u => u.TournamentScores != null))
        {
            foreach (KeyValuePair<string, JsonNode> score in u.TournamentScores)
            {
                Tournaments[score.Key].Scores[u.Id] = ReadLong(score.Value);
            }
        }

        long now = CasinoNow();
        for (int i = 0; i < 24; i++)
        {
            User b = bots[r.Next(bots.Count)];
            long wager = new long[] { 100, 200, 500, 1000 }[r.Next(4)];
            long multiple = 10 + r.Next(50);
            AddWin(b.Id, "classic01", wager, wager * multiple, multiple >= 25 ? "mega_win" : "big_win", now - (24 - i) * 1800, null);
        }
        for (int i = 0; i < 12; i++)
        {
            User b = bots[r.Next(bots.Count)];
            AddWin(b.Id, TournamentMachine, classic.Bet, 100 * (1 + r.Next(30)), null, now - (12 - i) * 3600, active.Key);
        }

        // The cash machine row: the active tournament's machine, with the finished tournament's winners.
        LobbyLayoutNode.Add(new JsonObject
        {
            ["type"] = "cash_machine",
            ["tournament_key"] = active.Key,
            ["machine"] = new JsonObject { ["images"] = new JsonObject { ["low"] = "tile.png", ["med"] = "tile.png", ["high"] = "tile.png" } },
            ["winners"] = new JsonArray(Standings(finished).Take(finished.Winners)
                .Select((s, i) => (JsonNode)LeaderboardRow(null, s.Key, s.Value, i + 1)).ToArray()),
            ["items"] = new JsonArray(),
        });
        LobbyLayoutNode.Add(new JsonObject
        {
            ["type"] = "recent_winners",
            ["title_key"] = "lobby_recent_winners",
            ["win_type"] = "merged_mega_win",
            ["items"] = new JsonArray(),
        });
        LobbyLayoutNode.Add(new JsonObject
        {
            ["type"] = "recent_tournament_spins",
            ["title_key"] = "lobby_recent_tournament_spins",
            ["tournament_key"] = active.Key,
            ["items"] = new JsonArray(),
        });
    }

    public void AddWin(long userId, string machine, long wager, long payout, string label, long time, string tournamentKey)
    {
        Wins.Add(new WinRecord { Id = nextWinId++, UserId = userId, Machine = machine, Wager = wager, Payout = payout, Label = label, Time = time, TournamentKey = tournamentKey });
    }

    #region Quests

    /// <summary>The user's quest, made anew when a day has passed since the last one ended.</summary>
    public QuestState QuestFor(User u)
    {
        long now = CasinoNow();
        if (u.Quest == null || now >= u.Quest.End)
        {
            u.Quest = NewQuest(CasinoDayStart(now));
        }
        return u.Quest;
    }

    /// <summary>A daily quest: spins on the classic machine, coins bet anywhere at a bet of 100 or more, and a heart sent.</summary>
    public static QuestState NewQuest(long dayStart)
    {
        var q = new QuestState
        {
            Key = "daily_quest_" + DateTimeOffset.FromUnixTimeSeconds(dayStart).ToString("yyyyMMdd"),
            Start = dayStart,
            End = dayStart + DaySeconds,
            RewardTickets = 5,
        };
        q.Tasks.Add(new QuestTaskState { Key = "spin_classic01", Type = "machine_spin_count", MachineKey = "classic01", Required = 5 });
        q.Tasks.Add(new QuestTaskState { Key = "bet_coins", Type = "machine_wager_amount", MinWager = 100, Required = 500 });
        q.Tasks.Add(new QuestTaskState { Key = "send_hearts", Type = "qt_earn_user_gifts_gift_sending_enabled", Required = 1 });
        return q;
    }

    /// <summary>The layout QuestLayout reads: key, type, flags, start_ts/end_ts, tasks and rewards.</summary>
    public static JsonObject QuestNode(QuestState q)
    {
        var flags = new JsonObject();
        if (q.Seen)
        {
            flags["seen"] = true;
        }
        if (q.Complete)
        {
            flags["complete"] = true;
        }
        var tasks = new JsonArray();
        foreach (QuestTaskState t in q.Tasks)
        {
            var task = new JsonObject { ["type"] = t.Type };
            if (t.MachineKey != null)
            {
                task["machine_key"] = t.MachineKey;
            }
            if (t.MinWager > 0)
            {
                task["min_wager"] = t.MinWager;
            }
            tasks.Add(new JsonObject { ["key"] = t.Key, ["progress"] = t.Progress, ["required"] = t.Required, ["task"] = task });
        }
        return new JsonObject
        {
            ["key"] = q.Key,
            ["type"] = "daily_quest",
            ["flags"] = flags,
            ["start_ts"] = q.Start,
            ["end_ts"] = q.End,
            ["tasks"] = tasks,
            ["rewards"] = new JsonArray { RewardNode(q.RewardTickets) },
        };
    }

    public static JsonObject RewardNode(long tickets)
    {
        return new JsonObject { ["type"] = "currency", ["currency_name"] = "quest_ticket_01", ["amount"] = tickets };
    }

    /// <summary>data.session.quests and data.quest_changes: the user's current quest.</summary>
    public JsonArray QuestsNode(User u)
    {
        EnsureQuestsWorld();
        return new JsonArray { QuestNode(QuestFor(u)) };
    }

    /// <summary>
    /// A spin counts toward each open task of an active, unfinished quest whose machine and minimum bet it meets:
    /// a quest_task_progress event per task that grew, quest_task_complete when one reaches its count, and
    /// quest_complete when all have.
    /// </summary>
    public void QuestSpin(User u, string machine, long wager, long payout, IList<string> labels)
    {
        QuestState q = QuestFor(u);
        long now = CasinoNow();
        if (q.Complete || now < q.Start)
        {
            return;
        }
        foreach (QuestTaskState t in q.Tasks)
        {
            if (t.Progress >= t.Required
                || (t.MachineKey != null && !string.Equals(t.MachineKey, machine, StringComparison.OrdinalIgnoreCase))
                || (t.MinWager > 0 && wager < t.MinWager))
            {
                continue;
            }
            long add = 0;
            switch (t.Type)
            {
                case "machine_spin_count": add = 1; break;
                case "machine_wager_amount": add = wager; break;
                case "machine_payout_amount": add = payout; break;
                case "machine_big_win_count": add = labels.Contains("big_win") ? 1 : 0; break;
                case "machine_mega_win_count": add = labels.Contains("mega_win") ? 1 : 0; break;
            }
            if (add <= 0)
            {
                continue;
            }
            t.Progress = Math.Min(t.Required, t.Progress + add);
            u.QuestsChanged = true;
            u.QuestEvents.Add(QuestEvent("quest_task_progress", q.Key, t.Key, t.Progress));
            if (t.Progress >= t.Required)
            {
                u.QuestEvents.Add(QuestEvent("quest_task_complete", q.Key, t.Key, -1));
            }
        }
        if (q.Tasks.All(t => t.Progress >= t.Required))
        {
            q.Complete = true;
            u.QuestEvents.Add(QuestEvent("quest_complete", q.Key, null, -1));
        }
    }

    private static JsonObject QuestEvent(string type, string questKey, string taskKey, long progress)
    {
        var data = new JsonObject { ["quest_key"] = questKey };
        if (taskKey != null)
        {
            data["task_key"] = taskKey;
        }
        if (progress >= 0)
        {
            data["progress"] = progress;
        }
        return new JsonObject { ["type"] = type, ["data"] = data };
    }

    /// <summary>
    /// accept_quest_feature_reward: a complete quest pays its tickets once (quest_grant_rewards); the next day's
    /// quest then takes its place.
    /// </summary>
    public bool AcceptQuestReward(User u, string questKey)
    {
        QuestState q = QuestFor(u);
        if (q.Key != questKey || !q.Complete || q.Rewarded)
        {
            return false;
        }
        q.Rewarded = true;
        u.QuestTickets += q.RewardTickets;
        u.QuestEvents.Add(new JsonObject
        {
            ["type"] = "quest_grant_rewards",
            ["data"] = new JsonObject { ["quest_key"] = q.Key, ["rewards"] = new JsonArray { RewardNode(q.RewardTickets) } },
        });
        u.Quest = NewQuest(q.End);
        u.QuestsChanged = true;
        return true;
    }

    #endregion

    #region Tournaments

    /// <summary>The user's tokens in a tournament; periodic tokens refill every few hours.</summary>
    public TournamentEntry EntryFor(User u, TournamentState t)
    {
        TournamentEntry e;
        if (!u.TournamentEntries.TryGetValue(t.Key, out e))
        {
            e = new TournamentEntry { PeriodicTokens = PeriodicTokens, NextRefresh = CasinoNow() + TokenRefreshSeconds };
            u.TournamentEntries[t.Key] = e;
        }
        while (CasinoNow() >= e.NextRefresh)
        {
            e.PeriodicTokens = PeriodicTokens;
            e.NextRefresh += TokenRefreshSeconds;
        }
        return e;
    }

    public static string TournamentStateName(TournamentState t)
    {
        long now = CasinoNow();
        return now < t.Start ? "pre_contest" : now < t.End ? "contest_active" : "post_contest";
    }

    /// <summary>Everyone with a score, best first (ties: who has the lower id); rank is the place from 1.</summary>
    public List<KeyValuePair<long, long>> Standings(TournamentState t)
    {
        return t.Scores.Where(s => s.Value > 0).OrderByDescending(s => s.Value).ThenBy(s => s.Key).ToList();
    }

    public long RankOf(TournamentState t, long userId)
    {
        List<KeyValuePair<long, long>> standings = Standings(t);
        int i = standings.FindIndex(s => s.Key == userId);
        return i < 0 ? 0 : i + 1;
    }

    /// <summary>One TournamentInfo as the client reads it.</summary>
    public JsonObject TournamentNode(User u, TournamentState t)
    {
        TournamentEntry e = EntryFor(u, t);
        long score;
        t.Scores.TryGetValue(u.Id, out score);
        long rank = RankOf(t, u.Id);
        bool winner = t.Finalized && rank > 0 && rank <= t.Winners;
        return new JsonObject
        {
            ["tournament_key"] = t.Key,
            ["current_state"] = TournamentStateName(t),
            ["current_score"] = score,
            ["last_rank"] = rank,
            ["periodic_tokens"] = e.PeriodicTokens,
            ["event_tokens"] = e.EventTokens,
            ["next_periodic_token_refresh"] = e.NextRefresh,
            ["ad_placement_key"] = "",
            ["contest_start"] = t.Start,
            ["contest_end"] = t.End,
            ["machine_key"] = t.MachineKey,
            ["results_finalized"] = t.Finalized,
            ["is_winner"] = winner,
            ["show_congrats"] = winner && !e.CongratsSeen,
        };
    }

    /// <summary>data.session.tournaments and game_user_changes.tournaments: tournament key -> info.</summary>
    public JsonObject TournamentsNode(User u)
    {
        EnsureQuestsWorld();
        var node = new JsonObject();
        foreach (TournamentState t in Tournaments.Values)
        {
            node[t.Key] = TournamentNode(u, t);
        }
        return node;
    }

    /// <summary>
    /// Ends a tournament now and finalizes its results (the top places win). For tests and for the stand-in's
    /// own schedule: nothing else moves a contest's end.
    /// </summary>
    public void EndTournament(string key)
    {
        EnsureQuestsWorld();
        TournamentState t = Tournaments[key];
        t.End = Math.Min(t.End, CasinoNow());
        t.Finalized = true;
        foreach (User u in usersById.Values)
        {
            u.TournamentsChanged = true;
        }
    }

    /// <summary>A leaderboard row (FriendInfo's flat form plus score and rank).</summary>
    public JsonObject LeaderboardRow(User viewer, long userId, long score, long rank)
    {
        User s = UserById(userId);
        return new JsonObject
        {
            ["user_id"] = userId,
            ["display_name"] = DisplayName(s, userId),
            ["photo"] = "",
            ["relationship"] = Relationship(viewer, s),
            ["level"] = s != null ? Level(s.Xp) : 1,
            ["score"] = score,
            ["rank"] = rank,
        };
    }

    /// <summary>
    /// The views asked for: global (the top 30), self (the user and the places around them; unranked, the user
    /// alone with rank 0) and friends (the user and their friends).
    /// </summary>
    public JsonObject Leaderboard(User u, TournamentState t, IEnumerable<string> views)
    {
        List<KeyValuePair<long, long>> standings = Standings(t);
        var node = new JsonObject();
        foreach (string view in views)
        {
            var rows = new JsonArray();
            int me = standings.FindIndex(s => s.Key == u.Id);
            switch (view)
            {
                case "global":
                    for (int i = 0; i < standings.Count && i < 30; i++)
                    {
                        rows.Add(LeaderboardRow(u, standings[i].Key, standings[i].Value, i + 1));
                    }
                    break;
                case "self":
                    if (me < 0)
                    {
                        rows.Add(LeaderboardRow(u, u.Id, 0, 0));
                    }
                    for (int i = Math.Max(0, me - 4); me >= 0 && i < standings.Count && i <= me + 4; i++)
                    {
                        rows.Add(LeaderboardRow(u, standings[i].Key, standings[i].Value, i + 1));
                    }
                    break;
                case "friends":
                    for (int i = 0; i < standings.Count; i++)
                    {
                        User s = UserById(standings[i].Key);
                        if (i == me || Relationship(u, s) == "friends")
                        {
                            rows.Add(LeaderboardRow(u, standings[i].Key, standings[i].Value, i + 1));
                        }
                    }
                    break;
                default:
                    continue;
            }
            node[view] = rows;
        }
        return new JsonObject { ["tournament_key"] = t.Key, ["views"] = node };
    }

    #endregion

    #region Recent wins and friends

    public static string DisplayName(User s, long id)
    {
        string name = s != null ? (s.FirstName + " " + s.LastName).Trim() : "";
        return name.Length > 0 ? name : "Player " + id;
    }

    /// <summary>
    /// A page of wins, newest first, starting below the cursor offset (0: from the newest); next_offset is the
    /// cursor of the page's last item, or -1 when nothing older is left.
    /// </summary>
    public JsonObject RecentWins(User viewer, string winType, string tournamentKey, long offset, int count)
    {
        EnsureQuestsWorld();
        IEnumerable<WinRecord> wins = Wins.Where(w => tournamentKey == null
            ? w.TournamentKey == null && (winType == "merged_mega_win" ? w.Label != null : w.Label == winType)
            : w.TournamentKey == tournamentKey);
        List<WinRecord> older = wins.Where(w => offset <= 0 || w.Id < offset).OrderByDescending(w => w.Id).ToList();
        var items = new JsonArray();
        foreach (WinRecord w in older.Take(Math.Max(0, count)))
        {
            User s = UserById(w.UserId);
            var item = new JsonObject
            {
                ["type"] = tournamentKey == null ? "recent_winner_item" : "recent_tournament_spin_item",
                ["user"] = new JsonObject
                {
                    ["user_id"] = w.UserId,
                    ["display_name"] = DisplayName(s, w.UserId),
                    ["photo"] = "",
                    ["relationship"] = Relationship(viewer, s),
                    ["level"] = s != null ? Level(s.Xp) : 1,
                },
                ["machine"] = w.Machine,
                ["wager"] = w.Wager,
                ["payout"] = w.Payout,
                ["game_ts"] = w.Time,
            };
            if (tournamentKey != null)
            {
                TournamentState t = Tournaments[tournamentKey];
                long score;
                t.Scores.TryGetValue(w.UserId, out score);
                item["tournament"] = new JsonObject { ["tournament_key"] = t.Key, ["rank"] = RankOf(t, w.UserId), ["score"] = score };
            }
            items.Add(item);
        }
        long next = older.Count > count && count > 0 ? older[count - 1].Id : -1;
        return new JsonObject { ["offset"] = offset, ["next_offset"] = next, ["next_start"] = next, ["items"] = items };
    }

    #endregion
}
