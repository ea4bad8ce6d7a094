/*
 * Handles INTERNAL_ERROR events from the application manager's event queue, subscribing in Start
 * and unsubscribing in OnDestroy. When the message exactly equals the connection-key mismatch
 * text, it shows a one-button dialog whose callback reloads the game with that text as the reason.
 * Other messages are ignored.
 */
using System;
using CommonExtensions;

using UnityEngine;

public class InternalErrorHandler : MonoBehaviour {

    //DONT HARDCODE TOKEN INVALION HERE, USE CONSTANTS FILE
    private const string CONNECTION_KEY_MISMATCH = "Connection keys do not match";
    private const string TOKEN_ERROR = "Invalid Token";

	// Use this for initialization
	void Start () 
	{
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.INTERNAL_ERROR, Handle);
	}
	
	private void Handle(System.Object o, System.EventArgs i)
    {
        string message = ((EventQueueArgs)i).Item.data["message"].sanitizeJSON();
        if (message == CONNECTION_KEY_MISMATCH)
        {
			var buttonData = new System.Collections.Generic.Dictionary<string, string> ();

			buttonData ["title"] = "Are you playing on multiple devices? Click OK to continue playing here!";

			Singleton<DialogManager>.Instance.Show (DialogData.DIALOG.ONE_BUTTON, buttonData, (string _) => {
				Logger.ReloadGame (CONNECTION_KEY_MISMATCH);
			});
        }
    }

	// Update is called once per frame
	void Update () 
	{


	}

    void OnDestroy()
    {
        // The bool conversion checks that the manager still exists, because it may already be
        // destroyed during teardown.
        if ((bool)Singleton<ApplicationManager>.Instance)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.INTERNAL_ERROR, Handle);
        }
    }
}
