/*
 * Hands a dispatched event and its local dispatch time to handlers.
 */
using UnityEngine;
using System;

public class EventQueueArgs : EventArgs
{
    public Event Item{ get; set; }
    public DateTime TimeReceived{ get; set; }
}
