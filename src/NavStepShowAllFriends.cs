/*
 * Lists the friends of the user whose id arrives under "user_id". Setup stores the data component
 * in ds, pushes that id onto the profile-view stack and asks the scroll list to fetch. Cleanup
 * reads ds, so it depends on Setup having run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class NavStepShowAllFriends : NavStep
{
	private NavStepShowAllFriendsData ds;

	public NavStepShowAllFriends()
		: base(NavigationManager.NAV_STEPS.STEP_SHOW_ALL_FRIENDS)
	{
	}

	public override void Setup()
	{
	}

	public override void Setup(Dictionary<string, string> navDict)
	{
		GameObject currentStepGameObject = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject();
		ds = currentStepGameObject.GetComponent<NavStepShowAllFriendsData>();
		// navDict must hold "user_id" as a numeric string: a missing key throws
		// KeyNotFoundException and non-numeric text throws FormatException.
		Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push(Convert.ToInt64(navDict["user_id"]));
		ds.ScrollView.GetComponent<FriendListSRIA>().UserId = Convert.ToInt64(navDict["user_id"]);
		ds.ScrollView.GetComponent<FriendListSRIA>().FetchRequested = true;
	}

	public override void SecondaryAction()
	{
		Singleton<NavigationManager>.Instance.ShowProfile(false, false);
		// StartOffset goes back to 0 when returning to the profile.
		StartOffset = 0L;
	}

	public override void MainAction()
	{
	}

	public override void Cleanup()
	{
		base.Cleanup();
		// The base cleanup runs first; then the list's OnDisable is called directly.
		ds.ScrollView.GetComponent<FriendListSRIA>().OnDisable();
	}
}
