/*
 * Shows that EventQueue defers delivery. Enqueued events reach no subscriber until EngineLoop.Step
 * runs, and each step hands exactly one event, in enqueue order, to the handlers subscribed for
 * that event's type.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EventLoopTests
{
    [Fact]
    public void EventLoopDispatchesOneQueuedEventPerFrameToItsSubscribers()
    {
        Harness.Start(Harness.NoServer);
        EventQueue queue = Singleton<ApplicationManager>.Instance.EvtQueue;
        var seen = new List<Constants.EVENT_TYPE>();
        queue.Subscribe(Constants.EVENT_TYPE.STATS_UPDATE, (o, e) => seen.Add(((EventQueueArgs)e).Item.type));
        queue.Subscribe(Constants.EVENT_TYPE.QUEST_UPDATE, (o, e) => seen.Add(((EventQueueArgs)e).Item.type));

        queue.Enqueue(new Event(this, Constants.EVENT_TYPE.STATS_UPDATE));
        queue.Enqueue(new Event(this, Constants.EVENT_TYPE.QUEST_UPDATE));
        // Enqueue by itself calls no handler; delivery waits for the next frame.
        Assert.Empty(seen);
        EngineLoop.Step();
        // After one step only the first event has been dispatched; the second is still waiting for
        // the following frame.
        Assert.Equal(new[] { Constants.EVENT_TYPE.STATS_UPDATE }, seen);
        EngineLoop.Step();
        Assert.Equal(new[] { Constants.EVENT_TYPE.STATS_UPDATE, Constants.EVENT_TYPE.QUEST_UPDATE }, seen);
    }
}
