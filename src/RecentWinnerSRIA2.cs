/*
 * Shows an endlessly paging list of recent winners, either global wins or wins for the tournament
 * named by TournamentKey. On every frame, Update checks how many loaded items lie past the last
 * visible one; when fewer than preFetchedItemsCount remain, StartPreFetching runs a coroutine that
 * requests the next page. The response is turned into RecentWinnerInfo models, which
 * OnPreFetchingFinished appends to the data list and inserts as views at the end. _Fetching keeps
 * only one request in flight, and FetchRequested gates fetching as a whole. The paging position
 * (next offset, total capacity) lives in the params object, so it persists across disable and
 * enable cycles.
 */
using Facebook.Unity;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[Serializable]
public class RecentWinner2Params : frame8.ScrollRectItemsAdapter.Util.BaseParamsWithPrefabAndData<FriendInfo>
{
    public bool freezeContentEndEdge;
    /// <summary>
    /// Chooses which response fields drive paging: offset and next_offset, which end fetching
    /// outright, or next_start, which caps totalCapacity instead.
    /// </summary>
    public bool TrackTimestamp;
    /// <summary>
    /// -1 means no known end; in next_start mode it becomes the number of items loaded when the
    /// server signals the last page, and Update never targets more.
    /// </summary>
    public int totalCapacity = -1;
    /// <summary>
    /// Number of unloaded items Update keeps ahead of the last visible one; also the page size
    /// requested for global (non-tournament) winners.
    /// </summary>
    public int preFetchedItemsCount = 5;
    /// <summary>
    /// Seconds waited by StartAutoScroller: startDelay once after data first arrives, then
    /// cycleDelay before each step.
    /// </summary>
    public int startDelay = 10;
    public int cycleDelay = 5;

    [HideInInspector]
    public long CurrentTimestampOffset;

    [HideInInspector]
    public long NextTimestampOffset;

    public GameObject Loader;
}

public class RecentWinner2ViewsHolder : BaseItemViewsHolder
{
    public RecentWinnerData Winner;
    public override void CollectViews()
    {
        base.CollectViews();

        // Each item's display component sits on the prefab root and is filled in
        // UpdateViewsHolder.
        Winner = root.GetComponent<RecentWinnerData>();
    }
}

public class RecentWinnerSRIA2 : SRIA<RecentWinner2Params, RecentWinner2ViewsHolder>
{
    public enum API
    {
        RECENT_WINNER
    }

    public enum WINTYPE
    {
        MEGA_WIN,
        BIG_WIN,
        MERGED_MEGA_WIN
    }

    /// <summary>
    /// Set by StartPreFetching and cleared by OnPreFetchingFinished or OnDisable; while it is set,
    /// Update issues no further requests.
    /// </summary>
    bool _Fetching = false;

    public API DataSource;
    public WINTYPE WinType;

    public string TournamentKey = string.Empty;

    private Coroutine AutoScrollerCoroutine;
    /// <summary>
    /// Lets OnEnable refresh views only on a re-enable, not on the first enable.
    /// </summary>
    private bool wasDisabled;

    [HideInInspector]
    public bool FetchRequested;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();

