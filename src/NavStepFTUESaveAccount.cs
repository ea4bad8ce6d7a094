/*
 * Offers to turn the account into a full account at the end of the first-time flow. Both buttons
 * report the FTUE step, send a tracking event and reset the user's FTUE state. They differ in what
 * happens next: "no thanks" hides navigation and returns to the lobby with lobby data loading
 * halted, while "create account" fades out into the full-account info step.
 */
using TMPro;

internal class NavStepFTUESaveAccount : NavStep
{
	public NavStepFTUESaveAccount()
		: base(NavigationManager.NAV_STEPS.STEP_FTUE_SAVE_ACCOUNT)
	{
	}

	public override void Setup()
	{
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_10", "", "ftue_1_step_10", "info_upsell_full_account", "dialog_view", "full_account_upsell", "", "", "", "");
		FadeIn();
	}

	public override void SecondaryAction()
	{
		Singleton<NavigationManager>.Instance.Hide();
		Singleton<ApplicationManager>.Instance.API.FTUESTEP();
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_10", "", "ftue_1_step_10", "info_upsell_full_account", "dialog_click", "no_thanks", "", "", "", "");
		// The halt flag is set before GoToLobby, so the lobby is entered with data loading already
		// halted.
		Singleton<LobbyData>.Instance.DataLoadingHalted = true;
		Singleton<BottomNavigator>.Instance.GoToLobby(false);
		Singleton<ApplicationManager>.Instance.User.ResetFTUE();
	}

	public override void MainAction()
	{
		// The step change and lobby move run only in the fade callback, so FTUESTEP, the tracking
		// event and ResetFTUE below all happen before them.
		FadeOutAfter(0f, delegate
		{
			Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
			Singleton<BottomNavigator>.Instance.GoToLobby(false);
		});
		Singleton<ApplicationManager>.Instance.API.FTUESTEP();
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", "ftue_1_step_10", "", "ftue_1_step_10", "info_upsell_full_account", "dialog_click", "create_account", "", "", "", "");
		Singleton<ApplicationManager>.Instance.User.ResetFTUE();
	}
}
