/*
 * Geometry helpers for Unity Bounds: pushing a child box back inside a parent box, optionally in a
 * rotated frame, and picking random points inside a box. The rotated BoundByParent only moves the
 * child's center into the parent's unrotated frame, reuses the axis-aligned clamp, and rotates the
 * result back. Each method acts only on the values passed in and keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Telranex
{
    public static class BoundsUtils
    {
        public enum BoundDirection
        {
            ToNearestPosition,
            ToCenter
        }

        /// <summary>
        /// Moves the child's center so the whole child lies inside the parent, leaving its size
        /// unchanged. If the child is larger than the parent on any axis, it cannot fit, so it is
        /// simply centered on the parent.
        /// </summary>
        public static void BoundByParent(ref Bounds child, Bounds parent, BoundDirection boundDirection = BoundDirection.ToNearestPosition)
        {
            if (child.size.x > parent.size.x || child.size.y > parent.size.y || child.size.z > parent.size.z)
            {
                child.center = parent.center;
                return;
            }

            List<Vector3> corners = new List<Vector3>();
            corners.Add(new Vector3(child.min.x, child.min.y, child.min.z));
            corners.Add(new Vector3(child.min.x, child.min.y, child.max.z));
            corners.Add(new Vector3(child.max.x, child.min.y, child.min.z));
            corners.Add(new Vector3(child.max.x, child.min.y, child.max.z));

            corners.Add(new Vector3(child.min.x, child.max.y, child.min.z));
            corners.Add(new Vector3(child.min.x, child.max.y, child.max.z));
            corners.Add(new Vector3(child.max.x, child.max.y, child.min.z));
            corners.Add(new Vector3(child.max.x, child.max.y, child.max.z));

            Vector3 furthestCorner = IEnumerableExt.Max(corners, corner => (parent.center - corner).sqrMagnitude);

            // The corner with the largest squared distance from the parent center is also the
            // farthest corner on every axis separately, because each corner picks min or max on
            // each axis independently.
            float furthestDistance = float.MinValue;
            for (int i = 0; i < corners.Count; ++i)
            {
                Vector3 corner = corners[i];
                float distance = (parent.center - corner).sqrMagnitude;
                if (distance > furthestDistance)
                {
                    furthestCorner = corner;
                    furthestDistance = distance;
                }
            }

            // Because the farthest corner is extreme on every axis, its being inside the parent
            // means all eight corners are inside, so nothing needs to move.
            if (parent.Contains(furthestCorner))
            {
                return;
            }

            if (boundDirection == BoundDirection.ToCenter)
            {
                // Moves the child straight toward the parent center. The move length is where a
                // ray from the farthest corner, pointing that way, enters the parent. The Ray
                // normalizes its direction, so centerDistance is in world units.
                Vector3 centerDirection = parent.center - child.center;
                parent.IntersectRay(new Ray(furthestCorner, centerDirection), out float centerDistance);

                child.center += centerDirection.normalized * centerDistance;
            }
            else if (boundDirection == BoundDirection.ToNearestPosition)
            {
                Vector3 direction = Vector3.zero;

                // Only axes on which the child crosses a parent edge get shifted, back to the edge
                // it crosses. The other axes keep a zero offset.
                if (child.min.x < parent.min.x || child.max.x > parent.max.x)
                {
                    direction.x = child.min.x < parent.min.x ? parent.min.x - child.min.x : parent.max.x - child.max.x;
                }

                if (child.min.y < parent.min.y || child.max.y > parent.max.y)
                {
                    direction.y = child.min.y < parent.min.y ? parent.min.y - child.min.y : parent.max.y - child.max.y;
                }

                if (child.min.z < parent.min.z || child.max.z > parent.max.z)
                {
                    direction.z = child.min.z < parent.min.z ? parent.min.z - child.min.z : parent.max.z - child.max.z;
                }

                // Example: parent x from 0 to 10, child x from -2 to 3. child.min.x is below
                // parent.min.x, so direction.x = 0 - (-2) = 2 and the child ends up spanning 0 to
                // 5.
                child.center += direction;
            }
        }

        /// <summary>
        /// Treats both boxes as sharing the given rotation about the parent center. The child
        /// center is un-rotated into the parent's axis-aligned frame, clamped there, then rotated
        /// back. The child's extents are used as they are.
        /// </summary>
        public static void BoundByParent(ref Bounds child, Bounds parent, Quaternion rotation, BoundDirection boundDirection = BoundDirection.ToNearestPosition)
        {
            child.center = parent.center + Quaternion.Inverse(rotation) * (child.center - parent.center);

            BoundByParent(ref child, parent, boundDirection);

            child.center = parent.center + rotation * (child.center - parent.center);
        }

        /// <summary>
        /// Picks each axis independently and uniformly between min and max.
        /// </summary>
        public static Vector3 RandomPoint(Bounds bounds)
        {
            return new Vector3(
                UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
                UnityEngine.Random.Range(bounds.min.z, bounds.max.z)
            );
        }

        /// <summary>
        /// Samples in the axis-aligned box, then rotates the point about the box center, so the
        /// result lies inside the box turned by boundsRotation.
        /// </summary>
        public static Vector3 RandomPoint(Bounds bounds, Quaternion boundsRotation)
        {
            var randomPoint = new Vector3(
                UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
                UnityEngine.Random.Range(bounds.min.z, bounds.max.z)
            );

            return bounds.center + boundsRotation * (randomPoint - bounds.center);
        }
    }
}
