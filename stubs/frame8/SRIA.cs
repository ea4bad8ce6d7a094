// Stand-in for Optimized ScrollView Adapter 3.x "SRIA" (frame8): working replacement; keeps a views holder for each item inside the viewport, built from the project's CreateViewsHolder and filled by its UpdateViewsHolder.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    /// <summary>
    /// The list is laid out along one axis (horizontal when the ScrollRect scrolls only horizontally, else vertical).
    /// Each item has a size (ItemsDescriptor); the content is scrolled by an offset from its start; the items whose
    /// span meets the viewport are visible and have a views holder. Views holders that leave are deactivated and kept
    /// for reuse. When the viewport has no size along the axis, it is taken as MaxVisibleItems default-size items.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public abstract class SRIA<TParams, TItemViewsHolder> : MonoBehaviour, ISRIA, IBeginDragHandler, IDragHandler, IEndDragHandler
        where TParams : BaseParams
        where TItemViewsHolder : BaseItemViewsHolder
    {
        public const int MaxVisibleItems = 20;
        const float DefaultItemSize = 100f;
        const float Epsilon = 0.01f;

        [SerializeField]
        protected TParams _Params;

        public TParams Parameters
        {
            get { return _Params; }
        }

        public event Action<float> ScrollPositionChanged;
        /// <summary>Raised after each count change or refresh with (previous count, new count).</summary>
        public event Action<int, int> ItemsRefreshed;

        public bool Initialized { get; private set; }
        public bool IsDragging { get; private set; }

        public bool IsSmoothScrolling
        {
            get { return _SmoothScroll != null; }
        }

        protected List<TItemViewsHolder> _VisibleItems = new List<TItemViewsHolder>();
        protected int _VisibleItemsCount;

        public int VisibleItemsCount
        {
            get { return _VisibleItemsCount; }
        }

        class SmoothScroll
        {
            public float from, to, duration, elapsed;
            public Func<float, bool> onProgress;
            public Action onDone;
        }

        readonly List<TItemViewsHolder> _RecyclableItems = new List<TItemViewsHolder>();
        ItemsDescriptor _ItemsDesc;
        ScrollRect _ScrollRect;
        float _ContentOffset;
        SmoothScroll _SmoothScroll;
        bool _SetUp;

        #region Unity messages
        protected virtual void Awake()
        {
            SetUp();
        }

        protected virtual void Start()
        {
            SetUp();
            // A prefab that sits in the scene under the scroll view is only a template.
            RectTransform prefab = GetItemPrefab();
            if (prefab != null && IsUnder(prefab.transform, transform))
                prefab.gameObject.SetActive(false);
            Initialized = true;
        }

        protected virtual void Update()
        {
            SmoothScroll s = _SmoothScroll;
            if (s == null)
                return;
            s.elapsed += Time.deltaTime;
            float t = s.duration > 0f ? Mathf.Clamp01(s.elapsed / s.duration) : 1f;
            // Ease in and out, as a scroll animation does.
            float eased = t * t * (3f - 2f * t);
            SetContentOffset(s.from + (s.to - s.from) * eased);
            bool goOn = s.onProgress == null || s.onProgress(t);
            if (_SmoothScroll != s)
                return;
            if (t >= 1f || !goOn)
            {
                _SmoothScroll = null;
                if (t >= 1f && s.onDone != null)
                    s.onDone();
            }
        }

        protected virtual void OnDestroy()
        {
            _SmoothScroll = null;
        }
        #endregion

        #region To implement in the project
        protected abstract TItemViewsHolder CreateViewsHolder(int itemIndex);
        protected abstract void UpdateViewsHolder(TItemViewsHolder newOrRecycled);

        /// <summary>Sets the sizes of the items of a count change. By default every such item has the default size.</summary>
        protected virtual void CollectItemsSizes(ItemCountChangeMode changeMode, int count, int indexIfInsertingOrRemoving, ItemsDescriptor itemsDesc)
        {
            itemsDesc.ReinitializeSizes(changeMode, count, indexIfInsertingOrRemoving);
        }
        #endregion

        #region Items count
        public int GetItemsCount()
        {
            return _ItemsDesc == null ? 0 : _ItemsDesc.itemsCount;
        }

        public virtual void ResetItems(int itemsCount, bool contentPanelEndEdgeStationary = false, bool keepVelocity = false)
        {
            ChangeItemsCount(ItemCountChangeMode.RESET, itemsCount, -1, contentPanelEndEdgeStationary, keepVelocity);
        }

        public virtual void InsertItems(int index, int itemsCount, bool contentPanelEndEdgeStationary = false, bool keepVelocity = false)
        {
            ChangeItemsCount(ItemCountChangeMode.INSERT, itemsCount, index, contentPanelEndEdgeStationary, keepVelocity);
        }

        public virtual void RemoveItems(int index, int itemsCount, bool contentPanelEndEdgeStationary = false, bool keepVelocity = false)
        {
            ChangeItemsCount(ItemCountChangeMode.REMOVE, itemsCount, index, contentPanelEndEdgeStationary, keepVelocity);
        }

        /// <summary>Rebuilds every visible item with the current count.</summary>
        public void Refresh()
        {
            Refresh(false, false);
        }

        public virtual void Refresh(bool contentPanelEndEdgeStationary, bool keepVelocity = false)
        {
            ChangeItemsCount(ItemCountChangeMode.RESET, GetItemsCount(), -1, contentPanelEndEdgeStationary, keepVelocity);
        }

        public virtual void ChangeItemsCount(ItemCountChangeMode changeMode, int itemsCount, int indexIfInsertingOrRemoving = -1, bool contentPanelEndEdgeStationary = false, bool keepVelocity = false)
        {
            SetUp();
            int prevCount = _ItemsDesc.itemsCount;
            int newCount;
            switch (changeMode)
            {
                case ItemCountChangeMode.INSERT:
                    if (indexIfInsertingOrRemoving < 0 || indexIfInsertingOrRemoving > prevCount)
                        throw new ArgumentOutOfRangeException("indexIfInsertingOrRemoving", "Cannot insert at " + indexIfInsertingOrRemoving + " in " + prevCount + " items");
                    newCount = prevCount + itemsCount;
                    break;
                case ItemCountChangeMode.REMOVE:
                    if (indexIfInsertingOrRemoving < 0 || itemsCount < 0 || indexIfInsertingOrRemoving + itemsCount > prevCount)
                        throw new ArgumentOutOfRangeException("indexIfInsertingOrRemoving", "Cannot remove " + itemsCount + " at " + indexIfInsertingOrRemoving + " from " + prevCount + " items");
                    newCount = prevCount - itemsCount;
                    break;
                default:
                    newCount = itemsCount;
                    break;
            }

            float prevContentSize = _ItemsDesc.GetContentSize();
            _ItemsDesc.defaultSize = GetDefaultItemSize();
            CollectItemsSizes(changeMode, itemsCount, indexIfInsertingOrRemoving, _ItemsDesc);
            if (_ItemsDesc.itemsCount != newCount)
                _ItemsDesc.ReinitializeSizes(ItemCountChangeMode.RESET, newCount);

            float prevOffset = _ContentOffset;
            // With the end edge stationary the content grows or shrinks at its start, so the offset follows the size change.
            if (contentPanelEndEdgeStationary)
                _ContentOffset += _ItemsDesc.GetContentSize() - prevContentSize;
            _ContentOffset = ClampOffset(_ContentOffset);
            if (!keepVelocity)
                _SmoothScroll = null;

            UpdateVisibleItems(true);

            if (ItemsRefreshed != null)
                ItemsRefreshed(prevCount, newCount);
            if (!Mathf.Approximately(prevOffset, _ContentOffset) && ScrollPositionChanged != null)
                ScrollPositionChanged(GetNormalizedPosition());
        }
        #endregion

        #region Views holders
        /// <summary>The views holder at <paramref name="viewHolderIndex"/> among the visible ones (0 = first visible), or null.</summary>
        public TItemViewsHolder GetItemViewsHolder(int viewHolderIndex)
        {
            if (viewHolderIndex < 0 || viewHolderIndex >= _VisibleItemsCount)
                return null;
            return _VisibleItems[viewHolderIndex];
        }

        /// <summary>The views holder showing item <paramref name="withItemIndex"/>, or null when it's not visible.</summary>
        public TItemViewsHolder GetItemViewsHolderIfVisible(int withItemIndex)
        {
            for (int i = 0; i < _VisibleItemsCount; i++)
            {
                if (_VisibleItems[i].ItemIndex == withItemIndex)
                    return _VisibleItems[i];
            }
            return null;
        }

        /// <summary>The visible views holder whose point <paramref name="itemPoint01"/> is nearest to the viewport's point <paramref name="viewportPoint01"/> (0 = start, 1 = end).</summary>
        public TItemViewsHolder GetViewsHolderOfClosestItemToViewportPoint(float viewportPoint01, float itemPoint01, out float distance)
        {
            distance = float.PositiveInfinity;
            TItemViewsHolder closest = null;
            if (_ItemsDesc == null)
                return null;
            float viewportPoint = _ContentOffset + GetViewportSize() * viewportPoint01;
            for (int i = 0; i < _VisibleItemsCount; i++)
            {
                TItemViewsHolder vh = _VisibleItems[i];
                float itemPoint = _ItemsDesc.GetItemStart(vh.ItemIndex) + _ItemsDesc[vh.ItemIndex] * itemPoint01;
                float d = Mathf.Abs(itemPoint - viewportPoint);
                if (d < distance)
                {
                    distance = d;
                    closest = vh;
                }
            }
            return closest;
        }

        AbstractViewsHolder ISRIA.GetViewsHolderOfClosestItemToViewportPoint(float viewportPoint01, float itemPoint01, out float distance)
        {
            return GetViewsHolderOfClosestItemToViewportPoint(viewportPoint01, itemPoint01, out distance);
        }

        /// <summary>Destroys every views holder, visible or kept for reuse; the next update builds new ones.</summary>
        protected void ClearViewsHolders()
        {
            foreach (TItemViewsHolder vh in _VisibleItems)
                DestroyViews(vh);
            foreach (TItemViewsHolder vh in _RecyclableItems)
                DestroyViews(vh);
            _VisibleItems.Clear();
            _RecyclableItems.Clear();
            _VisibleItemsCount = 0;
        }

        void DestroyViews(TItemViewsHolder vh)
        {
            if (vh.root != null)
                Destroy(vh.root.gameObject);
        }

        /// <summary>
        /// Unlike the library, which places each visible item's RectTransform at its offset within
        /// the content and sizes the content along the scroll axis, this stub never moves an item
        /// or the content: it only chooses which items have views holders and orders their roots as
        /// siblings, so where the items appear on screen is left to the content.
        /// </summary>
        void UpdateVisibleItems(bool updateAll)
        {
            int first, end;
            GetVisibleRange(out first, out end);

            Dictionary<int, TItemViewsHolder> kept = new Dictionary<int, TItemViewsHolder>();
            foreach (TItemViewsHolder vh in _VisibleItems)
            {
                if (!updateAll && vh.root != null && vh.ItemIndex >= first && vh.ItemIndex < end && !kept.ContainsKey(vh.ItemIndex))
                    kept[vh.ItemIndex] = vh;
                else
                    Recycle(vh);
            }
            _VisibleItems.Clear();
            _VisibleItemsCount = 0;

            for (int i = first; i < end; i++)
            {
                TItemViewsHolder vh;
                if (kept.TryGetValue(i, out vh))
                {
                    _VisibleItems.Add(vh);
                    _VisibleItemsCount = _VisibleItems.Count;
                    continue;
                }

                vh = TakeRecyclable();
                if (vh == null)
                {
                    vh = CreateViewsHolder(i);
                    vh.root.SetParent(GetContent(), false);
                }
                vh.ItemIndex = i;
                if (!vh.root.gameObject.activeSelf)
                    vh.root.gameObject.SetActive(true);
                _VisibleItems.Add(vh);
                _VisibleItemsCount = _VisibleItems.Count;
                UpdateViewsHolder(vh);
            }

            // Sibling order follows the item order.
            foreach (TItemViewsHolder vh in _VisibleItems)
                vh.root.SetAsLastSibling();
        }

        void Recycle(TItemViewsHolder vh)
        {
            // Views destroyed from outside (e.g. the content's children cleared) are dropped.
            if (vh.root == null)
                return;
            if (!vh.IsRecyclable)
            {
                Destroy(vh.root.gameObject);
                return;
            }
            vh.root.gameObject.SetActive(false);
            _RecyclableItems.Add(vh);
        }

        TItemViewsHolder TakeRecyclable()
        {
            while (_RecyclableItems.Count > 0)
            {
                TItemViewsHolder vh = _RecyclableItems[_RecyclableItems.Count - 1];
                _RecyclableItems.RemoveAt(_RecyclableItems.Count - 1);
                if (vh.root != null)
                    return vh;
            }
            return null;
        }
        #endregion

        #region Scrolling
        public void ScrollTo(int itemIndex, float normalizedOffsetFromViewportStart = 0f, float normalizedPositionOfItemPivotToUse = 0f)
        {
            SetUp();
            if (itemIndex < 0 || itemIndex >= _ItemsDesc.itemsCount)
                return;
            _SmoothScroll = null;
            SetContentOffset(GetOffsetFor(itemIndex, normalizedOffsetFromViewportStart, normalizedPositionOfItemPivotToUse));
        }

        /// <summary>Scrolls over <paramref name="duration"/> seconds of game time. onProgress gets 0..1 each frame (false cancels); onDone runs at the end.</summary>
        public bool SmoothScrollTo(int itemIndex, float duration = .75f, float normalizedOffsetFromViewportStart = 0f, float normalizedPositionOfItemPivotToUse = 0f, Func<float, bool> onProgress = null, Action onDone = null, bool overrideCurrentScrollingAnimation = false)
        {
            SetUp();
            if (_SmoothScroll != null && !overrideCurrentScrollingAnimation)
                return false;
            if (itemIndex < 0 || itemIndex >= _ItemsDesc.itemsCount)
                return false;
            _SmoothScroll = new SmoothScroll
            {
                from = _ContentOffset,
                to = ClampOffset(GetOffsetFor(itemIndex, normalizedOffsetFromViewportStart, normalizedPositionOfItemPivotToUse)),
                duration = duration,
                onProgress = onProgress,
                onDone = onDone
            };
            return true;
        }

        /// <summary>Position in the ScrollRect's terms: vertical lists go 1 (start) to 0 (end), horizontal ones 0 to 1.</summary>
        public float GetNormalizedPosition()
        {
            float max = GetMaxOffset();
            float t = max <= 0f ? 0f : _ContentOffset / max;
            return IsHorizontal() ? t : 1f - t;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            IsDragging = true;
            _SmoothScroll = null;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsDragging || _ItemsDesc == null)
                return;
            // Dragging up (vertical) or left (horizontal) moves the content towards its end.
            float delta = IsHorizontal() ? -eventData.delta.x : eventData.delta.y;
            SetContentOffset(_ContentOffset + delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            IsDragging = false;
        }

        /// <summary>
        /// The content offset here is only a number kept by this stub. Unlike the library, where
        /// scrolling moves the content so the items slide through the viewport, setting it moves no
        /// RectTransform; it only changes which items have views holders.
        /// </summary>
        void SetContentOffset(float offset)
        {
            offset = ClampOffset(offset);
            if (Mathf.Approximately(offset, _ContentOffset))
                return;
            _ContentOffset = offset;
            UpdateVisibleItems(false);
            if (ScrollPositionChanged != null)
                ScrollPositionChanged(GetNormalizedPosition());
        }

        float GetOffsetFor(int itemIndex, float normalizedOffsetFromViewportStart, float normalizedPositionOfItemPivotToUse)
        {
            return _ItemsDesc.GetItemStart(itemIndex) + _ItemsDesc[itemIndex] * normalizedPositionOfItemPivotToUse
                - GetViewportSize() * normalizedOffsetFromViewportStart;
        }

        float GetMaxOffset()
        {
            if (_ItemsDesc == null)
                return 0f;
            return Mathf.Max(0f, _ItemsDesc.GetContentSize() - GetViewportSize());
        }

        float ClampOffset(float offset)
        {
            return Mathf.Clamp(offset, 0f, GetMaxOffset());
        }

        void GetVisibleRange(out int first, out int end)
        {
            first = 0;
            end = 0;
            float viewportStart = _ContentOffset, viewportEnd = _ContentOffset + GetViewportSize();
            float start = 0f;
            bool found = false;
            for (int i = 0; i < _ItemsDesc.itemsCount; i++)
            {
                float size = _ItemsDesc[i];
                if (start + size > viewportStart + Epsilon && start < viewportEnd - Epsilon)
                {
                    if (!found)
                        first = i;
                    found = true;
                    end = i + 1;
                }
                else if (found)
                {
                    break;
                }
                start += size;
            }
        }
        #endregion

        #region Layout
        protected bool IsHorizontal()
        {
            return _ScrollRect != null && _ScrollRect.horizontal && !_ScrollRect.vertical;
        }

        /// <summary>Size of <paramref name="rt"/> along the scroll axis.</summary>
        protected float GetSizeAlongAxis(RectTransform rt)
        {
            if (rt == null)
                return 0f;
            Rect r = rt.rect;
            return IsHorizontal() ? r.width : r.height;
        }

        protected virtual float GetDefaultItemSize()
        {
            RectTransform prefab = GetItemPrefab();
            float size = prefab == null ? 0f : GetSizeAlongAxis(prefab);
            return size > 0f ? size : DefaultItemSize;
        }

        // Looked up on each use: the scene may give the ScrollRect its viewport and content after Awake.
        protected RectTransform GetViewport()
        {
            if (_Params.viewport != null)
                return _Params.viewport;
            return _ScrollRect.viewport != null ? _ScrollRect.viewport : _Params.ScrollViewRT;
        }

        protected RectTransform GetContent()
        {
            if (_Params.content != null)
                return _Params.content;
            if (_ScrollRect.content == null)
            {
                GameObject content = new GameObject("Content");
                content.transform.SetParent(GetViewport() != null ? (Transform)GetViewport() : transform, false);
                _ScrollRect.content = content.transform as RectTransform;
            }
            return _ScrollRect.content;
        }

        protected float GetViewportSize()
        {
            float size = GetSizeAlongAxis(GetViewport());
            if (size > 0f)
                return size;
            return MaxVisibleItems * (_ItemsDesc != null ? _ItemsDesc.defaultSize : DefaultItemSize);
        }

        // The prefab whose size is an item's default size.
        protected virtual RectTransform GetItemPrefab()
        {
            frame8.ScrollRectItemsAdapter.Util.BaseParamsWithPrefab p = _Params as frame8.ScrollRectItemsAdapter.Util.BaseParamsWithPrefab;
            return p == null ? null : p.itemPrefab;
        }

        protected void SetUp()
        {
            if (_SetUp)
                return;
            _SetUp = true;

            if (_Params == null)
                _Params = (TParams)Activator.CreateInstance(typeof(TParams));
            _ScrollRect = GetComponent<ScrollRect>();
            if (_ScrollRect == null)
                _ScrollRect = gameObject.AddComponent<ScrollRect>();

            RectTransform self = transform as RectTransform;
            if (self == null)
                self = GetComponent<RectTransform>();
            _Params.ScrollViewRT = self;
            _ItemsDesc = new ItemsDescriptor(GetDefaultItemSize());
        }

        static bool IsUnder(Transform t, Transform ancestor)
        {
            for (Transform p = t; p != null; p = p.parent)
            {
                if (p == ancestor)
                    return true;
            }
            return false;
        }
        #endregion
    }
}
