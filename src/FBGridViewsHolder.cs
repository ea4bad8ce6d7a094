using frame8.ScrollRectItemsAdapter.Util.GridView;
using frame8.Logic.Misc.Other.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Cell for one invitable friend. The views sit under the root child named "Views".
/// </summary>
public class FBGridViewsHolder : CellViewsHolder
{
	public FBFriendData friendData;
	public Button Button;

	public override void CollectViews()
	{
		base.CollectViews();
		// FBFriendData must be on the Views object itself, not on a child.
		friendData = views.GetComponent<FBFriendData>();
		views.GetComponentAtPath("PlayerProfile/Frame", ref Button);
	}

	protected override RectTransform GetViews()
	{
		return root.Find("Views") as RectTransform; // the "views" object is the child with this specific name of the root
	}
}
