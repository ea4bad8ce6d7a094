/*
 * Drives a recycling scroll list of drop-down entries and fills each row's text from the params'
 * Data list by item index. New entries are appended to Data and then inserted into the adapter by
 * a coroutine once initialization is done. _InsertedCount tracks how many rows the adapter already
 * holds. The selection is the row nearest the viewport centre.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using frame8.Logic.Misc.Other.Extensions;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;
using frame8.Logic.Misc.Visual.UI;


/// <summary>
/// Scroll adapter that shows <see cref="DropDownItemModel"/> entries using <see cref="DropDownItemViewsHolder"/>
/// </summary>
public class DropDownListSRIA : SRIA<DropDownListParams, DropDownItemViewsHolder>
{
	#region Initialization
	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();
	}

	public DropDownItemModel GetSelectedItem()
    {
		float distanceForDesiredItemPositionFromViewportStart;
		// Viewport point (0.5, 0.5) is the centre, so the selected item is the row closest to the
		// middle of the view.
		var closestItem = GetViewsHolderOfClosestItemToViewportPoint(.5f, .5f, out distanceForDesiredItemPositionFromViewportStart);
		return _Params.Data[closestItem.ItemIndex];
    }

    public void ResetToValidTarget()
    {
        if (_VisibleItemsCount == 0)
            return;

        if (IsDragging)
            return;

		// Middle of the visible rows; for example, 5 visible gives position 2, and its ItemIndex
		// maps back into Data.
		int mid = _VisibleItemsCount / 2;
		var vh = _VisibleItems[mid];
		var current = _Params.Data[vh.ItemIndex];
        if (current.Value == string.Empty && current.AdditionalData == string.Empty)
        {
            // Walks back from the blank row to the first earlier entry with text; if there is
            // none, nothing scrolls.
            for (int i = vh.ItemIndex; i >= 0; i--)
            {
                if (_Params.Data[i].Value != string.Empty)
                {
                    SmoothScrollTo(i, 0.2f, 0.5f, 0.5f);
                    return;
                }
            }
        }
    }

    protected override DropDownItemViewsHolder CreateViewsHolder(int itemIndex)
    {
        var instance = new DropDownItemViewsHolder();
        instance.Init(_Params.itemPrefab, itemIndex);
        return instance;
    }

    protected override void UpdateViewsHolder(DropDownItemViewsHolder newOrRecycled)
    {
        DropDownItemModel model = _Params.Data[newOrRecycled.ItemIndex];
        newOrRecycled.Title.text = model.Value;
        // Recycled holders would otherwise keep click handlers added for an earlier item.
        newOrRecycled.Button.onClick.RemoveAllListeners();
    }

	int _InsertedCount;

	public void UpdateItems(IEnumerable<DropDownItemModel> lobbyitems)
    {
        _Params.Data.AddRange(lobbyitems);
        _Params.totalCapacity = _Params.Data.Count;
        Singleton<DialogManager>.Instance.StartCoroutine(_UpdateItems());
    }

    IEnumerator _UpdateItems()
    {
        yield return new WaitUntil(() =>
        {
            return Initialized;
        });

        // For example, 10 items in Data with 6 already inserted gives 4 new rows added at index 6.
        int toInsert = _Params.Data.Count - _InsertedCount;
        if (toInsert > 0)
        {
            InsertItems(_InsertedCount, toInsert, false);
            _InsertedCount += toInsert;
        }
        yield return null;
	}

    void RetrieveDataAndUpdate(int count)
    {
        StartCoroutine(FetchItemsFromDataSourceAndUpdate(count));
    }

    IEnumerator FetchItemsFromDataSourceAndUpdate(int count)
    {
        yield return new WaitForSeconds(0.5f);
        OnDataRetrieved();
    }

    void OnDataRetrieved()
    {
        // Rebuilds the adapter with the whole Data count, so every row then counts as inserted.
        ResetItems(_Params.Data.Count, false);
        _InsertedCount = _Params.Data.Count;
    }


    protected override void CollectItemsSizes(ItemCountChangeMode changeMode, int count, int indexIfInsertingOrRemoving, ItemsDescriptor itemsDesc)
    {
        base.CollectItemsSizes(changeMode, count, indexIfInsertingOrRemoving, itemsDesc);
    }
    #endregion
}
