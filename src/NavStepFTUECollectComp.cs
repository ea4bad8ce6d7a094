/*
 * Runs the FTUE step that waits for a wheel spin. Setup with navigation data tracks the view,
 * turns on the bottom navigator's mask outline, and disables this step's own Outline image so it
 * neither draws nor catches clicks. It then listens for WHEEL_SPIN_OUTCOME. The first spin outcome
 * hides the FTUE explanations and the navigation overlay and tracks the click.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class NavStepFTUECollectComp : NavStep
{
    public NavStepFTUECollectComp() : base(NavigationManager.NAV_STEPS.STEP_FTUE_COLLECT_COMP)
    {
    }

    public override void Setup()
    {
    }

    public override void Setup(Dictionary<string, string> navData = null)
    {
        ApplicationManager.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_10", "", "ftue_1_step_10", "info_collect_comp", "dialog_view", "collect_comp_intro");

        BottomNavigator.Instance.ShowMaskOutline(true);
        Transform mask = NavigationManager.Instance.GetCurrentStepGameObject().transform.Find("Outline");
        Image maskimage = mask.GetComponent<Image>();
        maskimage.enabled = false;
        maskimage.raycastTarget = false;

        // Removing before adding keeps a repeated Setup from registering SpinOutcome twice.
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.WHEEL_SPIN_OUTCOME, SpinOutcome);
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.WHEEL_SPIN_OUTCOME, SpinOutcome);

        Run.After(.15f, () =>
        {
            BottomNavigator.Instance.ShowMaskOutline(true);
        });

    }
    public void SpinOutcome(object s, EventArgs ea)
    {
        // The handler detaches itself, so only the first spin outcome ends the step.
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.WHEEL_SPIN_OUTCOME, SpinOutcome);
        BottomNavigator.Instance.HideFTUEExplain();
        BottomNavigator.Instance.HideFTUExplainBonus();
        NavigationManager.Instance.Hide();

        ApplicationManager.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_10", "", "ftue_1_step_10", "info_collect_comp", "dialog_click", "collect_comp_intro");
    }

    /// <summary>
    /// Neither button does anything here, so the step ends only through SpinOutcome.
    /// </summary>
    public override void SecondaryAction()
    {
    }
    public override void MainAction()
    {
    }
}
