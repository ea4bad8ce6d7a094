using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens a dialog and waits, in a coroutine, until it is closed:
/// <c>yield return wait.Show();</c> then <c>wait.isAccept</c> tells whether it was accepted.
/// </summary>
public class WaitForDialogCompletion
{
    public bool isAccept = false;

    private DialogData.DIALOG dialogType;
    private IDictionary data;
    private bool answered = false;

    public WaitForDialogCompletion(DialogData.DIALOG d, Dictionary<string, string> data)
    {
        dialogType = d;
        this.data = data;
    }

    public WaitForDialogCompletion(DialogData.DIALOG d, Dictionary<string, object> data)
    {
        dialogType = d;
        this.data = data;
    }

    /// <summary>
    /// Hands the data over as it was given.
    /// </summary>
    public IEnumerator Show()
    {
        return Wait(data);
    }

    /// <summary>
    /// Hands the data over as object values, through the dialog's generic overload.
    /// </summary>
    public IEnumerator ShowGeneric()
    {
        Dictionary<string, object> generic = data as Dictionary<string, object>;
        Dictionary<string, string> strings = data as Dictionary<string, string>;
        if (generic == null && strings != null)
        {
            generic = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> kv in strings)
            {
                generic[kv.Key] = kv.Value;
            }
        }
        return Wait(generic);
    }

    private IEnumerator Wait(IDictionary dialogData)
    {
        isAccept = false;
        answered = false;

        GenericDialog dialog = Singleton<DialogManager>.Instance.Show(dialogType, dialogData, OnAccept, OnReject);

        // Ends on the dialog's answer, or when it is closed without one.
        while (!answered && Singleton<DialogManager>.Instance.IsOpen(dialog))
        {
            yield return null;
        }
    }

    private void OnAccept(string result)
    {
        isAccept = true;
        answered = true;
    }

    private void OnReject()
    {
        answered = true;
    }
}
