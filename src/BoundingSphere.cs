/*
 * Represents a sphere with a point-containment test and a ray test that returns the distance to
 * the first surface point ahead of the ray origin.
 */
using UnityEngine;

public struct BoundingSphere
{
    public Vector3 sphereCenter;
    public float sphereRadius;
    
    public BoundingSphere(Vector3 center, float radius)
    {
        this.sphereCenter = center;
        this.sphereRadius = radius;
    }
        
    public bool Contains(Vector3 point)
    {
        return (this.sphereCenter - point).sqrMagnitude
               <= this.sphereRadius * this.sphereRadius;
    }

    public bool IntersectRay(Ray ray, out float distance)
    {
        Vector3 rayOrigin = ray.origin;
        Vector3 rayDirection = ray.direction;
            
        // Expands |m + t·d|² = r² into c t² + b t + k = 0. E.g. a unit sphere at the origin and a
        // ray from (0,0,-3) along +Z give c=1, b=-6, k=8, roots 4 and 2, and distance 2.
        var m = rayOrigin - sphereCenter;
        var c = Vector3.Dot(rayDirection, rayDirection);
        var b = 2 * Vector3.Dot(m, rayDirection);
        var k = Vector3.Dot(m, m) - this.sphereRadius * this.sphereRadius;

        float discriminant = b * b - 4 * c * k;
            
        if (discriminant >= 0)
        {
            float solution1 = (-b + Mathf.Sqrt(discriminant)) / (2*c);
            float solution2 = (-b - Mathf.Sqrt(discriminant)) / (2*c);

            // The smaller root is negative when the origin is inside, so the larger one is the hit;
            // both are negative when the sphere lies behind the ray.
            distance = Mathf.Min(solution1, solution2);
            if (distance < 0)
                distance = Mathf.Max(solution1, solution2);
            if (distance >= 0)
                return true;
        }

        distance = 0;
        return false;
    }
}
