/*
 * Lists recent incoming friend requests as a navigation step: Setup requests them, shows one
 * loading entry and subscribes to USER_FRIEND_REQUESTS, and receivedFriends replaces that entry
 * with one bar per request. Receiving the list also marks the requests as seen on the server and
 * clears the user's pending-request flag. Both a bar's picture and its name call GotoProfile with
 * that bar.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Pathfinding.Serialization.JsonFx;

partial class NavStepShowFriendRequests : NavStep
{
	/// <summary>
	/// Uses the all-friends screen's data component for its holder and prefabs.
	/// </summary>
	NavStepShowAllFriendsData ds;

	public NavStepShowFriendRequests ()
		: base (NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_REQUESTS)
	{

	}

	public override void Setup ()
	{
		GameObject currentGameObject = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject ();
		ds = currentGameObject.GetComponent<NavStepShowAllFriendsData> ();

		Singleton<ApplicationManager>.Instance.API.GETUSERFRIENDREQUESTS (0); 
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe (Constants.EVENT_TYPE.USER_FRIEND_REQUESTS, receivedFriends);

		ShowLoading ();
	}

	/// <summary>
	/// Clears the holder and puts a single loading prefab in it until the reply arrives.
	/// </summary>
	private void ShowLoading ()
	{
		CommonExtensions.CommonExtensions.DestoryAllChilds (ds.FriendContentHolder.transform);

		GameObject loadingGB = TrashMan.spawn (ds.LoadingPrefab, Vector3.zero, Quaternion.identity);
		loadingGB.transform.SetParent(ds.FriendContentHolder.transform);
		loadingGB.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Handles one reply, unsubscribing first, and rebuilds the holder from recent_requests.
	/// </summary>
	private void receivedFriends (System.Object sender, System.EventArgs ea)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe (Constants.EVENT_TYPE.USER_FRIEND_REQUESTS, receivedFriends);

		Singleton<ApplicationManager>.Instance.API.SETFRIENDREQUESTSLASTSEEN ();
		Singleton<ApplicationManager>.Instance.User.FriendRequestPending = false;

		EventQueueArgs args = (EventQueueArgs)ea;
		JSONNode data = args.Item.data;

		CommonExtensions.CommonExtensions.DestoryAllChilds (ds.FriendContentHolder.transform);

		JSONArray friendRequests = data ["recent_requests"].AsArray;
		for (int i = 0; i < friendRequests.Count; i++) {
			// Each request's sender is under from_user, which is what the bar displays.
			JSONNode friend = friendRequests [i] ["from_user"];

			GameObject friendBarGB = TrashMan.spawn (ds.FriendBarPrefab, Vector3.zero, Quaternion.identity);
			friendBarGB.transform.SetParent(ds.FriendContentHolder.transform);
			friendBarGB.transform.localScale = Vector3.one;

			FriendData friendData = friendBarGB.GetComponent<FriendData> ();
			if (friendData) {
				friendData.SetData (friend, false, false, null, true);
				friendData.DownloadPhoto ();
			}

			Button btn = friendData.ProfilePic.GetComponent<Button>();
			if (btn) {
				friendData.ProfilePic.GetComponent<Button>().onClick.RemoveAllListeners();
				// The lambda captures this iteration's bar and FriendData, so each button opens
				// its own request.
				btn.onClick.AddListener(() => GotoProfile(friendBarGB, friendData));
			}

			Transform txt = friendBarGB.transform.Find("Name");
			if (txt) {
				btn = txt.GetComponent<Button>();
				btn.onClick.RemoveAllListeners();
				btn.onClick.AddListener(() => GotoProfile(friendBarGB, friendData));
			}
		}
	}

	/// <summary>
	/// Back goes to the notifications step.
	/// </summary>
	public override void SecondaryAction ()
	{
		Singleton<NavigationManager>.Instance.ChangeStep (NavigationManager.NAV_STEPS.STEP_SHOW_NOTIFICATIONS);
	}

	public override void MainAction ()
	{
		
	}
}
