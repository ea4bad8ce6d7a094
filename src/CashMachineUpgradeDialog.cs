/*
 * Offers an account upgrade. Accept closes the dialog and moves navigation to the full
 * account-creation step with the default background hidden; Close only closes it.
 */
using BestHTTP;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using DG.Tweening;


public class CashMachineUpgradeDialog : GenericDialog
{
    public override void UpdateDialog(Dictionary<string, object> data)
    {
    }

    public override void Accept()
    {
        Close();

        Dictionary<string, string> stepData = new Dictionary<string, string>();
        // The option key is the enum's name as a string, with the value "true".
        stepData[NavigationManager.NAV_OPTIONS.HIDE_DEFAULT_BG.ToString()] = "true";
        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO, stepData);
    }

    /// <summary>
    /// Move away from this step (backward!)
    /// </summary>
    public override void Close()
    {
        DialogManager.Instance.CloseDialog(this);
    }
}
