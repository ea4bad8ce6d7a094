/*
 * Tells the player that chat is not available yet, using a one-button dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChatComponent : MonoBehaviour
{
    public void ShowChat()
    {
        System.Collections.Generic.Dictionary<string, string> props = new System.Collections.Generic.Dictionary<string, string>();
        props["title"] = "Chat coming soon.. Keep checking!!";

        DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, props);
    }
}
