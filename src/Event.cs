/*
 * Turns a server JSON payload into typed Event objects, feeds them to the application's event
 * queue, and defines the event classes themselves. ParseEvents empties the static staging list and
 * reads each known section of the payload's data object in a fixed order. It appends one Event per
 * recognised entry, then enqueues the whole list on the ApplicationManager's queue, so handlers
 * see events in that section order. Event carries a type, a sender, an optional JSONNode payload
 * and a client key that links responses to the request that produced them. EventElement is the
 * per-type multicast holder the queue dispatches through, and the subclasses add typed fields for
 * client notifications and quest updates.
 */
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps one EventHandler so it can sit in an array slot and be extended with += and -=; both
/// operators change this instance and return it, so reassigning the slot keeps the same object.
/// </summary>
public class EventElement
{
    public static EventElement operator +(EventElement kElement, EventHandler kDelegate)
    {
        kElement.eventDelegate += kDelegate;
        return kElement;
    }

    public static EventElement operator -(EventElement kElement, EventHandler kDelegate)
    {
        kElement.eventDelegate -= kDelegate;
        return kElement;
    }

    /// <summary>
    /// Invokes subscribers in the order they were added, and works even when none are attached. An
    /// exception from one subscriber stops the ones after it and propagates to the caller.
    /// </summary>
    public void Dispatch(object sender, EventArgs kEvent)
    {
        eventDelegate(sender, kEvent);
    }

    /// <summary>
    /// Starts with an empty lambda, so the delegate is not null even before anything subscribes.
    /// </summary>
    protected event EventHandler eventDelegate = (object a, System.EventArgs b) => { };

 
}

public class Event {
    private string _evtString;
    /// <summary>
    /// Staging buffer shared by all parses: ParseEvents clears it at the start and reads it at the
    /// end, so it holds only the latest payload's events.
    /// </summary>
    public static List<Event> events = new List<Event>();
    public Constants.EVENT_TYPE type;
    public JSONNode data;
    public object sender;
    public string ClientKey  = string.Empty;

    /// <summary>
    /// Defaults the type to LAST_EVENT, which the queue does not dispatch; subclasses call this and
    /// then set their own type and sender.
    /// </summary>
    public Event()
    {
        type = Constants.EVENT_TYPE.LAST_EVENT;
        data = null;
        sender = this;
        ClientKey = string.Empty;
    }
    public Event(object sender, Constants.EVENT_TYPE type, string Key = "")
    {
        _evtString = "";
        data = null;
        this.type = type;
        this.sender = sender;
        ClientKey = Key;
    }

    public Event(object sender, JSONNode q, Constants.EVENT_TYPE type, string Key = "")
    {
        data = q;
        this.type = type;
        this.sender = sender;
        this.ClientKey = Key;
    }

    /// <summary>
    /// Returns the text set by the constructors: empty for the sender/type constructor and "Fake
    /// Event" for the testing one.
    /// </summary>
    public override string ToString()
    {
        return _evtString;
    }

    /// <summary>
    /// Testing constructor
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="type"></param>
    /// <param name="data"></param>
    /// <param name="Key"></param>
    public Event(object sender, bool fake, Constants.EVENT_TYPE type, string data, string Key = "")
    {
        _evtString = "Fake Event";
        // The string is stored through JSONNode's implicit conversion from string, so handlers
        // read it as a node like real payload data.
        this.data = data;
        this.type = type;
        this.sender = sender;
        ClientKey = Key;
    }

    public static void AddEvent(Event e)
    {
        events.Add(e);
    }

    public static void ClearEvents()
    {
        events.Clear();
    }

