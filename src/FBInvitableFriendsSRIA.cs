/*
 * Shows the user's invitable Facebook friends in a grid, loads more of them page by page as the
 * user scrolls, filters them by name and sends app requests to the checked ones. Each frame,
 * Update compares the last visible item with Data.Count and, when fewer than preFetchedItemsCount
 * remain unseen, starts a coroutine that calls the Graph API with the saved after cursor. The
 * callback appends the page to both Data and MasterData and refreshes the grid. Data is what the
 * grid shows and is replaced by search results, while MasterData keeps every fetched friend.
 */
using frame8.ScrollRectItemsAdapter.Util.GridView;
using frame8.Logic.Misc.Other.Extensions;
using Facebook.Unity;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CommonExtensions;

public class FBInvitableFriendsSRIA : GridAdapter<GridParams, FBGridViewsHolder>
{
	// IMPORTANT: some sane amount. If too big, it would take a long time for Unity to serialize/synchronize it when entering/exiting playmode
	public int preFetchedItemsCount = 3; // how many more items to fetch when we reach the current end
	public int totalCapacity = -1; // set this to a value greater than -1 to limit the number of items (for quick test purposes etc)
	/// <summary>
	/// Graph paging cursor sent as "after" on the next request; it is empty before the first page
	/// and after the last one. SendInvites also reads it.
	/// </summary>
	private string afterCursor = string.Empty;

	/// <summary>
	/// The list the grid shows: Refresh takes the cell count from it, and a search replaces it with
	/// a filtered copy of MasterData.
	/// </summary>
	public List<FBFriendInfo> Data { get; private set; }
	public List<FBFriendInfo> MasterData { get; private set; }
	/// <summary>
	/// Set by StartPreFetching so that Update starts no second request while a page is on its way.
	/// </summary>
	bool _Fetching;

	/// <summary>
	/// Passed to the base Refresh instead of the caller's own argument.
	/// </summary>
	public bool freezeContentEdge;

	public TMP_Text NumInvited;

	public GameObject[] ProgressBars;
	public Image SelectAllImage;
	public TMP_InputField SearchFriend;
	public GameObject Loader;

	/// <summary>
	/// True while a search filter is active, so that paging does not add to a filtered list.
	/// </summary>
	bool fetchingDisabled = false;

	bool lastPageReceived = false;

	/// <summary>
	/// Adds up across SendInvites calls and drives the "x of y invited" label and the progress
	/// bars.
	/// </summary>
	int numInvitationsSent;

	bool wasDestroyedOrDisabled;

	/// <summary>
	/// New pages copy this into each friend's isChecked, so select-all also covers friends loaded
	/// later.
	/// </summary>
	bool SelectAllState = false;

	#region GridAdapter implementation
	protected override void Awake()
	{
		Data = new List<FBFriendInfo>();
		MasterData = new List<FBFriendInfo>();
        base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		SearchFriend.onSubmit.RemoveAllListeners();
		// Empty text restores the full list and resumes paging. Any other text keeps the
		// MasterData entries whose names contain it, ignoring case, and pauses paging; for
		// example, "an" matches "Dana".
		SearchFriend.onSubmit.AddListener(s =>
		{
			if (s == string.Empty)
			{
				// A copy, so that RemoveAll in SendInvites leaves MasterData whole.
				Data = MasterData.ToList();
				fetchingDisabled = false;
				checkForSelectAll();
			}
			else
			{
				Logger.Warn("Filtering friends with name " + s);
				Data = MasterData.FindAll(friend => friend.DisplayName.ToLower().Contains(s.ToLower())).ToList();
				fetchingDisabled = true;
			}
			Refresh();
		});

		Loader.SetActive(false);
		SelectAllImage.gameObject.SetActive(SelectAllState);
	}

	public override void Refresh(bool contentPanelEndEdgeStationary, bool keepVelocity = false)
	{
		if (wasDestroyedOrDisabled)
			return;
		// The cell count is read from Data on each refresh, and the caller's edge flag is ignored.
		_CellsCount = Data.Count;
		base.Refresh(freezeContentEdge, keepVelocity);
	}

	protected override void UpdateCellViewsHolder(FBGridViewsHolder viewsHolder)
	{
		var item = Data[viewsHolder.ItemIndex];
		viewsHolder.friendData.SetData(item);
		viewsHolder.friendData.SetCheckMark(item);
	}

