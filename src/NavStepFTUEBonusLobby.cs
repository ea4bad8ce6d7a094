/*
 * Shows the FTUE bonus lobby intro dialog. Opening it with navigation data sends a dialog_view
 * tracking event. MainAction moves the bottom navigator to the bonus area, opens the collect comp
 * step with the default background hidden, and then sends the matching dialog_click event.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class NavStepFTUEBonusLobby : NavStep
{
    public NavStepFTUEBonusLobby() : base(NavigationManager.NAV_STEPS.STEP_FTUE_BONUS_LOBBY)
    {
    }

    /// <summary>
    /// The overload without navData does nothing, so only a call with navData tracks the view.
    /// </summary>
    public override void Setup()
    {
        
    }

    public override void Setup(Dictionary<string, string> navData = null)
    {
        ApplicationManager.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_9", "", "ftue_1_step_9", "info_bonus_lobby", "dialog_view", "bonus_lobby_intro");
    }

    public override void SecondaryAction()
    {
    
    }

    public override void MainAction()
    {
        BottomNavigator.Instance.GoToBonus();

        Dictionary<string, string> opts = new Dictionary<string, string>();
        opts[NavigationManager.NAV_OPTIONS.HIDE_DEFAULT_BG.ToString()] = "true";
        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_COLLECT_COMP, opts);

        ApplicationManager.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_9", "", "ftue_1_step_9", "info_bonus_lobby", "dialog_click", "bonus_lobby_intro");

    }
}
