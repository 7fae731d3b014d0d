// Stand-in for Unity UI's layout components (LayoutElement, LayoutGroup, HorizontalLayoutGroup,
// GridLayoutGroup, ContentSizeFitter, LayoutRebuilder, CanvasScaler) and RectOffset: they keep their
// settings; a ContentSizeFitter sizes its rect's width to the preferred width of its Text or LayoutElement.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }

        public FitMode horizontalFit { get; set; }

        protected override void OnEnable()
        {
            Fit();
        }

        /// <summary>The canvas lays itself out before each frame is shown.</summary>
        void LateUpdate()
        {
            Fit();
        }

        /// <summary>
        /// Only the width is fitted here; Unity's ContentSizeFitter also has a verticalFit that
        /// sizes the height.
        /// </summary>
        internal void Fit()
        {
            Fit(RectTransform.Axis.Horizontal, horizontalFit);
        }

        /// <summary>A LayoutElement's value outranks the Text's; with neither the size stays.</summary>
        void Fit(RectTransform.Axis axis, FitMode mode)
        {
            if (mode == FitMode.Unconstrained)
                return;
            float size = -1f;
            Text text = GetComponent<Text>();
            if (text != null && text.enabled)
                size = text.preferredWidth;
            LayoutElement element = GetComponent<LayoutElement>();
            if (element != null && element.enabled)
            {
                float v = element.preferredWidth;
                if (v >= 0f)
                    size = v;
            }
            if (size >= 0f)
                ((RectTransform)transform).SetSizeWithCurrentAnchors(axis, size);
        }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            // Here only ContentSizeFitters react; Unity's rebuild also positions and sizes
            // children through their layout groups.
            foreach (ContentSizeFitter f in layoutRoot.GetComponentsInChildren<ContentSizeFitter>())
                if (f.isActiveAndEnabled)
                    f.Fit();
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }
}

namespace UnityEngine
{
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}
