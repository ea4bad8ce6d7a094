/*
 * Builds the marquee row of a lobby layout. It instantiates the row prefab under the scroll rect's
 * content, clears the existing children of the row's content and crumb holder, and hands the
 * layout items to the MarqueeSRIA adapter. It then adds one inactive crumb per item. When the
 * adapter reports a page change, the crumb at that index gets the active sprite and every other
 * crumb the inactive one.
 */
using UnityEngine;
using UnityEngine.UI;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

public class TournamentMarqueeLayoutCreator : LayoutCreator {

    public GameObject MarqueeItemPrefab;
    public GameObject MarqueeRowPrefab;

    const string marqueeContentPath = "Parent/Marquee/ScrollView/Viewport/Content";
    const string marqueeScrollRect = "Parent/Marquee/ScrollView";
    const string marqueeCrumbHolder = "Parent/Marquee/Crumbs";

    public GameObject Crumb;

    public Sprite ActiveCrumb;

    public Sprite InactiveCrumb;

          
    public override void Populate(LobbyLayout layout, float timeout) {

        Logger.Info("Populating Lobby:Marquee");

        var rowGO = GameObject.Instantiate(MarqueeRowPrefab, Vector3.zero, Quaternion.identity);
        rowGO.transform.SetParent(ScrollRect.content.transform);
        rowGO.transform.localScale = Vector3.one;

        // These paths are relative to the new row; a missing crumb holder or content is skipped,
        // but the scroll view must exist because its component is used directly.
        Transform content = rowGO.transform.Find(marqueeContentPath);
        Transform crumbHolder = rowGO.transform.Find(marqueeCrumbHolder);
        Transform scrollRect = rowGO.transform.Find(marqueeScrollRect);

        if (crumbHolder) {
            // Removing existing children first means the crumb count equals the item count, which
            // the page-to-crumb index mapping relies on.
            crumbHolder.DestoryAllChilds();
        }

        if (content) {
            content.DestoryAllChilds();
        }

        MarqueeSRIA sRIA_Table = scrollRect.GetComponent<MarqueeSRIA>();
        sRIA_Table.UpdateItems(layout.Items);

        int itemsCount = layout.Items.Count;

        for (int i = 0; i < itemsCount; i++) {

            if (crumbHolder) {
                var crumb = GameObject.Instantiate(Crumb, Vector3.zero, Quaternion.identity);
                crumb.transform.SetParent(crumbHolder);
                crumb.transform.localScale = Vector3.one;
                crumb.GetComponent<Image>().sprite = InactiveCrumb;
            }
        }

        fixSwipePropagater(rowGO, marqueeScrollRect, ScrollRect, null);

        sRIA_Table.OnChangeItem += (page) => {

            if (crumbHolder) {
                var crumbs = crumbHolder.GetComponentsInChildren<Image>();
                // Crumbs are added in item order, so crumb i stands for page i; for example, page
                // 2 of 4 lights the third crumb and dims the other three.
                for (int i = 0; i < crumbs.Length; i++) {
                    var crumb = crumbs[i];
                    if (i == page) {
                        crumb.sprite = ActiveCrumb;
                    } else {
                        crumb.sprite = InactiveCrumb;
                    }
                }
            }
        };
    }

    
}