    /// <summary>
    /// Expects a JSON object whose data member holds the sections below and whose error member may
    /// hold an error object. Each section is optional, and a missing one adds nothing.
    /// </summary>
    public static void ParseEvents(string json)
    {
        // Clearing first keeps events from an earlier payload from being enqueued a second time.
        ClearEvents();
        try
        {
            JSONNode core = JSON.Parse(json);
            // current_time is read as a 64-bit number and converted from Unix time before any
            // event is built.
            Singleton<ApplicationManager>.Instance.LastGameTime = core["data"]["current_time"].AsInt64.FromUnixTime();

            if (core["data"]["session"] != null)
            {
                // The session event carries the whole parsed payload, not just the session node.
                AddEvent(new Event("server", core, Constants.EVENT_TYPE.INIT_SESSION));
            }
            if (core["data"]["user_action_data"] != null)
            {
                JSONNode dataArray = core["data"]["user_action_data"];
                for (int i = 0; i < dataArray.Count; i++)
                {
                    JSONNode inner = dataArray[i];
                    JSONNode id = inner["type"];
                    try
                    {
                        Logger.Dev("devuser2", "IncomingEvent Type: " + (string)id);
                        // Enum.Parse ignores case, so "room_changed" maps to ROOM_CHANGED. It also
                        // accepts a numeric string outside the enum's values and returns a value
                        // with no name, which the IsDefined check rejects. A name that matches
                        // nothing throws, and the catch logs it.
                        Constants.EVENT_TYPE evt = (Constants.EVENT_TYPE)Enum.Parse(typeof(Constants.EVENT_TYPE), id, true);
                        if (Enum.IsDefined(typeof(Constants.EVENT_TYPE), evt))
                        {
                            // Each entry becomes its own event carrying the entry node itself,
                            // type field included.
                            AddEvent(new Event(EventQueue.EVENT_SOURCE_USER_ACTION_DATA, inner, evt));
                        }
                        else
                        {
                            Logger.Error(id + " event type not handled - undefined");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error(id + " event type not handled - exception");
                    }
                }
            }

            if (core["data"]["game_user_changes"] != null)
            {
                JSONNode dataArray = core["data"]["game_user_changes"];
                // All game user changes arrive as one event holding the whole array.
                AddEvent(new Event("server", dataArray, Constants.EVENT_TYPE.GAME_USER_CHANGES));
            }

            if (core["data"]["user_action_responses"] != null)
            {
                JSONNode eventsArray = core["data"]["user_action_responses"];

                for (int i = 0; i < eventsArray.Count; i++)
                {
                    JSONNode inner = eventsArray[i];
                    JSONNode id = inner["type"];
                    // Only responses whose result is exactly "success" produce events; any other
                    // result is skipped silently.
                    bool success = ((string)(inner["result"])).Equals("success");
                    // A response without client_key gets an empty key, which matches waiters that
                    // keep SubscribeAsync's default empty key.
                    JSONNode clientKey = inner["client_key"] ?? (JSONNode)string.Empty;
                    if (success)
                    {
                        JSONNode individualEvents = inner["events"];
                        // A successful response with an empty events list still yields one event,
                        // typed from the response's own type and carrying an empty object, so
                        // subscribers waiting on that action are notified. Parse failures here are
                        // dropped without logging.
                        if (individualEvents.Count == 0)
                        {
                            try
                            {
                                Constants.EVENT_TYPE evt = (Constants.EVENT_TYPE)Enum.Parse(typeof(Constants.EVENT_TYPE), id, true);
                                if (Enum.IsDefined(typeof(Constants.EVENT_TYPE), evt))
                                {
                                    AddEvent(new Event(EventQueue.EVENT_SOURCE_USER_ACTION_RESPONSE, JSON.Parse("{}"), evt, clientKey));
                                    Logger.Dev("devuser", "Added boolevent of type " + id);
                                }
                                else
                                {
                                    Logger.Warn(id + " boolevent type not handled - undefined");
                                }
                            }
                            catch (Exception e)
                            {
                            }
                            continue;
                        }
                        // Otherwise each nested event is typed from its own type field and carries
                        // only its data member, and all of them share the response's client key.
                        for (int j = 0; j < individualEvents.Count; j++)
                        {
                            JSONNode inner2 = individualEvents[j];
                            JSONNode id2 = inner2["type"];
                            Logger.Dev("devuser", "IncomingEvent Type: " + (string)id2);
                            try
                            {
                                Constants.EVENT_TYPE evt = (Constants.EVENT_TYPE)Enum.Parse(typeof(Constants.EVENT_TYPE), id2, true);
                                if (Enum.IsDefined(typeof(Constants.EVENT_TYPE), evt))
                                {
                                    AddEvent(new Event(EventQueue.EVENT_SOURCE_USER_ACTION_RESPONSE, inner2["data"], evt, clientKey));
                                }
                                else
                                {
                                    Logger.Warn(id2 + " event type not handled - undefined");
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.Warn(id2 + " event type not handled - exception");
                            }
                        }
                    }
                }
            }


            if (core["data"]["quest_events"] != null)
            {
                JSONArray quest_events = core["data"]["quest_events"].AsArray;
                for (int i = 0; i < quest_events.Count; i++)
                {
                    JSONNode inner = quest_events[i];
                    // Quest events become typed subclasses whose constructors read the data
                    // fields; types other than the four listed are ignored.
                    switch (inner["type"].sanitizeJSON())
                    {
                        case "quest_task_progress":
                            AddEvent(new QuestTaskProgressEvent("server", inner["data"]));
                            break;
                        case "quest_task_complete":
                            AddEvent(new QuestTaskCompleteEvent("server", inner["data"]));
                            break;
                        case "quest_complete":
                            AddEvent(new QuestCompleteEvent("server", inner["data"]));
                            break;
                        case "quest_grant_rewards":
                            AddEvent(new QuestGrantRewardsEvent("server", inner["data"]));
                            break;
                    }
                }
            }

            if (core["data"]["quest_changes"] != null)
            {
                JSONNode data = core["data"]["quest_changes"];
                // An empty quest_changes array adds no event.
                if (data.AsArray.Count > 0)
                {
                    AddEvent(new Event("server", data, Constants.EVENT_TYPE.QUEST_CHANGES));
                }
            }

            // The error event is added after all data sections, so INTERNAL_ERROR subscribers see
            // it after the rest of the batch.
            if (core["error"].AsObject != null )
            {
                string internalErrorMessage = core["error"]["message"].sanitizeJSON();
                Event evt = new Event("server",Constants.EVENT_TYPE.INTERNAL_ERROR);
                evt.data = core["error"];
                Logger.Warn("InternalError due to: "+internalErrorMessage);
                Event.AddEvent(evt);
            }


        }
        catch (Exception e)
        {
            // A failure here, such as malformed JSON, keeps whatever events were added before it,
            // and the loop below still enqueues them.
            Logger.Error("Event Construction failed for " + json);
            Logger.Error(e.Message);
        }
        // Enqueueing starts only after parsing finishes, so the queue receives the batch in list
        // order.
        for (int i = 0; i < events.Count; i++)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(events[i]);
        }
    }
}

/// <summary>
/// Built with the parameterless base constructor, so ClientKey is empty and data is null.
/// </summary>
public class RoomChangedEvent : Event
{
    public RoomChangedEvent(object sender, Machine r)
    {
        Room = r;
        type = Constants.EVENT_TYPE.ROOM_CHANGED;
        this.sender = sender;
    }
    public Machine Room;
}



/// <summary>
/// The -1 and false defaults stay in place when the creator leaves a field unset.
/// </summary>
public class LevelUpDisplayEvent : Event
{
    public LevelUpDisplayEvent(object sender)
    {
        type = Constants.EVENT_TYPE.LEVEL_UP_DISPLAY;
        this.sender = sender;
    }
    public long LevelReached = -1;
    public long CoinAmount = -1;
    public bool HasBetUnlock = false;
    public Machine MachineUnlocked = Machines.Invalid;
    public long BetAmount = -1;
    public bool HasGameUnlock = false;

