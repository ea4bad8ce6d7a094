/*
 * Edits the signed-in user's profile. Setup fills the form from the shared user object, and
 * MainAction(string) opens pickers that write each choice straight onto that user object and onto
 * the form. MainAction() saves through a chain of event-queue callbacks: it may first request an
 * upload URL (getPhotoUrl), then sends the fields (SaveProfile), then PUTs the JPEG on success
 * (UploadPic), and finally re-fetches the profile and waits for a property change (UpdateProfile)
 * before moving to the full-profile step. uploadUrl and photoKey carry state between these
 * callbacks, and Cleanup clears them. The event-queue handlers unsubscribe themselves on their
 * first call.
 */
using CommonExtensions;
using TMPro;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;
using DeadMosquito.AndroidGoodies;

class NavStepEditFullProfile : NavStep
{
	/// <summary>
	/// Small thumbnail picked in the gallery or camera flow; when it is non-null, MainAction
	/// requests an upload URL instead of saving straight away.
	/// </summary>
	public Texture2D selectedPic;
	/// <summary>
	/// Pick result kept beside the thumbnail so that UploadPic can encode the texture from
	/// LoadTexture2D rather than the thumbnail shown on screen.
	/// </summary>
	ImagePickResult selectediPR;
	bool hasPermission;
	/// <summary>
	/// Shared by every dropdown dialog; each case rewrites only the "type" key before calling Show.
	/// </summary>
	private Dictionary<string, string> dialogDict = new Dictionary<string, string>();
	/// <summary>
	/// Filled by getPhotoUrl. When both this and photoKey are non-empty after a successful save,
	/// UserProfileFieldUpdate starts the picture upload.
	/// </summary>
	private string uploadUrl = string.Empty;
	private string photoKey = string.Empty;

	public NavStepEditFullProfile() : base(NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE)
	{

	}

	public override void Setup()
	{
		UserData User = Singleton<ApplicationManager>.Instance.User;
		NavStepEditFullProfileData ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
		// An empty or null first name falls back to the name kept in the navigation manager's user
		// data.
		ds.FirstNameInputField.GetComponent<TMP_InputField>().text = string.IsNullOrEmpty(User.FirstName) ? Singleton<NavigationManager>.Instance.UserData.FBFirstName : User.FirstName;
		ds.LastNameInputField.GetComponent<TMP_InputField>().text = User.LastName;
		ds.DescriptionInputField.GetComponent<TMP_InputField>().SetTextEx(User.Description);
		ds.GenderField.GetComponent<TMP_Text>().text = User.Gender == string.Empty ? "" : User.Gender.ToFirstLetterUpper();
		// && binds tighter than ||, so only month and day both "0", or both empty, count as unset.
		// A mixed pair such as month "3" with day "0" is still formatted.
		if (User.BirthMonth == "0" && User.Birthday == "0" || (User.BirthMonth == string.Empty && User.Birthday == string.Empty))
		{
			ds.BirthdayField.GetComponent<TMP_Text>().text = "";
		}
		else
		{
			// For example, BirthMonth "3" and Birthday "14" give the friendly name for month 3,
			// then a space and "14".
			ds.BirthdayField.GetComponent<TMP_Text>().text = string.Format("{0} {1}", CommonExtensions.CommonExtensions.GetFriendlyMonthName(Constants.SafeConvertInt32(User.BirthMonth)), User.Birthday);
		}
		ds.BirthyearField.GetComponent<TMP_Text>().text = User.BirthYear == "0" ? "" : User.BirthYear;
		ds.CountryField.GetComponent<TMP_Text>().text = User.CountryCode == string.Empty ? "" : User.CountryCode.ToUpper();
		if (User.ProfilePic != null)
		{
			ds.ProfilePic.GetComponent<RawImage>().texture = User.ProfilePic;
		}
		// A previous save can leave SavingHeader visible, so Setup forces the default header back
		// on.
		ds.SavingHeader.SetActive(false);
		showDefaultHeader();
		setupEmoji(ds);
	}

