/*
 * Shows a recycled, scrolling tournament leaderboard. It is enabled, then subscribes to the
 * leaderboard and stats events. On a tournament machine it starts a fetch. Each leaderboard
 * response rebuilds the full entry list. A coroutine then refills the visible list with the
 * entries of the chosen tab (self, global or friends), and the view scrolls to the player's own
 * row. Later responses wait for the spin to end before they are shown. STATS_UPDATE keeps
 * currentScore current, so the player's row can count up from it.
 */
using System;
using System.Collections.Generic;
using frame8.Logic.Misc.Visual.UI;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using frame8.ScrollRectItemsAdapter.Util;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using Pathfinding.Serialization.JsonFx;

// This is just a classic SRIA implementation.

public class LeaderboardSRIA : SRIA<LeaderboardParams, LeaderboardFriendInfoViewsHolder>
{
		public GameObject SelfTab;
	public GameObject GlobalTab;
	public GameObject FriendsTab;

	/// <summary>
	/// Holds every entry of the last response across all sources. The visible list in _Params.Data
	/// is only the part of it for the current tab.
	/// </summary>
	private List<LeaderboardFriendInfo> Leaderboard = new List<LeaderboardFriendInfo>();
	private string TournamentKey=string.Empty;
	/// <summary>
	/// Set by StartFetching so that the first response is shown at once rather than after a spin.
	/// </summary>
	private bool firstFetch = false;

	public bool FetchFriends = false;
	public bool DontWaitForSpin = false;
	public GameObject Loader;

	protected override void Awake()
		{
				base.Awake();
		}

	protected override void Start()
	{
		base.Start();
		if (ApplicationManager.Instance)
		{
			if (ApplicationManager.Instance.User.Tournament != null && ApplicationManager.Instance.User.Tournament.isTournamentMachine())
			{
				// StartFetching sets the TournamentKey field to the global key, so startingScore is
				// read below with that key too.
				StartFetching(ApplicationManager.Instance.Globals.TournamentKey);
				var startInfo = (ApplicationManager.Instance.User.Tournament != null ?
													ApplicationManager.Instance.User.Tournament.GetTournamentInfo(TournamentKey)
												:null);
				startingScore = (startInfo != null ? startInfo.CurrentScore : 0);
				currentScore = startingScore;

				TournamentKey = ApplicationManager.Instance.Globals.TournamentKey;

				if (Loader)
					Loader.SetActive(true);
			}
		}

		// After each refresh, scrolls to the player's own row if it is in the visible data. If it
		// is not, the view stays where it is.
		ItemsRefreshed += (firstIndex,lastIndex)=>
		{
				int index=-1;
				for (int i = 0; i < _Params.Data.Count; i++)
				{
						if (_Params.Data[i].UserId == ApplicationManager.Instance.User.UserId)
						{
								index = i;
								break;
						}
				}
					if (index != -1)
						ScrollTo(index, 0.5f, .5f);
		};
	}

	/// <summary>
	/// Always requests the SELF and GLOBAL views. FRIENDS is requested only when FetchFriends is
	/// set, and then the list starts on the global tab. The result comes back later through the
	/// TOURNAMENT_LEADERBOARD event.
	/// </summary>
	public void StartFetching(string tKey)
	{
		TournamentKey = tKey;

		if (FetchFriends)
		{
			_Params.DefaultSource = LeaderboardParams.SOURCE.GLOBAL;
			ApplicationManager.Instance.API.GET_TOURNAMENT_LEADERBOARD(TournamentKey, LeaderboardParams.SOURCE.SELF, LeaderboardParams.SOURCE.GLOBAL, LeaderboardParams.SOURCE.FRIENDS);
		}
		else
			ApplicationManager.Instance.API.GET_TOURNAMENT_LEADERBOARD(TournamentKey, LeaderboardParams.SOURCE.SELF, LeaderboardParams.SOURCE.GLOBAL);

		firstFetch = true;
	}

