/*
 * Drives a recycling scroll list of lobby machine tiles backed by _Params.Data. UpdateItems
 * appends models, and a coroutine waits until the adapter reports Initialized before inserting
 * only the new tail; UpdateCapacity trims both the adapter and the list from the end. Each time a
 * views holder is bound to an index, UpdateViewsHolder fills the tile from LobbyData, sets its
 * locked or early-access state, and starts an image download. The download callback first checks
 * that the holder still shows the same index and image URL. ScrollToMachine finds a machine's
 * index, scrolls there and returns the matching visible tile.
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
using System.Linq;
using TMPro;
using DG.Tweening;

[System.Serializable]
public class MachineListParams : BaseParamsWithPrefabAndData<LobbyLayoutItem>
{ 
    /// <summary>
    /// Set to the data count by UpdateItems and overwritten by UpdateCapacity.
    /// </summary>
    public int totalCapacity = 0;
    /// <summary>
    /// Passed to RemoveItems when UpdateCapacity trims items from the end.
    /// </summary>
    public bool freezeContentEndEdge = false;
}

public class MachineListViewsHolder : BaseItemViewsHolder
{
    public LobbyItem LobbyItem;
    public RawImage LobbyImage;
    public Button LobbyButton;
    public GameObject LockedIcon;
    public TMP_Text LockedIconText;

    /// <summary>
    /// Caches components by fixed child paths under root, and the button and raw image share the
    /// "Root/Image" child. If the prefab hierarchy changes, Find returns null and the chained
    /// GetComponent call throws.
    /// </summary>
    public override void CollectViews()
	{
		base.CollectViews();

        LobbyItem = root.GetComponent<LobbyItem>();
        LobbyImage = root.Find("Root/Image").GetComponent<RawImage>();
        LobbyButton = root.Find("Root/Image").GetComponent<Button>();
        LockedIcon = root.Find("Root/LockedIcon").gameObject;
        LockedIconText = root.Find("Root/LockedIcon/LockImage/Text").GetComponent<TMPro.TMP_Text>();
    }
}

public class MachineListSRIA : SRIA<MachineListParams, MachineListViewsHolder>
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
    /// Appends rather than replaces, then inserts only the items the adapter does not yet hold,
    /// at the end.
    /// </summary>
    public void UpdateItems(List<LobbyLayoutItem> lobbyitems)
    {
		_Params.Data.AddRange(lobbyitems);
        _Params.totalCapacity = _Params.Data.Count;
		// InsertItems must wait until the adapter is initialized, so it is deferred to a
		// coroutine; every call starts its own coroutine.
		StartCoroutine(_UpdateItems());
    }

	IEnumerator _UpdateItems()
	{
		yield return new WaitUntil(() => Initialized);

		// Inserts only the tail the adapter lacks: if the adapter holds 10 items and Data now has
		// 14, this calls InsertItems(10, 4, ...).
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

    protected override MachineListViewsHolder CreateViewsHolder(int itemIndex)
    {
        var instance = new MachineListViewsHolder();
        instance.Init(_Params.itemPrefab, itemIndex);
        return instance;
    }

    /// <summary>
    /// Matches the first Data entry whose Machine equals m, scrolls to that index, then looks for a
    /// visible holder showing m. Returns null when m is not in Data, or when no visible holder
    /// shows it after ScrollTo.
    /// </summary>
    public LobbyItem ScrollToMachine(Machine m)
	{
		//spin until the child is found
		int index = 0;
		bool found = false;
		foreach(LobbyLayoutItem lobbyItem in _Params.Data)
		{
			if(lobbyItem.Machine == m)
			{
				found = true;
				break;
			}			
			index++;
		}

		if(found)
		{
			ScrollTo(index);
			foreach(MachineListViewsHolder vh in _VisibleItems)
			{
				if(vh.LobbyItem.Model.Machine == m)
				{
					return vh.LobbyItem;
				}
			}
		}	

		return null;	
	}

	protected override void UpdateViewsHolder(MachineListViewsHolder newOrRecycled)
    {        
        // Holders are recycled across indices, so the image, loading indicator, button and lock
        // state are reset on each bind, before the new image arrives.
        LobbyLayoutItem model = _Params.Data[newOrRecycled.ItemIndex];
        MachineData machineData = LobbyData.Instance.GetMachineData(model.Machine);

        // Keeps the previous texture hidden until this item's download finishes, so a recycled
        // tile never shows another machine's image.
        newOrRecycled.LobbyImage.enabled = false;
        newOrRecycled.LobbyItem.Model = model;
        newOrRecycled.LobbyItem.Machine = model.Machine;
        newOrRecycled.LobbyItem.MachineInit();
        newOrRecycled.LobbyItem.Action = model.GetAction();
        newOrRecycled.LobbyItem.EnableMeter();
        // May record this tile as the user's FTUE lobby item; the returned bool is not used here.
        checkForFTUEMachine(newOrRecycled.LobbyItem);

        newOrRecycled.LobbyImage.SetNativeSize();
        newOrRecycled.LobbyItem.Loading.SetActive(true);
        newOrRecycled.LobbyItem.enabled = true;

        // A locked machine gets a non-interactable button and a lock icon showing the reason text
        // from LobbyData.
        if(!machineData.isUnlocked())
		{
            newOrRecycled.LobbyButton.interactable = false;
            newOrRecycled.LockedIcon.SetActive(true);
			newOrRecycled.LockedIconText.text = LobbyData.Instance.GetLockedReason(model.Machine);
        }
		else
		{
            newOrRecycled.LobbyButton.interactable = true;
            newOrRecycled.LockedIcon.SetActive(false);
            newOrRecycled.LobbyItem.unlockedGB.SetActive(false);
			// The banner appears only for early-access machines whose banner type is not INVALID;
			// its "Text" child, if present, gets the localized title.
			if(machineData.IsEarlyAccess() && machineData.Availability.EarlyAccess.BannerType != MachineAvailability.LOBBY_BANNER_TYPE.INVALID)
			{
				newOrRecycled.LobbyItem.unlockedGB.SetActive(true);
                Transform textGO = newOrRecycled.LobbyItem.unlockedGB.transform.Find("Text");
                if(textGO)
				{
					textGO.GetComponent<TMP_Text>().text = Localization.GetLocString(machineData.Availability.EarlyAccess.LobbyBannerTitleKey);
				}                
            }
        }


		//this ref to the lobbyitem will be overwritten if this line in the func (!isRequestStillValid(newOrRecycled.ItemIndex, itemIndexAtRequest, imageURLAtRequest)) is executed
		int itemIndexAtRequest = newOrRecycled.ItemIndex;
		string imageURLAtRequest = model.GetImageURL();
        StartCoroutine(model.downloadImages(done: (done, cached) =>
        {
			// This runs before the validity check, so the FTUE image flag is set even if the
			// holder has since been recycled to another item.
			if(Singleton<ApplicationManager>.Instance.User.FTUEUserData != null)
			{
				if(Singleton<ApplicationManager>.Instance.User.FTUEUserData.FTUELobbyItem != null)
				{
					if(model.Machine == Singleton<ApplicationManager>.Instance.User.FTUEUserData.FTUELobbyItem.Machine)
					{
						Singleton<LobbyCreator>.Instance.ftueImageDownloaded = true;
					}
				}
			}

			// A stale callback returns here without touching the holder, which now belongs to
			// another item.
			if(!IsRequestStillValid(newOrRecycled.ItemIndex, itemIndexAtRequest, imageURLAtRequest))
			{
				return;
			}

			newOrRecycled.LobbyImage.texture = model.GetTexture();

			newOrRecycled.LobbyImage.enabled = true;
			newOrRecycled.LobbyImage.SetNativeSize();
			newOrRecycled.LobbyItem.Loading.SetActive(false);
			
			newOrRecycled.LobbyImage.DOFade(1f, 0.15f).SetEase(Ease.InFlash).Play();

		}, machine: model.Machine, pre: (cached) =>
        {
            // pre dims the image to 0.3 alpha, and done later fades it to full over 0.15 seconds.
            GameEffects.changeAlpha(newOrRecycled.LobbyImage, 0.3f);
        }, timeout: 0f, isMarquee: false));
    }

    /// <summary>
    /// Assigns only when FTUE is available, no lobby item is stored yet, and lb shows the FTUE
    /// machine. Only the first matching bind is recorded and sets the LobbyCreator flag; later
    /// binds return false.
    /// </summary>
    private bool checkForFTUEMachine(LobbyItem lb)
	{
        UserData u = Singleton<ApplicationManager>.Instance.User;
        if (u.IsFTUEAvailable && u.FTUEUserData.FTUELobbyItem == null && lb.Machine == u.FTUEUserData.FTUE_MACHINE)
        {
            u.FTUEUserData.FTUELobbyItem = lb;
            Singleton<LobbyCreator>.Instance.ftueMachineFound = true;
            Logger.Warn("FTUE Lobby Item Assigned");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only shrinks; a larger capacity just stores the number. Example: Data has 12 items and
    /// capacity is 8, so RemoveItems(8, 4) runs, then Data.RemoveRange(8, 4), leaving indices 0 to
    /// 7.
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

	/// <summary>
	/// True only while the index is still in range, the holder is still bound to the same index,
	/// and Data there yields the same URL. A request made at index 5 for a holder now at 9 fails.
	/// </summary>
	bool IsRequestStillValid(int itemIndex, int itemIdexAtRequest, string imageURLAtRequest)
	{
		return _Params.Data.Count > itemIndex && itemIdexAtRequest == itemIndex && imageURLAtRequest == _Params.Data[itemIndex].GetImageURL();
	}

    /// <summary>
    /// Also stops any pending insert coroutine and image downloads started by this component.
    /// </summary>
    void OnDisable()
	{
		StopAllCoroutines();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		StopAllCoroutines();
	}
}