	void setupEmoji(NavStepEditFullProfileData ds)
	{
		// Listeners are removed first so that repeated Setup calls do not stack submit handlers on
		// the same field.
		TMP_InputField ip = ds.DescriptionInputField.GetComponent<TMP_InputField>();
		ip.onSubmit.RemoveAllListeners();
		ip.onSubmit.AddListener((s) =>
		{
			ip.textComponent.SetTextEx(s);
		});
	}

	public override void SecondaryAction()
	{
		// UpdateProfile leaves this step once the re-fetched profile changes LastName on the user
		// object.
		Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.UPDATE_PROFILE);
		Singleton<ApplicationManager>.Instance.User.PropertyChanged += UpdateProfile;
	}

	public override void MainAction()
	{
		// Three paths follow: a newly picked image, a picture flagged as set from FB, or a plain
		// field save. The first two wait for an upload URL before saving.
		showSavingHeader();
		// upload image
		if (selectedPic)
		{
			Singleton<ApplicationManager>.Instance.User.ProfilePic = selectedPic;
			Singleton<ApplicationManager>.Instance.API.GETPROFILEPHOTOURL("jpg");
			Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.USER_PROFILE_PHOTO_UPLOAD_URL, getPhotoUrl);
		}
		else if (Singleton<ApplicationManager>.Instance.User.PicUpdatedByFB)
		{
			Singleton<ApplicationManager>.Instance.API.GETPROFILEPHOTOURL("jpg");
			Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.USER_PROFILE_PHOTO_UPLOAD_URL, getPhotoUrl);
		}
		else
		{
			SaveProfile();
		}
	}

	public void getPhotoUrl(System.Object sender, System.EventArgs ea)
	{
		// Unsubscribes first so that a later URL event does not run a second save.
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_PROFILE_PHOTO_UPLOAD_URL, getPhotoUrl);
		Transform name = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>().SavingHeader.transform.Find("Name");
		if (name)
		{
			name.GetComponent<TMP_Text>().text = "Uploading...";
		}
		// The response supplies both the PUT target and the key that SaveProfile sends as
		// "image_uploaded".
		var data = ((EventQueueArgs)ea).Item.data;
		uploadUrl = data["url"];
		photoKey = data["photo_key"];
		Logger.Info("UploadURL: " + uploadUrl);
		Logger.Info("Photo Key: " + photoKey);
		SaveProfile();
	}

	public void UploadPic()
	{
		var ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
		Transform name = ds.SavingHeader.transform.Find("Name");

		// PUTs JPEG bytes to uploadUrl. On success it re-fetches the profile and waits in
		// UpdateProfile. On failure it only logs, and the saving header stays shown.
		var r = new BestHTTP.HTTPRequest(new Uri(uploadUrl), BestHTTP.HTTPMethods.Put, (req, resp) =>
		{
			if (resp.IsSuccess)
			{
				if (name)
				{
					name.GetComponent<TMP_Text>().text = "EDIT PROFILE";
				}
				Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.SET_PROFILE);
				Singleton<ApplicationManager>.Instance.User.PropertyChanged += UpdateProfile;

			}
			else
			{
				Logger.Warn("Failed Uploading");
				Logger.Warn(resp.StatusCode.ToString());
				Logger.Warn(resp.DataAsText);
			}
		});
		r.OnUploadProgress += (request2, uploaded, length) =>
		{
			// Progress as a percentage: 512 of 2048 bytes gives 0.25, then 25.00%.
			float upper = uploaded / (float)length;
			upper *= 100.0f;
			if (name)
			{
				name.GetComponent<TMP_Text>().text = "Uploaded: " + upper.ToString("F2") + "%";
			}
		};

		// The FB-flagged picture takes priority. Each branch clears its source so the same image
		// is not uploaded again.
		if (Singleton<ApplicationManager>.Instance.User.PicUpdatedByFB)
		{
			r.RawData = Singleton<ApplicationManager>.Instance.User.ProfilePic.EncodeToJPG();
			Singleton<ApplicationManager>.Instance.User.PicUpdatedByFB = false;
		}
		else
		{
			r.RawData = selectediPR.LoadTexture2D().EncodeToJPG();
			selectediPR = null;
			selectedPic = null;
		}

		r.Send();
	}

	public void SaveProfile()
	{
		// Birth parts come from the user object, which the pickers update directly. All other
		// values are read back from the form.
		UserData User = Singleton<ApplicationManager>.Instance.User;
		NavStepEditFullProfileData ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
		string fname = ds.FirstNameInputField.GetComponent<TMP_InputField>().text;
		string lname = ds.LastNameInputField.GetComponent<TMP_InputField>().text;
		string des = ds.DescriptionInputField.GetComponent<TMP_InputField>().text;
		// The form shows gender with a leading capital, so it is lower-cased here before sending.
		string gender = ds.GenderField.GetComponent<TMP_Text>().text.ToLower();
		string country = ds.CountryField.GetComponent<TMP_Text>().text;
		string birthDay = User.Birthday;
		string birthYear = User.BirthYear;
		string birthMon = User.BirthMonth;

		var dict = new Dictionary<string, string>();

		// Empty text fields are left out of the request rather than sent as blanks.
		if (!string.IsNullOrEmpty(fname))
		{
			dict["first_name"] = fname;
		}
		if (!string.IsNullOrEmpty(lname))
		{
			dict["last_name"] = lname;
		}
		if (!string.IsNullOrEmpty(des))
		{
			dict["description"] = des;
		}
		if (!string.IsNullOrEmpty(gender))
		{
			dict["gender"] = gender;
		}
		if (!string.IsNullOrEmpty(country))
		{
			dict["country"] = country;
		}
		// Only "0" is skipped, so an empty birth part is still sent as an empty string.
		if (birthDay != "0")
		{
			dict["birth_day"] = birthDay;
		}
		if (birthYear != "0")
		{
			dict["birth_year"] = birthYear;
		}
		if (birthMon != "0")
		{
			dict["birth_month"] = birthMon;
		}
		// photoKey is non-empty only after getPhotoUrl has run during this save.
		if (!string.IsNullOrEmpty(photoKey))
		{
			dict["image_uploaded"] = photoKey;
		}

		Singleton<ApplicationManager>.Instance.API.SETUSERPROFILE(dict);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.USER_PROFILE_FIELD_UPDATE, UserProfileFieldUpdate);
	}

	//response from updating the userprofile
	public void UserProfileFieldUpdate(object sender, System.EventArgs ea)
	{
		// A success with both photo values set continues to UploadPic. Any other success
		// re-fetches the profile. A failure restores the default header and lists the rejected
		// field names.
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_PROFILE_FIELD_UPDATE, UserProfileFieldUpdate);
		var data = ((EventQueueArgs)ea).Item.data;
		bool success = data["success"].AsBool ? true : false;
		NavStepEditFullProfileData ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
		var name = ds.SavingHeader.transform.Find("Name");
		if (success)
		{
			// Both values are present only when getPhotoUrl ran, so a save without a picture skips
			// the upload.
			if ((!string.IsNullOrEmpty(photoKey) && !string.IsNullOrEmpty(uploadUrl)))
			{
				name.GetComponent<TMP_Text>().text = "Uploading Pic...";
				UploadPic();
			}
			else
			{
				Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.SET_PROFILE);
				Singleton<ApplicationManager>.Instance.User.PropertyChanged += UpdateProfile;
			}
		}
		else
		{
			showDefaultHeader();
			JSONArray errors = data["field_errors"].AsArray;
			List<string> fields = new List<string>();
			if (errors != null)
			{
				// For field errors "first_name" and "gender", the header reads "Invalid Values:
				// first_name,gender".
				foreach (JSONNode e in errors)
				{
					fields.Add((string)e["field"]);
				}
			}
			// showDefaultHeader hid the saving header, so the message goes to the default header's
			// Name child instead.
			name = ds.DefaultHeader.transform.Find("Name");
			if (name)
			{
				name.GetComponent<TMP_Text>().text = "Invalid Values: " + string.Join(",", fields);
				Logger.Warn("SetUserProfileFailed");
				Logger.Warn(data.ToString());
			}
		}
	}

	/// <summary>
	/// One-shot USER_PROFILE handler that unsubscribes itself and restores the default header.
	/// </summary>
	private void setHeader(System.Object o, System.EventArgs ea)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_PROFILE, setHeader);
		showDefaultHeader();
	}

	void UpdateProfile(System.Object o = null, PropertyChangedEventArgs ea = null)
	{
		// Calls without event arguments, and every property other than LastName, are ignored. A
		// LastName change is taken as the sign that the re-fetched profile has arrived.
		if (ea != null)
		{
			Logger.Info("Update Profile Called with " + ea.PropertyName);
			if (ea.PropertyName == "LastName")
			{
				// Detaches before navigating so that further property changes do not trigger a
				// second step change.
				Singleton<ApplicationManager>.Instance.User.PropertyChanged -= UpdateProfile;
				showDefaultHeader();
				Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_SHOW_FULL_PROFILE);
				Cleanup();
			}
		}
	}

	public override void Cleanup()
	{
		base.Cleanup();
		// Resets the FB flag and all save state so the next visit starts without a pending upload.
		Singleton<ApplicationManager>.Instance.User.PicUpdatedByFB = false;
		selectedPic = null;
		selectediPR = null;
		uploadUrl = string.Empty;
		photoKey = string.Empty;
	}

	public void showSavingHeader()
	{
		NavStepEditFullProfileData dt = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
		dt.DefaultHeader.SetActive(false);
		dt.SavingHeader.SetActive(true);
	}

	public void showDefaultHeader()
	{
		NavStepEditFullProfileData dt = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
		// These checks let it run even when the step object lacks a header; showSavingHeader has
		// no such checks.
		if (dt && dt.DefaultHeader)
		{
			dt.DefaultHeader.SetActive(true);
		}
		if (dt && dt.SavingHeader)
		{
			dt.SavingHeader.SetActive(false);
		}
	}

	/// <summary>
	/// Returns the current grant status. When the permission is missing it returns false at once
	/// and asks asynchronously. On grant, the callback re-enters MainAction("edit_picture"); on
	/// denial it starts the explanatory dialog. An empty result array does nothing.
	/// </summary>
	bool VerifyStoragePermission()
	{
		hasPermission = AGPermissions.IsPermissionGranted("android.permission.WRITE_EXTERNAL_STORAGE");
		if (!hasPermission)
		{
			AGPermissions.RequestPermissions(new[] { "android.permission.WRITE_EXTERNAL_STORAGE" }, prr =>
			{
				if (prr.Length > 0)
				{
					if (prr[0].Status == AGPermissions.PermissionStatus.Allowed)
					{
						PersistentDataManager.ResetStoragePermission();
						hasPermission = true;
						MainAction("edit_picture");
					}
					else
					{
						Singleton<NavigationManager>.Instance.StartCoroutine(PermissionDeniedDialog());
					}
				}
			});
		}
		return hasPermission;
	}

	IEnumerator PermissionDeniedDialog()
	{
		var args = new Dictionary<string, string>();
		args["title"] = "Confetti Casino needs access to external storage for profile pictures to work.\n Tap Yes to grant permission!";
		var wfd = new WaitForDialogCompletion(DialogData.DIALOG.YESNO, args);
		yield return wfd.Show();
		// Accepting calls VerifyStoragePermission again, which asks again. This can repeat until
		// the user grants permission or declines the dialog.
		if (wfd.isAccept)
		{
			VerifyStoragePermission();
		}

		yield return null;
	}

	/// <summary>
	/// Dispatches on the tapped field's key, and unknown keys do nothing. Picker results are
	/// written to the user object at once, before any save.
	/// </summary>
	public override void MainAction(string data)
	{
		var User = Singleton<ApplicationManager>.Instance.User;
		var ds = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject().GetComponent<NavStepEditFullProfileData>();
		switch (data)
		{
			case "gender":
				dialogDict["type"] = "gender";
				Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.DROPDOWN, dialogDict, (selected) =>
				{
					User.Gender = selected;
					Logger.Info("selected gender: " + selected);
					ds.GenderField.GetComponent<TMP_Text>().text = User.Gender == string.Empty ? "" : User.Gender.ToFirstLetterUpper();
				}, () => { });
				break;
			case "edit_picture":
				if (!VerifyStoragePermission()) break;
				// The choice dialog updates idx as the selection changes, and Ok reads it: 0 picks
				// from the gallery, any other value uses the camera.
				int idx = 0;
				AGAlertDialog.ShowSingleItemChoiceDialog("Choose Method", new[] { "Gallery", "Camera" }, 0, i => idx = i, "Ok", () =>
				{
					if (idx == 0)
					{
						AGGallery.PickImageFromGallery(ipr =>
							{
								if (ipr != null)
								{
									// Only the thumbnail is shown and kept in selectedPic;
									// selectediPR keeps the source for the upload.
									var pickedTexture2D = ipr.LoadSmallThumbnailTexture2D();
									if (pickedTexture2D != null)
									{
										ds.ProfilePic.GetComponent<RawImage>().texture = pickedTexture2D;
										Logger.Log("Successfully picked image from gallery");
										Resources.UnloadUnusedAssets();
										selectedPic = pickedTexture2D;
										selectediPR = ipr;
									}
								}
							},
														 _ => { }, Constants.GetGraphicsQuality() == Constants.QUALITY.LOW ? ImageResultSize.Max512 : ImageResultSize.Max1024, true);
					}
					else
					{
						AGCamera.TakePhoto(ipr =>
							{
								if (ipr != null)
								{
									var pickedTexture2D = ipr.LoadSmallThumbnailTexture2D();
									if (pickedTexture2D)
									{
										ds.ProfilePic.GetComponent<RawImage>().texture = pickedTexture2D;
										Logger.Log("Successfully picked image from camera");
										Resources.UnloadUnusedAssets();
										selectedPic = pickedTexture2D;
										selectediPR = ipr;
									}
								}
							},
										   _ => Logger.Log("Camera cancelled"), Constants.GetGraphicsQuality() == Constants.QUALITY.LOW ? ImageResultSize.Max512 : ImageResultSize.Max1024, true);
					}
				});
				break;
			case "birthday":
				dialogDict["type"] = "month";
				Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.DROPDOWN, dialogDict, (selected) =>
				{
					// The month is stored as its numeric index string. The day dialog opens only
					// after a month is chosen, so dismissing it leaves the new month stored with
					// the old displayed text.
					User.BirthMonth = selected.GetMonthIndex().ToString();
					Logger.Info("selected birthmonth: " + selected);
					dialogDict["type"] = "day";
					Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.DROPDOWN, dialogDict, selectedvalue =>
					{
						User.Birthday = selectedvalue;
						ds.BirthdayField.GetComponent<TMP_Text>().text = string.Format("{0} {1}", CommonExtensions.CommonExtensions.GetFriendlyMonthName(Constants.SafeConvertInt32(User.BirthMonth)), User.Birthday);
					}, null);
				}, () => { });
				break;
			case "birthyear":
				dialogDict["type"] = "year";
				Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.DROPDOWN, dialogDict, (selected) =>
				{
					User.BirthYear = selected;
					Logger.Info("selected birthyear: " + selected);
					// "0" shows as empty, matching Setup.
					ds.BirthyearField.GetComponent<TMP_Text>().text = User.BirthYear == "0" ? "" : User.BirthYear.ToUpper();
				}, () => { });
				break;
			case "country":
				dialogDict["type"] = "country";
				Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.DROPDOWN, dialogDict, (selected) =>
				{
					User.CountryCode = selected;
					Logger.Info("selected CountryCode: " + selected);
					ds.CountryField.GetComponent<TMP_Text>().text = User.CountryCode == string.Empty ? "" : User.CountryCode.ToUpper();
				}, () => { });
				break;
		}
	}
}