	public LeaderboardFriendInfo GetLeaderboardEntry(long Userid)
	{
		foreach(var userLeaderboard in Leaderboard)
		{
			if (userLeaderboard.UserId == Userid)
				return userLeaderboard;
		}

		return null;
	}

	/// <summary>
	/// The response's "views" object maps each source name to an array of entries. Each entry is
	/// tagged with the key it came under, so the tabs can filter on it. For example,
	/// {"self":[a],"global":[a,b]} gives three entries.
	/// </summary>
	void handleLeaderboardUpdate(object sender, EventArgs ea)
	{
		Leaderboard.Clear();

		foreach (KeyValuePair<string, JSONNode> sources in ((EventQueueArgs)ea).Item.data["views"].AsObject)
			{
				var array = sources.Value.AsArray;
				for (int i = 0; i < array.Count; i++)
				{

					var user = new LeaderboardFriendInfo(array[i], sources.Key);

					Leaderboard.Add(user);

				}
			}

		// Only the response that follows StartFetching skips the wait. Later pushed updates are
		// held until SPIN_ENDED, unless DontWaitForSpin is set.
		bool waitforspin = !firstFetch;

		if (DontWaitForSpin)
			waitforspin = false;

		StartCoroutine(UpdateLeaderboard(waitforspin));

		if (Loader)
			Loader.SetActive(false);
	}

	IEnumerator UpdateLeaderboard(bool waitforspin=false)
	{
		if (waitforspin)
			yield return new SubscribeAsync(Constants.EVENT_TYPE.SPIN_ENDED).Fire(false);

		// Views are removed while Data still has its old count, and only then is Data cleared.
		// Clearing first would pass a count of zero and leave stale views behind.
		RemoveItems(0, _Params.Data.Count);
		_Params.Data.Clear();

		var list = Leaderboard.FindAll(info => info.Source == _Params.DefaultSource);

		_Params.Data.AddRange(list);
		InsertItems(0, _Params.Data.Count, false, true);

		// Reset here, after the refill, so any response that arrives later waits for the spin.
		firstFetch = false;

	}

	/// <summary>
	/// Hides every tab and then shows the one asked for. An unknown name leaves all tabs hidden and
	/// DefaultSource unchanged. The refill does not wait for a spin.
	/// </summary>
	public void SwitchTab(string source)
	{
		SelfTab.SetActive(false);
		GlobalTab.SetActive(false);
		if (FriendsTab)
			FriendsTab.SetActive(false);

		switch (source)
		{
			case "global":
				_Params.DefaultSource = LeaderboardParams.SOURCE.GLOBAL;
				GlobalTab.SetActive(true);
				break;
			case "self":
				_Params.DefaultSource = LeaderboardParams.SOURCE.SELF;
				SelfTab.SetActive(true);
				break;
			case "friends":
				_Params.DefaultSource = LeaderboardParams.SOURCE.FRIENDS;
				FriendsTab.SetActive(true);
				break;
		}
			
		StartCoroutine(UpdateLeaderboard());
	}

	protected override LeaderboardFriendInfoViewsHolder CreateViewsHolder(int itemIndex)
	{
		var instance = new LeaderboardFriendInfoViewsHolder();
		// Items are marked recyclable, so a holder is reused for other indices as the list
		// scrolls. UpdateViewsHolder must therefore set every view again each time.
		instance.Init(_Params.itemPrefab, itemIndex, isRecyclable: true);
		return instance;
	}

