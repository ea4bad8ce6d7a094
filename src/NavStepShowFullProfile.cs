/*
 * Shows the signed-in user's full profile page. Setup subscribes to the user's PropertyChanged
 * event, scrolls to the top, shows a loader with placeholder texts and starts _setup, which
 * requests the profile, waits for the USER_PROFILE event, then fills the fields through SetData.
 * SetData also starts SetupFriends, which rebuilds up to eight friend entries and then downloads
 * their photos. A ProfilePic change refills the page once and detaches the handler; Cleanup,
 * OnDisable and OnDestroy also detach it. The three actions leave the page, open the profile
 * editor or open the full friend list.
 */
using System;
using System.Collections;
using CommonExtensions;

using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.EventSystems;

class NavStepShowFullProfile : NavStep
{
	/// <summary>
	/// Data holder found on the current step's GameObject. Setup assigns it and every later method
	/// reads it, so none of them may run before Setup.
	/// </summary>
	NavStepShowFullProfileData ds;

	public NavStepShowFullProfile() : base(NavigationManager.NAV_STEPS.STEP_SHOW_FULL_PROFILE) { }

	public override void Setup()
    {
        ApplicationManager.Instance.User.PropertyChanged += PropertyChanged;

        GameObject CurrentStepGameObject = NavigationManager.Instance.GetCurrentStepGameObject();
		ds = CurrentStepGameObject.GetComponent<NavStepShowFullProfileData>();

		// A normalized position of (0, 1) scrolls the view back to the top each time the page
		// opens.
		CurrentStepGameObject.GetComponent<NavStepShowFullProfileData>().ScrollRect.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0f, 1f);

		// The info panel stays hidden behind the loader until _setup has filled it.
		ds.Info.SetActive(false);
		ds.Loader.SetActive(true);

		NavigationManager.Instance.StartCoroutine(_setup());

