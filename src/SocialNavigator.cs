/*
 * Switches the social panel among three tabs. Each tab has a header pair, with index 0 shown when
 * unselected and index 1 when selected, plus an optional content panel. Every Goto method resets
 * all headers, flips the chosen pair and then shows only the chosen panel through SetTabActive.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class SocialNavigator : MonoBehaviour
{
	public enum TABS
	{
		INVITE, SEARCH, DISCOVER
	};

	public GameObject DiscoverTab;
	public GameObject InviteTab;
	public GameObject SearchTab;

	/// <summary>
	/// Each array needs at least two elements, or UnselectAll and the Goto methods throw.
	/// </summary>
	public GameObject[] Discover = new GameObject[2];
	public GameObject[] Invite = new GameObject[2];
	public GameObject[] Search = new GameObject[2];

	void Start()
	{
		UnselectAll();
	}

	/// <summary>
	/// Each enable resets the headers to unselected but leaves the content panels as they were.
	/// </summary>
	void OnEnable()
	{
		UnselectAll();
	}

	void Update()
	{

	}

	public void UnselectAll()
	{
		Discover[0].gameObject.SetActive(true);
		Discover[1].gameObject.SetActive(false);

		Invite[0].gameObject.SetActive(true);
		Invite[1].gameObject.SetActive(false);

		Search[0].gameObject.SetActive(true);
		Search[1].gameObject.SetActive(false);
	}

	public IEnumerator Goto(TABS t)
	{
		// The switch is deferred to the end of the current frame.
		yield return new WaitForEndOfFrame();
		
		switch(t)
		{
			case SocialNavigator.TABS.INVITE:
				GotoInvite();
				break;
			case SocialNavigator.TABS.DISCOVER:
				GotoDiscover();
				break;
			case SocialNavigator.TABS.SEARCH:
				GotoSearch();
				break;
		}

		yield return null;
	}

	public void GotoDiscover()
	{
		Logger.Info("Goto Social: Discover");
		UnselectAll();

		Discover[0].gameObject.SetActive(false);
		Discover[1].gameObject.SetActive(true);


		SetTabActive(TABS.DISCOVER);
	}
	public void GotoInvite()
	{
		Logger.Info("Goto Social: Invite");
		UnselectAll();

		Invite[0].gameObject.SetActive(false);
		Invite[1].gameObject.SetActive(true);

		SetTabActive(TABS.INVITE);
	}
	public void GotoSearch()
	{
		Logger.Info("Goto Social: Search");
		UnselectAll();

		Search[0].gameObject.SetActive(false);
		Search[1].gameObject.SetActive(true);

		SetTabActive(TABS.SEARCH);
	}

	public void SetTabActive(TABS t)
	{
		// Panels are null-checked, so a missing panel is skipped; the header arrays are not
		// checked.
		if (DiscoverTab) DiscoverTab.SetActive(false);
		if (SearchTab) SearchTab.SetActive(false);
		if (InviteTab) InviteTab.SetActive(false);

		switch(t)
		{
			case SocialNavigator.TABS.INVITE:

				if (InviteTab){
					InviteTab.SetActive(true);
				}

				break;

			case SocialNavigator.TABS.DISCOVER:

				if (DiscoverTab){
					DiscoverTab.SetActive(true);
				}

				break;

			case SocialNavigator.TABS.SEARCH:

				if (SearchTab){
					SearchTab.SetActive(true);
				}

				break;
		}
	}
}