    /// <summary>
    /// Writes every field to the warning log; MachineUnlocked must not be null because its Name is
    /// read.
    /// </summary>
    public void print()
    {
        Logger.Warn("Event Create");
        Logger.Warn("level reached: " + LevelReached);
        Logger.Warn("coin amount: " + CoinAmount);
        Logger.Warn("has bet unlock: " + HasBetUnlock);
        Logger.Warn("bet amount: " + BetAmount);
        Logger.Warn("has game unlock: " + HasGameUnlock);
        Logger.Warn("machine unlocked : " + MachineUnlocked.Name);
    }
}


public class QuestTaskProgressEvent : Event
{
    public string QuestKey;
    public string TaskKey;
    public long Progress;

    public QuestTaskProgressEvent(object sender, JSONNode data)
    {
        QuestKey = data["quest_key"].sanitizeJSON();
        TaskKey = data["task_key"].sanitizeJSON();
        Progress = data["progress"].AsInt64;
        type = Constants.EVENT_TYPE.QUEST_TASK_PROGRESS;
        this.sender = sender;
    }
}

public class QuestTaskCompleteEvent : Event
{
    public string QuestKey;
    public string TaskKey;

    public QuestTaskCompleteEvent(object sender, JSONNode data)
    {
        QuestKey = data["quest_key"].sanitizeJSON();
        TaskKey = data["task_key"].sanitizeJSON();
        type = Constants.EVENT_TYPE.QUEST_TASK_COMPLETE;
        this.sender = sender;
    }
}

public class QuestCompleteEvent : Event
{
    public string QuestKey;