	// Helper that Parses the data from the model and assigns it to the ui elements of the item. It doesn't create or modify game objects in any way.
	// Only works on the items that are currently visible or are about to become visible on scrolling
	protected override void UpdateViewsHolder(LeaderboardFriendInfoViewsHolder newOrRecycled)
	{
		var item = _Params.Data[newOrRecycled.ItemIndex];
		
		// currentScore is passed as prevScore, so the player's row counts up from the last known
		// score to the score in the row.
		newOrRecycled.FriendData.SetDataWithGO(this, item, 0, false, currentScore);


		if (item.UserId == ApplicationManager.Instance.User.UserId)
			newOrRecycled.Background.sprite = _Params.SelfBackgroundImage;
		else
			newOrRecycled.Background.sprite = _Params.NonSelfBackgroundImage;
	}
		/// <summary>
		/// Trims the visible list when the new capacity is below the current count. For example,
		/// capacity 30 with 45 items removes 15 items starting at index 30. A larger capacity adds
		/// nothing.
		/// </summary>
		public void UpdateCapacity(int newCapacity)
		{
				_Params.totalCapacity = newCapacity;
				if (newCapacity < _Params.Data.Count)
				{
						int fromIndex = newCapacity;
						int count = _Params.Data.Count - newCapacity;
						RemoveItems(fromIndex, count, _Params.freezeContentEndEdge);
						_Params.Data.RemoveRange(fromIndex, count);
				}
		}

		protected override void CollectItemsSizes(ItemCountChangeMode changeMode, int count, int indexIfInsertingOrRemoving, ItemsDescriptor itemsDesc)
		{
				base.CollectItemsSizes(changeMode, count, indexIfInsertingOrRemoving, itemsDesc);
		}

		/// <summary>
		/// Stopping the coroutines drops any refill that is still waiting for SPIN_ENDED.
		/// Unsubscribing pairs with OnEnable, so a disabled list ignores events.
		/// </summary>
		public void OnDisable()
		{
				if (ApplicationManager.Instance)
				{
						if (_Params.Data.Count > 0)
						{
								RemoveItems(0, _Params.Data.Count);
								_Params.Data.Clear();
						}

						StopAllCoroutines();
						ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.TOURNAMENT_LEADERBOARD, handleLeaderboardUpdate);
						ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.STATS_UPDATE, statsUpdate);
				}
		}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		StopAllCoroutines();
		if (ApplicationManager.Instance)
		{
			ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.TOURNAMENT_LEADERBOARD, handleLeaderboardUpdate);
			ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.STATS_UPDATE, statsUpdate);
		}
	}

	long currentScore = 0;
	/// <summary>
	/// Keeps currentScore in step with the tournament score for the active key, which the next row
	/// update uses as the starting value of the animation.
	/// </summary>
	private void statsUpdate(object sender, EventArgs ea)
	{
		var tInfo = (ApplicationManager.Instance.User.Tournament != null ? ApplicationManager.Instance.User.Tournament.GetTournamentInfo(TournamentKey) : null);

		if (tInfo != null)
			currentScore = tInfo.CurrentScore;
		else
			Logger.Warn("LeaderboardSRIA.statsUpdate problem with ApplicationManager.Instance.User.Tournament");
	}

	/// <summary>
	/// Unity calls OnEnable before Start, so these handlers are in place before Start requests the
	/// first leaderboard.
	/// </summary>
	public void OnEnable()
	{
		ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.TOURNAMENT_LEADERBOARD, handleLeaderboardUpdate);
		ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.STATS_UPDATE, statsUpdate);
	}

	public long startingScore = 0;

}

// Serializable class so that it shows up in the Inspector
[Serializable]
public class LeaderboardParams : BaseParamsWithPrefabAndData<LeaderboardFriendInfo>
{
	// Additional params you wish to have
	public bool freezeContentEndEdge = false;
	public enum SOURCE
	{
		SELF,
		GLOBAL,
		FRIENDS
	};
	public SOURCE DefaultSource;
	public Sprite SelfBackgroundImage;
	public Sprite NonSelfBackgroundImage;

	public int totalCapacity = 30;

}

public class LeaderboardFriendInfoViewsHolder : BaseItemViewsHolder
{
	public LeaderboardData FriendData;
	public Image Background;
	/// <summary>
	/// Expects a LeaderboardData on the item root and an Image on a child named "Background".
	/// </summary>
	public override void CollectViews()
	{
		base.CollectViews();
		FriendData = root.GetComponent<LeaderboardData>();
		Background = root.Find("Background").GetComponent<Image>();
	}
}
