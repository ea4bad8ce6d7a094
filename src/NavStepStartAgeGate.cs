/*
 * Runs the first-run name step with an added birth-year check. Submit becomes active only when the
 * name field has text and the year picked in a dropdown dialog is no later than the current year
 * minus 18. Each too-recent pick counts as a failed try, and after two failures both buttons are
 * hidden and a locked-out panel is shown. Nothing shown resets the count. Submitting saves the
 * first name and continues the same way as NavStepStart, and TertiaryAction opens email search.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using DG.Tweening;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Start making an account for the very first time the user is playing the game
/// </summary>
class NavStepStartAgeGate : NavStep
{
	public NavStepStartAgeGate() : base(NavigationManager.NAV_STEPS.STEP_START_AGE_GATE) { }
	/// <summary>
	/// Navigation-data key; when it is present and true, Setup(navData) skips building this step.
	/// </summary>
	public static string NAV_FB_SPEEDUP_DATA_KEY = "fb_speedup";

	bool selectStatFired = false;

	/// <summary>
	/// Set true after the latest dropdown pick passes the age test; a later failing pick sets it
	/// back to false.
	/// </summary>
	bool agecheck = false;
	/// <summary>
	/// Counts failed age picks; reaching maxtries locks the step. Setup does not reset it, so
	/// running Setup again keeps the count.
	/// </summary>
	private int tries = 0;
	private int maxtries = 2;
	public override void Setup()
	{

		NavStepStartAgeGateData ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepStartAgeGateData>();

		TMP_InputField name = ds.NameInputField.GetComponent<TMP_InputField>();
		if (name)
		{
			name.text = string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName) ? string.Empty : Singleton<ApplicationManager>.Instance.User.FirstName;

			name.onValueChanged.RemoveAllListeners();
			name.onValueChanged.AddListener((string param) => 
			{
				OnValueChange();
			});
			name.onSelect.RemoveAllListeners();
			name.onSelect.AddListener((string param) => 
			{
				onSelect();
			});
			OnValueChange();
		}

		ds.DisabledButton.interactable = false;


		Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
			"events",
			"account_selection",
			"loading_screen",
			"",
			"welcome_screen",
			"",
			"dialog_view",
			"",
			"",
			"",
			"",
			""
		);

		Singleton<NavigationManager>.Instance.UserData.MigrationPending = true;

		// The explanation starts visible; SecondaryAction swaps it for the retry message after a
		// failed pick.
		ds.Explanation.SetActive(true);
	}

	void onSelect()
	{
		if (!selectStatFired)
		{
			selectStatFired = true;

			Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
				"events",
				"account_selection",
				"account_selection",
				"",
				"welcome_screen",
				"",
				"dialog_click",
				"name_box",
				"",
				"",
				"",
				""
			);
		}
	}

	/// <summary>
	/// Builds the step unless fb_speedup is present and true; a non-boolean value makes
	/// Convert.ToBoolean throw.
	/// </summary>
	public override void Setup(Dictionary<string, string> navData = null)
	{
		if (navData != null)
		{
			if (navData.ContainsKey(NAV_FB_SPEEDUP_DATA_KEY)) {
				if (!Convert.ToBoolean(navData[NAV_FB_SPEEDUP_DATA_KEY])) {
					Setup();
				}
			} else {
				Setup();
			}
			
		} else {
			Setup();
		}
	}

	/// <summary>
	/// Runs on every keystroke so that the name and age conditions are checked together.
	/// </summary>
	void OnValueChange()
	{
		checkInput();
	}


	public override void MainAction()
	{
		TMP_InputField name = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepStartAgeGateData>().NameInputField.GetComponent<TMP_InputField>();
		if (name)
		{
			Singleton<NavigationManager>.Instance.UserData.MigrationPending = false;

			Singleton<ApplicationManager>.Instance.User.FirstName = name.text;

			Dictionary<string, string> param = new Dictionary<string, string>();
			param["first_name"] = Singleton<ApplicationManager>.Instance.User.FirstName;
			Singleton<ApplicationManager>.Instance.API.SETUSERPROFILE(param);

			if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
			{
				Logger.Info("Ftue: true, procedding to step: STEP_ACCT_CREATE_CHOICE");
				Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_CHOICE);
			}
			else
			{
				Logger.Info("Ftue: false, procedding to lobby");
				Singleton<NavigationManager>.Instance.TransitionToLobby();

				// Auto call get profile after first profile set
				Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.SET_PROFILE);
			}

			Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
				"events",
				"account_selection",
				"account_selection",
				"",
				"welcome_screen",
				"enter_name",
				"dialog_click",
				"submit_name",
				"",
				"",
				"",
				""
			);
		}
	}

	/// <summary>
	/// Decides which submit button shows. The lock-out test comes first so that no later name edit
	/// can bring a button back. For example, tries 2 hides both buttons, while tries 1 with name
	/// "A" and agecheck true shows the enabled one.
	/// </summary>
	private void checkInput()
	{
		NavStepStartAgeGateData  ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepStartAgeGateData>();

		TMP_InputField name = ds.NameInputField.GetComponent<TMP_InputField>();

		if (tries >= maxtries)
		{
			ds.EnableButton.gameObject.SetActive(false);
			ds.DisabledButton.gameObject.SetActive(false);
			return;
		}

		if (name.text.Length > 0 && agecheck)
		{
			ds.EnableButton.gameObject.SetActive(true);
			ds.DisabledButton.gameObject.SetActive(false);
		}
		else
		{
			ds.EnableButton.gameObject.SetActive(false);
			ds.DisabledButton.gameObject.SetActive(true);
		}
	}


	/// <summary>
	/// Opens the year dropdown; its callback runs the age test on the chosen year and updates the
	/// buttons and messages.
	/// </summary>
	public override void SecondaryAction()
	{
		GameObject curStep = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject();
		NavStepStartAgeGateData ds = curStep.GetComponent<NavStepStartAgeGateData>();

		var data = new Dictionary<string,string>();
		data["type"] = "year_noagecheck";

		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.DROPDOWN, data, (selected) => {
			ds.DropdownText.text = selected;
			// A year later than the current year minus 18 fails: if the current year is Y, Y-18
			// passes and Y-17 fails. The selected string must be numeric, or Convert.ToInt32
			// throws.
			if (Convert.ToInt32(selected) > DateTime.Today.Year - 18) {
				agecheck = false;
				tries ++;
				checkInput();
				// On the second failure checkInput has already hidden both buttons; this also
				// swaps the retry message for the locked-out panel and stops.
				if (tries >= maxtries) {
					ds.EnableButton.gameObject.SetActive(false);
					ds.DisabledButton.gameObject.SetActive(false);
					ds.RetryMessage.SetActive(false);
					ds.LockedOut.SetActive(true);
					return;
				}
				ds.Explanation.SetActive(false);
		 		ds.RetryMessage.SetActive(true);

			} else {
				agecheck = true;
				checkInput();
				// After a passing pick, the explanation comes back unless the step is already
				// locked out.
				if (tries < maxtries) {
					ds.Explanation.SetActive(true);
		 			ds.RetryMessage.SetActive(false);
				}
			}
			
		}, () => {
			// Do nothing here. If there is a cancel, it'll just cancel.
		});
	}

	/// <summary>
	/// For returning players: opens email search, then logs the click.
	/// </summary>
	public override void TertiaryAction()
	{
		Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_EMAIL_SEARCH);
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
			"events",
			"account_selection",
			"account_selection",
			"",
			"welcome_screen",
			"",
			"dialog_click",
			"been_here_before",
			"",
			"",
			"",
			""
		);
	}
}
