// Stand-in for Unity's engine (not Unity's code): scene queries (rays, box/capsule sweeps, overlaps) against collider boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>Stand-in: colliders read their transforms on every query, so there is nothing to sync.</summary>
        public static void SyncTransforms()
        {
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Nearest(Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, false), results);

        /// <summary>Colliders the box overlaps at the start are reported at distance 0 with a zero point, as in Unity.</summary>
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(center, PhysicsWorld.RotatedExtents(orientation, Abs(halfExtents)), direction, maxDistance, layerMask,
                queryTriggerInteraction, true), results);

        /// <summary>Sweeps the capsule's box; colliders it overlaps at the start are not hit.</summary>
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var r = Vector3.one * Math.Abs(radius);
            Vector3 lo = Vector3.Min(point1, point2) - r, hi = Vector3.Max(point1, point2) + r;
            return Nearest(Cast((lo + hi) * 0.5f, (hi - lo) * 0.5f, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var e = PhysicsWorld.RotatedExtents(orientation, Abs(halfExtents));
            Vector3 lo = center - e, hi = center + e;
            int count = 0;
            foreach (var c in Candidates(mask, queryTriggerInteraction))
            {
                c.GetBox(out var b0, out var b1);
                if (count < results.Length && b0.x <= hi.x && b1.x >= lo.x && b0.y <= hi.y && b1.y >= lo.y && b0.z <= hi.z && b1.z >= lo.z)
                {
                    results[count++] = c;
                }
            }
            return count;
        }

        static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        /// <summary>
        /// UseGlobal is treated here as Collide, so a trigger is hit whenever the query does not
        /// pass Ignore. Unity reads Physics.queriesHitTriggers for UseGlobal, so this matches Unity
        /// only while that setting keeps its default of true.
        /// </summary>
        static List<Collider> Candidates(int mask, QueryTriggerInteraction q) =>
            PhysicsWorld.Live().FindAll(c => (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        /// <summary>Sweeps a box (half size ext; zero for a ray) by slab tests against each box grown by ext.</summary>
        static List<RaycastHit> Cast(Vector3 o, Vector3 ext, Vector3 dir, float maxDistance, int mask, QueryTriggerInteraction q, bool startOverlaps)
        {
            var hits = new List<RaycastHit>();
            if (dir.sqrMagnitude < 1e-12f)
            {
                return hits;
            }
            dir = dir.normalized;
            foreach (var c in Candidates(mask, q))
            {
                c.GetBox(out var c0, out var c1);
                float tIn = float.NegativeInfinity, tOut = float.PositiveInfinity;
                int axis = 0;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float b0 = c0[i] - ext[i], b1 = c1[i] + ext[i];
                    if (Math.Abs(dir[i]) < 1e-9f)
                    {
                        miss = o[i] < b0 || o[i] > b1;
                        continue;
                    }
                    float t1 = (b0 - o[i]) / dir[i], t2 = (b1 - o[i]) / dir[i];
                    if (Math.Min(t1, t2) > tIn)
                    {
                        tIn = Math.Min(t1, t2);
                        axis = i;
                    }
                    tOut = Math.Min(tOut, Math.Max(t1, t2));
                }
                if (miss || tIn > tOut || tOut < 0f || tIn > maxDistance)
                {
                    continue;
                }
                var hit = new RaycastHit { collider = c };
                if (tIn < 0f)
                {
                    if (!startOverlaps)
                    {
                        continue;
                    }
                    hit.normal = -dir;
                }
                else
                {
                    hit.distance = tIn;
                    var n = Vector3.zero;
                    // The normal is the face of the grown box that the sweep entered last, so it
                    // always lies along one world axis. Unity returns the shape's real surface
                    // normal, which differs for rotated or round colliders.
                    n[axis] = -Math.Sign(dir[axis]);
                    hit.normal = n;
                    // The middle of where the moved box meets the collider's box (the ray's end for a ray).
                    var p = o + dir * tIn;
                    var point = Vector3.zero;
                    for (int i = 0; i < 3; i++)
                    {
                        point[i] = (Math.Max(p[i] - ext[i], c0[i]) + Math.Min(p[i] + ext[i], c1[i])) * 0.5f;
                    }
                    hit.point = point;
                }
                hits.Add(hit);
            }
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = default;
            foreach (var h in hits)
            {
                if (hit.collider == null || h.distance < hit.distance)
                {
                    hit = h;
                }
            }
            return hit.collider != null;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }
    }
}
