/*
 * Lets a Unity coroutine wait for the next dispatched event of one type: after Fire subscribes a
 * handler, keepWaiting stays true until that handler stores the event's args and data.
 */
using Pathfinding.Serialization.JsonFx;
using System;
using UnityEngine;

public class SubscribeAsync : CustomYieldInstruction
{
    private Constants.EVENT_TYPE Event;
    public JSONNode Data;
    public EventArgs RawEventData;
    public string ClientKey = string.Empty;
    private bool isDone;
    public override bool keepWaiting { get { return !isDone; } }
    public SubscribeAsync(Constants.EVENT_TYPE e)
    {
        Event = e;
    }

    public SubscribeAsync(Constants.EVENT_TYPE e, string Key)
    {
        Event = e;
        ClientKey = Key;
    }

    /// <summary>
    /// Nothing is subscribed until this is called, so a yielded instance that was never fired waits
    /// forever. With waitForKey, the handler ignores events whose client key differs and stays
    /// attached until one matches; otherwise the first event of the type completes it.
    /// </summary>
    public SubscribeAsync Fire(bool waitForKey = false)
    {
        if (waitForKey)
        {
            EventHandler _delegate = (object o, EventArgs ea) => { };
            _delegate = (object o, EventArgs i) =>
            {
                if (((EventQueueArgs)i).Item.ClientKey == ClientKey)
                {
                    RawEventData = i;
                    Data = ((EventQueueArgs)i).Item.data;
                    isDone = true;
                    Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Event, _delegate);
                }
            };
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Event, _delegate);
        }
        else
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.SubscribeAndForget(Event, (object o, EventArgs i) =>
            {

                RawEventData = i;
                Data = ((EventQueueArgs)i).Item.data;
                isDone = true;
            });
        }
        return this;
    }
}
