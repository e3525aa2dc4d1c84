/*
 * Snaps a box or a point onto nearby colliders by casting along a direction from a start pulled
 * back half of maxDistance, so the sweep covers both sides of the origin. Both methods share one
 * static eight-slot hit buffer. Each picks the hit nearest the origin that passes the optional
 * predicate, then clears the buffer. Each returns a tuple of found flag, resulting position and
 * the chosen hit.
 */
using System;
using UnityEngine;

namespace Telranex
{
    public static class PhysicsUtils
    {
        /// <summary>
        /// Shared by both methods and across calls, so a cast reports at most eight hits. The loops
        /// scan the whole array rather than the returned count, so the clearing after each cast
        /// keeps an earlier cast's entries from being read again.
        /// </summary>
        static RaycastHit[] raycastHits = new RaycastHit[8];

        public static (bool, Vector3, RaycastHit) AttachBox(Vector3 origin, Vector3 extents, Quaternion orientation,
                    Vector3 direction, float maxDistance, LayerMask layerMask, Predicate<RaycastHit> hitPredicate = null)
        {
            direction.Normalize();
            // Starting half a distance behind makes the sweep centred on origin: with maxDistance
            // 4 it runs from 2 behind to 2 ahead along direction.
            if (Physics.BoxCastNonAlloc(origin - direction * maxDistance / 2f, extents,
                direction, raycastHits, orientation, maxDistance, layerMask) > 0)
            {
                RaycastHit closestHit = default;
                float closestDistance = float.MaxValue;
                foreach (var hit in raycastHits)
                {
                    // Nearness is the squared distance from the hit point to origin, not the cast
                    // distance, and a hit rejected by hitPredicate is never kept.
                    if (hit.collider != null && (closestHit.collider == null || (hit.point - origin).sqrMagnitude < closestDistance)
                        && (hitPredicate == null || hitPredicate(hit)))
                    {
                        closestHit = hit;
                        closestDistance = (hit.point - origin).sqrMagnitude;
                    }
                }
                for (int i = 0; i < raycastHits.Length; i++)
                {
                    raycastHits[i] = default;
                }
                // The box centre at contact is start plus direction times hit distance: with
                // maxDistance 4 and distance 3 it is origin + direction * 1.
                return closestHit.collider != null ? (true, origin + direction * (-maxDistance / 2 + closestHit.distance), closestHit) :
                    (false, origin, default);
            }

            return (false, origin, default);
        }

        public static (bool, Vector3, RaycastHit) AttachPoint(Vector3 origin, Vector3 axis, float maxDistance,
                    LayerMask layerMask, Predicate<RaycastHit> hitPredicate = null)
        {
            axis.Normalize();
            if (Physics.RaycastNonAlloc(origin - axis * maxDistance / 2f, axis, raycastHits,
                    maxDistance, layerMask) > 0)
            {
                RaycastHit closestHit = default;
                float closestDistance = float.MaxValue;
                foreach (var hit in raycastHits)
                {
                    if (hit.collider != null && (closestHit.collider == null || (hit.point - origin).sqrMagnitude < closestDistance)
                        && (hitPredicate == null || hitPredicate(hit)))
                    {
                        closestHit = hit;
                        closestDistance = (hit.point - origin).sqrMagnitude;
                    }
                }
                for (int i = 0; i < raycastHits.Length; i++)
                {
                    raycastHits[i] = default;
                }
                // The point variant returns the contact point itself rather than a shifted centre.
                return closestHit.collider != null ? (true, closestHit.point, closestHit) :
                    (false, origin, default);
            }

            return (false, origin, new RaycastHit());
        }
    }
}
