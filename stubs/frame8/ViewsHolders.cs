// Stand-in for Optimized ScrollView Adapter (frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter): working replacement of the views holders.
using UnityEngine;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    /// <summary>Holds one instance of a prefab (its root) and the views the project caches from it.</summary>
    public abstract class AbstractViewsHolder
    {
        public RectTransform root;

        public int ItemIndex { get; set; }

        /// <summary>False: when the item leaves the viewport its views are destroyed, not kept for another item.</summary>
        public bool IsRecyclable { get; set; }

        public virtual void Init(RectTransform rootPrefab, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true, bool isRecyclable = true)
        {
            Init(rootPrefab.gameObject, itemIndex, activateRootGameObject, callCollectViews, isRecyclable);
        }

        public virtual void Init(GameObject rootPrefabGO, int itemIndex, bool activateRootGameObject = true, bool callCollectViews = true, bool isRecyclable = true)
        {
            GameObject instance = Object.Instantiate(rootPrefabGO);
            root = instance.transform as RectTransform;
            if (root == null)
                root = instance.GetComponent<RectTransform>();
            ItemIndex = itemIndex;
            IsRecyclable = isRecyclable;
            if (activateRootGameObject)
                instance.SetActive(true);
            if (callCollectViews)
                CollectViews();
        }

        /// <summary>Caches the views from <see cref="root"/>; called once, right after the instance is made.</summary>
        public virtual void CollectViews()
        {
        }
    }

    public class BaseItemViewsHolder : AbstractViewsHolder
    {
    }
}
