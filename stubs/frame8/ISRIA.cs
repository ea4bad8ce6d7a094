// Stand-in for Optimized ScrollView Adapter (frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter): working replacement; the adapter seen without its type arguments (used by Snapper8).
using System;

namespace frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter
{
    public interface ISRIA
    {
        /// <summary>Raised with the normalized scroll position whenever the content moves.</summary>
        event Action<float> ScrollPositionChanged;

        bool Initialized { get; }
        bool IsDragging { get; }
        bool IsSmoothScrolling { get; }
        int VisibleItemsCount { get; }

        AbstractViewsHolder GetViewsHolderOfClosestItemToViewportPoint(float viewportPoint01, float itemPoint01, out float distance);
        bool SmoothScrollTo(int itemIndex, float duration, float normalizedOffsetFromViewportStart, float normalizedPositionOfItemPivotToUse, Func<float, bool> onProgress, Action onDone, bool overrideCurrentScrollingAnimation);
    }
}
