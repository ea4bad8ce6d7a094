// Stand-in for Unity UI's layout components (layout groups, LayoutElement, CanvasScaler, LayoutRebuilder): they hold their settings; CanvasScaler sizes its root canvas.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        public bool reverseArrangement { get; set; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
        public enum Axis { Horizontal, Vertical }
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Corner startCorner { get; set; }
        public Axis startAxis { get; set; }
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
        public int layoutPriority { get; set; } = 1;
    }

    public static class LayoutRebuilder
    {
        // No layout pass runs here: layout groups only hold their settings.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;

        protected override void OnEnable() { base.OnEnable(); Handle(); }

        protected virtual void Update() { Handle(); }

        // Sets the canvas's scale factor from the screen size, and sizes a root screen-space canvas to the screen, as the engine does.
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
                scale = fallbackScreenDPI / defaultSpriteDPI;
            }
            canvas.scaleFactor = scale;
            canvas.referencePixelsPerUnit = referencePixelsPerUnit;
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