        ds.NameField.GetComponent<TMP_Text>().text = "Fetching Profile..";
        ds.JoinedInField.GetComponent<TMP_Text>().text = string.Empty;
        ds.DescriptionField.GetComponent<TMP_Text>().text = string.Empty;
        ds.GenderField.GetComponent<TMP_Text>().text = string.Empty;
        ds.BirthdayField.GetComponent<TMP_Text>().text = string.Empty;
        ds.CountryField.GetComponent<TMP_Text>().text = string.Empty;
    }

    /// <summary>
    /// The waiter subscribes to USER_PROFILE before the request is sent. SetData and the loader
    /// swap run only after the yield on Fire completes.
    /// </summary>
    IEnumerator _setup()
	{
        UserData User = ApplicationManager.Instance.User;

		SubscribeAsync waiter = new SubscribeAsync(Constants.EVENT_TYPE.USER_PROFILE);

        ApplicationManager.Instance.API.GETUSERPROFILE (source: Constants.SOURCE.VIEW_PROFILE);
		yield return waiter.Fire ();
		// SetData's friend update is on by default, so the friend row is rebuilt here as well.
		SetData (User);

		ds.Loader.SetActive (false);
		ds.Info.SetActive (true);

		yield return null;
	}

    /// <summary>
    /// Reacts only to a ProfilePic change. The handler removes itself first, so it fires at most
    /// once per Setup. It then shows the new picture and refills every field, friends included.
    /// </summary>
    void PropertyChanged(System.Object o = null, System.ComponentModel.PropertyChangedEventArgs ea = null)
    {
        if (ea != null)
        {
            if (ea.PropertyName == "ProfilePic")
            {
                ApplicationManager.Instance.User.PropertyChanged -= PropertyChanged;

                // The bool cast uses Unity's object check, so the texture is skipped when the
                // picture object has been destroyed.
                if ((bool)ds.ProfilePic)
                {
                    ds.ProfilePic.GetComponent<RawImage>().texture = ApplicationManager.Instance.User.ProfilePic;
                }

                UserData User = ApplicationManager.Instance.User;

                SetData(User, dontUpdateFriends: false);
            }
        }
    }

    private void OnDisable()
	{
        ApplicationManager.Instance.User.PropertyChanged -= PropertyChanged;
    }

    private void OnDestroy()
    {
		// Skips unsubscribing when the ApplicationManager no longer exists.
		if((bool)ApplicationManager.Instance)
            ApplicationManager.Instance.User.PropertyChanged -= PropertyChanged;
	}

	/// <summary>
	/// Clears the container before filling it, so repeated calls don't stack entries.
	/// </summary>
	IEnumerator SetupFriends(NavStepShowFullProfileData ds)
    {
        UserData User = ApplicationManager.Instance.User;

        ds.FriendsContainer.transform.DestoryAllChilds();

		if (User.FriendsNode != null && User.FriendsNode.Count > 0)
		{
			List<FriendData> createdFD = new List<FriendData>();

			// Caps the row at eight entries: with 12 friends 8 are spawned, with 3 friends all 3
			// are.
			for (int i = 0; i < (User.FriendsNode.Count > 8 ? 8 : User.FriendsNode.Count); i++)
			{
				JSONNode jNode = User.FriendsNode[i];
				GameObject go = TrashMan.spawn(ds.FriendPrefab, Vector3.zero, Quaternion.identity);
				go.transform.SetParent(ds.FriendsContainer.transform);
				go.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
				go.SetActive(true);
				FriendData fd = go.GetComponent<FriendData>();
				fd.SetData(jNode, false, false);
                createdFD.Add(fd);

                // Each entry's frame button is rewired to ShowFriendProfile. Old listeners are
                // removed first so a pooled object doesn't keep earlier handlers.
                Transform tempTransform = go.transform.Find("PlayerProfile/Frame");
                if ((bool)tempTransform)
                {
                    tempTransform.GetComponent<Button>().onClick.RemoveAllListeners();
                    tempTransform.GetComponent<Button>().onClick.AddListener(ShowFriendProfile);
                }
            }

			// Photo downloads start a frame later, once every entry is spawned and parented.
			yield return new WaitForEndOfFrame();
            foreach (FriendData fd in createdFD)
            {
                fd.DownloadPhotoWithGO(NavigationManager.Instance);
            }
            createdFD.Clear();

        }
		else
		{
            // With no friends, both the link to the full friend list and its image button are
            // disabled.
            ds.FriendDetailLink.GetComponent<Button>().interactable = false;

            Transform tempTransform = ds.FriendDetailLink.transform.Find("Image");
            if ((bool)tempTransform)
            {
                tempTransform.GetComponent<Button>().interactable = false;
            }
        }

		yield return null;
	}

	public override void SecondaryAction()
    {
		// In the lobby, closing goes to the pending FTUE step if one is available, otherwise back
		// to the lobby. In any other room the navigation is just hidden.
		if (ApplicationManager.Instance.CurrentRoom == Machines.Lobby)
		{
			if (ApplicationManager.Instance.User.IsFTUEAvailable)
			{
				SessionInitializer.Instance.StartValidFTUEStep();
				return;
			}
			NavigationManager.Instance.TransitionToLobby();
			return;
		}
		NavigationManager.Instance.Hide();
	}

	public override void MainAction()
    {
		NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE);
	}

	public override void TertiaryAction()
    {
        Dictionary<string, string> NavData = new Dictionary<string, string>();
        // The full friend list step receives the user id under the user_id key.
        NavData["user_id"] = ApplicationManager.Instance.User.UserId.ToString();

        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_SHOW_ALL_FRIENDS, NavData);
	}

	void ShowFriendProfile()
	{
		// The selected object is the entry's PlayerProfile/Frame button, so two parents up is the
		// spawned entry that carries FriendData.
		FriendData friendData = EventSystem.current.currentSelectedGameObject.transform.parent.parent.GetComponent<FriendData>();

		if(friendData)
		{
            Logger.Info("Showing profile for " + friendData.Info.UserId);
            NavigationManager.Instance.UserData.ViewProfileUserIdStack.Push(friendData.Info.UserId);
			NavigationManager.Instance.ShowProfile();
		}
	}

	public override void Cleanup()
    {
		base.Cleanup();
		if((bool)ds.FriendsContainer) ds.FriendsContainer.transform.DestoryAllChilds();

        ApplicationManager.Instance.User.PropertyChanged -= PropertyChanged;
    }

	public void SetData(UserData User, bool dontUpdateFriends = false)
	{
		// An empty first name falls back to FBFirstName from NavigationManager's UserData. The
		// last name is used as is.
		ds.NameField.GetComponent<TMP_Text>().text = string.Format("{0} {1}", string.IsNullOrEmpty(User.FirstName) ? NavigationManager.Instance.UserData.FBFirstName : User.FirstName,
                                                                              User.LastName);

        // JoinedMonth is converted with SafeConvertInt32 and shown as a month name followed by the
        // year.
        ds.JoinedInField.GetComponent<TMP_Text>().text = "Joined in " + string.Format("{0} {1}", Constants.SafeConvertInt32(User.JoinedMonth).GetFriendlyMonthName(), User.JoinedYear);

        ds.DescriptionField.GetComponent<TMP_Text>().SetTextEx((string.IsNullOrEmpty(User.Description) ? "Your bio goes here..." : User.Description));

        ds.GenderField.GetComponent<TMP_Text>().text = string.IsNullOrEmpty(User.Gender) ? "-" : User.Gender.ToFirstLetterUpper();

        // The birthday shows a dash only when both month and day are "0". If only one of them is
        // "0", it is still formatted.
        if (User.BirthMonth == "0" && User.Birthday == "0")
            ds.BirthdayField.GetComponent<TMP_Text>().text = "-";
        else
            ds.BirthdayField.GetComponent<TMP_Text>().text = string.Format("{0} {1}", Constants.SafeConvertInt32(User.BirthMonth).GetFriendlyMonthName(), User.Birthday);

        ds.CountryField.GetComponent<TMP_Text>().text = string.IsNullOrEmpty(User.CountryCode) ? "-" : User.CountryCode.ToUpper();

        // Without a picture, the texture and the click handler are left as they were.
        if (User.ProfilePic != null)
        {
            ds.ProfilePic.GetComponent<RawImage>().texture = User.ProfilePic;

            var component = ds.ProfilePic.GetComponent<Button>();
            if ((bool)component)
            {
                component.onClick.RemoveAllListeners();
                // The lambda reads the texture when the button is clicked, so a picture set later
                // is the one shown.
                component.onClick.AddListener(() => ProfilePictureViewer.Instance.ShowPicture(ds.ProfilePic.GetComponent<RawImage>().texture, User.FirstName + " " + User.LastName, ds.ProfilePic.transform));
            }
        }

		// Passing true for dontUpdateFriends skips rebuilding the friend row.
		if(!dontUpdateFriends)
			NavigationManager.Instance.StartCoroutine(SetupFriends(ds));
	}
}
