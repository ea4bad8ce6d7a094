/*
 * A snapping carousel of lobby banners that advances on its own, each item sized to the viewport
 * width divided by itemsVisibleAtOnce. A coroutine waits startDelay seconds, then every cycleDelay
 * seconds, while the view overlaps the main camera, it smoothly scrolls to the item after the
 * middle one, wrapping to the first. Dragging stops the auto-scroll and releasing restarts it.
 * Scroll changes and the end of snapping report the middle item's index through OnChangeItem.
 * Appending, trimming and guarded image loading work as in the machine list, and marquee lights
 * are switched after each image arrives.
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
using DG.Tweening;

[System.Serializable]
public class MarqueeParams : BaseParamsWithPrefabAndData<LobbyLayoutItem>
{ 
	public int totalCapacity = 0;
    public bool freezeContentEndEdge = false;
    /// <summary>
    /// Divides the viewport width in CollectItemsSizes, so it must be above zero.
    /// </summary>
    public int itemsVisibleAtOnce = 1;
	public int startDelay = 15; //in seconds
	public int cycleDelay = 5; //in seconds
}

public class MarqueeViewsHolder : BaseItemViewsHolder
{
    public LobbyItem LobbyItem;
    public RawImage LobbyImage;
	public AnimatingMarqueeLights MarqueeLights;

	public override void CollectViews()
	{
		base.CollectViews();

        LobbyItem = root.GetComponent<LobbyItem>();
        LobbyImage = root.Find("Image").GetComponent<RawImage>();
        // Null when the prefab root lacks the component; DoLights checks for this.
        MarqueeLights = root.GetComponent<AnimatingMarqueeLights>();
    }
}

public class MarqueeSRIA : SRIA<MarqueeParams, MarqueeViewsHolder>
{
	/// <summary>
	/// Receives the index of the item currently in the middle.
	/// </summary>
	public System.Action<int> OnChangeItem;
	ISRIA Adapter;
	Snapper8 Snapper8;

	Coroutine AutoScrollerCoroutine;

	bool wasDisabled;


    protected override void Awake()
    {
        // Cached before base.Awake; Start later reads the adapter from the same Snapper8.
        Snapper8 = this.GetComponent<Snapper8>();
		base.Awake();
	}

	protected override void Start()
    {
        base.Start();
		Adapter = this.GetComponent<Snapper8>().Adapter;
		// Removed again in OnDestroy. The snapping-ended handler below re-reports the middle item
		// once snapping settles.
		Adapter.ScrollPositionChanged += OnScrolled;

		Snapper8.SnappingEndedOrCancelled += () => {
			OnScrolled(0f);
		};
	}

    void OnEnable()
	{
		// OnDisable stopped every coroutine, including pending image downloads, so the items are
		// refreshed only when re-enabling after a disable.
		if(wasDisabled)
		{
			Refresh();
		}


		// Stops any earlier auto-scroller so only one cycle runs at a time.
		if(AutoScrollerCoroutine != null)
		{
			StopCoroutine(AutoScrollerCoroutine);
		}

		AutoScrollerCoroutine = StartCoroutine(StartAutoScroller());	
		wasDisabled = false;	
	}

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);

  		// Auto-advance pauses while the user drags; OnEndDrag restarts it, so the full startDelay
  		// applies again.
  		if(AutoScrollerCoroutine != null)
		{
			StopCoroutine(AutoScrollerCoroutine);
		}
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

		if(AutoScrollerCoroutine != null)
		{
			StopCoroutine(AutoScrollerCoroutine);
		}

        AutoScrollerCoroutine = StartCoroutine(StartAutoScroller());
    }

    public IEnumerator StartAutoScroller()
    {
		//initial coolddown
		yield return new WaitForSeconds(_Params.startDelay);
			
		while(true)
		{
			yield return new WaitForSeconds(_Params.cycleDelay);

			//if visible
			if(CommonExtensions.CommonExtensions.is_rectTransformsOverlap(_Params.ScrollViewRT, Camera.main))
			{
				//no transition before edge and since they are disabled, set to first
				float normalizedPosition = 0f;
				var currentVh = Snapper8.GetMiddleVH(ref normalizedPosition);
				if(currentVh != null)
				{
					// Wraps at the end: with 5 items, a middle index of 4 goes to 0 and 2 goes to
					// 3, each scroll taking 0.5 seconds.
					int nextIndex = currentVh.ItemIndex >= _Params.Data.Count-1 ? 0 : currentVh.ItemIndex+1;
					SmoothScrollTo(nextIndex, 0.5f, 0, 0, null);
				}
			}
		}
    }

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// Adapter is assigned in Start, so it can be null here.
		if(Adapter != null)
		{
			Adapter.ScrollPositionChanged -= OnScrolled;
		}

		if(AutoScrollerCoroutine != null)
		{
			StopCoroutine(AutoScrollerCoroutine);
		}
		

		StopAllCoroutines();
	}

	/// <summary>
	/// Invokes OnChangeItem only when a middle holder exists and a listener is attached.
	/// </summary>
	void OnScrolled(float normalizedScrollPos)
	{
		var currentVh = Snapper8.GetMiddleVH(ref normalizedScrollPos);
		if(currentVh != null)
		{
			if(OnChangeItem != null)
			{
				OnChangeItem(currentVh.ItemIndex);
			}
		}
	}

    public void UpdateItems(List<LobbyLayoutItem> lobbyitems)
    {
		_Params.Data.AddRange(lobbyitems);
        _Params.totalCapacity = _Params.Data.Count;
		StartCoroutine(_UpdateItems());
    }

	IEnumerator _UpdateItems()
	{
		yield return new WaitUntil(() => Initialized);

		int currentCount = GetItemsCount();
		if(_Params.Data.Count > currentCount)
			InsertItems(currentCount, _Params.Data.Count - currentCount, false, true);
		// Reports the initial middle item so listeners get an index without waiting for a scroll.
		OnScrolled(0f);
		yield return null;
	}

    protected override void CollectItemsSizes(ItemCountChangeMode changeMode, int count, int indexIfInsertingOrRemoving, ItemsDescriptor itemsDesc)
    {
        // Every item gets the same width; for example, a 900-wide viewport with itemsVisibleAtOnce
        // 3 gives 300 per item.
        itemsDesc.ReinitializeSizes(changeMode, count, indexIfInsertingOrRemoving, _Params.ScrollViewRT.rect.width/_Params.itemsVisibleAtOnce);
    }

    protected override MarqueeViewsHolder CreateViewsHolder(int itemIndex)
    {
        var instance = new MarqueeViewsHolder();
        instance.Init(_Params.itemPrefab, itemIndex);
        return instance;
    }

    protected override void UpdateViewsHolder(MarqueeViewsHolder newOrRecycled)
    {        
        LobbyLayoutItem model = _Params.Data[newOrRecycled.ItemIndex];
        newOrRecycled.LobbyImage.enabled = false;
        newOrRecycled.LobbyItem.Action = model.GetAction();
        newOrRecycled.LobbyItem.Model = model;

        newOrRecycled.LobbyImage.SetNativeSize();
        newOrRecycled.LobbyItem.Loading.SetActive(true);
 
		//this ref to the lobbyitem will be overwritten if this line in the func (!isRequestStillValid(newOrRecycled.ItemIndex, itemIndexAtRequest, imageURLAtRequest)) is executed
		int itemIndexAtRequest = newOrRecycled.ItemIndex;
		// Uses GetImageURL(true), and IsRequestStillValid compares against the same overload, so
		// both must keep the same argument.
		string imageURLAtRequest = model.GetImageURL(true);
		StartCoroutine(model.downloadImages(done: (done, cached) =>
        {
			if(!IsRequestStillValid(newOrRecycled.ItemIndex, itemIndexAtRequest, imageURLAtRequest))
			{
				return;
			}

			newOrRecycled.LobbyImage.texture = model.GetTexture();

			newOrRecycled.LobbyImage.enabled = true;
			newOrRecycled.LobbyImage.SetNativeSize();
			newOrRecycled.LobbyItem.Loading.SetActive(false);
			
			newOrRecycled.LobbyImage.DOFade(1f, 0.15f).SetEase(Ease.InFlash).Play();

			// Lights are set only after a valid download, together with the image.
			DoLights(newOrRecycled, model);

		}, machine: Machines.Invalid, pre: (cached) =>
        {
            // pre hides the image completely, and done fades it in to full alpha.
            GameEffects.changeAlpha(newOrRecycled.LobbyImage, 0f);//dont show anything
        }, timeout: 0f, isMarquee: true));
    }

    /// <summary>
    /// Flashes the lights with the model's hides only when its MarqueeAnimation exists and is
    /// animating. Otherwise it stops and disables them, so a recycled holder does not keep the
    /// previous item's lights. Holders without the component are skipped either way.
    /// </summary>
    private void DoLights(MarqueeViewsHolder newOrRecycled, LobbyLayoutItem model)
	{
        //marquee stuff
		if(model.MarqueeAnimation != null && model.MarqueeAnimation.isAnimating)
		{
			if(newOrRecycled.MarqueeLights != null)
			{
				newOrRecycled.MarqueeLights.enabled = true;
				newOrRecycled.MarqueeLights.SetHides(model.MarqueeAnimation.hides);
				newOrRecycled.MarqueeLights.FlashLights();
			}
		}
		else
		{
			if (newOrRecycled.MarqueeLights != null)
			{
				newOrRecycled.MarqueeLights.StopLights();
				newOrRecycled.MarqueeLights.enabled = false;
			}
		}
	}

	/// <summary>
	/// Only shrinks. The adapter removes items from newCapacity onward before Data drops the same
	/// range, so bindings never index past Data.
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

	bool IsRequestStillValid(int itemIndex, int itemIdexAtRequest, string imageURLAtRequest)
	{
		return _Params.Data.Count > itemIndex && itemIdexAtRequest == itemIndex && imageURLAtRequest == _Params.Data[itemIndex].GetImageURL(true);
	}

	void OnDisable()
	{
		StopAllCoroutines();
		// Lets OnEnable know it must refresh the items.
		wasDisabled = true;
	}
}
