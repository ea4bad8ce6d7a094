/*
 * Walks a new user through the lobby explanation for the FTUE machine, using three layout roots
 * with one shown at a time. Setup shows the default layout and listens for property changes on the
 * FTUE machine's data to show download progress. When the FTUE step key is step_1, Setup jumps
 * straight to the game explanation. Otherwise MainAction advances explainstate from 0 to 1 to 2,
 * fading and swapping layouts, and the last advance reports an FTUE step to the server. Once the
 * game transition shows, WaitForGameStart hides the overlay and reports one more FTUE step.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using EventHandler = System.EventHandler;
using EventArgs = System.EventArgs;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using System;
using CommonExtensions;

class NavStepFTUEExplainLobby : NavStep
{
    /// <summary>
    /// 0 shows the default layout, 1 the first alternate and 2 the second, and at 2 MainAction
    /// changes nothing more. Setup does not reset it.
    /// </summary>
    int explainstate = 0;
    /// <summary>
    /// This is kept so every exit path can detach MachinePropertyChanged from the same MachineData.
    /// </summary>
    MachineData FTUEMd;

    public NavStepFTUEExplainLobby() : base(NavigationManager.NAV_STEPS.STEP_FTUE_LOBBY_EXPLAIN)
    {
    }
    public override void Setup(Dictionary<string, string> navData)
    {
        // navData is ignored.
        Setup();
    }

    public override void Setup()
    {
        NavStepGenericData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepGenericData>();
        ds.DefaultLayoutRoot.SetActive(true);
        ds.AlternateLayoutRoot.SetActive(false);
        ds.AlternateLayoutRoot2.SetActive(false);
        FTUEData fd = ApplicationManager.Instance.User.FTUEUserData;

        FTUEMd = LobbyData.Instance.GetMachineData(fd.FTUE_MACHINE);
        FTUEMd.PropertyChanged += MachinePropertyChanged;

        // For step_1 the game explanation shows at once without an FTUESTEP call here, so the only
        // server report comes from WaitForGameStart.
        if (fd.StepKey == "step_1")
        {
            DoGameExplain(false);
        }
        
    }

    void MachinePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        NavStepGenericData ds = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepGenericData>();

        if (e.PropertyName == "MachineStatus")
        {
            // Only MachineStatus changes matter. Any status other than DOWNLOADING counts as ready
            // and stops the listening.
            if (((MachineData)sender).MachineStatus == MachineData.CACHE_STATUS.DOWNLOADING)
            {
                ds.MessageText.GetComponent<TMP_Text>().text = "Downloading..";
            }
            else
            {
                ds.MessageText.GetComponent<TMP_Text>().text = "Let's Play!";
                if (FTUEMd != null)
                    FTUEMd.PropertyChanged -= MachinePropertyChanged;
            }
        }
    }

    void DoGameExplain(bool invokestep = true)
    {
        GameObject t2 = NavigationManager.Instance.GetCurrentStepGameObject();
        NavStepGenericData dataForExplain = t2.GetComponent<NavStepGenericData>();

        BottomNavigator.Instance.HideFTUEExplain();
        BottomNavigator.Instance.ShowMaskOutline(false);

        dataForExplain.AlternateLayoutRoot2.SetActive(true);
        dataForExplain.AlternateLayoutRoot.SetActive(false);
        dataForExplain.DefaultLayoutRoot.SetActive(false);
        // Setup passes false, while the explainstate path passes true and so reports a step here
        // as well as in WaitForGameStart.
        if (invokestep)
            ApplicationManager.Instance.API.FTUESTEP();

        Transform mask = t2.transform.Find("Outline");
        Image maskimage = mask.GetComponent<Image>();
        // The Outline neither catches raycasts nor acts as a button, so clicks pass to what lies
        // beneath it.
        maskimage.raycastTarget = false;
        mask.GetComponent<Button>().interactable = false;

        // onShow is static, and WaitForGameStart stays attached to it until it runs once and
        // removes itself.
        GameTransition.onShow += WaitForGameStart;
        if (FTUEMd != null)
            FTUEMd.PropertyChanged -= MachinePropertyChanged;

    }

    void WaitForGameStart()
    {

        BottomNavigator.Instance.HideFTUEExplain();
        NavigationManager.Instance.Hide();
        ApplicationManager.Instance.API.FTUESTEP();
        GameTransition.onShow -= WaitForGameStart;
        if (FTUEMd != null)
            FTUEMd.PropertyChanged -= MachinePropertyChanged;
    }

    public override void SecondaryAction()
    {
        if (FTUEMd != null)
            FTUEMd.PropertyChanged -= MachinePropertyChanged;
    }
    public override void MainAction()
    {
        FTUEMd.PropertyChanged -= MachinePropertyChanged;
        // At step_1 the button does not advance the explanation, and the flow waits for the game
        // transition instead.
        if(ApplicationManager.Instance.User.FTUEUserData.StepKey == "step_1")
        {
            return;
        }

        NavStepGenericData dataForExplain = NavigationManager.Instance.GetCurrentStepGameObject().GetComponent<NavStepGenericData>();

        if (explainstate == 0)
        {
            // The first press fades FadeOutRoot over 0.3 seconds and swaps to the first alternate
            // layout.
            CommonExtensions.CommonExtensions.FadeOut(dataForExplain.FadeOutRoot, 0.3f);

            explainstate = 1;
            dataForExplain.DefaultLayoutRoot.SetActive(false);
            dataForExplain.AlternateLayoutRoot.SetActive(true);
        }
        else if (explainstate == 1)
        {
            explainstate = 2;
            dataForExplain.AlternateLayoutRoot.SetActive(false);
            dataForExplain.AlternateLayoutRoot2.SetActive(true);
            DoGameExplain(true);
        }          
        
    }

}
