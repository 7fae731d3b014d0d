// Stand-in for DOTween's static API, its chained settings and the shortcut extensions the code calls.
// Tweens live in a list advanced by a hidden manager object (made on first use, kept across scenes)
// in Update, by Time.deltaTime, or by the unscaled delta after SetUpdate(true). A tween whose target
// object was destroyed is killed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Manager manager;

        class Manager : MonoBehaviour
        {
            /// <summary>
            /// Only this Update pass exists in this stub, whereas DOTween also runs tweens set to
            /// late or fixed update.
            /// </summary>
            void Update()
            {
                foreach (Tween t in tweens.ToArray())
                {
                    if (!tweens.Contains(t) || !t.playing)
                        continue;
                    if (t.target is UnityEngine.Object o && !o)
                    {
                        tweens.Remove(t);
                        continue;
                    }
                    try
                    {
                        t.Goto(t.elapsed + (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        t.completed = true;
                    }
                    if (t.completed)
                        tweens.Remove(t);
                }
            }
        }

        internal static void Add(Tween t)
        {
            // A fresh engine (a test's Engine.Reset) has dropped the old manager: start over.
            if (!manager || UnityEngine.Object.FindObjectOfType<Manager>() != manager)
            {
                tweens.Clear();
                GameObject go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                manager = go.AddComponent<Manager>();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        static Vector3 Lerp(Vector3 a, Vector3 b, float p) { return a + (b - a) * p; }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(getter, setter, endValue, duration, Lerp);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            TweenerCore<Color> t = null;
            t = new TweenerCore<Color>(getter, setter, endValue, duration, (a, b, p) =>
            {
                Color c = t.alphaOnly ? getter() : a + (b - a) * p;
                c.a = a.a + (b.a - a.a) * p;
                return c;
            });
            return t;
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the running tweens whose target is this object, first completing them when asked.</summary>
        public static int Kill(object target, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (ReferenceEquals(t.target, target) && tweens.Remove(t))
                {
                    n++;
                    if (complete)
                        t.Goto(float.MaxValue);
                }
            return n;
        }

        /// <summary>Sends the target's tweens to their end, with their callbacks, and ends them.</summary>
        public static int Complete(object target)
        {
            return Kill(target, true);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Play<T>(this T t) where T : Tween { t.playing = true; return t; }

        /// <summary>For a Color tween: when set, only the alpha changes.</summary>
        public static Tweener SetOptions(this Tweener t, bool alphaOnly) { t.alphaOnly = alphaOnly; return t; }
    }

    public static class ShortcutExtensions
    {
        // The snapping argument is accepted as DOTween's; the callers always pass false.
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => t.position, v => t.position = v, endValue, duration).SetTarget(t);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => t.localPosition, v => t.localPosition = v, endValue, duration).SetTarget(t);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return DOTween.To(() => t.localScale, v => t.localScale = v, endValue, duration).SetTarget(t);
        }

        /// <summary>Turns each Euler angle the shorter way round to its end value.</summary>
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3>(() => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration,
                (a, b, p) => new Vector3(a.x + Mathf.DeltaAngle(a.x, b.x) * p, a.y + Mathf.DeltaAngle(a.y, b.y) * p, a.z + Mathf.DeltaAngle(a.z, b.z) * p)).SetTarget(t);
        }

        /// <summary>
        /// Snapping is ignored here, as in DOMove and DOLocalMove, whereas DOTween snaps the values
        /// to whole numbers when it is true.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            return DOTween.To(() => t.anchoredPosition, v => t.anchoredPosition = v, endValue, duration).SetTarget(t);
        }

        public static Tweener DOPreferredSize(this LayoutElement t, Vector2 endValue, float duration)
        {
            return DOTween.To(() => new Vector2(t.preferredWidth, t.preferredHeight), v =>
            {
                t.preferredWidth = v.x;
                t.preferredHeight = v.y;
            }, endValue, duration).SetTarget(t);
        }

        public static Tweener DOFade(this AudioSource t, float endValue, float duration)
        {
            return DOTween.To(() => t.volume, v => t.volume = v, Mathf.Clamp01(endValue), duration).SetTarget(t);
        }
    }
}
