/*
 * Shows a level-up message naming the user, then closes on the next spin outcome or on the main
 * button. Either path sends the same tracking event and fades out into hiding navigation. The spin
 * subscription is taken in Setup and dropped by whichever path runs first, so the message closes
 * once.
 */
using System;
using System.Collections.Generic;

internal class NavStepFTUELevelUp : NavStep
{
	public NavStepFTUELevelUp()
		: base(NavigationManager.NAV_STEPS.STEP_FTUE_LEVEL_UP)
	{
	}

	public override void Setup()
	{
	}

	public override void Setup(Dictionary<string, string> navData = null)
	{
		var component = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepFTUELevelUpData>();
		// There is no empty-name check here, so a null or empty FirstName gives "Great job ! You
		// unlocked a higher bet level!".
		component.LandscapeMessage.GetComponent<TMPro.TMP_Text>().text = "Great job " + Singleton<ApplicationManager>.Instance.User.FirstName + "! You unlocked a higher bet level!";
		component.PortraitMessage.GetComponent<TMPro.TMP_Text>().text = "Great job " + Singleton<ApplicationManager>.Instance.User.FirstName + "! You unlocked a higher bet level!";
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinOutcome);
		FadeIn();
	}

	private void SpinOutcome(object o, EventArgs i)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinOutcome);
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_7", "", "ftue_1_step_7", "info_level_up", "dialog_click", "level_up", "", "", "", "");
		FadeOutAfter(0f, delegate
		{
			Singleton<NavigationManager>.Instance.Hide();
		});
	}

	public override void SecondaryAction()
	{
	}

	public override void MainAction()
	{
		// Unsubscribing here stops a later spin from running SpinOutcome and hiding navigation a
		// second time.
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinOutcome);
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_7", "", "ftue_1_step_7", "info_level_up", "dialog_click", "level_up", "", "", "", "");
		FadeOutAfter(0f, delegate
		{
			Singleton<NavigationManager>.Instance.Hide();
		});
	}
}
