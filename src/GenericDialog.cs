using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every dialog the DialogManager opens. The manager sets DialogType, hands the data over
/// through one of the UpdateDialog overloads and keeps the caller's callbacks here. The object
/// overloads fall through to the string one, so a dialog overrides only the one it reads.
/// </summary>
public class GenericDialog : MonoBehaviour
{
    public DialogData.DIALOG DialogType { get; set; }

    /// <summary>
    /// The data the dialog was opened with, when it keeps it (SetData).
    /// </summary>
    public Dictionary<string, object> Data { get; private set; }

    private Action<string> acceptCallback;
    private Action rejectCallback;

    public void SetData(Dictionary<string, object> data)
    {
        Data = data;
    }

    public void SetCallbacks(Action<string> onAccept, Action onReject)
    {
        acceptCallback = onAccept;
        rejectCallback = onReject;
    }

    public virtual void UpdateDialog(Dictionary<string, string> data = null)
    {
    }

    /// <summary>
    /// Values are passed on as their text; null stays null.
    /// </summary>
    public virtual void UpdateDialog(Dictionary<string, object> data)
    {
        Dictionary<string, string> strings = null;
        if (data != null)
        {
            strings = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> kv in data)
            {
                strings[kv.Key] = kv.Value != null ? kv.Value.ToString() : null;
            }
        }
        UpdateDialog(strings);
    }

    public virtual void UpdateDialog(Dictionary<string, object> data, Action<string> onAccept, Action onReject)
    {
        SetCallbacks(onAccept, onReject);
        UpdateDialog(data);
    }

    /// <summary>
    /// Closes first, then answers the opener.
    /// </summary>
    public virtual void Accept()
    {
        Singleton<DialogManager>.Instance.CloseDialog(this);
        Answer(true.ToString());
    }

    public virtual void Close()
    {
        Singleton<DialogManager>.Instance.CloseDialog(this);
        if (rejectCallback != null)
        {
            rejectCallback();
        }
    }

    /// <summary>
    /// Calls the opener's accept callback, if it gave one.
    /// </summary>
    protected void Answer(string result)
    {
        if (acceptCallback != null)
        {
            acceptCallback(result);
        }
    }
}
