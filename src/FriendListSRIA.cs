using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using frame8.ScrollRectItemsAdapter.Util;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using CommonExtensions;

#region Model
[System.Serializable]
public class FriendInfoParams : BaseParamsWithPrefabAndData<FriendInfo>
{
	public bool freezeContentEndEdge;
	public GameObject Loader;
	// IMPORTANT: some sane amount. If too big, it would take a long time for Unity to serialize/synchronize it when entering/exiting playmode
	public int totalCapacity = -1; // set this to a value greater than -1 to limit the number of items (for quick test purposes etc)
	public int preFetchedItemsCount = 5; // how many more items to fetch when we reach the current end
	[HideInInspector]
	public List<long> AlreadySentUserIds = new List<long>();
	public float FadeDuration = 0.5f;
	public Ease FadeEase = Ease.OutExpo;
}
#endregion

#region ViewsHolder
/// <summary>
/// Its root needs both FriendData and a CanvasGroup. The CanvasGroup is used to fade the row in.
/// </summary>
public class FriendInfoViewsHolder : BaseItemViewsHolder
{
	public FriendData FriendData;
	public CanvasGroup cvg;

	public override void CollectViews()
	{
		base.CollectViews();
		FriendData = root.GetComponent<FriendData>();
		cvg = root.GetComponent<CanvasGroup>();
	}
}
#endregion

#region Adapter
/// <summary>
/// A fetch-based adapter (works similar to an infinite scroll implementation).<para/>
/// Friends are fetched from the server in batches, using coroutines, when the end of the list is approached.
/// </summary>
public class FriendListSRIA : SRIA<FriendInfoParams, FriendInfoViewsHolder>
{
	/// <summary>
	/// Must be set before fetching in FRIENDS mode. While it is -1, the fetch stops with only a
	/// warning.
	/// </summary>
	public long UserId = -1;
	public enum API
	{
		FRIENDS,
		HEART_FRIENDS,
		RECENT_WINNER
	}
	public API DataSource;

	bool _Fetching;
	[HideInInspector]
	public bool FetchRequested;

	/// <summary>
	/// Virtual method called once, from <see cref="SRIA.Awake"/>. Used to initialize things, like caching components.<para/>
	/// However, you should implement almost all initializations in <see cref="Start"/> instead, because <see cref="BaseParamsWithPrefab.itemPrefab"/> is assigned by its client after just instantiating the game object, which precedes the invocation of this method.<para/>
	/// IMPORTANT: it is recommended to use this for initializations instead of the Unity <see cref="Awake"/> method because it could happen that the client of SRIA accesses the adapter before OnEnable/Awake are invoked on the adapter's game object
	/// </summary>
	protected override void Awake()
    {
		base.Awake();
    }

	protected override void Start()
    {
		// Calling this initializes internal data and prepares the adapter to handle item count changes
		base.Start();
		// Each start begins with no capacity limit. The limit is set later, when the server shows
		// the list has ended.
		_Params.totalCapacity = -1;
	}
	protected override void Update()
	{
		base.Update();
		if (!FetchRequested)
			return;

		if (_Fetching) // already fetching
			return;

		int prefIndex = -1;
		if (_VisibleItemsCount > 0)
			prefIndex = _VisibleItems[_VisibleItemsCount - 1].ItemIndex;

		// Same prefetch rule as the invite grid. For example, 5 items with the last visible index
		// 2 gives 5 - 3 = 2 < 5, so 5 more are requested, starting at offset 5.
		if (_Params.Data.Count - (prefIndex + 1) < _Params.preFetchedItemsCount)
		{
			int itemCount = _Params.Data.Count + _Params.preFetchedItemsCount;
			if (_Params.totalCapacity > -1)
				itemCount = Mathf.Min(itemCount, _Params.totalCapacity);

			if (itemCount > _Params.Data.Count)
				StartPreFetching(itemCount - _Params.Data.Count);
		}
	}

	protected override FriendInfoViewsHolder CreateViewsHolder(int itemIndex)
    {
		FriendInfoViewsHolder instance = new FriendInfoViewsHolder();

		// Instantiate the item's prefab
		instance.Init(_Params.itemPrefab, itemIndex, true, true);

		return instance;
    }

	protected override void UpdateViewsHolder(FriendInfoViewsHolder newOrRecycled)
    {
        FriendInfo model = _Params.Data[newOrRecycled.ItemIndex];
		newOrRecycled.FriendData.SetDataWithGO(this, model);

		switch (DataSource)
		{
			case API.FRIENDS:
				newOrRecycled.FriendData.UpdateUI(true, false);
				newOrRecycled.FriendData.LinkProfile();
				break;
			case API.HEART_FRIENDS:
				// Heart rows take the ids that have already received a gift, so those rows can
				// show a sent state.
				newOrRecycled.FriendData.UpdateUI(false, true, _Params.AlreadySentUserIds);
				newOrRecycled.FriendData.UpdateHeartNonEssentialButtons(_Params.AlreadySentUserIds);
				break;
			default:
				break;
		}

		// Fades every new or recycled row to full opacity.
		newOrRecycled.cvg.DOFade(1, _Params.FadeDuration).SetEase(_Params.FadeEase).Play();
    }

