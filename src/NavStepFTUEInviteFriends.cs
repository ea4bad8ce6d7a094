/// <summary>
/// Invite-friends step that overrides setup and both button actions with empty bodies.
/// </summary>
internal class NavStepFTUEInviteFriends : NavStep
{
	public NavStepFTUEInviteFriends()
		: base(NavigationManager.NAV_STEPS.STEP_FTUE_INVITE_FRIENDS)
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