        _Params.totalCapacity = -1;
        _Params.NextTimestampOffset = 0;
        _Params.CurrentTimestampOffset = 0;
    }

    void OnEnable()
    {
        if (wasDisabled)
        {
            Refresh();
        }

        if (AutoScrollerCoroutine != null)
        {
            StopCoroutine(AutoScrollerCoroutine);
        }

        // Resumes fetching, which OnDisable turned off; the Loader shows until
        // FetchItemModelsFromServer finishes its next request.
        FetchRequested = true;

        if (_Params.Data.Count == 0)
            _Params.Loader.SetActive(true);

        wasDisabled = false;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        // The coroutine handle is stopped but not cleared, so stopping it again later does no
        // harm.
        if (AutoScrollerCoroutine != null)
        {
            StopCoroutine(AutoScrollerCoroutine);
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        if (AutoScrollerCoroutine != null)
        {
            StopCoroutine(AutoScrollerCoroutine);
        }
    }

    public IEnumerator StartAutoScroller()
    {
        // Waits for the first page, then steps the list forward by one item every cycleDelay,
        // wrapping to the start once the end is in view.
        yield return new WaitWhile(() =>
        {
            return _Params.Data.Count <= 0;
        });

        yield return new WaitForSeconds(_Params.startDelay);
        while (true)
        {
            yield return new WaitForSeconds(_Params.cycleDelay);
            // A step happens only when is_rectTransformsOverlap reports the scroll view against
            // the main camera.
            if (CommonExtensions.CommonExtensions.is_rectTransformsOverlap(Parameters.ScrollViewRT, Camera.main, null))
            {
                var vh = GetItemViewsHolder(0);
                // With 10 items and 4 visible, a first visible index of 3 gives 3+4<10, so it
                // scrolls to 4; an index of 6 gives 10, not less than 10, so it wraps to 0.
                int ind = (vh.ItemIndex + VisibleItemsCount < _Params.Data.Count) ? vh.ItemIndex + 1 : 0;
                SmoothScrollTo(ind);
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        if (!FetchRequested)
            return;

        if (_Fetching)
        {
            return;
        }

        // Stays -1 when nothing is visible, so the check below treats every loaded item as unseen.
        int lastItemIndex = -1;
        if (_VisibleItemsCount > 0)
        {
            lastItemIndex = _VisibleItems[_VisibleItemsCount - 1].ItemIndex;
        }

        // if data.Count > lastItemIndex, data of items that are being to be displayed are not available, so request them!
        if (_Params.Data.Count - (lastItemIndex + 1) < _Params.preFetchedItemsCount)
        {
            // Example: with 12 items loaded, last visible index 8 and a prefetch of 5, 12-9=3<5,
            // so the target is 17; a totalCapacity of 15 trims this to 15, and 3 more items are
            // requested.
            int numItemsToBeFetched = _Params.Data.Count + _Params.preFetchedItemsCount;
            if (_Params.totalCapacity > -1)
            {
                numItemsToBeFetched = Mathf.Min(numItemsToBeFetched, _Params.totalCapacity);
            }
            if (numItemsToBeFetched > _Params.Data.Count)
            {
                StartPreFetching(numItemsToBeFetched - _Params.Data.Count);
            }
        }
    }

    protected override RecentWinner2ViewsHolder CreateViewsHolder(int itemIndex)
    {
        var inst = new RecentWinner2ViewsHolder();
        inst.Init(_Params.itemPrefab, itemIndex, true, true);
        return inst;
    }

    protected override void UpdateViewsHolder(RecentWinner2ViewsHolder newOrRecycled)
    {
        int itemIndex = newOrRecycled.ItemIndex;

        // A views holder can point past the loaded data, for example while items are still being
        // inserted; it is left as it is.
        if (itemIndex >= _Params.Data.Count)
        {
            return;
        }

        // The cast holds because FetchItemModelsFromServer only creates RecentWinnerInfo models.
        RecentWinnerInfo winnerInfo = (RecentWinnerInfo)_Params.Data[itemIndex];

        newOrRecycled.Winner.SetRecentWinnerData(this, winnerInfo);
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
        FetchRequested = false;

        _Fetching = false;
        // Stopping all coroutines also drops any request still in flight, so _Fetching is cleared
        // above to let a fetch start after re-enable.
        StopAllCoroutines();
        
        wasDisabled = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();
    }

    void OnPreFetchingFinished(FriendInfo[] models)
    {
        // start inserting the items right at the end, don't fire any model/views refresh
        int insertAtIndex = _Params.Data.Count;
        // The data has to be appended before InsertItems, so that UpdateViewsHolder finds models
        // for the new indices.
        _Params.Data.AddRange(models);
        InsertItems(insertAtIndex, models.Length, false, true);

        _Fetching = false;
    }

    /// <summary>
    /// count is used only for the end test in next_start mode; the request itself asks for
    /// preFetchedItemsCount global items, or 10 tournament items.
    /// </summary>
    IEnumerator FetchItemModelsFromServer(int count, Action<FriendInfo[]> onDone)
    {
        var eventId = Constants.EVENT_TYPE.RECENT_WINNERS;
        string url = string.Empty;
        SubscribeAsync subscribe = null;

        if (WinType == WINTYPE.MEGA_WIN || WinType == WINTYPE.BIG_WIN || WinType == WINTYPE.MERGED_MEGA_WIN)
        {
            if (TournamentKey == string.Empty)
            {
                // With no next page, subscribe stays null and nothing is appended.
                if (_Params.NextTimestampOffset != -1)
                {
                    url = Singleton<ApplicationManager>.Instance.API.GETRECENTWINNERS(WinType.ToString().ToLower(), _Params.NextTimestampOffset, _Params.preFetchedItemsCount);
                    subscribe = new SubscribeAsync(eventId, url);
                    yield return subscribe.Fire();
                }
            }
            else
            {
                eventId = Constants.EVENT_TYPE.RECENT_TOURNAMENT_SPINS;
                if (_Params.NextTimestampOffset != -1)
                {
                    url = Singleton<ApplicationManager>.Instance.API.GETRECENTTOURNAMENTWINS(WinType.ToString().ToLower(), TournamentKey, _Params.NextTimestampOffset, 10);
                    subscribe = new SubscribeAsync(eventId, url);
                    yield return subscribe.Fire();
                }
            }
        }

        // The Loader is hidden whether or not a request was made.
        _Params.Loader.SetActive(false);

        if (subscribe != null && subscribe.Data != null)
        {
            JSONArray itemsJsonArray = subscribe.Data["items"].AsArray;
            int responseItemsCount = itemsJsonArray.Count;

            if (_Params.TrackTimestamp)
            {
                _Params.CurrentTimestampOffset = subscribe.Data["offset"].AsInt64;
                _Params.NextTimestampOffset = subscribe.Data["next_offset"].AsInt64;

                // The last page, or a short one, ends fetching until OnEnable sets FetchRequested
                // again.
                if (_Params.NextTimestampOffset == -1 || responseItemsCount == 0 || responseItemsCount < _Params.preFetchedItemsCount)
                {
                    FetchRequested = false;
                }
            }
            else
            {
                _Params.NextTimestampOffset = subscribe.Data["next_start"].AsInt64;

                if (subscribe.Data["next_start"].AsInt64 == -1 || responseItemsCount == 0 || responseItemsCount < count)
                {
                    // Example: 20 loaded, count 5, 3 returned gives a capacity of 23; Update's
                    // target min(28, 23) then equals the loaded count, so no more requests follow.
                    _Params.totalCapacity = _Params.Data.Count + responseItemsCount;
                }
            }



            if (responseItemsCount > 0)
            {
                FriendInfo[] modelsArray = new FriendInfo[responseItemsCount];
                for (int i = 0; i < responseItemsCount; ++i)
                {
                    JSONNode node = itemsJsonArray[i];
                    // The flag tells RecentWinnerInfo whether the node came from the tournament
                    // endpoint.
                    if (TournamentKey == string.Empty)
                    {
                        modelsArray[i] = new RecentWinnerInfo(node, false);
                    }
                    else
                    {
                        modelsArray[i] = new RecentWinnerInfo(node, true);
                    }
                }

                // notify the SRIA to use them
                onDone(modelsArray);
            }
        }
    }

    bool IsRequestStillValid(int itemIndex, int itemIdexAtRequest, string imageURLAtRequest)
    {
        // True only if the index is still in range, matches the index captured earlier, and that
        // item's Photo still equals the captured URL.
        return _Params.Data.Count > itemIndex && itemIdexAtRequest == itemIndex && imageURLAtRequest == _Params.Data[itemIndex].Photo;
    }
}
