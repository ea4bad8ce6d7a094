/*
 * Prompts the user to complete their profile. Accept closes the dialog and goes to the full
 * account-creation step; Close only closes it.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using TMPro;

using BestHTTP;


public class CompleteProfileDialog : GenericDialog
{
    public override void UpdateDialog(Dictionary<string, string> data)
    {
    }

    public override void Close()
    {
        DialogManager.Instance.CloseDialog(this);
    }

    public override void Accept()
    {
        Close();
        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
    }
}
