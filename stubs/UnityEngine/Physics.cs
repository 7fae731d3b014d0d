// Stand-in for Unity's physics types: Ray, Plane (real geometry), RaycastHit, layers and
// colliders that keep their values; a collider's own Raycast is real geometry. Nothing is simulated, so Physics.Raycast hits nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance)
        {
            return origin + direction * distance;
        }
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    /// <summary>Layer names: Unity's built-in layers plus the ones the project names.</summary>
    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
            { "ClickableProps", 8 }, { "NavMesh", 9 }, { "ActivityGUI", 10 },
        };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        public static int NameToLayer(string layerName)
        {
            return layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
        }
    }

    public class Collider : Component
    {
        /// <summary>Real geometry: the ray against the collider's box (a unit box unless a BoxCollider) in its transform.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            BoxCollider box = this as BoxCollider;
            Vector3 c = box != null ? box.center : Vector3.zero, half = (box != null ? box.size : Vector3.one) * 0.5f;
            float near = 0f, far = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Approximately(d[i], 0f))
                {
                    if (Mathf.Abs(o[i] - c[i]) > half[i])
                        return false;
                    continue;
                }
                float a = (c[i] - half[i] - o[i]) / d[i], b = (c[i] + half[i] - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(a, b));
                far = Mathf.Min(far, Mathf.Max(a, b));
            }
            if (near > far || !gameObject.activeInHierarchy)
                return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(near), collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}
