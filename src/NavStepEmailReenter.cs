/*
 * Confirms the user's email before calling the static ForwardAction. Setup shows a wait stage and
 * starts a coroutine. If the user already has an email and the server reports an account for it,
 * the coroutine runs ForwardAction without showing the form. Otherwise it shows a verify stage
 * whose enable button appears only while both entries match and are non-empty. MainAction stores
 * the typed email, may log a signup, and runs ForwardAction after a yes/no confirmation.
 * ForwardAction is set to null after each use.
 */
using TMPro;
using System;
using System.Collections;

class NavStepEmailReenter : NavStep
{
	/// <summary>
	/// Set by whoever opens this step; when it is null, reaching the end of either path does
	/// nothing.
	/// </summary>
	public static Action ForwardAction;

	public NavStepEmailReenter() : base(NavigationManager.NAV_STEPS.STEP_EMAIL_REENTER)
	{

	}
	public override void Setup()
	{
		var ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailReenterData>();
		ds.WaitStage.SetActive(true);
		ds.VerifyStage.SetActive(false);
		Singleton<NavigationManager>.Instance.StartCoroutine(_setup());
	}
	IEnumerator _setup()
	{
		var userExists = false;
		if (string.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.Email))
		{
			userExists = false;
		}
		else
		{
			Logger.Info("Checking if Email exists: " + Singleton<ApplicationManager>.Instance.User.Email);
			Singleton<ApplicationManager>.Instance.API.GETUSERFORACCOUNTSELECTION(Singleton<ApplicationManager>.Instance.User.Email);
			var sa = new SubscribeAsync(Constants.EVENT_TYPE.USER_FOR_ACCOUNT_SELECTION_STATUS);
			yield return sa.Fire(false);
			// A missing email skips the lookup and counts as no existing user.
			userExists = sa.Data["data"]["success"].AsBool ? true : false;
			Logger.Info("UserExists: " + userExists);
		}
		if (userExists)
		{
			if (ForwardAction != null)
			{
				ForwardAction();
			}
			ForwardAction = null;
			yield break;
		}
		else
		{
			var ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailReenterData>();
			ds.WaitStage.SetActive(false);
			ds.VerifyStage.SetActive(true);
			var nameInputField = ds.NameInputField.GetComponent<TMP_InputField>();
			if (nameInputField)
			{
				// Clearing listeners first stops repeated Setup calls from stacking handlers.
				nameInputField.onValueChanged.RemoveAllListeners();
				nameInputField.onValueChanged.AddListener(a => OnValueChange());
				OnValueChange();
			}

			var verifyInputField = ds.VerifyInputField.GetComponent<TMP_InputField>();
			if (verifyInputField)
			{
				verifyInputField.onValueChanged.RemoveAllListeners();
				verifyInputField.onValueChanged.AddListener(a => OnValueChange());
				OnValueChange();
			}

			Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "account_selection", "loading_screen", "", "email_reenter", "", "dialog_view", "", "", "", "", "");
			// The enable button is hidden, then OnValueChange re-evaluates it, so the final state
			// follows the current field contents.
			ds.EnableButton.gameObject.SetActive(false);
			OnValueChange();
		}
		yield return null;
	}
	public override void SecondaryAction()
	{

	}

	public override void MainAction()
	{
		var ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailReenterData>();
		// Only the first field is stored; the enable button appears only when both fields match.
		Singleton<ApplicationManager>.Instance.User.Email = ds.NameInputField.GetComponent<TMP_InputField>().text;
		if (ds.SignupToggle.isOn)
		{
			var param = new System.Collections.Generic.Dictionary<string, string>();
			param["source"] = "email_signup";
			param["email"] = Singleton<ApplicationManager>.Instance.User.Email;
			Singleton<ApplicationManager>.Instance.API.LOGTOSERVER(param);
		}
		var dialogDict = new System.Collections.Generic.Dictionary<string, string>();
		dialogDict["title"] = string.Format("Is this correct \n{0}?\n\nEmail cannot be changed later!", Singleton<ApplicationManager>.Instance.User.Email);
		// Only the yes callback continues. No cancel callback is given, so declining leaves the
		// form open for editing.
		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.YESNO, dialogDict, (s) =>
		{
			if (ForwardAction != null)
			{
				ForwardAction();
			}
			ForwardAction = null;
		}, null);
	}

	void OnValueChange()
	{
		var ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEmailReenterData>();

		var nameInputField = ds.NameInputField.GetComponent<TMP_InputField>();
		var verifyInputField = ds.VerifyInputField.GetComponent<TMP_InputField>();
		if (nameInputField.text.Length > 0 && nameInputField.text == verifyInputField.text)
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
}
