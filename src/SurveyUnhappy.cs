/*
 * Collects unhappy feedback, sending the same payload shape as the neutral form but with
 * survey_type "unhappy", then thanks the player and closes.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using DG.Tweening;

public class SurveyUnhappy : GenericDialog
{
    public Toggle[] Toggles;
    public InputField Message;

    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
    }

    public override void Close()
    {
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }

    public override void Accept()
    {
        // Notify Server
        var mydata = new Dictionary<string, string>();
        mydata["source"] = "survey";
        mydata["survey_type"] = "unhappy";
        mydata["message"] = Message.text;
        int index = 1;
        // Unchecked toggles take no number, so keys stay consecutive: if only the second toggle is
        // on, it is sent as option1.
        foreach (Toggle t in Toggles)
        {
            if (t.isOn)
            {
                mydata["option" + index] = t.transform.Find("Label").GetComponent<TMP_Text>().text;
                index++;
            }
        }
        Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(mydata);

        var d = new Dictionary<string, string>
        {
            {"title", "Thanks! Your feedback is important to us! You can always write us a note in the settings support section!"},
            {"font_size", "80"},
        };

        // The thank-you dialog uses font size 80 and an empty callback, so dismissing it does
        // nothing further.
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, d, (s) =>
        {
        });

        Close();
    }
}
