using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using frame8.Logic.Misc.Other.Extensions;
using System.Collections;
using System.Collections.Generic;
using frame8.Logic.Misc.Visual.UI;
using Pathfinding.Serialization.JsonFx;
using frame8.ScrollRectItemsAdapter.Util.GridView;
using CommonExtensions;

/// <summary>
/// Friends grid that grows Data in pages from the server as the user scrolls, stopping at
/// totalCapacity (-1 means no cap).
/// </summary>
public class GridLayoutFetcher : GridAdapter<GridParams, GridCellViewsHolder> {

    public int preFetchedItemsCount = 3;
    public int totalCapacity = 30;

    public List<FriendInfo> Data { get; private set; }

    bool _Fetching;

    public bool freezeContentEdge;

    public enum API {
        FRIENDS,
        HEART_FRIENDS,
        RECOMMENDED_FRIENDS
    }

    public API DataSource;


    protected override void Awake() {

        Data = new List<FriendInfo>();

        // This must be called BEFORE Awake(), where it's initialized 
        base.Awake();
    }

    protected override void Start() {

        base.Start();
    }

    /// <summary> Overloading it because we're keeping the size always fixed </summary>
    public override void Refresh(bool contentPanelEndEdgeStationary, bool keepVelocity = false) {

        // Cell count always mirrors Data, and the caller's edge flag is ignored in favour of
        // freezeContentEdge.
        _CellsCount = Data.Count;

        base.Refresh(freezeContentEdge, keepVelocity);
    }

    protected override void UpdateCellViewsHolder(GridCellViewsHolder viewsHolder) {

        var model = Data[viewsHolder.ItemIndex];
        viewsHolder.friendData.SetDataWithRun(model);
        // Cells are recycled, so the old click listener is removed to keep one dialog per click
        // for the current model.
        viewsHolder.Button.onClick.RemoveAllListeners();
        viewsHolder.Button.onClick.AddListener(() => {

            Dictionary<string, object> viewData = new Dictionary<string, object>{
                {"winner", model},
                {"winner_profile_pic", viewsHolder.friendData.ProfilePic.GetComponent<Image>()}
            };

            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.RECENT_WINNER, viewData);
        });
    }


    /// <summary>This also accounts for the possibility that the items have been deleted, modified, added or moved from the first time we fetched them from the server</summary>
    private bool IsRequestStillValid(int itemIndex, int itemIdexAtRequest, string imageURLAtRequest) {
        return _CellsCount > itemIndex && itemIdexAtRequest == itemIndex;
    }

    protected override void Update() {

        base.Update();

        // When enabled, we make sure we have <preFetchedItemsCount> items pre-fetched. When needed, we do this by spawning a coroutine and waiting for their meta data to arrive from the server

        if (_Fetching)
            return;

        // With no visible cells, -1 makes the distance equal Data.Count, so an empty grid fetches
        // at once.
        int lastVisibleItemGlobalIndex = -1;

        if (_VisibleItemsCount > 0) {
            int lastVisibleItemIndex = GetNumVisibleCells() - 1;
            var viewsHolder = GetCellViewsHolder(lastVisibleItemIndex);
            lastVisibleItemGlobalIndex = GetCellViewsHolderIfVisible(viewsHolder.ItemIndex).ItemIndex;
        }

        // Example: 10 items, last visible index 8, distance 1; below preFetchedItemsCount 3, so it
        // asks for up to 13, capped by totalCapacity.
        int lastVisibleItemDistanceToLatest = Data.Count - (lastVisibleItemGlobalIndex + 1);

        if (lastVisibleItemDistanceToLatest < preFetchedItemsCount) {
            int count = Data.Count + preFetchedItemsCount;

            if (totalCapacity > -1) {
                count = Mathf.Min(count, totalCapacity);
            }

            if (count > Data.Count) {
                StartPreFetching(count - Data.Count);
            }
        }
    }

    private void StartPreFetching(int additionalItems) {

        _Fetching = true;
        StartCoroutine(FetchItemModelsFromServer(additionalItems, OnPreFetchingFinished));
    }

    private void OnPreFetchingFinished(FriendInfo[] models) {

        Data.AddRange(models);

        Refresh(freezeContentEdge, false);

        // The flag clears only after Refresh, so Update cannot start a second fetch against a
        // stale cell count.
        _Fetching = false;
    }

    private IEnumerator FetchItemModelsFromServer(int count, Action<FriendInfo[]> onDone) {

        Logger.Warn("Fetching " + count + " from server...");
        Logger.Warn("Fetch: startIdx: " + Data.Count + " endIdx: " + (Data.Count + count - 1));

        // RECOMMENDED_FRIENDS sends no request and waits on LAST_EVENT.
        Constants.EVENT_TYPE eventType = Constants.EVENT_TYPE.LAST_EVENT;

        switch (DataSource) {

            case API.FRIENDS:
                Singleton<ApplicationManager>.Instance.API.GETFRIENDSOFFRIEND(Singleton<ApplicationManager>.Instance.User.UserId, Data.Count, count);
                eventType = Constants.EVENT_TYPE.USER_PROFILE_FRIENDS;
                break;

            case API.HEART_FRIENDS:
                Singleton<ApplicationManager>.Instance.API.GETGIFTINGFRIENDS(Constants.CURRENCY.HEARTS, Data.Count, count);
                eventType = Constants.EVENT_TYPE.GIFTING_FRIENDS;
                break;

            case API.RECOMMENDED_FRIENDS:
                break;
        }
        SubscribeAsync subAsync = new SubscribeAsync(eventType);
        yield return subAsync.Fire();

        // If no data arrives, the list ends as on an empty page and onDone is called with no
        // models, so _Fetching clears.
        if (subAsync.Data == null) {
            totalCapacity = Data.Count;
            onDone(new FriendInfo[0]);
        } else {
            JSONArray resp = subAsync.Data["friends"].AsArray;
            int size = resp.Count;

            //end of list api sucks to determine
            if (subAsync.Data["next_start"].AsInt64 == -1 || size == 0 || size < count) {
                totalCapacity = Data.Count + size;
            }

            FriendInfo[] models = new FriendInfo[size];
            for (int i = 0; i < size; i++) {
                JSONNode item = resp[i];
                models[i] = new FriendInfo(item);
            }

            onDone(models);
        }
    }
}