	protected override void Update()
	{
		base.Update();
		if (fetchingDisabled || lastPageReceived)
			return;

		if (_Fetching) // already fetching
			return;

		// Stays -1 when nothing is visible, so the test below becomes Data.Count <
		// preFetchedItemsCount; an empty list with the default of 3 asks for 3 items.
		int prefIndex = -1;
		if (_VisibleItemsCount > 0)
		{
			int i = GetNumVisibleCells() - 1;
			var last = GetCellViewsHolder(i);
			prefIndex = GetCellViewsHolderIfVisible(last.ItemIndex).ItemIndex;
		}

		// Example: with Data.Count 10 and last visible index 7, 10 - 8 = 2 < 3, so itemCount is 13
		// and 3 more are fetched.
		if (Data.Count - (prefIndex + 1) < preFetchedItemsCount)
		{
			int itemCount = Data.Count + preFetchedItemsCount;
			// With totalCapacity 11, itemCount drops to 11 and only 1 is fetched; once Data holds
			// 11, nothing is fetched.
			if (totalCapacity > -1)
				itemCount = Mathf.Min(itemCount, totalCapacity);

			if (itemCount > Data.Count)
				StartPreFetching(itemCount - Data.Count);
		}
	}
	#endregion

	void StartPreFetching(int additionalItems)
	{
		_Fetching = true;

		StartCoroutine(FetchItemModelsFromServer(additionalItems, OnPreFetchingFinished));
	}

	void OnPreFetchingFinished(FBFriendInfo[] models)
	{
		if (wasDestroyedOrDisabled)
			return;
		Data.AddRange(models);
		MasterData.AddRange(models);
		Refresh(freezeContentEdge);
		UpdateFriendListCount();

		Loader.SetActive(false);
		// Cleared only here. onDone is called after every Graph call, with an empty page when
		// the call fails or returns no friends.
		_Fetching = false;
	}

	void UpdateFriendListCount()
	{
		NumInvited.text = string.Format("{0} of {1} invited.", numInvitationsSent, MasterData.Count);
		// Truncates to tenths of the total: 3 invited of 12 gives 0.25 * 10 = 2, so the first two
		// bars light. The clamp keeps factor within the bar array.
		int factor = (int)(((float)numInvitationsSent / (float)MasterData.Count) * 10);
		factor = Mathf.Clamp(factor, 0, ProgressBars.Length);
		for (int i = 0; i < ProgressBars.Length; ++i)
			ProgressBars[i].SetActive(false);
		for (int i = 0; i <= factor-1; ++i)
			ProgressBars[i].SetActive(true);
	}

	IEnumerator FetchItemModelsFromServer(int count, System.Action<FBFriendInfo[]> onDone)
	{
		Loader.SetActive(true);

		// Without a session, it starts a login and waits for the profile event before calling the
		// Graph API.
		if (!FB.IsLoggedIn)
		{
			Singleton<FacebookManager>.Instance.Login();
			yield return new SubscribeAsync(Constants.EVENT_TYPE.FACEBOOK_INFO_RECEIVED).Fire();
		}
		FBFriendInfo[] results = new FBFriendInfo[0];

		// limit asks for count entries, and after continues from the previous page.
		string command = "/me/invitable_friends?fields=id,name,picture.height(100)";
		if (count > 0)
		{
			command += string.Format("&limit={0}", count.ToString());
		}

		if (afterCursor != string.Empty)
			command += string.Format("&after={0}", afterCursor);
		
		Logger.Warn("Calling FBAPI: " + command);

		FB.API(command, HttpMethod.GET, result =>
		{
			if (!string.IsNullOrEmpty(result.RawResult))
			{
				IDictionary<string, object> rd = result.ResultDictionary;
				if (rd.ContainsKey("data"))
				{
					var friendList = (List<object>)rd["data"];
					
					if (friendList.Count > 0)
					{
						Logger.Warn("Recieved " + friendList.Count + " fb friends");
						results = new FBFriendInfo[friendList.Count];
						for (int i = 0; i < friendList.Count; i++)
						{
							FBFriendInfo item = new FBFriendInfo((Dictionary<string, object>)friendList[i], true);
							item.isChecked = SelectAllState;
							results[i] = item;
						}
					}

					if (rd.ContainsKey("paging"))
					{
						var paging = (Dictionary<string, object>)rd["paging"];
						// A "next" link means more pages exist, so the cursor is kept for the
						// following request.
						if (paging.ContainsKey("next"))
						{
							var cursors = (Dictionary<string, object>)paging["cursors"];
							afterCursor = (string)cursors["after"];
						}
						else
						{
							afterCursor = string.Empty;
							// Marking the last page stops Update from fetching any further pages
							// once the last page arrives.
							lastPageReceived = true;
						}
					}
				}
			}

			// An empty or failed page ends paging, so Update does not ask again at once.
			if (results.Length == 0)
				lastPageReceived = true;

			// A response that arrives after disable or destroy is dropped here.
			if (!wasDestroyedOrDisabled)
			{
				onDone(results);
			}
		});
	}

