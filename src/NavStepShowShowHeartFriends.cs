/*
 * Lets the user pick friends and send them hearts. Setup(navData) reads the target user id, pushes
 * it onto the profile stack, shows the heart inbox count, dims the send button and asks the friend
 * list to fetch. Each change to SelectedUsers relabels the button and enables or disables it
 * against the available hearts. MainAction sends hearts to the selection and listens for
 * STATS_UPDATE, which refreshes the count and refetches the list. SecondaryAction returns to the
 * lobby and detaches both handlers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using System.Collections.Generic;

class NavStepShowShowHeartFriends : NavStep
{
	NavStepShowHeartFriendsData ds;
	long userid;

	public ObservedList<long> SelectedUsers = new ObservedList<long>();

	List<long> alreadySentUserIds = new List<long>();

	public NavStepShowShowHeartFriends() : base(NavigationManager.NAV_STEPS.STEP_SHOW_HEART_FRIENDS) { }

	/// <summary>
	/// Left empty. The step is set up through the overload that takes navData.
	/// </summary>
	public override void Setup()
	{

	}

	public override void Setup(Dictionary<string, string> navData)
	{
		alreadySentUserIds.Clear ();

		GameObject CurrentStepGameObject = NavigationManager.Instance.GetCurrentStepGameObject ();

		ds = CurrentStepGameObject.GetComponent<NavStepShowHeartFriendsData> ();


		if(ApplicationManager.Instance.User.GiftingData.ContainsKey(Constants.CURRENCY.HEARTS))
		{
			UserData.Gifting h = ApplicationManager.Instance.User.GiftingData[Constants.CURRENCY.HEARTS];
			ds.HeartInbox.text = h.Count.ToString ();
		}

		// navData must hold a numeric user_id. The indexer throws when the key is absent, and
		// Convert.ToInt64 throws on non-numeric text.
		userid = Convert.ToInt64(navData["user_id"]);

		NavigationManager.Instance.UserData.ViewProfileUserIdStack.Push(userid);

		Transform tempTransform = ds.SendHeartButton.transform.Find("Text");
		if(tempTransform)
		{
			tempTransform.GetComponent<TMP_Text>().text = "SEND HEART GRAMS";
			Color32 c = tempTransform.GetComponent<TMP_Text>().color;
			// An alpha of 127 marks the button as disabled. OnListUpdated raises it to 255 when a
			// send is possible.
			tempTransform.GetComponent<TMP_Text>().color = new Color32(c.r, c.g, c.b, 127);
		}
		ds.SendHeartButton.GetComponent<CanvasGroup>().interactable = false;

		SelectedUsers.Updated += OnListUpdated;

		ds.ScrollRect.GetComponent<FriendListSRIA>().FetchRequested = true;
	}

	/// <summary>
	/// With 3 hearts available, 0 selected dims the button, 2 selected shows "SEND 2 HEART GRAMS"
	/// and enables it, and 4 selected shows "NOT ENOUGH HEARTS". Without a HEARTS entry the limit
	/// is 0, so any selection is refused.
	/// </summary>
	void OnListUpdated()
	{
		int index = SelectedUsers.Count;

		int maxHearts = 0;

		if(ApplicationManager.Instance.User.GiftingData.ContainsKey(Constants.CURRENCY.HEARTS))
		{
			maxHearts = ApplicationManager.Instance.User.GiftingData[Constants.CURRENCY.HEARTS].Count;
		}


		Transform tempTransform = ds.SendHeartButton.transform.Find("Text");
		if (tempTransform)
		{
			Color32 c = tempTransform.GetComponent<TMP_Text>().color;
			if (index == 0)
			{
				tempTransform.GetComponent<TMP_Text>().text = "SEND HEART GRAMS";
				tempTransform.GetComponent<TMP_Text>().color = new Color32(c.r, c.g, c.b, 127);
				ds.SendHeartButton.GetComponent<CanvasGroup>().interactable = false;
			}
			else if (index <= maxHearts)
			{
				tempTransform.GetComponent<TMP_Text>().text = string.Format("SEND {0} HEART GRAMS", index);
				tempTransform.GetComponent<TMP_Text>().color = new Color32(c.r, c.g, c.b, 255);
				ds.SendHeartButton.GetComponent<CanvasGroup>().interactable = true;
			}
			else
			{
				tempTransform.GetComponent<TMP_Text>().text = string.Format("NOT ENOUGH HEARTS", index);
				tempTransform.GetComponent<TMP_Text>().color = new Color32(c.r, c.g, c.b, 127);
				ds.SendHeartButton.GetComponent<CanvasGroup>().interactable = false;
			}
		}
	}

	public override void SecondaryAction()
	{
		NavigationManager.Instance.TransitionToLobby();

		ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.STATS_UPDATE, StatsUpdate);

		SelectedUsers.Clear();

		SelectedUsers.Updated -= OnListUpdated;

		StartOffset = 0L;
	}

	public override void TertiaryAction()
	{
		DialogManager.Instance.Show(DialogData.DIALOG.HEART_HELP);
	}

	void StatsUpdate(object sender, EventArgs i)
	{
		if(ApplicationManager.Instance.User.GiftingData.ContainsKey(Constants.CURRENCY.HEARTS))
		{
			UserData.Gifting h = ApplicationManager.Instance.User.GiftingData[Constants.CURRENCY.HEARTS];
			ds.HeartInbox.text = h.Count.ToString ();
		}

		// The list is disabled and then flagged to fetch again, so it reloads after the heart
		// counts change.
		ds.ScrollRect.GetComponent<FriendListSRIA> ().OnDisable ();
		ds.ScrollRect.GetComponent<FriendListSRIA>().FetchRequested = true;
	}

	public override void MainAction()
	{
		// Unsubscribing first keeps StatsUpdate registered at most once when MainAction runs
		// repeatedly.
		ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.STATS_UPDATE, StatsUpdate);
		ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.STATS_UPDATE, StatsUpdate);
		ApplicationManager.Instance.API.SENDUSERTOUSERGIFT(SelectedUsers, Constants.CURRENCY.HEARTS);

		// StartOffset and the selection are reset so the next fetch and the next selection start
		// from scratch.
		StartOffset = 0L;

		SelectedUsers.Clear();
	}

	public override void Cleanup()
	{
		base.Cleanup ();
		ds.ScrollRect.GetComponent<FriendListSRIA> ().OnDisable ();
	}
}
