/*
 * Collects neutral feedback: Accept sends the typed message and the labels of checked toggles to
 * the server as a "neutral" survey log, then shows a thank-you dialog and closes.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using DG.Tweening;

public class SurveyNeutral : GenericDialog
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
        // Notify Server of neutral user
        var mydata = new Dictionary<string, string>();
        mydata["source"] = "survey";
        mydata["survey_type"] = "neutral";
        mydata["message"] = Message.text;
        // Option keys count only checked toggles: with the first and third of three checked, the
        // payload gets option1 and option2 holding their label texts.
        int index = 1;
        foreach (Toggle t in Toggles)
        {
            if (t.isOn)
            {
                // Each toggle needs a child named "Label" with a TMP_Text component, or this line
                // throws.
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

        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, d, (s) =>
        {
        });

        Close();
    }
}