	public void UpdateCapacity(int newCapacity)
    {
		_Params.totalCapacity = newCapacity;
		// Lowering the capacity below the loaded count removes the extra items from the end.
		if (newCapacity > -1 && newCapacity < _Params.Data.Count)
        {
			int removeFrom = newCapacity;
			int removeCount = _Params.Data.Count - newCapacity;
			RemoveItems(removeFrom, removeCount, _Params.freezeContentEndEdge);
			_Params.Data.RemoveRange(removeFrom, removeCount);
		}
    }

    protected override void CollectItemsSizes(ItemCountChangeMode changeMode, int count, int indexIfInsertingOrRemoving, ItemsDescriptor itemsDesc)
    {
        base.CollectItemsSizes(changeMode, count, indexIfInsertingOrRemoving, itemsDesc);
    }

    void StartPreFetching(int additionalItems)
    {
        _Fetching = true;

        StartCoroutine(FetchItemModelsFromServer(additionalItems, OnPreFetchingFinished));
    }

    public void OnDisable()
    {
        if (_Params != null && _Params.Data != null)
        {
            // The views are removed before Data is cleared, so the adapter never holds more items
            // than Data. The next enable starts from offset 0.
            RemoveItems(0, _Params.Data.Count, false, false);
            _Params.Data.Clear();
            _Params.totalCapacity = -1;
        }
        FetchRequested = false;
        _Fetching = false;
        StopAllCoroutines();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();
    }

    void OnPreFetchingFinished(FriendInfo[] models)
    {
        // Append the new items
        var len = _Params.Data.Count;
        _Params.Data.AddRange(models);

        InsertItems(len, models.Length, false, true);

        _Fetching = false;
    }

    /// <summary>
    /// Fetches the next batch of friends from the server
    /// </summary>
    /// <param name="count"></param>
    /// <param name="onDone"></param>
    /// <returns></returns>
    IEnumerator FetchItemModelsFromServer(int count, System.Action<FriendInfo[]> onDone)
    {
        Logger.Warn($"Fetching {count} from server...");
        Logger.Warn($"Fetch: startIdx: {_Params.Data.Count} endIdx: {_Params.Data.Count + count - 1}");

        var eType = Constants.EVENT_TYPE.LAST_EVENT;
        switch (DataSource)
        {
	        case API.FRIENDS:
		        if (UserId == -1)
		        {
			        Logger.Warn("BAD USERID TO FETCH: " + UserId);
			        // Leaving here never calls onDone, so _Fetching stays true until the component
			        // is disabled or destroyed.
			        yield break;
		        }
		        // The server is asked by offset and count: offset is the number already loaded,
		        // count is the batch size.
		        Singleton<ApplicationManager>.Instance.API.GETFRIENDSOFFRIEND(UserId, _Params.Data.Count, count);
		        eType = Constants.EVENT_TYPE.USER_PROFILE_FRIENDS;
		        break;
	        case API.HEART_FRIENDS:
		        Singleton<ApplicationManager>.Instance.API.GETGIFTINGFRIENDS(Constants.CURRENCY.HEARTS, _Params.Data.Count, count);
		        eType = Constants.EVENT_TYPE.GIFTING_FRIENDS;
		        break;
	        // RECENT_WINNER sends no request and still waits on LAST_EVENT.
	        case API.RECENT_WINNER:
		        break;
	        default:
		        break;
        }
        var subs = new SubscribeAsync(eType);
        yield return subs.Fire();
        _Params.Loader.SetActive(false);

        if (subs.Data != null)
        {
	        JSONArray friendArray = subs.Data["friends"].AsArray;
	        int neededCount = friendArray.Count;
	        // The list has ended if next_start is -1 or the batch is short. The capacity is then
	        // frozen at the final total, which stops further prefetching. For example, 10 loaded
	        // plus 3 returned when 5 were asked gives capacity 13.
	        if (subs.Data["next_start"].AsInt64 == -1 || neededCount == 0 || neededCount < count)
	        {
		        _Params.totalCapacity = _Params.Data.Count + neededCount;
	        }

	        if (DataSource == API.HEART_FRIENDS)
	        {
		        JSONArray alreadySentArray = subs.Data["already_sent"].AsArray;
		        if(alreadySentArray.Count > 0)
		        {
			        for (int j = 0; j < alreadySentArray.Count; j++)
			        {
				        // Ids are only appended, so repeated pages can add duplicates. The list is
				        // emptied only when the params are rebuilt.
				        _Params.AlreadySentUserIds.Add(alreadySentArray[j]["user_id"].AsInt64);
			        }
		        }
	        }
			// When the batch is empty, onDone is skipped and _Fetching stays true until the list is
			// disabled, but the capacity limit already blocks any further fetch.
			if(neededCount > 0)
            {
				FriendInfo[] nextBatch = new FriendInfo[neededCount];
				for (int i = 0; i < neededCount; i++)
				{
					var friend = friendArray[i];
					nextBatch[i] = new FriendInfo(friend);
				}
				onDone(nextBatch);
			}
			
        }
    }

    public void OnEnable()
    {
        // The loader shows on enable and is hidden once a response arrives.
        _Params.Loader.SetActive(true);
    }
}
#endregion
