/*
 * Keeps points and boxes inside a flat, axis-aligned rectangle. The rectangle is stored as a Unity
 * Bounds with zero depth. BoundPoint moves an outside point along the line to the rectangle's
 * center until it reaches the edge, and keeps the point's z. Bound positions another box in one of
 * two ways: it slides the box toward the center until its farthest corner fits, or it clamps each
 * axis separately. The BoundingRect overload turns that result into a moved copy of the same size.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telranex
{
    public struct BoundingRect
    {
        /// <summary>
        /// Center moves the other box along the line between the two centers. ClosestPoint clamps x
        /// and y independently.
        /// </summary>
        public enum BoundDirection
        {
            Center,
            ClosestPoint
        }

        public Bounds Bounds { get; private set; }

        /// <summary>
        /// True for default(BoundingRect), whose backing Bounds has zero center and zero size.
        /// </summary>
        public bool IsDefault =>
            Bounds.center == Vector3.zero &&
            Bounds.size == Vector3.zero;

        public BoundingRect(Vector2 center, Vector2 size)
        {
            Bounds = new Bounds(center, size);
        }

        /// <summary>
        /// Проецируем локацию для боя на экран боя
        /// </summary>
        public Vector3 BoundPoint(Vector3 unboundedPoint)
        {
            // The rectangle has no depth, so only points at z 0 can be inside it; the z is set
            // aside here and restored on both return paths.
            var offset = unboundedPoint.z;
            unboundedPoint.z = 0;
            if (Contains(unboundedPoint))
            {
                unboundedPoint.z = offset;
                return unboundedPoint;
            }

            var directionToCenter = Bounds.center - unboundedPoint;
            // Ray normalises its direction, so the distance comes back in world units and is
            // applied to the normalised direction below. Example: center (0,0), size (10,10) and
            // point (10,0) give direction (-10,0), a hit at x 5, distance 5 and result (5,0).
            Bounds.IntersectRay(new Ray(unboundedPoint, directionToCenter), out var distanceToBounds);

            var boundedPoint = unboundedPoint + directionToCenter.normalized * distanceToBounds;
            boundedPoint.z = offset;
            return boundedPoint;
        }

        /// <summary>
        /// Проецируем локацию для Dive на экран Dive(боя)
        /// </summary>
        public Vector3 Bound(Bounds otherBounds, BoundDirection boundDirection)
        {
            if (boundDirection == BoundDirection.Center)
            {
                // A box wider or taller than this rectangle cannot fit, so it is put at this
                // rectangle's center instead.
                if (otherBounds.size.x > Bounds.size.x || otherBounds.size.y > Bounds.size.y)
                {
                    return Bounds.center;
                }

                var corners = new List<Vector3>();
                corners.Add(otherBounds.min);
                corners.Add(new Vector3(otherBounds.max.x, otherBounds.min.y));
                corners.Add(new Vector3(otherBounds.min.x, otherBounds.max.y));
                corners.Add(otherBounds.max);

                // Squared distance splits into an x part and a y part, so the farthest corner is
                // farthest on both axes. If that corner fits, the whole box fits.
                var farthestCorner = corners[0];
                var maxDistance = float.MinValue;
                foreach (var corner in corners)
                {
                    var distance = (corner - Bounds.center).sqrMagnitude;
                    if (distance > maxDistance)
                    {
                        farthestCorner = corner;
                        maxDistance = distance;
                    }
                }

                if (Bounds.Contains(farthestCorner))
                {
                    return otherBounds.center;
                }

                var direction = Bounds.center - otherBounds.center;

                // Example: this center (0,0), size (10,10); other center (6,0), size (2,2). The
                // farthest corner found first is (7,-1), which lies outside. The direction is
                // (-6,0), and the ray from the corner meets the edge after 2. The new center is
                // (4,0), so the box spans x 3 to 5.
                Bounds.IntersectRay(new Ray(farthestCorner, direction), out var distanceToBounds);
                return otherBounds.center + direction.normalized * distanceToBounds;
            }
            else if (boundDirection == BoundDirection.ClosestPoint)
            {
                var maxX = otherBounds.max.x;
                var minX = otherBounds.min.x;

                // Each axis on its own: an oversized span is centered, otherwise the overshooting
                // edge is aligned with this edge. Example: this x -5..5 and other x 3..7 give
                // 3..5, so the center x is 4.
                if (otherBounds.size.x > Bounds.size.x)
                {
                    maxX = Bounds.center.x + otherBounds.extents.x;
                    minX = Bounds.center.x - otherBounds.extents.x;
                }
                else if (otherBounds.max.x > Bounds.max.x)
                {
                    maxX = Bounds.max.x;
                    minX = maxX - otherBounds.size.x;
                }
                else if (otherBounds.min.x < Bounds.min.x)
                {
                    minX = Bounds.min.x;
                    maxX = minX + otherBounds.size.x;
                }

                var maxY = otherBounds.max.y;
                var minY = otherBounds.min.y;

                if (otherBounds.size.y > Bounds.size.y)
                {
                    maxY = Bounds.center.y + otherBounds.extents.y;
                    minY = Bounds.center.y - otherBounds.extents.y;
                }
                else if (otherBounds.max.y > Bounds.max.y)
                {
                    maxY = Bounds.max.y;
                    minY = maxY - otherBounds.size.y;
                }
                else if (otherBounds.min.y < Bounds.min.y)
                {
                    minY = Bounds.min.y;
                    maxY = minY + otherBounds.size.y;
                }

                // The Vector2 converts to a Vector3 with z 0.
                return new Vector2(minX + (maxX - minX) / 2, minY + (maxY - minY) / 2);
            }

            return Bounds.center;
        }

        /// <summary>
        /// Проецируем локацию для боя на экран боя
        /// </summary>
        public BoundingRect Bound(BoundingRect otherBounds, BoundDirection boundDirection)
        {
            var boundedCenter = Bound(otherBounds.Bounds, boundDirection);
            // otherBounds is a copy of the caller's struct, so only the returned value is moved.
            otherBounds.Bounds = new Bounds(boundedCenter, otherBounds.Bounds.size);
            return otherBounds;
        }

        public bool Contains(Vector3 point)
        {
            point.z = 0;
            return Bounds.Contains(point);
        }
    }
}