	private void OnEnable()
	{
		// Allows refreshes and fetched pages to be applied again.
		wasDestroyedOrDisabled = false;
	}

	void OnDisable()
	{
		SearchFriend.onSubmit.RemoveAllListeners();
		StopAllCoroutines();
		wasDestroyedOrDisabled = true;
	}

	private void OnDestroy()
	{
		SearchFriend.onSubmit.RemoveAllListeners();
		base.OnDestroy();
		StopAllCoroutines();
		wasDestroyedOrDisabled = true;
	}
	public void SendInvites()
	{
		List<string> tokensToSend = new List<string>();
		int max = 45;
		// Collects the tokens of checked friends, at most 45 per call; once 45 are taken, the rest
		// stay as they are. Example: with 50 checked, 45 are sent and 5 remain checked. Sent
		// friends leave Data only while afterCursor is non-empty.
		Data.RemoveAll(friend =>
		{
			if (tokensToSend.Count >= max)
				return false;
			if (friend.isChecked)
			{
				tokensToSend.Add(friend.Token);
				if (afterCursor != string.Empty)
				{
					return true;
				}
				
				return false;
			}
			return false;
		});

		numInvitationsSent += tokensToSend.Count;
		// Flags the matching full-list entries so they keep the sent state whatever filter is
		// applied.
		foreach (var it in MasterData)
		{
			if (tokensToSend.Contains(it.Token))
			{
				it.RequestSentThisSession = true;
			}
		}
		Refresh();
		UpdateFriendListCount();
		// With nothing checked, the view is still refreshed but no request is made.
		if (tokensToSend.Count <= 0)
			return;

		Logger.Warn("Num Tokens to send " + tokensToSend.Count);

		string message = Localization.GetLocString("FB_INVITE_MESSAGE");
		string title = Localization.GetLocString("FB_INVITE_TITLE");
		string payload = string.Empty;

		// Declared first so that the handler below can refer to itself and unsubscribe, which
		// makes it fire once.
		System.EventHandler _delegate = (o, ea) => { };

		_delegate = (o, i) =>
		{
			// Unsubscribes before doing the work, so later payload events do not send the invites
			// again.
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.INVITE_PAYLOAD, _delegate);
			var payloadInfo = ((EventQueueArgs)i).Item.data;
			payload = payloadInfo["payload"].sanitizeJSON();
			FB.AppRequest(message,
				tokensToSend, // can either pass facebook_ids or tokens in this parameter
				null,
				null,
				null,
				payload, 
				title, // title for this invite
				result =>
				{
					if (!string.IsNullOrEmpty(result.RawResult))
					{
						Logger.Warn(result.RawResult);
						if (result.ResultDictionary.ContainsKey("request"))
						{
							var reqId = string.Empty;
							var tailLen = 0;
							try
							{
								reqId = (string)result.ResultDictionary["request"];
								// The length of the "to" list is reported as the recipient count;
								// if either cast fails, an empty id and 0 are reported.
								tailLen = ((List<object>)result.ResultDictionary["to"]).Count;
							}
							catch (System.Exception e)
							{
								Logger.Warn("Possible cast exception : " + e.Message);
							}
                            Logger.Warn(string.Format("Request: {0} Count: {1} ", reqId, tailLen));
							Singleton<ApplicationManager>.Instance.API.FACEBOOK_INVITES_SENT(payload, reqId, tailLen, "invitable_friends");
						}
					}
					else
					{
						// error
						Logger.Warn("FB:AppRequest error");
					}
				});
		};
		// Requests a payload whose reply comes back as an INVITE_PAYLOAD event to the handler
		// above.
		Singleton<ApplicationManager>.Instance.API.GET_INVITE_PAYLOAD("facebook_default", "discover");
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.INVITE_PAYLOAD, _delegate);
	}

	IEnumerator SendAgain()
	{
		// Waits until no page fetch is running, then sends.
		yield return new WaitWhile(() => _Fetching);
		Logger.Warn("sending again ");
		SendInvites();
		yield return null;
	}

	void checkForSelectAll()
	{
		// Can only clear the select-all state, when any shown friend is unchecked; it never sets
		// it.
		foreach (var it in Data)
		{
			if(!it.isChecked)
			{
				SelectAllState = false;
				SelectAllImage.gameObject.SetActive(false);
			}
		}
	}

	public void SelectUnselectAll()
	{
		foreach(var it in Data)
		{
			// Sets every shown friend to the opposite of the current state; friends hidden by a
			// filter are left unchanged.
			it.isChecked = !SelectAllState;
		}
		SelectAllState = !SelectAllState;
		
		if (SelectAllState)
		{
			SelectAllImage.gameObject.SetActive(true);
		}
		else
		{
			SelectAllImage.gameObject.SetActive(false);
		}
		
		Refresh();
	}
}
