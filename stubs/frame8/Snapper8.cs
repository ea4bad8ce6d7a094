// Stand-in for Optimized ScrollView Adapter's Snapper8 (frame8.ScrollRectItemsAdapter.Util): working replacement; once a scroll settles (no drag, no scroll animation), the item nearest the viewport's middle is scrolled to it.
using System;
using UnityEngine;
using frame8.Logic.Misc.Visual.UI.ScrollRectItemsAdapter;

namespace frame8.ScrollRectItemsAdapter.Util
{
    public class Snapper8 : MonoBehaviour
    {
        public float snapDuration = .3f;
        public float viewportSnapPivot01 = .5f;
        public float itemSnapPivot01 = .5f;
        /// <summary>Nearer than this (in units along the axis) counts as already snapped.</summary>
        public float snapAllowedError = 1f;

        public event Action SnappingStarted;
        public event Action SnappingEndedOrCancelled;

        ISRIA _Adapter;
        ISRIA _Hooked;
        bool _ScrolledSinceSnap;
        bool _Snapping;

        /// <summary>The adapter on the same object (found on first use).</summary>
        public ISRIA Adapter
        {
            get
            {
                if (_Adapter == null)
                {
                    foreach (Component c in GetComponents<Component>())
                    {
                        ISRIA a = c as ISRIA;
                        if (a != null)
                        {
                            _Adapter = a;
                            break;
                        }
                    }
                }
                return _Adapter;
            }
            set { _Adapter = value; }
        }

        /// <summary>The views holder nearest to the snap point; <paramref name="distanceToTarget"/> gets its distance.</summary>
        public AbstractViewsHolder GetMiddleVH(ref float distanceToTarget)
        {
            ISRIA adapter = Adapter;
            if (adapter == null)
                return null;
            return adapter.GetViewsHolderOfClosestItemToViewportPoint(viewportSnapPivot01, itemSnapPivot01, out distanceToTarget);
        }

        void Update()
        {
            ISRIA adapter = Adapter;
            if (adapter == null)
                return;
            if (_Hooked != adapter)
            {
                Unhook();
                adapter.ScrollPositionChanged += OnScrolled;
                _Hooked = adapter;
            }

            if (_Snapping)
            {
                // The snap's scroll ended or was cut short (a drag, another scroll).
                if (!adapter.IsSmoothScrolling)
                {
                    _Snapping = false;
                    if (SnappingEndedOrCancelled != null)
                        SnappingEndedOrCancelled();
                }
                return;
            }

            if (!_ScrolledSinceSnap || adapter.IsDragging || adapter.IsSmoothScrolling)
                return;
            _ScrolledSinceSnap = false;

            float distance = 0f;
            AbstractViewsHolder middle = GetMiddleVH(ref distance);
            if (middle == null || distance <= snapAllowedError)
                return;
            if (adapter.SmoothScrollTo(middle.ItemIndex, snapDuration, viewportSnapPivot01, itemSnapPivot01, null, null, true))
            {
                _Snapping = true;
                if (SnappingStarted != null)
                    SnappingStarted();
            }
        }

        void OnScrolled(float normalizedPosition)
        {
            if (!_Snapping)
                _ScrolledSinceSnap = true;
        }

        void Unhook()
        {
            if (_Hooked != null)
                _Hooked.ScrollPositionChanged -= OnScrolled;
            _Hooked = null;
        }

        void OnDestroy()
        {
            Unhook();
        }
    }
}
