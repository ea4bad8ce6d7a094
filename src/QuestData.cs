/*
 * Turns quest event payloads into QuestLayout entries keyed by quest key, plus a list of
 * QuestExchange entries. UpdateData unpacks either a full session payload or a bare quest array.
 * It brackets the server quests with two built-in layouts, gift exchange and quest help, whose
 * keys are chosen to sort around the server keys in the SortedDictionary. Each QuestLayout builds
 * its QuestTask and QuestReward entries from JSON and works out its completion fraction. Tasks and
 * rewards that fail to parse are logged and skipped. A layout whose type is not recognized throws,
 * and nothing here catches it.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonExtensions;

public class QuestData
{
    public List<QuestExchange> Exchanges = new List<QuestExchange>();
    public SortedDictionary<string, QuestLayout> Layouts = new SortedDictionary<string, QuestLayout>(); 

    public QuestData( object o, EventArgs i, bool setOrUpdate = true)
    {
        UpdateData(o, i, setOrUpdate);
    }

    /// <summary>
    /// The EventArgs must be an EventQueueArgs; any other type makes the cast throw. Entries whose
    /// keys are absent from a new payload stay in Layouts.
    /// </summary>
    public void UpdateData( object o, EventArgs i, bool setOrUpdate = true)
    {
        JSONNode jsonNodeData = ((EventQueueArgs)i).Item.data;

        JSONNode session = null;
        // When true, the payload is a full session object and exchanges are read from it too. When
        // false, the payload itself is the quest array.
        if (setOrUpdate)
        {
            session = jsonNodeData["data"]["session"]["quests"];
            JSONNode exchange = jsonNodeData["data"]["session"]["quest_exchanges"];

            if (exchange != null)
            {
                foreach (JSONNode ex in exchange.AsArray)
                {
                    try
                    {
                        // An exchange that fails to parse is logged and skipped, so the other
                        // exchanges are still added.
                        QuestExchange e = new QuestExchange(ex);
                        Exchanges.Add(e );
                        Logger.Info( "Added quest exchange: " + e.Key );
                    }
                    catch (Exception t)
                    {
                        Logger.Warn("Error parsing exchange: " + ex.ToString());
                        Logger.Warn(t.ToString());
                    }
                }
            }
        }
        else
        {
            session = jsonNodeData;
        }


        // The "00000" prefix sorts this key ahead of typical server keys, so the gift exchange
        // comes first when Layouts is enumerated.
        QuestLayout giftExchange= new QuestLayout(JSON.Parse(@"{""type"": ""gift_exchange"", ""key"" :""00000_gift_exchange_key""}"));
        // Remove-then-add replaces an existing entry with the same key instead of letting Add
        // throw on a duplicate.
        if(Layouts.ContainsKey(giftExchange.Key))
        {
            Layouts.Remove(giftExchange.Key);
        }
        Layouts.Add( giftExchange.Key, giftExchange );
        

        // A null or non-array quest node adds no server quests, but the two built-in layouts are
        // still inserted.
        if (session != null && session.AsArray != null)
        {
            foreach (object q in session.AsArray)
            {
                QuestLayout c = new QuestLayout((JSONNode)q);
                
                if (Layouts.ContainsKey(c.Key))
                {
                    Layouts.Remove(c.Key);
                }
                Layouts.Add( c.Key, c );
            }
        }

        // The "zzzzz" prefix sorts this key after typical server keys, so quest help comes last.
        QuestLayout questHelp = new QuestLayout(JSON.Parse(@"{""type"": ""quest_help"", ""key"" :""zzzzz_quest_help_key""}"));
        if (Layouts.ContainsKey(questHelp.Key))
        {
            Layouts.Remove(questHelp.Key);
        }
        Layouts.Add(questHelp.Key, questHelp);
    }
}
public class QuestLayout
{
    public enum LAYOUT_TYPE
    {
        QUEST_HELP,
        DAILY_QUEST,
        SPECIAL_QUEST,
        GIFT_EXCHANGE,
        BUTTON_ONLY, ACTIVE_QUEST, ACTIVE_QUEST_WITH_JACKPOT
    }

    public LAYOUT_TYPE Type;
    public string Key;
    public DateTime StartDate;
    public DateTime EndDate;
    JSONNode Flags;
    public float OverallProgress;

    public string Title;
    
    public List<QuestReward> Rewards = new List<QuestReward>();
    public List<QuestTask> Tasks = new List<QuestTask>();
    /// <summary>
    /// Enum.Parse ignores case, so "daily_quest" matches DAILY_QUEST; an unknown type throws out of
    /// the constructor.
    /// </summary>
    public QuestLayout(JSONNode c )
    {
        Key = c["key"].sanitizeJSON();
        Type = (LAYOUT_TYPE)Enum.Parse(typeof(LAYOUT_TYPE), (string) c["type"], true);

        Flags = c["flags"];
        
        // Only DAILY_QUEST reads a title, dates, tasks and rewards. The other types keep empty
        // lists and an OverallProgress of 0.
        switch(Type)
        {
            case LAYOUT_TYPE.QUEST_HELP:
                break;
            case LAYOUT_TYPE.DAILY_QUEST:
                // An unseen daily quest gets a leading "*" on its title, matching the unread
                // marker used in the feed.
                string seenPrefix = IsSeen() ? ""  : "*";
                Title = seenPrefix + "DAILY QUEST";
                
                StartDate = CommonExtensions.CommonExtensions.FromUnixTime(c["start_ts"].AsInt64);
                EndDate = CommonExtensions.CommonExtensions.FromUnixTime(c["end_ts"].AsInt64);

                foreach (JSONNode task in c["tasks"].AsArray)
                {
                    try
                    {
                        QuestTask t = new QuestTask(task);
                        Tasks.Add(t);
                    }
                    catch (Exception)
                    {
                        Logger.Warn("Ignoring task (failed to parse): " + task.ToString());
                    }
                }

                foreach (JSONNode task in c["rewards"].AsArray)
                {
                    try
                    {
                        QuestReward t = new QuestReward(task);
                        Rewards.Add(t);
                    }
                    catch (Exception)
                    {
                        Logger.Warn("Ignoring Reward (failed to parse): " + task.ToString());
                    }
                }

                break;

        }
        
        int totalTasks = Tasks.Count;
        // A task counts as complete once Progress reaches Required; with 2 of 3 tasks complete,
        // OverallProgress is 0.667.
        int completeTasks = Tasks.Where(task => task.Progress >= task.Required).Count();
        if(totalTasks == 0)
        {
            OverallProgress = 0f;
        }
        else
        {
            OverallProgress = (float)completeTasks / (float)totalTasks;

        }
    }

    /// <summary>
    /// Tests only that a "complete" entry exists in the flags, not its value.
    /// </summary>
    public bool IsComplete()
    {
        if (Flags != null && Flags["complete"] != null)
        {
            return true;
        }
        return false;
    }

    public bool IsSeen()
    {
        if ( Flags != null && Flags["seen"] != null )
        {
            return true;
        }
        return false;
    }
}

public class QuestExchange
{
    public string Key;
    public Dictionary<Constants.CURRENCY, int> CurrencyInput = new Dictionary<Constants.CURRENCY, int>();

    /// <summary>
    /// Maps each currency name in currency_input to an amount. A name that repeats after
    /// ParseCurrency makes Dictionary.Add throw, and UpdateData's catch then skips the whole
    /// exchange.
    /// </summary>
    public QuestExchange(JSONNode data )
    {
        Key = (string) data["exchange_key"];

        foreach (KeyValuePair<string, JSONNode> kvp in data["currency_input"].AsObject)
        {
            CurrencyInput.Add(Constants.ParseCurrency(kvp.Key), kvp.Value.AsInt);
        }
    }
}
public class QuestReward
{
    public enum REWARD_TYPE
    {
        CURRENCY
    }
    public long Amount;
    public Constants.CURRENCY Currency;
    public REWARD_TYPE Type;

    /// <summary>
    /// Type and currency names are matched without regard to case. An unknown name throws, and
    /// QuestLayout then logs and skips this reward.
    /// </summary>
    public QuestReward(JSONNode req)
    {
        Amount = req["amount"].AsInt64;
        Type = (REWARD_TYPE)Enum.Parse(typeof(REWARD_TYPE), (string)req["type"], true);
        Currency = (Constants.CURRENCY)Enum.Parse(typeof(Constants.CURRENCY), (string)req["currency_name"], true);
    }
}
public class QuestTask
{
    public enum TASK_TYPE
    {
        MACHINE_BIG_WIN_COUNT,
        MACHINE_MEGA_WIN_COUNT,
        MACHINE_PAYOUT_AMOUNT,
        MACHINE_WAGER_AMOUNT,
        MACHINE_SPIN_COUNT,
        MACHINE_FREE_SPIN_BONUS_WIN_COUNT,
        MACHINE_FREE_SPIN_BONUS_SPIN_COUNT,
        MACHINE_PICK_BONUS_WIN_COUNT,
        LEVEL_UP,
        USE_GIFT_EXCHANGE_COUNT,
        SEND_GIFT_COUNT,
        RECEIVE_GIFT_COUNT,
        QT_EARN_USER_GIFTS_GIFT_SENDING_ENABLED, QT_EARN_USER_GIFTS_ON_FACEBOOK_LOG_IN, QT_EARN_USER_GIFTS_IN_MACHINE,
    };


    public TASK_TYPE Type;
    public string Description;
    public long Progress;
    public long Required;

    public string Key;

    public string MachineGroup;
    public long MinWager = -1;
    public Machine Machine = Machines.Invalid;

    /// <summary>
    /// Progress and Required are read as int and then stored as long.
    /// </summary>
    public QuestTask(JSONNode req)
    {
        Progress = req["progress"].AsInt;

        Required = req["required"].AsInt;

        Key = req["key"].sanitizeJSON();

        Type = (TASK_TYPE)System.Enum.Parse(typeof(TASK_TYPE), (string)req["task"]["type"], true);
        // Builds an upper-case localization key from the task type, e.g. type "machine_spin_count"
        // gives "QUEST_TASK_MACHINE_SPIN_COUNT".
        string sanitized = string.Format("quest_task_{0}", req["task"]["type"].sanitizeJSON()).ToUpper();
        string LocText = string.Empty;
        // A requirement of exactly 1 uses a different GetLocString variant from larger counts.
        if (Required == 1)
        {
            LocText = Localization.GetLocString(sanitized, true, true);
        }
        else
        {
            LocText = Localization.GetLocString(sanitized);
        }

        try
        {
            // {0} in the localized text receives the formatted Required. If the format fails, the
            // error is logged and Description stays null.
            Description = string.Format(LocText, Localization.GetFormattedNumber(Required));
        }
        catch (Exception e)
        {
            Logger.Warn("Format string exception " + e);
            Logger.Warn("locKey: " + sanitized + " LocText: " + LocText);
        }

        // Each machine filter is optional. When it is absent, MachineGroup stays null, Machine
        // stays Machines.Invalid and MinWager stays -1.
        if (req["task"]["machine_quest_group"] != null)
        {
            MachineGroup = req["task"]["machine_quest_group"].sanitizeJSON();
        }
        if (req["task"]["machine_key"] != null)
        {
            Machine = Constants.AllMachines.GetMachine(req["task"]["machine_key"].sanitizeJSON());
        }
        if (req["task"]["min_wager"] != null)
        {
            MinWager = req["task"]["min_wager"].AsInt64;
        }
    }
}
