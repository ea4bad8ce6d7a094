// The settings area's scene parts: the deep-link receiver beside the persistent managers, and what the prefabs of
// the settings, report-a-bug and claim-incentive dialogs hold beyond their components (children and labels).
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Called from BuildLoading with the persistent loader.</summary>
    static void SettingsParts(GameObject loader)
    {
        loader.AddComponent<UnityDeeplinks>();
        // The lobby item that NavigationManager.StartMachineWithNavModel reuses (deep link openmachine) is the machine
        // area's (MachineLoadingParts): the navigation object holds one.
        DialogPrefab<SettingsDialog>(DialogData.DIALOG.SETTINGS, SettingsDialogParts);
        DialogPrefab<ReportABugDialog>(DialogData.DIALOG.REPORT_A_BUG, ReportABugParts);
        DialogPrefab<ClaimIncentiveDialog>(DialogData.DIALOG.CLAIM_INCENTIVE, ClaimIncentiveParts);
        DialogPrefab<SurveyNeutral>(DialogData.DIALOG.SURVEY_NEUTRAL, (go, d) => d.Toggles = SurveyReasons(go));
        DialogPrefab<SurveyUnhappy>(DialogData.DIALOG.SURVEY_UNHAPPY, (go, d) => d.Toggles = SurveyReasons(go));
    }

    /// <summary>The settings button of a top bar (the lobby's and the machine's): LobbySpecialItem.ShowSettings opens the dialog.</summary>
    static void SettingsButton(GameObject bar)
    {
        Make(bar, "SettingsButton", typeof(Image), typeof(Button), typeof(LobbySpecialItem));
    }

    /// <summary>The clock's texts, the Facebook button's two labels, the paytable and referral buttons, and the sound and music switches.</summary>
    static void SettingsDialogParts(GameObject go, SettingsDialog settings)
    {
        Label(settings.TimerText, "");
        Label(settings.MerdianText, "");
        settings.FBLoginText.text = "Connect";
        settings.FBLogoutText.text = "Logout";
        settings.Paytable.AddComponent<Button>();
        Label(settings.Paytable, "Paytable");
        settings.ReferralCode.AddComponent<Button>();
        Label(settings.ReferralCode, "Referral Code");
        Switch(go, "Sound", SettingsSlider.SETTINGS.SOUND);
        Switch(go, "Music", SettingsSlider.SETTINGS.MUSIC);
    }

    static void Switch(GameObject dialog, string name, SettingsSlider.SETTINGS handles)
    {
        var slider = Make(dialog, name).AddComponent<SettingsSlider>();
        slider.Handles = handles;
        Label(slider.On, name + ": ON");
        Label(slider.Off, name + ": OFF");
    }

    /// <summary>The description's input field, whose text shows in DescText (what the dialog reads).</summary>
    static void ReportABugParts(GameObject go, ReportABugDialog dialog)
    {
        GameObject desc = dialog.DescText;
        GameObject field = Make(go, "DescriptionInputField");
        field.AddComponent<TMP_InputField>().textComponent = Label(desc);
        desc.transform.SetParent(field.transform, false);
    }

    /// <summary>The survey forms' reasons: toggles ("Reason1"...), each with its "Label" (the text sent when ticked).</summary>
    static Toggle[] SurveyReasons(GameObject go)
    {
        string[] reasons = { "Not enough wins", "Too few free coins", "Machines load slowly" };
        var toggles = new Toggle[reasons.Length];
        for (int i = 0; i < reasons.Length; i++)
        {
            toggles[i] = Make(go, "Reason" + (i + 1), typeof(Toggle)).GetComponent<Toggle>();
            Label(Make(toggles[i].gameObject, "Label"), reasons[i]);
        }
        return toggles;
    }

    /// <summary>The success and failure groups (animated, holding their texts) and the coin trail's image.</summary>
    static void ClaimIncentiveParts(GameObject go, ClaimIncentiveDialog claim)
    {
        claim.SuccessRoot.AddComponent<TweenAnimation>();
        claim.FailureRoot.AddComponent<TweenAnimation>();
        claim.CoinAmount.transform.SetParent(claim.SuccessRoot.transform, false);
        claim.Info.transform.SetParent(claim.SuccessRoot.transform, false);
        claim.FailureInfo.transform.SetParent(claim.FailureRoot.transform, false);
        claim.FailureMessage.transform.SetParent(claim.FailureRoot.transform, false);
        claim.CoinTrail.AddComponent<Image>();
    }
}
