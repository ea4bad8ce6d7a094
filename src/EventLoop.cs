/*
 * Drives the event queue from Unity's per-frame Update, handing out at most one event per frame
 * and none while an earlier one is still being processed.
 */
using UnityEngine;

public class EventLoop : MonoBehaviour
{
    public enum EVENT_LOOP_STATE
    {
        EVENT_PROCESSING,
        EVENT_IDLE
    }

    private EVENT_LOOP_STATE _state = EVENT_LOOP_STATE.EVENT_IDLE;

    public EVENT_LOOP_STATE STATE
    {
        get { return _state; }
        set { }
    }

    void Start ()
    {
		
    }

    void Update ()
    {
        if(_state == EVENT_LOOP_STATE.EVENT_IDLE 
            && Singleton<ApplicationManager>.Instance.EvtQueue.Count > 0)
        {
            // Set before dequeuing; the callback sets it back to idle once the event is handled.
            _state = EVENT_LOOP_STATE.EVENT_PROCESSING;
            Singleton<ApplicationManager>.Instance.EvtQueue.Dequeue(delegate(Event item)
            {
                _state = EVENT_LOOP_STATE.EVENT_IDLE;
                if (item != null)
                {
                    Logger.Info("Finished processing event: " + item.type);
                }
            });
        }
    }
}
