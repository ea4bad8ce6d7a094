// Stand-in for Unity UI's layout components (layout groups, LayoutElement, CanvasScaler, LayoutRebuilder): they hold their settings; CanvasScaler sizes its root canvas.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Layout groups in this stub only store their settings and never position or size their
    /// children, unlike Unity's, which lay them out.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which queues the layout for rebuild.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;

        protected override void OnEnable() { base.OnEnable(); Handle(); }

        protected virtual void Update() { Handle(); }

        // Sizes a root screen-space canvas to the screen at the scale the screen size gives, as the engine does.
        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            float w = Math.Max(1, Screen.width), h = Math.Max(1, Screen.height);
            float scale = scaleFactor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0f && referenceResolution.y > 0f)
            {
                float sw = w / referenceResolution.x, sh = h / referenceResolution.y;
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.Expand: scale = Math.Min(sw, sh); break;
                    case ScreenMatchMode.Shrink: scale = Math.Max(sw, sh); break;
                    default:
                        float logW = (float)Math.Log(sw, 2), logH = (float)Math.Log(sh, 2);
                        scale = (float)Math.Pow(2, Mathf.Lerp(logW, logH, matchWidthOrHeight));
                        break;
                }
            }
            else if (uiScaleMode == ScaleMode.ConstantPhysicalSize)
            {
                // This stub always uses fallbackScreenDPI, unlike Unity, which reads Screen.dpi
                // and falls back only when that value is zero.
                scale = fallbackScreenDPI / defaultSpriteDPI;
            }
            var rt = transform as RectTransform ?? GetComponent<RectTransform>();
            if (rt != null && scale > 0f)
            {
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.zero;
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.sizeDelta = new Vector2(w / scale, h / scale);
                rt.anchoredPosition = new Vector2(w / 2f, h / 2f);
                rt.localScale = new Vector3(scale, scale, scale);
            }
        }
    }
}
