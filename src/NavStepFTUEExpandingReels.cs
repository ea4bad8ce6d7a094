/*
 * Shows an expanding-reels intro that logs a start event, fades in and schedules its own fade-out
 * after three seconds; the main button hides navigation.
 */
using System.Collections.Generic;

internal class NavStepFTUEExpandingReels : NavStep
{
	public NavStepFTUEExpandingReels()
		: base(NavigationManager.NAV_STEPS.STEP_FTUE_EXPANDING_REELS)
	{
	}

	public override void Setup()
	{
	}

	public override void Setup(Dictionary<string, string> navData = null)
	{
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_2", "info_expanding_reels", "ftue_1_step_2", "intro_started", "dialog_view", "countdown", "", "", "", "");
		// The fade-out is scheduled before FadeIn, and the completion event is sent only when that
		// callback runs.
		FadeOutAfter(3f, delegate
		{
			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_2", "info_expanding_reels", "ftue_1_step_2", "intro_completed", "dialog_view", "countdown", "", "", "", "");
		});
		FadeIn();
	}

	public override void SecondaryAction()
	{
	}

	public override void MainAction()
	{
		Singleton<NavigationManager>.Instance.Hide();
	}
}