    public QuestCompleteEvent(object sender, JSONNode data)
    {
        QuestKey = data["quest_key"].sanitizeJSON();
        type = Constants.EVENT_TYPE.QUEST_COMPLETE;
        this.sender = sender;
    }
}

public class QuestGrantRewardsEvent : Event
{
    public string QuestKey;
    public Dictionary<Constants.CURRENCY, long> CurrencyRewards = new Dictionary<Constants.CURRENCY, long>();

    public QuestGrantRewardsEvent(object sender, JSONNode data)
    {
        QuestKey = data["quest_key"].sanitizeJSON();
        type = Constants.EVENT_TYPE.QUEST_GRANT_REWARDS;
        this.sender = sender;
        
        // Only rewards whose type is "currency" are kept, keyed by the currency enum parsed
        // without regard to case. If two rewards name the same currency, the later amount replaces
        // the earlier one. A reward whose currency name fails to parse is logged and skipped, and
        // the rest are still read.
        JSONArray rewards = data["rewards"].AsArray;
        if (rewards.Count > 0)
        {
            for (int i = 0; i < rewards.Count; i++)
            {
                JSONNode inner = rewards[i];

                if (inner != null && inner["type"].sanitizeJSON() == "currency")
                {
                    try
                    {
                        Constants.CURRENCY c = (Constants.CURRENCY)System.Enum.Parse(typeof(Constants.CURRENCY), inner["currency_name"], true);
                        long amount = inner["amount"].AsInt64;
                        CurrencyRewards[c] = amount;
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Exception: " + e);
                        Logger.Warn("failed parsing data " + (string)data);
                    }
                }
            }
        }
    }
}

/// <summary>
/// WheelData stays null and the amounts stay -1 until the creator sets them.
/// </summary>
public class DailyCompDisplayEvent : Event
{
    public DailyCompDisplayEvent(object sender)
    {
        type = Constants.EVENT_TYPE.DAILY_COMP_DISPLAY;
        this.sender = sender;
    }
    public JSONNode WheelData;
    public long CoinAmount = -1;
    public long HeartAmount = -1;
    public long HeartGramAmount = -1;
}

/// <summary>
/// Wager and payout are private and leave the object only through Export, which logs them.
/// </summary>
public class SpinEndedEvent : Event
{
    
    public SpinEndedEvent(object sender, long wager, long payout)
    {
        type = Constants.EVENT_TYPE.SPIN_ENDED;
        this.wager = wager;
        this.payout = payout;
        this.sender = sender;
    }

    public void Export()
    {
        Logger.Log("Wager = " + wager);
        Logger.Log("Payout = " + payout);
    }

    private long wager;
    private long payout;
}

public class UIStatsTrackerEvent : Event
{
    public bool Pause = false;
    /// <summary>
    /// pause defaults to true, so omitting it signals a pause; pass false to resume.
    /// </summary>
    public UIStatsTrackerEvent(object sender, bool pause=true)
    {
        Pause = pause;
        type = Constants.EVENT_TYPE.STATS_PAUSE_RESUME;
        this.sender = sender;
    }
}

public class OrientationChangedEvent : Event
{
    public Constants.ORIENTATION Orientation;
    public OrientationChangedEvent(object sender, Constants.ORIENTATION orientation) 
    {
        type = Constants.EVENT_TYPE.ORIENTATION_CHANGED;
        this.Orientation = orientation;
        this.sender = sender;
    }
}

public class AnimationTriggerEvent : Event
{
    public enum ANIMATION
    {
        LOBBY_MENU_BAR_IN,
        LOBBY_MENU_BAR_OUT,
        MACHINE_MENU_BAR_IN,
        MACHINE_MENU_BAR_OUT,
        MACHINE_MENU_BAR_OUT_IN,
        LAST
    }

    public ANIMATION Anim;

    public AnimationTriggerEvent(object sender, ANIMATION tag)
    {
        Anim = tag;
        this.sender = sender;
        this.type = Constants.EVENT_TYPE.ANIMATION_TRIGGER;
    }
}
