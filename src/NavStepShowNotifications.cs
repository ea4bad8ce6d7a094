/*
 * Fills a notifications screen with two lists fetched from the API: up to two recent friend
 * requests and a paged notification feed. Setup sends both requests, subscribes a handler for each
 * response on the event queue and shows a spinner in each list. Each handler unsubscribes itself,
 * marks its data as seen and replaces the spinner with rows spawned from prefabs held by the
 * step's data component. The feed pages by offset: a page of more than three entries ends with a
 * load-more row, and tapping it resubscribes the feed handler and requests the next offset.
 * SecondaryAction drops both subscriptions before returning to the lobby.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Shows the latest friend requests and the notification feed
/// </summary>
class NavStepShowNotifications : NavStep
{
	public NavStepShowNotifications() : base(NavigationManager.NAV_STEPS.STEP_SHOW_NOTIFICATIONS) { }

	/// <summary>
	/// Data component of the current step's GameObject, fetched in Setup; every other method here
	/// depends on Setup having run first.
	/// </summary>
	NavStepShowNotificationsData ds;
	/// <summary>
	/// The last_seen value from the latest feed page, handed to each spawned row through
	/// SetNotifData.
	/// </summary>
	long NotifsLastSeen;
	/// <summary>
	/// Grid cell size while a list holds only its spinner; the handlers switch to the normal size
	/// once data arrives.
	/// </summary>
	Vector2 loadingCellSize = new Vector2(300f, 300f);
	Vector2 normalCellSize = new Vector2(400f, 240f);

	public override void Setup()
	{
		GameObject curStep = Singleton<NavigationManager>.Instance.GetCurrentStepGameObject();
		ds = curStep.GetComponent<NavStepShowNotificationsData>();

		// Each request is paired with a subscription to the event type its response arrives under.
		Singleton<ApplicationManager>.Instance.API.GETUSERFRIENDREQUESTS(0);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.USER_FRIEND_REQUESTS, receivedFriends);

		Singleton<ApplicationManager>.Instance.API.GETNOTIFICATIONS(0);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.NOTIFICATIONS, receivedNotifications);

		ShowLoading();
	}

	/// <summary>
	/// Empties both lists and puts one spinner in each, with the grid cells set to the loading
	/// size.
	/// </summary>
	void ShowLoading()
	{
		CommonExtensions.CommonExtensions.DestoryAllChilds(ds.FriendRequestContentRoot.transform);
		GameObject friendLoading = TrashMan.spawn(ds.LoadingPrefab, Vector3.zero, Quaternion.identity);
		friendLoading.transform.SetParent(ds.FriendRequestContentRoot.transform);
		friendLoading.transform.localScale = Vector3.one;
		ds.FriendRequestContentRoot.GetComponent<GridLayoutGroup>().cellSize = loadingCellSize;
		friendLoading.SetActive(true);

		CommonExtensions.CommonExtensions.DestoryAllChilds(ds.NotifFeedContentRoot.transform);
		GameObject notifLoading = TrashMan.spawn(ds.LoadingPrefab, Vector3.zero, Quaternion.identity);
		notifLoading.transform.SetParent(ds.NotifFeedContentRoot.transform);
		notifLoading.transform.localScale = Vector3.one;
		ds.NotifFeedContentRoot.GetComponent<GridLayoutGroup>().cellSize = loadingCellSize;
		notifLoading.SetActive(true);
	}

	/// <summary>
	/// Handles one page of the feed, both the first page from Setup and each page requested by
	/// LoadMore.
	/// </summary>
	void receivedNotifications(System.Object sender, System.EventArgs ea)
	{
		Singleton<ApplicationManager>.Instance.User.ResetNotifs();
		Singleton<ApplicationManager>.Instance.User.FriendRequestPending = false;
		// Unsubscribing makes this handler one-shot; LoadMore subscribes it again for the next
		// page.
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.NOTIFICATIONS, receivedNotifications);

		ds.NotifFeedContentRoot.GetComponent<GridLayoutGroup>().cellSize = normalCellSize;
		Singleton<ApplicationManager>.Instance.API.SETNOTIFICATIONSSEEN();

		JSONNode data = ((EventQueueArgs)ea).Item.data;
		// LoadMore requests this offset for the following page.
		NextOffset = data["next_offset"].AsInt64;
		NotifsLastSeen = data["last_seen"].AsInt64;
		JSONArray notifications = data["notifications"].AsArray;

		// Stays true only when no load-more row is found, which means a first page whose spinner
		// and any other rows get cleared.
		bool clearFeed = true;
		int count = notifications.Count;
		// On an empty page after a load-more tap, existing rows stay and the load-more row turns
		// into a disabled notice. On a first load, the feed is simply emptied.
		if (count == 0)
		{
			for (int i = 0; i < ds.NotifFeedContentRoot.transform.childCount; i++)
			{
				NotifFeedData feed = ds.NotifFeedContentRoot.transform.GetChild(i).GetComponent<NotifFeedData>();
				if (feed && feed.NotificationType == NotifFeedData.FEED_TYPE.LOAD_MORE)
				{
					feed.LoadMoreLoading.SetActive(false);
					feed.LoadMoreText.SetActive(true);
					feed.LoadMoreText.GetComponent<TMP_Text>().text = "No more notifications avaliable.. ";
					feed.LoadMoreText.GetComponent<Button>().interactable = false;
					clearFeed = false;
				}
			}
			if (clearFeed)
			{
				CommonExtensions.CommonExtensions.DestoryAllChilds(ds.NotifFeedContentRoot.transform);
			}
			return;
		}

		// A non-empty page is appended when a load-more row is present; that row is removed so a
		// new one can go at the bottom. Otherwise the whole feed, spinner included, is replaced.
		for (int i = ds.NotifFeedContentRoot.transform.childCount - 1; i >= 0; i--)
		{
			NotifFeedData row = ds.NotifFeedContentRoot.transform.GetChild(i).GetComponent<NotifFeedData>();
			if (row && row.NotificationType == NotifFeedData.FEED_TYPE.LOAD_MORE)
			{
				UnityEngine.Object.Destroy(row.gameObject);
				clearFeed = false;
			}
		}
		if (clearFeed)
		{
			CommonExtensions.CommonExtensions.DestoryAllChilds(ds.NotifFeedContentRoot.transform);
		}

		for (int i = 0; i < count; i++)
		{
			JSONNode notif = notifications[i];
			JSONNode feedTypeNode = notif["feed_type"];
			NotifFeedData.FEED_TYPE feedType = NotifFeedData.FEED_TYPE.INVALID;
			GameObject prefab = null;
			try
			{
				// Matching is case-insensitive. An unknown name makes Enum.Parse throw, which is
				// caught below, and a numeric string can parse to an undefined value, which
				// IsDefined rejects.
				feedType = (NotifFeedData.FEED_TYPE)Enum.Parse(typeof(NotifFeedData.FEED_TYPE), (string)feedTypeNode, true);
				if (Enum.IsDefined(typeof(NotifFeedData.FEED_TYPE), feedType))
				{
					// Several feed types share one prefab. A defined type with no case here, such
					// as LOAD_MORE, leaves prefab null and the entry is skipped.
					switch (feedType)
					{
						case NotifFeedData.FEED_TYPE.INCOMING_GIFT:
							prefab = ds.SentYouAHeartPrefab;
							break;
						case NotifFeedData.FEED_TYPE.USER_FRIEND_REQUEST_ACCEPTED:
							prefab = ds.MultiSentYouAHeartFeedPrefab;
							break;
						case NotifFeedData.FEED_TYPE.MULTI_USER_INCOMING_GIFTS:
							prefab = ds.MultiSentYouAHeartFeedPrefab;
							break;
						case NotifFeedData.FEED_TYPE.MULTI_USER_FRIEND_REQUEST_ACCEPTED:
							prefab = ds.MultiSentYouAHeartFeedPrefab;
							break;
						case NotifFeedData.FEED_TYPE.PURCHASE_RECEIPT:
							prefab = ds.ThankYouForPurchasePrefab;
							break;
						case NotifFeedData.FEED_TYPE.WATCH_TO_EARN:
							prefab = ds.WatchToEarnPrefab;
							break;
						case NotifFeedData.FEED_TYPE.TOURNAMENT_INCENTIVE_NEW_INSTALL:
							prefab = ds.NotifReceivedInviteIncentivePrefab;
							break;
						case NotifFeedData.FEED_TYPE.TOURNAMENT_INCENTIVE_REFERRAL:
							prefab = ds.NotifReceivedInviteIncentivePrefab;
							break;
						default:
							break;
					}
				}
				else
				{
					Logger.Warn("Notif of " + (string)feedTypeNode + " not handled");
				}
			}
			catch (Exception)
			{
				Logger.Warn("Notif of " + (string)feedTypeNode + " not handled");
			}

			// Entries with no matching prefab are dropped without a placeholder row.
			if (prefab)
			{
				GameObject notifGB = TrashMan.spawn(prefab, Vector3.zero, Quaternion.identity);
				notifGB.transform.SetParent(ds.NotifFeedContentRoot.transform);
				notifGB.transform.localScale = Vector3.one;
				notifGB.GetComponent<NotifFeedData>().SetNotifData(feedType, notif, NotifsLastSeen);
			}
		}

		// A page of three or fewer entries is treated as the last one, so no load-more row is
		// added and a daily-comp timer row may go at the top instead. For example, 3 entries add
		// no load-more row, while 4 entries add one.
		if (count <= 3)
		{
			// The timer row appears only while the daily comp is neither accepted nor timestamped.
			if (!Singleton<ApplicationManager>.Instance.User.DailyComp.Accepted && Singleton<ApplicationManager>.Instance.User.DailyComp.Timestamp == 0)
			{
				GameObject timerGB = TrashMan.spawn(ds.TimeAlmostUpPrefab, Vector3.zero, Quaternion.identity);
				timerGB.transform.SetParent(ds.NotifFeedContentRoot.transform);
				timerGB.transform.localScale = Vector3.one;
				timerGB.transform.SetAsFirstSibling();
				timerGB.GetComponent<NotifFeedData>().SetFakeData(NotifFeedData.FEED_TYPE.DAILY_COMP_TIMER);
			}
		}
		else
		{
			GameObject loadMoreGB = TrashMan.spawn(ds.LoadMorePrefab, Vector3.zero, Quaternion.identity);
			loadMoreGB.transform.SetParent(ds.NotifFeedContentRoot.transform);
			loadMoreGB.transform.localScale = Vector3.one;
			loadMoreGB.transform.SetAsLastSibling();
			NotifFeedData loadMore = loadMoreGB.GetComponent<NotifFeedData>();
			loadMore.SetFakeData(NotifFeedData.FEED_TYPE.LOAD_MORE);
			// LoadMore receives this row's GameObject when the row is tapped.
			loadMore.LoadMoreAction += LoadMore;
			loadMore.LoadMoreText.SetActive(true);
			loadMore.LoadMoreLoading.SetActive(false);
		}

		// The ScrollRect sits two levels above the content root; a value of 1 scrolls to the top,
		// and this also happens after a page is appended.
		ds.NotifFeedContentRoot.transform.parent.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
	}

	/// <summary>
	/// Handles a load-more tap by swapping the row's text for its spinner and requesting the page
	/// at NextOffset.
	/// </summary>
	void LoadMore(GameObject NotifGB)
	{
		NotifFeedData feed = NotifGB.GetComponent<NotifFeedData>();
		// Detaching first makes further taps on this row do nothing while the page loads. The next
		// receivedNotifications call destroys this row and may add a fresh one.
		feed.LoadMoreAction -= LoadMore;
		feed.LoadMoreText.SetActive(false);
		feed.LoadMoreLoading.SetActive(true);

		Singleton<ApplicationManager>.Instance.API.GETNOTIFICATIONS(NextOffset);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.NOTIFICATIONS, receivedNotifications);
	}

	/// <summary>
	/// Shows up to the first two recent friend requests, or the empty-state container when there
	/// are none.
	/// </summary>
	void receivedFriends(System.Object sender, System.EventArgs ea)
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_FRIEND_REQUESTS, receivedFriends);

		CommonExtensions.CommonExtensions.DestoryAllChilds(ds.FriendRequestContentRoot.transform);
		ds.FriendRequestContentRoot.GetComponent<GridLayoutGroup>().cellSize = normalCellSize;
		Singleton<ApplicationManager>.Instance.API.SETFRIENDREQUESTSLASTSEEN();
		Singleton<ApplicationManager>.Instance.User.FriendRequestPending = false;

		JSONNode data = ((EventQueueArgs)ea).Item.data;
		CommonExtensions.CommonExtensions.DestoryAllChilds(ds.FriendRequestContentRoot.transform);

		JSONArray recentRequests = data["recent_requests"].AsArray;
		if (recentRequests.Count == 0)
		{
			ds.NoFriendRequestContainer.SetActive(true);
			ds.FriendRequestContainer.SetActive(false);
		}
		else
		{
			ds.FriendRequestContainer.SetActive(true);
			ds.NoFriendRequestContainer.SetActive(false);
		}

		// Caps the rows at two: 5 requests show 2, 1 shows 1, and 0 shows none.
		int count = recentRequests.Count >= 2 ? 2 : recentRequests.Count;
		for (int i = 0; i < count; i++)
		{
			JSONNode fromUser = recentRequests[i]["from_user"];
			GameObject friendBarGB = TrashMan.spawn(ds.NotifSmallFriendRequestPrefab, Vector3.zero, Quaternion.identity);
			friendBarGB.transform.SetParent(ds.FriendRequestContentRoot.transform);
			friendBarGB.transform.localScale = Vector3.one;

			FriendData friendData = friendBarGB.GetComponent<FriendData>();
			if (friendData)
			{
				friendData.SetData(fromUser, false, false, (List<long>)null, true);
				friendData.DownloadPhoto();
			}

			Button button = friendData.ProfilePic.GetComponent<Button>();
			if (button)
			{
				// Clearing first leaves exactly one listener even if the spawned instance already
				// carried some.
				button.GetComponent<Button>().onClick.RemoveAllListeners();
				// friendBarGB and friendData are declared inside the loop, so each closure keeps
				// its own row.
				button.onClick.AddListener(() =>
				{
					GotoProfile(friendBarGB, friendData);
				});
			}

			Transform nameTransform = friendBarGB.transform.Find("Name");
			if (nameTransform)
			{
				button = nameTransform.GetComponent<Button>();
				button.GetComponent<Button>().onClick.RemoveAllListeners();
				button.onClick.AddListener(() =>
				{
					GotoProfile(friendBarGB, friendData);
				});
			}
		}
	}

	/// <summary>
	/// Drops both subscriptions so a response that arrives after leaving does not run these
	/// handlers.
	/// </summary>
	public override void SecondaryAction()
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_FRIEND_REQUESTS, receivedFriends);
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.NOTIFICATIONS, receivedNotifications);
		Singleton<NavigationManager>.Instance.TransitionToLobby();
	}

	/// <summary>
	/// Opens the full friend-request list.
	/// </summary>
	public override void MainAction()
	{
		Singleton<NavigationManager>.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_REQUESTS);
	}

	/// <summary>
	/// The checks skip a root that is missing or already destroyed, both of which Unity's implicit
	/// bool reports as false.
	/// </summary>
	public override void Cleanup()
	{
		base.Cleanup();

		if (ds.FriendRequestContentRoot)
		{
			CommonExtensions.CommonExtensions.DestoryAllChilds(ds.FriendRequestContentRoot.transform);
		}
		if (ds.NotifFeedContentRoot)
		{
			CommonExtensions.CommonExtensions.DestoryAllChilds(ds.NotifFeedContentRoot.transform);
		}
	}
}
