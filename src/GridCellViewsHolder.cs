/*
 * Grid cell views holder that, after the base class collects views, caches the RecentWinnerData
 * component and the button at PlayerProfile/Frame under the child named Views.
 */
using UnityEngine;
using UnityEngine.UI;
using frame8.Logic.Misc.Other.Extensions;
using frame8.ScrollRectItemsAdapter.Util.GridView;

public class GridCellViewsHolder : CellViewsHolder {

    public RecentWinnerData friendData;
    public Button Button;

    public override void CollectViews() {

        base.CollectViews();

        friendData = views.GetComponent<RecentWinnerData>();
        views.GetComponentAtPath("PlayerProfile/Frame", ref Button);
    }

    protected override RectTransform GetViews() {

        // Yields null if no child is named Views or that child is not a RectTransform.
        return root.Find("Views") as RectTransform;
    }
}
