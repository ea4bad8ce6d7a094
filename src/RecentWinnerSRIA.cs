/*
 * A recycling list of LobbyLayoutItem entries whose holders each cache a RecentWinnerData
 * component from the prefab root. UpdateItems appends models, then a coroutine waits for the
 * adapter to initialize before inserting only the entries it does not hold yet. UpdateCapacity
 * trims the adapter and the list together from the end. Item sizes come from the base
 * CollectItemsSizes.
 */
using System;
using System.Collections;
using frame8.ScrollRectItemsAdapter.Util;
using frame8.Logic.Misc.Visual.UI;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using frame8.Logic.Misc.Other;
using UnityEngine.UI;
using UnityEngine;
using frame8.Logic.Misc.Other.Extensions;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;

[System.Serializable]
public class RecentWinnerParams : BaseParamsWithPrefabAndData<LobbyLayoutItem>
{ 
    public int totalCapacity = 0;
    public bool freezeContentEndEdge = false;
}

public class RecentWinnerViewsHolder : BaseItemViewsHolder
{
    public RecentWinnerData WinnerData;

    public override void CollectViews()
	{
		base.CollectViews();
        // Null if the prefab root has no RecentWinnerData.
        WinnerData = root.GetComponent<RecentWinnerData>();
    }
}

public class RecentWinnerSRIA : SRIA<RecentWinnerParams, RecentWinnerViewsHolder>
{
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Appends to Data and inserts the items the adapter does not yet hold after initialization.
    /// </summary>
    public void UpdateItems(List<LobbyLayoutItem> lobbyitems)
    {
		_Params.Data.AddRange(lobbyitems);
        _Params.totalCapacity = _Params.Data.Count;
		StartCoroutine(_UpdateItems());
    }

	IEnumerator _UpdateItems()
	{
		// InsertItems runs only after the adapter reports Initialized.
		yield return new WaitUntil(() => Initialized);

		// For example, with 3 adapter items and 7 in Data, this inserts 4 at index 3.
		int currentCount = GetItemsCount();
		if(_Params.Data.Count > currentCount)
			InsertItems(currentCount, _Params.Data.Count - currentCount, false, true);
		yield return null;
	}

	protected override void Update()
    {
        base.Update();
    }

    protected override void CollectItemsSizes(ItemCountChangeMode changeMode, int count, int indexIfInsertingOrRemoving, ItemsDescriptor itemsDesc)
    {
        base.CollectItemsSizes(changeMode, count, indexIfInsertingOrRemoving, itemsDesc);
    }

    protected override RecentWinnerViewsHolder CreateViewsHolder(int itemIndex)
    {
        var instance = new RecentWinnerViewsHolder();
        instance.Init(_Params.itemPrefab, itemIndex);
        return instance;
    }

    protected override void UpdateViewsHolder(RecentWinnerViewsHolder newOrRecycled)
    {        
        // Reading Data at ItemIndex requires Data to cover every bound index, which holds while
        // shrinking goes through UpdateCapacity.
        LobbyLayoutItem model = _Params.Data[newOrRecycled.ItemIndex];
    }

    /// <summary>
    /// A larger capacity only stores the number. Data of 10 with capacity 6 removes 4 adapter items
    /// at index 6, then the same range from Data.
    /// </summary>
    public void UpdateCapacity(int newCapacity)
	{
		_Params.totalCapacity = newCapacity;
		if (newCapacity < _Params.Data.Count)
		{
			int idx = newCapacity;
			int itemsToRemoveCount = _Params.Data.Count - newCapacity;
			RemoveItems(idx, itemsToRemoveCount, _Params.freezeContentEndEdge);
			_Params.Data.RemoveRange(idx, itemsToRemoveCount);
		}
	}
}
