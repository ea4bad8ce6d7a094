using System;
using System.Collections;
using System.Collections.Generic;
using frame8.Logic.Misc.Visual.UI;
using frame8.ScrollRectItemsAdapter.Util;
using TMPro;
using UnityEngine;

/// <summary>
/// Scroll list that appends items in batches as the user nears the end, up to an optional capacity.
/// </summary>
public class VerticalListFetcher : frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter.SRIA<MyParams, MyItemViewsHolder> {
	private bool _Fetching;

	protected override void Awake () {
		base.Awake ();
	}

	protected override void Start () {
		base.Start ();
	}

	protected override void Update () {
		base.Update ();
		// One fetch at a time; the flag is cleared only when the fetched batch has been inserted.
		if (_Fetching) return;

		// With nothing visible, -1 makes every item in Data count as not yet created.
		int lastVIIndex = -1;
		if (_VisibleItemsCount > 0) {
			lastVIIndex = _VisibleItems[_VisibleItemsCount - 1].ItemIndex;
		}

		// Example: 20 items in Data with item 17 the last visible gives 2 not yet shown.
		var itemsNotCreatedCount = _Params.Data.Count - (lastVIIndex + 1);
		if (itemsNotCreatedCount < _Params.preFetchedItemsCount) {
			// Example: 20 items and a pre-fetch count of 5 asks for 25, cut down to totalCapacity
			// unless it is -1.
			var newItemsCountDesired = _Params.Data.Count + _Params.preFetchedItemsCount;
			if (_Params.totalCapacity > -1) {
				newItemsCountDesired = Mathf.Min (newItemsCountDesired, _Params.totalCapacity);
			}

			// Stops fetching once capacity is reached, since the desired count no longer exceeds
			// Data.
			if (newItemsCountDesired > _Params.Data.Count) {
				StartPreFetching (newItemsCountDesired - _Params.Data.Count);
			}
		}
	}

	protected override void CollectItemsSizes (frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter.ItemCountChangeMode changeMode,
		int count, int indexIfInsertingOrRemoving, frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter.ItemsDescriptor itemsDesc) {
		base.CollectItemsSizes (changeMode, count, indexIfInsertingOrRemoving, itemsDesc);
	}

	protected override MyItemViewsHolder CreateViewsHolder (int itemIndex) {
		var instance = new MyItemViewsHolder ();
		instance.Init (_Params.itemPrefab, itemIndex, true);
		return instance;
	}

	protected override void UpdateViewsHolder (MyItemViewsHolder newOrRecycled) {
		var model = _Params.Data[newOrRecycled.ItemIndex];
		// The three labels show the 1-based row number; the model read above is not used.
		newOrRecycled.Profile_1_Text.text = "Name " + (newOrRecycled.ItemIndex + 1);
		newOrRecycled.Profile_2_Text.text = "Name " + (newOrRecycled.ItemIndex + 1);
		newOrRecycled.Profile_3_Text.text = "Name " + (newOrRecycled.ItemIndex + 1);
	}

	/// <summary>
	/// Sets a new cap and trims items past it at once; raising the cap lets later fetches continue.
	/// </summary>
	public void UpdateCapacity (int newCapacity) {
		_Params.totalCapacity = newCapacity;

		if (newCapacity > -1 && newCapacity < _Params.Data.Count) {
			var fromIdx = newCapacity;
			var count = _Params.Data.Count - newCapacity;
			var freezeEndEdge = _Params.freezeContentEndEdge;
			_Params.Data.RemoveRange (fromIdx, count);
			RemoveItems (fromIdx, count, freezeEndEdge, false);
		}
	}
	
	#region pre-fetching

	private void StartPreFetching (int additionalItems) {
		_Fetching = true;

		// Simulate a "long" time for fetching the items from the server
		StartCoroutine (FetchItemModelsFromServer (additionalItems, newModels => {
			OnPreFetchingFinished (newModels);
		}));
	}

	void OnPreFetchingFinished (FriendInfo[] models) {
		// Insert position is the old end of the list, taken before the new models are added.
		int i = _Params.Data.Count;
		_Params.Data.AddRange (models);

		// Because we added items at the end of the current list,
		// and we want the content to keep moving at the same speed when dragging
		// (while the user is dragging), we have to tell the manager 
		// to insert <count> items at index, but to freeze the viewport position
		// This is possible via the freezeContentEndEdgeField
		InsertItems (i, models.Length, _Params.freezeContentEndEdge, true);

		_Fetching = false;
	}

	/// <summary>
	/// Simulates fetching the models from a server, or a resources file, or a database, a download link...
	/// </summary>
	IEnumerator FetchItemModelsFromServer (int count, Action<FriendInfo[]> onDone) {
		Logger.Warn ($"Fetching {count} from server...");
		// Unlike Update, this starts at 0 when nothing is visible; it feeds only the log line
		// below.
		int lastVisibleRawIdx = 0;
		if (_VisibleItemsCount > 0) {
			lastVisibleRawIdx = _VisibleItems[_VisibleItemsCount - 1].ItemIndex;
		}

		// Logs the row index times three, for rows holding three profiles: row 4 gives 14.
		Logger.Warn ($"lastIdx: {lastVisibleRawIdx} lastActualIdx: {(lastVisibleRawIdx + 1) * 3 - 1}");
		yield return new WaitForSeconds (1f);

		var items = new FriendInfo[count];
		for (int i = 0; i < count; i++) {
			items[i] = new FriendInfo ();
			items[i].DisplayName = "Item got at " + DateTime.Now.ToString ("hh:mm:ss");
		}

		// The callback runs after the one-second wait, in the coroutine, so _Fetching stays true
		// until then.
		onDone (items);
	}

	#endregion
}

[Serializable]
public class MyParams : BaseParamsWithPrefabAndData<FriendInfo> {
	/// <summary>
	/// Enter how many items should be appended at the end.
	/// <para>Enter how many items should be appended at the end.</para>
	/// E.g. set this value to 2 and, when the remaining non-processed items count is lower than 2,
	/// the adapter will call FetchItemModelsFromServer and then call OnPreFetchingFinished,
	/// where you can insert the new items in the Data list.
	/// When that happens, the manager will take care of creating the new items (not their view holders,
	/// but their non-existing sizes, to accommodate for the new items)
	/// </summary>
	public int preFetchedItemsCount = 0;


	/// <summary>
	/// <para>
	/// When the adapter reaches the end of available items, it stops;
	/// So the real scroll view capacity is preFetchedItemsCount<totalCapacity</para>
	///
	/// <para>
	/// Set to -1 if while fetching <preFetchedItemsCount> items, the adapter shouldn't check for a capacity limit
	/// </para>
	/// </summary>
	[Tooltip ("Set to -1 if while fetching <preFetchedItemsCount> items, the adapter shouldn't check for a capacity limit")]
	public int totalCapacity;


	public bool freezeContentEndEdge = false;
}
