/*
 * Shows a daily reward dialog: UpdateDialog fills coin, heart and heart-gram counts and a title
 * from a string dictionary, and Accept or Close dismisses it through the dialog manager, with
 * Accept first handling the first-time-user flow.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using static CommonExtensions.CommonExtensions;
public class DailyCompDialog : GenericDialog
{
    public TMP_Text Coins;
    public TMP_Text Title;
    public TMP_Text Hearts;
    public TMP_Text HeartGrams;

    public override void UpdateDialog(Dictionary<string, string> data = null)
    {
        // Without data, the dialog falls back to fixed placeholder text.
        if (data != null)
        {
            if (data.ContainsKey("amount"))
            {
                // Each amount is parsed with Convert.ToInt64, which throws on non-numeric text,
                // and passed to To with 0 as the start and a final argument of 1; the callback
                // writes each value formatted.
                To((x) =>
                {
                    Coins.text = Localization.GetFormattedNumber(System.Convert.ToInt64(x));
                }, 0, System.Convert.ToInt64(data["amount"]), 1);
            }
            // Hearts and HeartGrams are tested with Unity's object truth check, so a dialog
            // without them skips those keys; Coins and Title are not checked.
            if (data.ContainsKey("heart_amount") && Hearts)
            {
                To((x) =>
                {
                    Hearts.text = Localization.GetFormattedNumber(System.Convert.ToInt64(x));
                }, 0, System.Convert.ToInt64(data["heart_amount"]), 1);
            }
            if (data.ContainsKey("heart_gram_amount") && HeartGrams)
            {
                To((x) =>
                {
                    HeartGrams.text = Localization.GetFormattedNumber(System.Convert.ToInt64(x));
                }, 0, System.Convert.ToInt64(data["heart_gram_amount"]), 1);
            }
            if (data.ContainsKey("title_text"))
            {
                Title.text = data["title_text"];
            }
        }
        else
        {
            Coins.text = "100,000,F00,000";
            Title.text = "Admin Dialog";
        }   
    }
    public override void Accept()
    {
        if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
        {
            FTUEData ftue = Singleton<ApplicationManager>.Instance.User.FTUEUserData;
            // Only the account_upsell step moves navigation on, while the tracking event below
            // fires for any FTUE step.
            if (ftue != null && ftue.StepScene == "account_upsell")
            {
                Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_SAVE_ACCOUNT);
            }

            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_9", "info_daily_comp", "ftue_1_step_10", "collect_comp", "collect_comp", "","","","","");
        }

        Singleton<DialogManager>.Instance.CloseDialog(this);
    }
    public override void Close()
    {
        Singleton<DialogManager>.Instance.CloseDialog(this);
    }
}
