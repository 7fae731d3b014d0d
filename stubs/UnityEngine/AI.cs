// Stand-in for Unity's navigation (UnityEngine.AI). There is no baked NavMesh: every point is
// on plain walkable ground, a path is the straight line to its target, and an agent walks its
// path's corners at `speed` each frame (it is a MonoBehaviour here so that the frame loop's
// Update reaches it), clearing the path on arrival.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public int mask { get; set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Unity's built-in areas, then the project's own; bit 8 (area 3) is wood, as PlayerController reads it.
        static readonly Dictionary<string, int> areas = new Dictionary<string, int>
        {
            { "Walkable", 0 }, { "Not Walkable", 1 }, { "Jump", 2 }, { "Wood", 3 }, { "Grass", 4 },
        };

        public static int GetAreaFromName(string areaName)
        {
            return areas.TryGetValue(areaName, out int area) ? area : -1;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, mask = 1 };
            return true;
        }
    }

    public class NavMeshObstacle : Behaviour { }

    public class NavMeshAgent : MonoBehaviour
    {
        Vector3[] corners = new Vector3[0];
        int next;

        public float speed { get; set; } = 3.5f;
        public bool isStopped { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool isOnNavMesh { get { return true; } }
        public bool hasPath { get { return corners.Length > 0; } }

        /// <summary>The remaining path, from where the agent stands.</summary>
        public NavMeshPath path
        {
            get
            {
                Vector3[] rest = hasPath ? new[] { transform.position }.Concat(corners.Skip(next)).ToArray() : new Vector3[0];
                return new NavMeshPath { corners = rest };
            }
            set
            {
                corners = (Vector3[])value.corners.Clone();
                next = 0;
            }
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.corners = new[] { transform.position, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public void ResetPath()
        {
            corners = new Vector3[0];
            next = 0;
        }

        /// <summary>Places the agent anew: no path, not stopped.</summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            isStopped = false;
            return true;
        }

        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit)
        {
            hit = new NavMeshHit { position = transform.position, mask = 1 };
            return false;
        }

        void Update()
        {
            if (!hasPath || isStopped || !updatePosition)
                return;
            Vector3 from = transform.position, pos = from;
            float step = speed * Time.deltaTime;
            while (next < corners.Length && step > 0f)
            {
                float d = Vector3.Distance(pos, corners[next]);
                if (d > step)
                {
                    pos += (corners[next] - pos).normalized * step;
                    step = 0f;
                }
                else
                {
                    pos = corners[next++];
                    step -= d;
                }
            }
            Vector3 heading = new Vector3(pos.x - from.x, 0f, pos.z - from.z);
            if (updateRotation && heading.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.LookRotation(heading);
            transform.position = pos;
            if (next >= corners.Length)
                ResetPath();
        }
    }
}
