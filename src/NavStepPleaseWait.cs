/*
 * Please-wait step with empty setup and empty main and secondary actions.
 */
using TMPro;

internal class NavStepPleaseWait : NavStep
{
	public NavStepPleaseWait()
		: base(NavigationManager.NAV_STEPS.STEP_PLEASE_WAIT)
	{
	}

	public override void Setup()
	{
	}

	public override void SecondaryAction()
	{
	}

	public override void MainAction()
	{
	}
}
