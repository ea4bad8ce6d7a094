/*
 * Shows a comp-package offer that greets the user by first name, then waits for whichever comes
 * first: a spin outcome or the main button. A spin outcome fades the step out and hides
 * navigation. The main button sends the user to the lobby and, once the session is initialized,
 * moves on to the collect-comp step. Each handler removes its own subscription so it runs only
 * once.
 */
using System;
using System.Collections.Generic;
using CommonExtensions;

internal class NavStepFTUEDailyComp : NavStep
{
	public NavStepFTUEDailyComp()
		: base(NavigationManager.NAV_STEPS.STEP_FTUE_DAILY_COMP)
	{
	}

	public override void Setup()
	{
	}

	public override void Setup(Dictionary<string, string> navData = null)
	{
		var component = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepFTUEDailyCompData>();
		string text = (!string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName)) ? (Singleton<ApplicationManager>.Instance.User.FirstName + ", ") : "";
		component.PortraitMessage.GetComponent<TMPro.TMP_Text>().text = text + "I have a special Comp Package for you!";
		component.LandscapeMessage.GetComponent<TMPro.TMP_Text>().text = text + "I have a special Comp Package for you!";
		// Unsubscribed in SpinOutcome or MainAction; otherwise every later spin would fade out and
		// hide navigation again.
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinOutcome);
		FadeIn();
	}

	private void SpinOutcome(object o, EventArgs i)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinOutcome);
		// With a zero delay, navigation is hidden in the fade-out callback rather than
		// immediately.
		FadeOutAfter(0f, delegate
		{
			Singleton<NavigationManager>.Instance.Hide();
		});
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_8", "", "ftue_1_step_8", "info_special_package", "dialog_click", "special_package", "", "", "", "");
	}

	public override void SecondaryAction()
	{
	}

	public override void MainAction()
	{
		// Removing the spin handler first stops a spin made after leaving for the lobby from also
		// fading out and hiding navigation.
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SPIN_OUTCOME, SpinOutcome);
		LobbySpecialItem.GotoLobbyStatic();
		// This waits for the lobby session before changing step; sessionInit unsubscribes itself,
		// so a later session initialization does not change step again.
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, sessionInit);
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_8", "", "ftue_1_step_8", "info_special_package", "dialog_click", "special_package", "", "", "", "");
	}

	private void sessionInit(object o, EventArgs i)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, sessionInit);
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		// The option is passed as the string "true" under the enum's name, which hides the default
		// background on the next step.
		dictionary[NavigationManager.NAV_OPTIONS.HIDE_DEFAULT_BG.ToString()] = "true";
		Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_FTUE_COLLECT_COMP, dictionary);
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_8", "dialog_click", "ftue_1_step_9", "return_to_lobby", "lobby", "", "", "", "", "");
	}
}
