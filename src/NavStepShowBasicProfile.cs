/*
 * Fills a basic profile card with the user's first name, join month and year, and a coin reward.
 * The secondary button goes back to the lobby. The main button either shows a one-button dialog
 * while the first-time flow is still available, or moves on to the full-account info step.
 */
using System.Collections.Generic;
using CommonExtensions;
using TMPro;

internal class NavStepShowBasicProfile : NavStep
{
	public NavStepShowBasicProfile()
		: base(NavigationManager.NAV_STEPS.STEP_SHOW_BASIC_PROFILE)
	{
	}

	public override void Setup()
	{
		UserData user = Singleton<ApplicationManager>.Instance.User;
		NavStepShowBasicProfileData component = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepShowBasicProfileData>();
		component.NameField.GetComponent<TMP_Text>().text = Singleton<ApplicationManager>.Instance.User.FirstName;
		// JoinedMonth is converted with SafeConvertInt32 and turned into a month name, followed by
		// a space and JoinedYear.
		component.JoinedInField.GetComponent<TMP_Text>().text = "Joined in " + $"{CommonExtensions.CommonExtensions.GetFriendlyMonthName(Constants.SafeConvertInt32(user.JoinedMonth))} {user.JoinedYear}";
		// The reward shown is the fixed 100000, formatted through Localization rather than read
		// from user data.
		component.CoinRewardField.GetComponent<TMP_Text>().text = Localization.GetFormattedNumber(100000L);
	}

	public override void SecondaryAction()
	{
		Singleton<NavigationManager>.Instance.TransitionToLobby();
	}

	public override void MainAction()
	{
		if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary["title"] = "Finish Leveling up to complete your account!";
			// The dialog callback ignores its button string and only hides navigation, so the
			// account step is not reached while FTUE is available.
			Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, dictionary, delegate(string s)
			{
				Singleton<NavigationManager>.Instance.Hide();
			}, null);
		}
		else
		{
			Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
		}
	}
}
