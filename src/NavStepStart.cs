/*
 * Runs the first-run welcome step where the player enters a first name. Setup pre-fills the field
 * from the stored user, wires its listeners, logs a view event and marks migration pending.
 * OnValueChange then shows the enabled or disabled submit button depending on whether the field
 * has text. MainAction saves the name through the profile API and moves to account-creation choice
 * or to the lobby, depending on FTUE availability. TertiaryAction opens the email search step.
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
class NavStepStart : NavStep
{
	public NavStepStart() : base(NavigationManager.NAV_STEPS.STEP_START) { }
	/// <summary>
	/// Navigation-data key; when it is present and true, Setup(navData) skips building this step.
	/// </summary>
	public static string NAV_FB_SPEEDUP_DATA_KEY = "fb_speedup";

	/// <summary>
	/// Limits the name-box click event to one report per instance of this step.
	/// </summary>
	bool selectStatFired = false;
	public override void Setup()
	{

		NavStepStartData ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepStartData>();

		TMP_InputField name = ds.NameInputField.GetComponent<TMP_InputField>();
		if (name)
		{
			name.text = string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName) ? string.Empty : Singleton<ApplicationManager>.Instance.User.FirstName;

			// Listeners are cleared before adding so that repeated Setup calls on the same field
			// don't stack handlers.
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

		// The disabled button only shows the blocked state and never accepts clicks.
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

		// The button is hidden here and then re-evaluated, so the final button state always comes
		// from the field's text.
		ds.EnableButton.gameObject.SetActive(false);
		OnValueChange();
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
	/// Builds the step unless fb_speedup is present and true. Null data, a missing key or "false"
	/// all run Setup, and "True" skips it. A value that isn't a boolean string makes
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
	/// Any non-empty text counts, including whitespace: " " has length 1 and enables submit.
	/// </summary>
	void OnValueChange()
	{
		NavStepStartData  ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepStartData>();

		if (ds.NameInputField.GetComponent<TMP_InputField>().text.Length > 0)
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


	public override void MainAction()
	{
		TMP_InputField name = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepStartData>().NameInputField.GetComponent<TMP_InputField>();
		if (name)
		{
			// Migration is marked done before the profile is sent and the step changes.
			Singleton<NavigationManager>.Instance.UserData.MigrationPending = false;

			Singleton<ApplicationManager>.Instance.User.FirstName = name.text;

			Dictionary<string, string> param = new Dictionary<string, string>();
			param["first_name"] = Singleton<ApplicationManager>.Instance.User.FirstName;
			Singleton<ApplicationManager>.Instance.API.SETUSERPROFILE(param);

			// FTUE availability picks the next screen; only the lobby path also asks the server
			// for the profile.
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
	/// This step has no secondary action.
	/// </summary>
	public override void SecondaryAction()
	{

	}

	/// <summary>
	/// For returning players: opens the email search step, then logs the click.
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
