using frame8.ScrollRectItemsAdapter.Util;
using System;
using UnityEngine;

/// <summary>
/// Extension of <see cref="BaseParamsWithPrefabAndData{TData}"/> used by <see cref="DropDownListSRIA"/> to pass needed view creation info
/// </summary>
[Serializable]
public class DropDownListParams : BaseParamsWithPrefabAndData<DropDownItemModel>
{
    /// <summary>
    /// Set to the data count whenever items are added.
    /// </summary>
    public int totalCapacity;
    [HideInInspector]
    public bool SelectionMode = false;
    [HideInInspector]
    public int LastSelectionItemIndex = -1;
    public GameObject FadeImage;
}
