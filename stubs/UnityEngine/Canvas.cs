// Stand-in for Unity's Canvas, CanvasGroup and RectTransformUtility: they keep what the code sets;
// nothing is drawn, and screen points map one to one onto the canvas's world space.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        Camera camera;

        /// <summary>A canvas on a blank placeholder (a prefab's canvas) holds a blank placeholder camera, as
        /// a prefab's serialized reference would be.</summary>
        public Camera worldCamera
        {
            get
            {
                if (camera == null && gameObject.isPlaceholder)
                {
                    camera = new GameObject("worldCamera").AddComponent<Camera>();
                    camera.transform.SetParent(transform, false);
                }
                return camera;
            }
            set { camera = value; }
        }
        public float scaleFactor { get; set; } = 1f;

        /// <summary>Lays out every active ContentSizeFitter at once.</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (UI.ContentSizeFitter f in Object.FindObjectsOfType<UI.ContentSizeFitter>())
                if (f.enabled)
                    f.Fit();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return RectangleContainsScreenPoint(rect, screenPoint);
        }
    }
}
