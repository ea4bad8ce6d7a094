using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommonExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The plain message dialog used by every DIALOG without a dialog of its own (ONE_BUTTON, YESNO,
/// DROPDOWN, the watch-to-earn, help and promo dialogs). It shows "title" from its data and
/// answers through the opener's callbacks; DROPDOWN lists the options of its "type" and accepts
/// with the chosen one.
/// </summary>
public class PlainDialog : GenericDialog
{
    public TMP_Text Title;
    public Button AcceptButton;
    public TMP_Text AcceptText;
    public Button RejectButton;
    public TMP_Text RejectText;
    public TMP_Text SelectedText;

    public List<string> Options = new List<string>();
    public int SelectedIndex = 0;

    // "disable_accept": nothing can be pressed (maintenance). "dont_close": accepting answers but
    // the dialog stays (forced update).
    private bool acceptDisabled = false;
    private bool dontClose = false;

    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
        if (data == null)
        {
            data = new Dictionary<string, string>();
        }

        if (data.ContainsKey("title"))
        {
            Title.text = data["title"];
        }
        if (data.ContainsKey("font_size"))
        {
            Title.fontSize = Convert.ToSingle(data["font_size"], CultureInfo.InvariantCulture);
        }

        acceptDisabled = IsSet(data, "disable_accept");
        dontClose = IsSet(data, "dont_close");

        string acceptText = "OK";
        string rejectText = string.Empty;
        switch (DialogType)
        {
            case DialogData.DIALOG.YESNO:
                acceptText = "YES";
                rejectText = "NO";
                break;
            case DialogData.DIALOG.DROPDOWN:
                rejectText = "CANCEL";
                SetOptions(data.ContainsKey("type") ? data["type"] : string.Empty);
                break;
        }
        if (IsSet(data, "show_watch_ad"))
        {
            acceptText = "WATCH AD";
        }
        else if (IsSet(data, "show_accept"))
        {
            acceptText = "ACCEPT";
        }

        AcceptText.text = acceptText;
        AcceptText.gameObject.SetActive(!acceptDisabled);
        AcceptButton.gameObject.SetActive(!acceptDisabled);
        AcceptButton.onClick.RemoveAllListeners();
        AcceptButton.onClick.AddListener(Accept);

        RejectText.text = rejectText;
        RejectText.gameObject.SetActive(rejectText != string.Empty);
        RejectButton.gameObject.SetActive(rejectText != string.Empty);
        RejectButton.onClick.RemoveAllListeners();
        RejectButton.onClick.AddListener(Close);

        SelectedText.gameObject.SetActive(DialogType == DialogData.DIALOG.DROPDOWN);
    }

    private static bool IsSet(Dictionary<string, string> data, string key)
    {
        return data.ContainsKey(key) && data[key] == true.ToString();
    }

    /// <summary>
    /// The choices of a dropdown, by the "type" its opener asks for. The first one is selected.
    /// </summary>
    private void SetOptions(string type)
    {
        Options.Clear();
        int year = DateTime.Today.Year;
        switch (type)
        {
            case "gender":
                Options.AddRange(Singleton<DialogManager>.Instance.GenderList.toStringArray());
                break;
            case "country":
                Options.AddRange(Singleton<DialogManager>.Instance.CountryCode.toStringArray());
                break;
            case "month":
                Options.AddRange(DateTimeFormatInfo.CurrentInfo.MonthNames.Where(x => !String.IsNullOrEmpty(x)));
                break;
            case "day":
                for (int i = 1; i <= 31; i++)
                {
                    Options.Add(i.ToString());
                }
                break;
            case "year":
                // Only years that make the player 18 or older.
                for (int i = year - 18; i >= 1900; i--)
                {
                    Options.Add(i.ToString());
                }
                break;
            case "year_noagecheck":
                for (int i = year; i >= 1900; i--)
                {
                    Options.Add(i.ToString());
                }
                break;
            default:
                Logger.Warn("PlainDialog: no options for dropdown type " + type);
                break;
        }
        SelectedIndex = 0;
        SelectedText.text = Selected;
    }

    public string Selected
    {
        get
        {
            return SelectedIndex >= 0 && SelectedIndex < Options.Count ? Options[SelectedIndex] : string.Empty;
        }
    }

    /// <summary>
    /// Picks one of the dropdown's options; an unknown one leaves the choice as it was.
    /// </summary>
    public void Select(string option)
    {
        int idx = Options.IndexOf(option);
        if (idx >= 0)
        {
            SelectedIndex = idx;
            SelectedText.text = Selected;
        }
        else
        {
            Logger.Warn("PlainDialog: " + option + " is not an option");
        }
    }

    public override void Accept()
    {
        if (acceptDisabled)
        {
            return;
        }

        string result = DialogType == DialogData.DIALOG.DROPDOWN ? Selected : true.ToString();
        if (!dontClose)
        {
            Singleton<DialogManager>.Instance.CloseDialog(this);
        }
        Answer(result);
    }

    public override void Close()
    {
        if (acceptDisabled || dontClose)
        {
            return;
        }
        base.Close();
    }
}
