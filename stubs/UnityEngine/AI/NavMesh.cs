// Stand-in for Unity's engine (not Unity's code): a nav mesh of walkable boxes that callers register, and agents that hold settings.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathPartial,
        PathInvalid
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }

        public bool hit { get; set; }

        public float distance { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int areaMask { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static readonly List<(Bounds area, int areaType)> walkable = new List<(Bounds, int)>();

        static NavMesh()
        {
            PlayerLoop.Resetting += ClearWalkableAreas;
        }

        /// <summary>(SI) Adds a walkable box of the given area type (0 = Walkable, mask bit 1 &lt;&lt; areaType).</summary>
        public static void AddWalkableArea(Bounds area, int areaType = 0) => walkable.Add((area, areaType));

        /// <summary>(SI) Removes every walkable area.</summary>
        public static void ClearWalkableAreas() => walkable.Clear();

        /// <summary>Finds the nearest point of the walkable areas in areaMask within maxDistance of sourcePosition.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            foreach (var (area, areaType) in walkable)
            {
                if ((areaMask & (1 << areaType)) == 0)
                {
                    continue;
                }
                var point = Vector3.Min(Vector3.Max(sourcePosition, area.min), area.max);
                var distance = Vector3.Distance(point, sourcePosition);
                if (distance <= maxDistance && (!hit.hit || distance < hit.distance))
                {
                    hit = new NavMeshHit { position = point, hit = true, distance = distance };
                }
            }
            return hit.hit;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter) =>
            SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);
    }

    /// <summary>
    /// Plain holder: paths are straight lines computed at once, remainingDistance is the distance from the transform to
    /// the destination, and velocity is whatever was set.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3? target;

        public float speed { get; set; } = 3.5f;

        public float acceleration { get; set; } = 8f;

        public float stoppingDistance { get; set; }

        public float radius { get; set; } = 0.5f;

        public bool isStopped { get; set; }

        public Vector3 velocity { get; set; }

        public bool pathPending => false;

        public bool isOnOffMeshLink => false;

        /// <summary>The agent's own position until a destination is set.</summary>
        public Vector3 destination
        {
            get => target ?? transform.position;
            set => target = value;
        }

        public float remainingDistance => Vector3.Distance(transform.position, destination);

        /// <summary>Enabled, active and within radius of a walkable area.</summary>
        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.SamplePosition(transform.position, out _, radius, NavMesh.AllAreas);

        /// <summary>Invalid when the destination is not within radius of a walkable area.</summary>
        public NavMeshPathStatus pathStatus => target.HasValue && !NavMesh.SamplePosition(target.Value, out _, radius, NavMesh.AllAreas)
            ? NavMeshPathStatus.PathInvalid
            : NavMeshPathStatus.PathComplete;

        /// <summary>Full speed straight at the destination, zero when stopped, off the nav mesh or within stoppingDistance.</summary>
        public Vector3 desiredVelocity => isStopped || !isOnNavMesh || remainingDistance <= stoppingDistance
            ? Vector3.zero
            : (destination - transform.position).normalized * speed;
    }
}
