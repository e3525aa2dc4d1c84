/*
 * Oriented box: points and rays are moved into the box's own frame, where an axis-aligned Bounds
 * at the origin does the test.
 */
using UnityEngine;

namespace Telranex
{
    [System.Serializable]
    public struct OrientedBoundingBox
    {
        private Bounds bounds;
        private Quaternion inverseRotation, rotation;
        private Vector3 center;

        public OrientedBoundingBox(Vector3 center, Vector3 size, Quaternion rotation)
        {
            this.center = center;
            // Centered at the origin because WorldToLocal subtracts center first.
            bounds = new Bounds(Vector3.zero, size);
            inverseRotation = Quaternion.Inverse(rotation);
            this.rotation = rotation;
        }

        public bool Contains(Vector3 point)
        {
            return bounds.Contains(WorldToLocal(point));
        }

        Vector3 WorldToLocal(Vector3 position)
        {
            Vector3 relative = position - center;
            return inverseRotation * relative;
        }
        
        Vector3 LocalToWorld(Vector3 position)
        {
            Vector3 rotated = rotation * position;
            return center + rotated;
        }


        public bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 localOrigin = WorldToLocal(ray.origin);
            Vector3 localTarget = WorldToLocal(ray.origin + ray.direction);
            // Both ends of the ray are transformed, so the direction is rotated but not shifted.
            // Rotation keeps lengths, so the local hit distance equals the world distance.
            ray = new Ray(localOrigin, localTarget- localOrigin);
            return bounds.IntersectRay(ray, out distance);
        }
    }
}
