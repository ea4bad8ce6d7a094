/*
 * Shows another user's profile as a navigation step: Setup(navDict) blanks the screen, requests
 * the profile for user_id and subscribes to USER_PROFILE, and receviedInfo fills the panels when
 * the reply arrives. The reply is kept in the data field, which the relationship buttons, heart
 * sending, friend strip, tertiary navigation and friend clicks all read, so they assume a reply
 * has already arrived. Adding or removing a friend calls the API and then handles one
 * RELATIONSHIP_STATUS event before re-requesting the user's own profile. The friends strip and the
 * profile photo load in coroutines run on the NavigationManager.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Pathfinding.Serialization.JsonFx;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using CommonExtensions;

class NavStepShowFriendProfile : NavStep
{
	/// <summary>
	/// Last USER_PROFILE reply; InitValues sets it to null and receviedInfo stores the new one,
	/// which later handlers index directly.
	/// </summary>
	JSONNode data = null;
	/// <summary>
	/// Data component found by Setup(navDict); Cleanup reads this field, so Setup(navDict) must
	/// have run first, while the other handlers look up their own copy.
	/// </summary>
	NavStepShowFriendProfileData ds = null;
	long userID;
	/// <summary>
	/// When true, SecondaryAction goes to the lobby instead of the profile view.
	/// </summary>
	bool skipSelf = false;

	public NavStepShowFriendProfile () : base(NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_PROFILE)
	{

	}

	/// <summary>
	/// Does nothing; everything this step shows depends on the user_id passed in the navigation
	/// dictionary.
	/// </summary>
	public override void Setup ()
	{

	}

	public override void Setup (Dictionary<string, string> navDict)
	{
		GameObject currentGameObject = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject ();
		ds = currentGameObject.GetComponent<NavStepShowFriendProfileData> ();

		// user_id is required: a missing key throws KeyNotFoundException and a non-numeric value
		// makes Convert.ToInt64 throw.
		userID = Convert.ToInt64 (navDict ["user_id"]);

		// skip_self is optional and defaults to false; Convert.ToBoolean accepts "true" or "false"
		// in any letter case.
		if (navDict.ContainsKey ("skip_self")) {
			skipSelf = Convert.ToBoolean (navDict ["skip_self"]);
		} else {
			skipSelf = false;
		}

		// Only the loading indicator is visible until receviedInfo swaps in the profile, about-me
		// and friends panels.
		ds.LoadingObject.SetActive (true);
		ds.ProfileObject.SetActive (false);
		ds.AboutMeObject.SetActive (false);
		ds.FriendsObject.SetActive (false);

		ds.DropDownGB.SetActive (false);

		Singleton<ApplicationManager>.Instance.API.GETFRIENDPROFILE (Constants.SOURCE.VIEW_ALL_FRIENDS, userID);
		// receviedInfo unsubscribes itself, so this subscription handles a single USER_PROFILE
		// event.
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe (Constants.EVENT_TYPE.USER_PROFILE, receviedInfo);

		InitValues (ds);
	}

	/// <summary>
	/// Clears every text field, relationship button, friend entry, picture and the heart button so
	/// nothing from a previously viewed profile shows while loading.
	/// </summary>
	void InitValues (NavStepShowFriendProfileData ds)
	{
		ds.NameField.GetComponent<TMP_Text> ().text = string.Empty;

		ds.JoinedInField.GetComponent<TMP_Text> ().text = string.Empty;

		ds.DescriptionField.GetComponent<TMP_Text> ().text = string.Empty;

		ds.GenderField.GetComponent<TMP_Text> ().text = string.Empty;
		ds.BirthdayField.GetComponent<TMP_Text> ().text = string.Empty;

		ds.CountryField.GetComponent<TMP_Text> ().text = string.Empty;

		ds.AddFriend.SetActive (false);
		ds.PendingFriend.SetActive (false);
		ds.AlreadyFriend.SetActive (false);

		CommonExtensions.CommonExtensions.DestoryAllChilds (ds.FriendsContainer.transform);

		ds.ProfilePic.GetComponent<RawImage> ().texture = ds.DefaultProfileImage.texture;

		ds.SendHeartButton.interactable = false;

		data = null;
	}

	/// <summary>
	/// USER_PROFILE handler: stores the reply, fetches the data component again from the current
	/// step object and returns early if that object has none.
	/// </summary>
	public void receviedInfo (System.Object sender, System.EventArgs ea)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe (Constants.EVENT_TYPE.USER_PROFILE, receviedInfo);

		EventQueueArgs args = (EventQueueArgs)ea;
		data = args.Item.data;

		GameObject currentGameObject = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject ();
		NavStepShowFriendProfileData ds = currentGameObject.GetComponent<NavStepShowFriendProfileData> ();

		if (ds == null) {
			return;
		}

		ds.LoadingObject.SetActive (false);
		ds.ProfileObject.SetActive (true);
		ds.AboutMeObject.SetActive (true);
		ds.FriendsObject.SetActive (true);

		// The panels are already visible here, so a missing or non-object user_profile leaves them
		// shown but empty.
		JSONNode friend = data ["user_profile"];
		if (friend == null || friend.AsObject == null) {
			return;
		}

		ds.NameField.GetComponent<TMP_Text> ().text = friend ["display_name"].sanitizeJSON ();

		// joined_month is turned into a month name by GetFriendlyMonthName and joined_year is used
		// as text, giving "Joined in" followed by month name and year.
		ds.JoinedInField.GetComponent<TMP_Text> ().text = "Joined in " + string.Format ("{0} {1}",
		                                                                                CommonExtensions.CommonExtensions.GetFriendlyMonthName ((int)friend ["joined_month"].AsInt),
		                                                                                friend ["joined_year"].sanitizeJSON ());

		TMP_TextEx.SetTextEx (ds.DescriptionField.GetComponent<TMP_Text> (),
		                      friend ["description"].sanitizeJSON ());

		string gender = friend ["gender"].sanitizeJSON ();
		// An empty gender shows "-"; otherwise it goes through ToFirstLetterUpper.
		ds.GenderField.GetComponent<TMP_Text> ().text = !string.IsNullOrEmpty (gender) ? CommonExtensions.CommonExtensions.ToFirstLetterUpper (friend ["gender"].sanitizeJSON (), false) : "-";

		// birthM reads birth_day and birthD reads birth_month; the month name is printed first and
		// the day after it, and only both being "0" shows "-".
		string birthM = friend ["birth_day"].sanitizeJSON ();
		string birthD = friend ["birth_month"].sanitizeJSON ();
		if (birthM == "0" && birthD == "0") {
			ds.BirthdayField.GetComponent<TMP_Text> ().text = "-";
		} else {
			ds.BirthdayField.GetComponent<TMP_Text> ().text = string.Format ("{0} {1}",
			                                                                 CommonExtensions.CommonExtensions.GetFriendlyMonthName (Constants.SafeConvertInt32 (birthD)),
			                                                                 birthM);
		}

		// setup heart SendHeartButton
		bool canSendGift = data ["can_send_gift"].AsBool;

		ApplicationManager appMan = Singleton<ApplicationManager>.Instance;
		int heartBalance = appMan.User.GetGiftingCredits (Constants.CURRENCY.HEARTS);

		// The button is enabled only when the server allows a gift and the balance is above zero;
		// for example can_send_gift true with 0 hearts leaves it disabled and adds no listener.
		ds.SendHeartButton.interactable = canSendGift && heartBalance > 0;
		if (canSendGift && heartBalance > 0) {
			ds.SendHeartButton.onClick.RemoveAllListeners ();
			// Replacing the listeners keeps repeated replies from stacking sends; the user_id is
			// read from data when clicked.
			ds.SendHeartButton.onClick.AddListener (() => { SendHeart(ds, data["user_id"].sanitizeJSON()); });
		}

		string country = friend ["country"].sanitizeJSON ();
		// Country is shown upper-cased, or "-" when empty.
		ds.CountryField.GetComponent<TMP_Text> ().text = string.IsNullOrEmpty (country) ? "-" : friend ["country"].sanitizeJSON ().ToUpper ();

		SetupRelationship (ds);

		// start a coroutine to set friends
		Singleton<NavigationManager>.Instance.StartCoroutine (SetupFriends (ds));

		// start a coroutine to download photos
		Singleton<NavigationManager>.Instance.StartCoroutine (downloadPhotos (ds, friend ["photo"].sanitizeJSON ()));
	}

	/// <summary>
	/// Sends one heart to uid and immediately marks the button SENT and disabled without waiting
	/// for a reply; an empty uid does nothing, and a non-numeric one makes Convert.ToInt64 throw.
	/// </summary>
	private void SendHeart(NavStepShowFriendProfileData ds, string uid)
	{
		List<long> giftTo = new List<long> ();

		if (!string.IsNullOrEmpty (uid)) {
			giftTo.Add (Convert.ToInt64 (uid));
			Singleton<ApplicationManager>.Instance.API.SENDUSERTOUSERGIFT (giftTo, Constants.CURRENCY.HEARTS);

			ds.SendHeartButton.interactable = false;
			ds.SendHeartButton.GetComponentInChildren<TMP_Text> ().text = "SENT";
		}
	}

	/// <summary>
	/// Replaces the default picture only when the download result is for the same URL and
	/// succeeded; in every case it wires the picture's Button to open ProfilePictureViewer with the
	/// texture and name shown at click time.
	/// </summary>
	public IEnumerator downloadPhotos (NavStepShowFriendProfileData ds, string url)
	{
		if (!string.IsNullOrEmpty (url)) {
			Logger.Info ("Downloading profile pic from " + url);

			WaitForCallback<ImageDownloadQueue.Result> wc = Singleton<ImageDownloadQueue>.Instance.Coroutine (url);
			yield return wc;

			if (wc.Result != null && wc.Result.URL == url && wc.Result.IsSuccess == true) {
				ds.ProfilePic.GetComponent<RawImage> ().texture = wc.Result.CreateTextureFromReceivedData ();
			}
		}

		Button btn = ds.ProfilePic.GetComponent<Button> ();
		if (btn) {
			btn.onClick.RemoveAllListeners ();
			btn.onClick.AddListener (() => {
				Singleton<ProfilePictureViewer>.Instance.ShowPicture (ds.ProfilePic.GetComponent<RawImage> ().texture, ds.NameField.GetComponent<TMP_Text> ().text, ds.ProfilePic.transform);
			});
		}

		yield return null;
	}

	/// <summary>
	/// Picks one relationship button from data["relationship"]: "friends" shows the already-friend
	/// button whose click asks to remove, "pending_other" shows pending with no action,
	/// "pending_self" shows ACCEPT, and any other value shows FRIEND.
	/// </summary>
	void SetupRelationship (NavStepShowFriendProfileData ds)
	{
		ds.AddFriend.SetActive (false);
		ds.PendingFriend.SetActive (false);
		ds.AlreadyFriend.SetActive (false);

		JSONNode status = data ["relationship"];
		Logger.Log ("Relationship: " + (string)status);
		switch ((string)status) {
		case "friends":
			ds.AlreadyFriend.SetActive (true);

			Button tmp = ds.AlreadyFriend.GetComponent<Button> ();
			if (tmp) {
				tmp.onClick.RemoveAllListeners ();
				tmp.onClick.AddListener (() => { RemoveFriend (ds); });
			}
			break;
		case "pending_other":
			ds.PendingFriend.SetActive (true);
			break;
		case "pending_self":
			ds.AddFriend.SetActive (true);

			Transform txt = ds.AddFriend.transform.Find ("Text");
			if (txt) {
				txt.GetComponent<TMP_Text> ().text = "ACCEPT";
			}

			tmp = ds.AddFriend.GetComponent<Button> ();
			if (tmp) {
				tmp.onClick.RemoveAllListeners ();
				tmp.onClick.AddListener (() => { AddFriend (ds, true); });
			}
			break;
		default:
			txt = ds.AddFriend.transform.Find ("Text");
			if (txt) {
				txt.GetComponent<TMP_Text> ().text = "FRIEND";
			}

			ds.AddFriend.SetActive (true);

			tmp = ds.AddFriend.GetComponent<Button> ();
			// Only full users get the add-friend action; other users are sent to
			// STEP_SHOW_BASIC_PROFILE on click.
			if (tmp && Singleton<ApplicationManager>.Instance.User.isFullUser ()) {
				tmp.onClick.RemoveAllListeners ();
				tmp.onClick.AddListener (() => { AddFriend (ds, false); });
			} else  { // If they are a guest, they can't add friends - send them to register
				tmp.onClick.RemoveAllListeners ();
				tmp.onClick.AddListener (() => { Singleton<NavigationManager>.Instance.ChangeStep (NavigationManager.NAV_STEPS.STEP_SHOW_BASIC_PROFILE); });
			}
			break;
		}
	}

	/// <summary>
	/// Sends ADDFRIEND for the viewed user and switches the buttons at once: accepting shows
	/// already-friend and re-requests the own profile, otherwise pending is shown;
	/// addRelationshipUpdate handles one RELATIONSHIP_STATUS reply.
	/// </summary>
	private void AddFriend (NavStepShowFriendProfileData ds, bool accept = false)
	{
		if (!string.IsNullOrEmpty (data ["user_id"])) {
			Logger.Info ("Add Friend " + (string)data ["user_id"]);

			Singleton<ApplicationManager>.Instance.API.ADDFRIEND ((long)data ["user_id"].AsInt64, Constants.SOURCE.VIEW_PROFILE);
			Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe (Constants.EVENT_TYPE.RELATIONSHIP_STATUS, addRelationshipUpdate);

			if (accept == true) {
				ds.AddFriend.SetActive (false);
				ds.AlreadyFriend.SetActive (true);

				Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE (Constants.SOURCE.VIEW_PROFILE);
			} else {
				ds.AddFriend.SetActive (false);
				ds.PendingFriend.SetActive (true);
			}
		}
	}

	/// <summary>
	/// Asks in a yes/no dialog using the display name; the first callback sends REMOVEFRIEND and
	/// shows pending until deleteRelationshipUpdate switches to FRIEND, the second does nothing.
	/// </summary>
	private void RemoveFriend (NavStepShowFriendProfileData ds)
	{
		if (!string.IsNullOrEmpty (data ["user_id"])) {
			Logger.Info ("Remove Friend " + (string)data ["user_id"]);

			Dictionary<string, string> settings = new Dictionary<string, string> ();
			settings ["title"] = string.Format ("Are you sure you want to remove {0} as your friend ?",
			                                    data ["user_profile"] ["display_name"].sanitizeJSON ());

			Singleton<DialogManager>.Instance.Show (DialogData.DIALOG.YESNO, settings,
			                                        (string selected) => {

				Singleton<ApplicationManager>.Instance.API.REMOVEFRIEND ((long)data ["user_id"].AsInt64, Constants.SOURCE.VIEW_PROFILE);
				Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe (Constants.EVENT_TYPE.RELATIONSHIP_STATUS, deleteRelationshipUpdate);

				ds.PendingFriend.SetActive (true);
				ds.AlreadyFriend.SetActive (false);
			}, () => {
			});
		}
	}

	/// <summary>
	/// Handles one event by unsubscribing itself and re-requesting the user's own profile.
	/// </summary>
	private void addRelationshipUpdate (System.Object sender, System.EventArgs ea)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe (Constants.EVENT_TYPE.RELATIONSHIP_STATUS, addRelationshipUpdate);
		Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE (Constants.SOURCE.VIEW_PROFILE);
	}

	/// <summary>
	/// Handles one event after a removal: shows the FRIEND button with an add-friend action and
	/// re-requests the own profile; the label and listener change only when a Text child exists.
	/// </summary>
	private void deleteRelationshipUpdate (System.Object sender, System.EventArgs ea)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe (Constants.EVENT_TYPE.RELATIONSHIP_STATUS, deleteRelationshipUpdate);

		GameObject currentGameObject = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject ();
		NavStepShowFriendProfileData ds = currentGameObject.GetComponent<NavStepShowFriendProfileData> ();

		ds.PendingFriend.SetActive (false);
		ds.AddFriend.SetActive (true);
		ds.AddFriend.SetActive (true);

		Transform txt = ds.AddFriend.transform.Find ("Text");
		if (txt) {
			txt.GetComponent<TMP_Text> ().text = "FRIEND";
			Button tmp = ds.AddFriend.GetComponent<Button> ();
			if (tmp) {
				tmp.onClick.RemoveAllListeners ();
				tmp.onClick.AddListener (() => {
					AddFriend (ds, false);
				});
			}
		}

		Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE (Constants.SOURCE.VIEW_PROFILE);
	}

	/// <summary>
	/// Fills the friends strip with at most 8 entries, e.g. 12 friends give 8 entries and 3 give 3;
	/// photos start downloading only after the end of the frame, and the all-friends link is
	/// enabled only for a non-empty list.
	/// </summary>
	private IEnumerator SetupFriends (NavStepShowFriendProfileData ds)
	{
		JSONNode friendsJarray = data ["friends"];

		CommonExtensions.CommonExtensions.DestoryAllChilds (ds.FriendsContainer.transform);
		if (friendsJarray.Count > 0) {
			List<FriendData> createdFD = new List<FriendData> ();

			int max = 8;
			for (int i = 0; i < (friendsJarray.Count > max ? max : friendsJarray.Count); i++) {

				JSONNode friend = friendsJarray [i];
				// Entries come from the TrashMan pool and are scaled to 0.75 inside the container.
				GameObject friendBarGB = TrashMan.spawn (ds.FriendPrefab, Vector3.zero, Quaternion.identity);
				friendBarGB.transform.SetParent (ds.FriendsContainer.transform);
				friendBarGB.transform.localScale = new Vector3 (0.75f, 0.75f, 0.75f);

				FriendData friendDataScript = friendBarGB.GetComponent<FriendData> ();
				friendDataScript.SetData (friend, false, false, null, false);
				createdFD.Add (friendDataScript);

				Transform frame = friendBarGB.transform.Find ("PlayerProfile/Frame");
				if (frame) {
					frame.GetComponent<Button> ().onClick.RemoveAllListeners ();
					// ShowFriendProfile finds the clicked entry through the selected object, so
					// the listener needs no captured data.
					frame.GetComponent<Button> ().onClick.AddListener (ShowFriendProfile);
				}
			}

			yield return new WaitForEndOfFrame ();

			foreach (FriendData fd in createdFD) {
				fd.DownloadPhoto ();
			}
			createdFD.Clear ();

			EnableFriendLink (ds, true);
		} else {
			EnableFriendLink (ds, false);
		}

		yield return null;
	}

	void EnableFriendLink (NavStepShowFriendProfileData ds, bool val)
	{
		// The link's own Button and its optional Image child Button are toggled together.
		ds.FriendDetailLink.GetComponent<Button> ().interactable = val;
		Transform image = ds.FriendDetailLink.transform.Find ("Image");
		if (image) {
			image.GetComponent<Button> ().interactable = val;
		}
	}

	/// <summary>
	/// Back action: the lobby when skip_self was set, otherwise the profile view.
	/// </summary>
	public override void SecondaryAction ()
	{
		if (skipSelf == true) {
			Singleton<NavigationManager>.Instance.TransitionToLobby ();
		} else {
			Singleton<NavigationManager>.Instance.ShowProfile ();
		}
	}

	/// <summary>
	/// Toggles the drop-down that Setup(navDict) hides.
	/// </summary>
	public override void MainAction ()
	{
		GameObject currentGameObject = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject ();
		NavStepShowFriendProfileData ds = currentGameObject.GetComponent<NavStepShowFriendProfileData> ();
		ds.DropDownGB.SetActive (!ds.DropDownGB.activeSelf);
	}

	/// <summary>
	/// Opens the all-friends list for the viewed user; needs data to be set.
	/// </summary>
	public override void TertiaryAction ()
	{       
		Dictionary<string, string> parms = new Dictionary<string, string> ();
		parms ["user_id"] = data ["user_id"].sanitizeJSON ();

		Logger.Info ("Showing Friends of " + parms ["user_id"]);
		Singleton<NavigationManager>.Instance.ChangeStep (NavigationManager.NAV_STEPS.STEP_SHOW_ALL_FRIENDS, parms);
	}

	/// <summary>
	/// Walks up from the clicked Frame (Frame, PlayerProfile, entry) to its FriendData, then pushes
	/// the viewed user's id, unless it reads -1, and the clicked friend's id onto
	/// ViewProfileUserIdStack before ShowProfile.
	/// </summary>
	private void ShowFriendProfile()
	{
		FriendData fd = EventSystem.current.currentSelectedGameObject.transform.parent.parent.GetComponent<FriendData> ();
		if (fd) {
			Logger.Info ("Showing profile for " + fd.Info.UserId);

			long userId = data ["user_id"].AsInt64;
			if (userId != -1) {
				Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push (userId);
			}
			Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push (fd.Info.UserId);
			Singleton<NavigationManager>.Instance.ShowProfile ();
        }
	}

	/// <summary>
	/// Destroys the spawned friend entries and resets skipSelf, using the ds stored by
	/// Setup(navDict).
	/// </summary>
	public override void Cleanup ()
	{
		base.Cleanup ();

		if (ds.FriendsContainer) {
			CommonExtensions.CommonExtensions.DestoryAllChilds (ds.FriendsContainer.transform);
		}

		skipSelf = false;
	}
}
