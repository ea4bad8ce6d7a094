using CommonExtensions;
using frame8.Logic.Misc.Visual.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the paged banner row and keeps one page dot per item, with the dot of the shown page
/// marked active.
/// </summary>
public class MarqueeLayoutCreator : LayoutCreator
{
    public GameObject MarqueeItemPrefab;
    public GameObject MarqueeRowPrefab;

    private const string marqueeContentPath = "Parent/Marquee/ScrollView/Viewport/Content";
    private const string marqueeScrollRect = "Parent/Marquee/ScrollView";
    private const string marqueeCrumbHolder = "Parent/Marquee/Crumbs";

    public GameObject Crumb;
    public Sprite ActiveCrumb, InactiveCrumb;

    public override void Populate(LobbyLayout layout, float timeout)
    {
        Logger.Info("Populating Lobby:Marquee");
        // Create instance of prefab on scene
        GameObject go = Instantiate(MarqueeRowPrefab, Vector3.zero, Quaternion.identity);

        // Set the parent of the instantiated row to the content of the scroll rect
        go.transform.SetParent(ScrollRect.content.transform);

        // Make sure that the instantiated items is properly scaled
        go.transform.localScale = Vector3.one;

        // The scroll view transform is used below without a null check, so the row prefab must
        // contain that path.
        Transform marqueeContent = go.transform.Find(marqueeContentPath);
        Transform marqueeCrumbs = go.transform.Find(marqueeCrumbHolder);
        Transform marqueeRectTrans = go.transform.Find(marqueeScrollRect);

        // Destroy all marquee crumbs currently in scroll rect
        if (marqueeCrumbs)
        {
            // Clearing the dots and items first keeps their counts equal to layout.Items;
            // leftovers from the prefab would shift the page index to dot mapping.
            marqueeCrumbs.DestoryAllChilds();
        }

        // Destroy all marquee items currently in scroll rect
        if (marqueeContent)
        {
            marqueeContent.DestoryAllChilds();
        }

        marqueeRectTrans.GetComponent<MarqueeSRIA>().UpdateItems(layout.Items);

        int count = layout.Items.Count;
        // One dot per item, all inactive until the first OnChangeItem event; with zero items no
        // dots are made.
        for (int i = 0; i < count; i++)
        {
            if (marqueeCrumbs)
            {
                GameObject crumb = Instantiate(Crumb, Vector3.zero, Quaternion.identity);
                crumb.transform.SetParent(marqueeCrumbs);
                crumb.transform.localScale = Vector3.one;
                crumb.GetComponent<Image>().sprite = InactiveCrumb;
            }
        }

        // Fix swiping of marquee scroll rect when over it so the containing lobby layout scrollrec also scrolls
        fixSwipePropagater(go, marqueeScrollRect, ScrollRect);

        var marqueeScrollRectTrans = marqueeRectTrans.GetComponent<MarqueeSRIA>();
        // The page index from the event is matched to the dot's position in
        // GetComponentsInChildren order, so the crumb holder must contain only dot images in page
        // order.
        marqueeScrollRectTrans.OnChangeItem += (page) => 
        {
            if (marqueeCrumbs)
            {
                var images = marqueeCrumbs.GetComponentsInChildren<Image>();
                for(int i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    if (i == page)
                    {
                        image.sprite = ActiveCrumb;
                    }
                    else
                    {
                        image.sprite = InactiveCrumb;
                    }
                }
            }
        };
    }
}
