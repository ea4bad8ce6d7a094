/*
 * Holds pending events in FIFO order and, when one is dequeued, dispatches it to the EventElement
 * for its type in EventHandlers, indexed by the enum's integer value. Enqueue also records every
 * event in a static history of recent entries, so callers can find the events produced for a
 * client key. Subscribe and Unsubscribe add and remove handlers directly. The other helpers build
 * handlers that remove themselves after firing, either to run once or to wait for two event types.
 * Handlers run synchronously inside Dequeue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;


public class EventQueue
{
    /// <summary>
    /// These strings become the sender of parsed events and tell handlers which payload section an
    /// event came from.
    /// </summary>
    public static string EVENT_SOURCE_USER_ACTION_RESPONSE = "user_action_responses";
    public static string EVENT_SOURCE_USER_ACTION_DATA = "user_data_responses";
    public delegate void DequeueCallback(Event item);
    public EventElement[] EventHandlers;

    public static Queue<KeyValuePair<string, Event>> ClientKeyHistory = new Queue<KeyValuePair<string, Event>>();
    private static int HistorySize = 10;

    private Queue<Event> queue = new Queue<Event>();

    public EventQueue()
    {
        // One slot per enum value up to LAST_EVENT; each defined value gets its own EventElement,
        // so subscribing to a defined type finds a non-null slot.
        EventHandlers = new EventElement[(int)Constants.EVENT_TYPE.LAST_EVENT + 1];
        Array types = Enum.GetValues(typeof(Constants.EVENT_TYPE));

        for (int i = 0; i < types.Length; ++i)
        {
            Constants.EVENT_TYPE type = (Constants.EVENT_TYPE)types.GetValue(i);
            EventHandlers[(int)type] = new EventElement();
        }
    }

    protected virtual void OnReceived(Event item)
    {
        EventQueueArgs args = new EventQueueArgs();
        args.Item = item;
        args.TimeReceived = DateTime.Now;
        Constants.EVENT_TYPE type = item.type;
        // LAST_EVENT and anything above it are not dispatched, which covers events built with the
        // parameterless Event constructor that never set a type.
        if ((int)type < (int)Constants.EVENT_TYPE.LAST_EVENT)
        {
            
            try
            {
                EventHandlers[(int)item.type].Dispatch(item.sender, args);
            }
            catch (Exception ex)
            {
                // A handler exception is logged, reported to the server with a SHA-256 of the
                // stack trace as its identifier, and followed by a yes/no reload dialog. Handlers
                // after the failing one do not run for this event.
                Logger.Warn(type + " caused an exception");
                Logger.Warn(ex.Message);
                Logger.Warn(ex.StackTrace);
                Dictionary<string, string> p = new Dictionary<string, string>();
                p["source"] = "event_queue";
                p["failed_event"] = type.ToString();
                p["message"] = ex.Message;
                p["stack_trace"] = ex.StackTrace;
                p["sha"] = Constants.sha256(ex.StackTrace);
                Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(p);

                Dictionary<string, string> scaryParams = new Dictionary<string, string>();
                scaryParams["title"] = "Confetti Casino encountered an internal error, Click Yes to Reload.";
                Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.YESNO, scaryParams, Logger.SaveRABPref, null);
                Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "", "game_reload", "event_queue_exception", p["sha"], "", "dialog_click", type.ToString());


            }
        }
        else
        {
            Logger.Warn("No handlers defined for this event " + type.ToString());
        }
    }

    public virtual void Enqueue(Event item)
    {
        queue.Enqueue(item);
        // Every enqueued event also enters the client-key history, including those with an empty
        // key.
        AddToHistory(item);
        Logger.Info("Event Added to queue: " + item.type);
    }

    public void Subscribe(Constants.EVENT_TYPE eventid, EventHandler func, [CallerMemberName] string method = "", [CallerLineNumber] int line = -1, [CallerFilePath] string file = "")
    {
        EventHandlers[(int)eventid] += func;
    }

    public void SubscribeAndForget(Constants.EVENT_TYPE e, Action<object, EventArgs> action)
    {
        // first starts as a no-op so the lambda can refer to itself. The handler removes itself
        // before calling action, so action runs once.
        EventHandler first = (object a, EventArgs b) => { };
        first = (object o, EventArgs i) =>
        {
            EventHandlers[(int)e] -= first;
            action(o, i);
            Logger.Info("UnsubscribeAndForget: " + e);
        };
        Logger.Info("SubscribeAndForget: " + e);
        EventHandlers[(int)e] += first;
    }

    public void PairSubscribeWithoutOrder(Constants.EVENT_TYPE a, Constants.EVENT_TYPE b, EventHandler func)
    {
        EventHandler first = (object c, EventArgs d) => { };
        EventHandler second = (object e, EventArgs f) => { };
        // Both handlers share this counter, so func runs once, from whichever of the two events
        // arrives second, with that event's sender and args. For example, b then a gives counts 1
        // and 2, so func gets a's arguments.
        int invokeCount = 0;
        object PairLock = new object();
        second = (object o2, EventArgs i2) =>
        {
            Logger.Info("Second PairSubscribe Triggered: " + b.ToString());
            EventHandlers[(int)b] -= second;
            lock (PairLock)
            {
                invokeCount++;
                if (invokeCount == 2)
                {
                    func(o2, i2);
                }   
            }
        };

        first = (object o, EventArgs i) =>
        {
            Logger.Info("First PairSubscribe Triggered: " + a.ToString());
            EventHandlers[(int)a] -= first;
            lock (PairLock)
            {
                invokeCount++;
                if (invokeCount == 2)
                {
                    func(o, i);
                }     
            }
        };

        EventHandlers[(int)a] += first;
        EventHandlers[(int)b] += second;
        Logger.Info("Pair Subscribe: " + a.ToString() + " and " + b.ToString());
    }

    //subscribe in order
    public void PairSubscribe(Constants.EVENT_TYPE a, Constants.EVENT_TYPE b, EventHandler func)
    {
        EventHandler first = (object c, EventArgs d) => { };
        EventHandler second = (object e, EventArgs f) => { };

        second = (object o2, EventArgs i2) =>
        {
            Logger.Info("Second Pair Trigger: " + b.ToString());
            EventHandlers[(int)b] -= second;
            func(o2, i2);
        };

        first = (object o, EventArgs i) =>
        {
            Logger.Info("First Pair Triggered: " + a.ToString());
            EventHandlers[(int)a] -= first;
            // b's handler is attached only after a fires, so b events before a are ignored and
            // func receives the first b after a.
            EventHandlers[(int)b] += second;
        };

        EventHandlers[(int)a] += first;
        Logger.Info("Pair Subscibe: " + a.ToString() + " and " + b.ToString());
    }

    

    public void Unsubscribe(Constants.EVENT_TYPE eventid, EventHandler func, [CallerMemberName] string method = "", [CallerLineNumber] int line = -1, [CallerFilePath] string file = "")
    {
        EventHandlers[(int)eventid] -= func;
    }

    public int Count
    {
        get { return queue.Count; }
    }

    public virtual void Dequeue(DequeueCallback cb)
    {
        Event item = null;
        if (queue.Count != 0)
        {
            item = queue.Dequeue();
            OnReceived(item);
        }
        // The callback runs even when the queue is empty, and then it receives null.
        cb(item);
    }

    private void AddToHistory(Event e)
    {
        // Trimming happens before the add and only while the count is above HistorySize, so the
        // history settles at 11 entries: at 11 it drops one to reach 10, then the add brings it
        // back to 11.
        while (ClientKeyHistory.Count > HistorySize)
        {
            ClientKeyHistory.Dequeue();
        }
        ClientKeyHistory.Enqueue(new KeyValuePair<string, Event>(e.ClientKey, e));
    }

    

    /// <summary>
    /// Returns matches oldest first, or an empty list, from the shared static history, so only
    /// recently enqueued events can be found.
    /// </summary>
    public List<Event> GetEventsForKey(string clientKey)
    {
        List<Event> results = new List<Event>();
        foreach (var item in ClientKeyHistory)
        {
            if (item.Key == clientKey)
            {
                results.Add(item.Value);
            }
        }
        if (results.Count == 0)
        {
            Logger.Warn(" no events found for key: " + clientKey);
        }
        else
        {
            Logger.Dev("devuser", "Found " + results.Count + " events for key: " + clientKey);
        }
        return results;
    }
}
